/*
 * Maps a device's accessibility state and connection flag to localized status text for its tile.
 * Unknown or unmatched input gives an empty string.
 */
using AppCommon;
using AppCommon.Util;
using System;
using System.Windows.Data;

namespace AppWindows {
    /// <summary>
    /// Converts the values of the Accessibility and HasActiveConnection properties to the related 
    /// device tile's status text field.  
    /// </summary>
    public class AccessibilityConnectionToTextConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Exactly two values are required. A third or fourth binding, as the background
            // converter accepts, makes this return empty text.
            if (values != null && values.Length == 2) {
                object value = values[0];
                if (value is Accessibility) {
                    // The second value must be a bool once the first is an Accessibility,
                    // otherwise this cast throws.
                    var isStatusConnected = (bool) values[1];
                    switch ((Accessibility) value) {
                        case Accessibility.Accessible:
                            // Only the Accessible state is split by connection. Every other state
                            // shows the same text whether or not a connection is active.
                            return isStatusConnected
                                ? StringProvider.LoadString("Device_ConnectionEstablished")
                                : StringProvider.LoadString("DeviceAccessibilityAccessible");
                        case Accessibility.PresentSlowToRespond:
                            return StringProvider.LoadString("Accessibility_PresentSlowToRespond");
                        case Accessibility.PresentUnresponsive:
                            return StringProvider.LoadString("Accessibility_PresentUnresponsive");
                        case Accessibility.PresentInError:
                            return StringProvider.LoadString("Accessibility_PresentInError");
                        case Accessibility.Lost:
                            return StringProvider.LoadString("Accessibility_Lost");
                        // Covers Unknown as well as any unnamed enum value.
                        default:
                            return string.Empty;
                    }

                }
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            // One-way converter.
            throw new NotSupportedException();
        }
    }
}
