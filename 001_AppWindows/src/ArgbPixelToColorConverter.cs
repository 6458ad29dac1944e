/*
 * Copies the four ARGB channels between an ArgbPixel and a WPF Color, in both directions.
 */
using Extio3.Types;
using System;
using System.Windows.Data;
using System.Windows.Media;


namespace AppWindows
{
    public class ArgbPixelToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Channels are copied one to one with no scaling, so a pixel with Alpha 128 gives a
            // Color with A 128.
            if (value is ArgbPixel pixel)
                return new Color {
                    A = pixel.Alpha,
                    B = pixel.Blue,
                    G = pixel.Green,
                    R = pixel.Red
                };
            // A value of the wrong type gives a default Color with all channels zero.
            return new Color();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is Color color)
                return new ArgbPixel {
                    Alpha = color.A,
                    Blue = color.B,
                    Green = color.G,
                    Red = color.R
                };
            // Wrong input gives a default ArgbPixel rather than null.
            return new ArgbPixel();
        }
    }
}
