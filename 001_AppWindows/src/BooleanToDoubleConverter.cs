/*
 * Maps a bool, or a set of bools in a multi-binding, to one of two doubles set in XAML. In the
 * multi-value form every input must be true to yield TrueValue. ProvideValue shares one converter
 * per (FalseValue, TrueValue) pair through a locked static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
namespace AppWindows
{
    public class BooleanToDoubleConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        private static readonly Dictionary<Tuple<double, double>, BooleanToDoubleConverter> Dictionary =
            new Dictionary<Tuple<double, double>, BooleanToDoubleConverter>();

        public double FalseValue { get; set; }

        public double TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool boolValue = value is bool ? (bool)value : throw new InvalidOperationException("value (" + (value?.GetType()?.ToString() ?? "null") + ") must be a boolean!");
            return boolValue ? this.TrueValue : this.FalseValue;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each value becomes a bool? through as, so null, DependencyProperty.UnsetValue or any
            // other non-bool becomes null and triggers the exception below.
            var boolValues = values.Select(p => p as bool?);
            if (boolValues.Any(p => !p.HasValue))
            {
                throw new InvalidOperationException("value (" + (values?.GetType()?.ToString() ?? "null") + ") must be a boolean[]!");
            }

            // All is true for an empty array, so no inputs give TrueValue. For { true, false } the
            // result is FalseValue.
            return boolValues.All(p => p.Value) ? this.TrueValue : this.FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double doubleValue = value is double ? (double)value : throw new InvalidOperationException("value (" + (value?.GetType()?.ToString() ?? "null") + ") must be a double!");
            // Uses exact double equality, so a value that merely rounds to TrueValue converts back
            // to false.
            return doubleValue == this.TrueValue ? true : false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back from a multi-binding yields null rather than per-source values.
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            lock (Dictionary)
            {
                var key = Tuple.Create(this.FalseValue, this.TrueValue);

                BooleanToDoubleConverter converter;
                if (!Dictionary.TryGetValue(key, out converter))
                {
                    converter = new BooleanToDoubleConverter { FalseValue = this.FalseValue, TrueValue = this.TrueValue };
                    Dictionary.Add(key, converter);
                }

                return converter;
            }
        }
    }
}
