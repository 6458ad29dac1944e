/*
 * Maps a device's accessibility state to a foreground brush found by resource key in the
 * application resources. White is the fallback for anything that is not an Accessibility value.
 */
using AppCommon.Util;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AppWindows {
    /// <summary>
    /// Converts the device Accessibility property to the device tile's Foreground property. 
    /// </summary>
    public class AccessibilityToTextBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is Accessibility) {
                Application app = Application.Current;
                // Each state uses a key parallel to the background converter's, with Foreground in
                // place of Background. Both resource sets have to define every state for text to
                // stay readable.
                switch ((Accessibility) value) {
                    case Accessibility.Accessible:
                        // A missing resource key gives null here, not the white fallback.
                        return app.TryFindResource("OEM.DeviceTile.AccessibleForegroundBrush.Key");
                    case Accessibility.PresentSlowToRespond:
                        return app.TryFindResource("OEM.DeviceTile.SlowToRespondForegroundBrush.Key");
                    case Accessibility.PresentUnresponsive:
                        return app.TryFindResource("OEM.DeviceTile.UnresponsiveForegroundBrush.Key");
                    case Accessibility.PresentInError:
                        return app.TryFindResource("OEM.DeviceTile.InErrorForegroundBrush.Key");
                    case Accessibility.Lost:
                        return app.TryFindResource("OEM.DeviceTile.LostForegroundBrush.Key");
                    case Accessibility.Unknown:
                        return app.TryFindResource("OEM.DeviceTile.UnknownForegroundBrush.Key");
                }
            }
            // White is used, where the background converter falls back to black, so fallback text
            // still contrasts with a fallback tile.
            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // One-way converter.
            throw new NotSupportedException();
        }
    }
}
