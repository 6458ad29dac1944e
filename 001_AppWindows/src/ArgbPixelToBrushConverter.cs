/*
 * Converts an ArgbPixel into a SolidColorBrush with the same alpha, red, green and blue bytes, and
 * converts a SolidColorBrush back into an ArgbPixel.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Extio3.Types;

namespace AppWindows
{
    public class ArgbPixelToBrushConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ArgbPixel pixel)
            {
                return new SolidColorBrush(new Color { A = pixel.Alpha, B = pixel.Blue, G = pixel.Green, R = pixel.Red });
            }

            // Any other input, null included, gets a new brush with its default color.
            return new SolidColorBrush();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SolidColorBrush brush)
            {
                var color = brush.Color;
                return new ArgbPixel { Alpha = color.A, Blue = color.B, Green = color.G, Red = color.R };
            }

            // Any other value, including other brush types such as gradients, yields a default
            // ArgbPixel.
            return new ArgbPixel();
        }

        #endregion Public Methods
    }
}
