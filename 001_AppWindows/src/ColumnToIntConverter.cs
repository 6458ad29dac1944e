using System;
using System.Windows.Data;

namespace AppWindows
{
    /// <summary>
    /// Converts the thumbnail column index from one that starts at 1 to an int that starts at zero
    /// </summary>
    public class ColumnToIntConverter : IValueConverter
    {
        /// <summary>
        /// 1-based column to 0-based, for example 3 becomes 2. Non-int values pass through
        /// unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                var data = (int)value;
                data  = data - 1;
                return data;
            }

            return value;
        }

        /// <summary>
        /// Adds the 1 back, for example 0 becomes 1.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                var data = (int)value;
                data  = data + 1;
                return data;
            }

            return value;
        }
    }
}
