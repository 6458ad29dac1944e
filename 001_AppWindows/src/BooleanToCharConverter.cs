/*
 * Follows the same pattern for characters: a bool picks TrueValue or FalseValue, and ConvertBack
 * returns true only for a char equal to TrueValue. ProvideValue shares one converter per
 * (FalseValue, TrueValue) pair through a locked static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
namespace AppWindows
{
    public class BooleanToCharConverter : MarkupExtension, IValueConverter
    {
        private static readonly Dictionary<Tuple<char, char>, BooleanToCharConverter> Dictionary =
            new Dictionary<Tuple<char, char>, BooleanToCharConverter>();

        public char FalseValue { get; set; }

        public char TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a bool, including null, throws InvalidOperationException rather
            // than returning a fallback.
            bool boolValue = value is bool ? (bool)value
                : throw new InvalidOperationException(string.Format("value ({0}) must be a {1}!", value?.GetType()?.ToString() ?? "null", typeof(char)));
            return boolValue ? this.TrueValue : this.FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            char charValue = value is char ? (char)value
                : throw new InvalidOperationException(string.Format("value ({0}) must be a {1}!", value?.GetType()?.ToString() ?? "null", typeof(char)));
            // Any char other than TrueValue converts back to false, and input that is not a char
            // throws.
            return charValue.Equals(this.TrueValue) ? true : false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            lock (Dictionary)
            {
                // Chars compare by value, so identical settings in different XAML places get the
                // same converter.
                var key = Tuple.Create(this.FalseValue, this.TrueValue);

                BooleanToCharConverter converter;
                if (!Dictionary.TryGetValue(key, out converter))
                {
                    converter = new BooleanToCharConverter { FalseValue = this.FalseValue, TrueValue = this.TrueValue };
                    Dictionary.Add(key, converter);
                }

                return converter;
            }
        }
    }
}
