/*
 * Picks a device tile's background brush from up to four bound values. The values are
 * accessibility, active connection, an optional local-selection flag and an optional source type.
 * An OEM source type takes precedence over everything else. Otherwise the accessibility state
 * chooses a themed brush from application resources. Black is returned for unmatched input.
 */
using AppCommon.Util;
using AppCommon.ViewModels;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AppWindows {
    /// <summary>
    /// Converts the values of the Accessibility, HasActiveConnection and IsLocallySelected properties 
    /// to the related device tile's background color.  
    /// </summary>
    public class AccessibilityConnectionToBackgroundConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Accepts 2, 3 or 4 bindings: accessibility and active connection, then an optional
            // local-selection flag, then an optional source type. Missing extras default to false
            // and Unknown.
            if (values != null && (values.Length == 2 || values.Length == 3 || values.Length == 4) && values[0] is Accessibility) {
                Accessibility accessibility = (Accessibility) values[0];
                bool hasActiveConnection = (bool) values[1];
                bool isLocallySelected = values.Length != 2 && (bool) values[2];
                RxSourceType sourceType = values.Length == 2 || values.Length == 3 ? RxSourceType.Unknown : (RxSourceType) values[3];

                // TryFindResource returns null for a missing key, and the 'as SolidColorBrush'
                // casts also give null when the resource is some other brush type. In either case
                // the binding receives null, not the black fallback.
                Application app = Application.Current;

                // This check runs before the switch, so an OEM tile always shows the accessible
                // background, even when it is Lost, in error or connected.
                if (sourceType == RxSourceType.OEM)
                    return app.TryFindResource("OEM.DeviceTile.AccessibleBackgroundBrush.Key") as SolidColorBrush;

                switch (accessibility) {
                    case Accessibility.Accessible:
                        // Example: an Accessible device with no active connection but with a third
                        // value of true still gets the connected brush.
                        return hasActiveConnection || isLocallySelected
                            ? app.TryFindResource("OEM.DeviceTile.ConnectedBackgroundBrush.Key") as SolidColorBrush
                            : app.TryFindResource("OEM.DeviceTile.AccessibleBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.PresentSlowToRespond:
                        return app.TryFindResource("OEM.DeviceTile.SlowToRespondBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.PresentUnresponsive:
                        return app.TryFindResource("OEM.DeviceTile.UnresponsiveBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.PresentInError:
                        return app.TryFindResource("OEM.DeviceTile.InErrorBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.Lost:
                        return app.TryFindResource("OEM.DeviceTile.LostBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.Unknown:
                        // Unknown, and any enum value not listed here, ends in black, the same
                        // result as invalid input.
                        return Brushes.Black;
                }
            }

            return Brushes.Black;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            // One-way converter; bindings must not write back through it.
            throw new NotSupportedException();
        }
    }
}
