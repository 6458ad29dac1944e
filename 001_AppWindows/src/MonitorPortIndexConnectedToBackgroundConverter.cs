/*
 * Chooses a monitor port icon as a tile background from a port number and a connected flag. The
 * brush holds an "on" or "off" image packed into the application.
 */
using System.Windows.Data;
using System.Windows.Media;
using System;
using System.Windows.Media.Imaging;

namespace AppWindows
{
    public class MonitorPortIndexConnectedToBackgroundConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects exactly two values, the int port index and the bool connected flag. Any other
        /// shape gives black. A value of the wrong type also gives black.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (values != null && values.Length == 2 && values[0] is int && values[1] is bool) {
                int portIndex = (int) values[0];
                bool connected = (bool) values[1];
                // UniformToFill scales the image to cover the whole area and crops any overflow,
                // keeping its aspect ratio.
                ImageBrush brush = new ImageBrush() { Stretch = Stretch.UniformToFill };

                // The connected flag only chooses between the monitor_N and monitor_N_off image
                // sets. Otherwise both branches are the same.
                if (connected) {
                    // Only port numbers 1 to 4 have images. Any other number, such as 0 or 5,
                    // gives an ImageBrush with no source, which paints nothing rather than black.
                    switch (portIndex) {
                        // Each call creates a new BitmapImage from a pack URI. The image must be
                        // compiled into the application as a resource at that path, or loading
                        // fails.
                        case 1: brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/monitor_1.png")); break;
                        case 2: brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/monitor_2.png")); break;
                        case 3: brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/monitor_3.png")); break;
                        case 4: brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/monitor_4.png")); break;
                    }
                } else {
                    switch (portIndex) {
                        case 1: brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/monitor_1_off.png")); break;
                        case 2: brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/monitor_2_off.png")); break;
                        case 3: brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/monitor_3_off.png")); break;
                        case 4: brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/monitor_4_off.png")); break;
                    }
                }
                return brush;
            }
            return Brushes.Black;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            // One-way converter.
            throw new NotSupportedException();
        }
    }
}
