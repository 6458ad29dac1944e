/*
 * Binds a bool to one of two brushes set in XAML, and back. As a markup extension it does not hand
 * out itself. ProvideValue returns a shared converter for each (FalseValue, TrueValue) pair, kept
 * in a static dictionary under a lock, so repeated XAML uses with the same brushes reuse one
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
namespace AppWindows
{
    public class BooleanToBrushConverter : MarkupExtension, IValueConverter
    {
        private static readonly Dictionary<Tuple<System.Windows.Media.Brush, System.Windows.Media.Brush>, BooleanToBrushConverter> Dictionary =
            new Dictionary<Tuple<System.Windows.Media.Brush, System.Windows.Media.Brush>, BooleanToBrushConverter>();

        public System.Windows.Media.Brush FalseValue { get; set; }

        public System.Windows.Media.Brush TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool, null included, throws InvalidOperationException.
            bool boolValue = value is bool ? (bool)value
                : throw new InvalidOperationException(string.Format("value ({0}) must be a {1}!", value?.GetType()?.ToString() ?? "null", typeof(System.Windows.Media.Brush)));
            return boolValue ? this.TrueValue : this.FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Media.Brush brushValue = value is System.Windows.Media.Brush ? (System.Windows.Media.Brush)value
                : throw new InvalidOperationException(string.Format("value ({0}) must be a {1}!", value?.GetType()?.ToString() ?? "null", typeof(System.Windows.Media.Brush)));
            // Only a brush equal to TrueValue gives true; every other brush gives false.
            return brushValue.Equals(this.TrueValue) ? true : false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            lock (Dictionary)
            {
                // Tuple keys compare the brushes with their own Equals and GetHashCode, so two
                // uses share a converter only when those methods treat the brushes as equal.
                var key = Tuple.Create(this.FalseValue, this.TrueValue);

                BooleanToBrushConverter converter;
                if (!Dictionary.TryGetValue(key, out converter))
                {
                    // Stores a new instance rather than this one, so the cached converter is
                    // separate from the extension object that XAML created.
                    converter = new BooleanToBrushConverter { FalseValue = this.FalseValue, TrueValue = this.TrueValue };
                    Dictionary.Add(key, converter);
                }

                return converter;
            }
        }
    }
}
