/*
 * Maps a device's accessibility state to a background brush found by resource key in the
 * application resources. Black is the fallback for anything that is not an Accessibility value.
 */
using AppCommon.Util;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AppWindows {
    /// <summary>
    /// Converts the device Accessibility property to the device tile's Background property.
    /// </summary>
    public class AccessibilityToBackgroundBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is Accessibility) {
                Application app = Application.Current;
                // Unlike the multi-value background converter, Unknown gets its own themed
                // resource here instead of black, and there is no connection or OEM override.
                switch ((Accessibility) value) {
                    case Accessibility.Accessible:
                        // The resource is returned as found, without a cast to a brush type. A
                        // missing key yields null rather than the black fallback.
                        return app.TryFindResource("OEM.DeviceTile.AccessibleBackgroundBrush.Key");
                    case Accessibility.PresentSlowToRespond:
                        return app.TryFindResource("OEM.DeviceTile.SlowToRespondBackgroundBrush.Key");
                    case Accessibility.PresentUnresponsive:
                        return app.TryFindResource("OEM.DeviceTile.UnresponsiveBackgroundBrush.Key");
                    case Accessibility.PresentInError:
                        return app.TryFindResource("OEM.DeviceTile.InErrorBackgroundBrush.Key");
                    case Accessibility.Lost:
                        return app.TryFindResource("OEM.DeviceTile.LostBackgroundBrush.Key");
                    case Accessibility.Unknown:
                        return app.TryFindResource("OEM.DeviceTile.UnknownBackgroundBrush.Key");
                }
            }
            // Reached for non-Accessibility values and for enum values with no case above.
            return Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // One-way converter.
            throw new NotSupportedException();
        }
    }
}
