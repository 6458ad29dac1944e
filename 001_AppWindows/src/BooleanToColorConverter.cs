using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace AppWindows
{
    /// <summary>
    /// Converts a bool to a <see cref="Color"/>. The parameter holds the two colours as
    /// "trueColor;falseColor", each in any form <see cref="ColorConverter"/> reads (a name such as
    /// "Black" or a value such as "#999"); true gives the first, anything else the second.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colors = (parameter as string)?.Split(';');
            if (colors == null || colors.Length != 2)
            {
                throw new ArgumentException("The parameter must be \"trueColor;falseColor\".", nameof(parameter));
            }

            var color = value is bool isTrue && isTrue ? colors[0] : colors[1];
            return (Color)ColorConverter.ConvertFromString(color.Trim());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
