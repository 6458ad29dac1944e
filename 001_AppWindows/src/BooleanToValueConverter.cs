/*
 * Chooses between two arbitrary objects set in XAML from a bool, where Invert swaps which object
 * true selects, and maps those objects back to a bool. ProvideValue shares one converter per
 * (Invert, TrueValue, FalseValue) combination through a locked static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;
using KVMClient;

namespace AppWindows
{
    public class BooleanToValueConverter : MarkupExtension, IValueConverter
    {
        private static readonly Dictionary<Tuple<bool, object, object>, BooleanToValueConverter> Dictionary =
           new Dictionary<Tuple<bool, object, object>, BooleanToValueConverter>();

        private static readonly ILogger Log = LoggerManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public bool Invert { get; set; }

        public object TrueValue { get; set; }

        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With Invert false, true gives TrueValue. With Invert true, false gives TrueValue.
            // The unboxing cast throws for null or non-bool input.
            if ((bool)value == this.Invert)
            {
                return this.FalseValue;
            }

            return this.TrueValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Compared by value, so an equal value in a distinct boxed object matches too; a value
            // equal to neither returns null.
            if (Equals(value, this.TrueValue))
            {
                // TrueValue is tested first, so when both properties are equal the result is
                // always !Invert.
                return !this.Invert;
            }
            else if (Equals(value, this.FalseValue))
            {
                return this.Invert;
            }

            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            lock (Dictionary)
            {
                // Tuple equality compares TrueValue and FalseValue with their own Equals, so equal
                // strings or boxed numbers share a converter, while objects that use reference
                // equality do not.
                var key = new Tuple<bool, object, object>(this.Invert, this.TrueValue, this.FalseValue);

                BooleanToValueConverter converter;
                if (!Dictionary.TryGetValue(key, out converter))
                {
                    converter = new BooleanToValueConverter { Invert = this.Invert, TrueValue = this.TrueValue, FalseValue = this.FalseValue };
                    Dictionary.Add(key, converter);
                }

                return converter;
            }
        }
    }
}
