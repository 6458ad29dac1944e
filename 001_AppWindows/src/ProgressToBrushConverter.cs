using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace AppWindows
{
    /// <summary>
    /// This is a converter to change the progress bar and its brush
    /// based on the progress.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IMultiValueConverter" />
    public class ProgressToBrushConverter : IMultiValueConverter
    {
        #region Public Methods

        /// <summary>
        /// Determines the value of the progress bar brush. The array <paramref name="values"/>
        /// is always 2 values describing the <see cref="int?"/> current value
        /// and <see cref="int?"/> maximum value in that order.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Returns the correct brush based on the progress value and maximum.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other shape of input, including null, gets the green brush.
            if (values != null && values.Length == 2)
            {
                var current = values[0] as int?;
                var max = values[1] as int?;
                // Zero progress is green, progress equal to the maximum is red, anything in
                // between is orange; for example 3 of 10 gives orange.
                if (current == 0)
                {
                    return Brushes.Green;
                }
                // If both values are null or not int the comparison holds, so the result is red.
                if (current == max)
                {
                    return Brushes.Red;
                }

                return Brushes.Orange;
            }

            return Brushes.Green;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Not supported so it will throw.</returns>
        /// <exception cref="NotImplementedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Public Methods
    }
}
