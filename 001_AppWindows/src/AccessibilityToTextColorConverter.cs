/*
 * Maps a device's Accessibility value to a foreground (text) brush for a WPF binding. It uses the
 * same state-by-state resource lookup as the background converter, with a separate Foreground key
 * for each state. Only source-to-target conversion is supported.
 */
namespace AppWindows
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    using AppCommon.Util;

    public class AccessibilityToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-Accessibility value, or an enum value missing from the switch, ends at
            // the white default.
            if (value is Accessibility)
            {
                var accessibility = (Accessibility)value;
                switch (accessibility)
                {
                    case Accessibility.Accessible:
                        // A missing key or a resource of another brush type gives null here, not
                        // white, because only the final return supplies the default.
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.AccessibleForegroundBrush.Key") as SolidColorBrush;
                    case Accessibility.PresentSlowToRespond:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.SlowToRespondForegroundBrush.Key") as SolidColorBrush;
                    case Accessibility.PresentUnresponsive:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.UnresponsiveForegroundBrush.Key") as SolidColorBrush;
                    case Accessibility.PresentInError:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.InErrorForegroundBrush.Key") as SolidColorBrush;
                    case Accessibility.Lost:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.LostForegroundBrush.Key") as SolidColorBrush;
                    case Accessibility.Unknown:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.UnknownForegroundBrush.Key") as SolidColorBrush;
                }
            }

            return Brushes.White;
        }

        /// <summary>
        /// Throws on every call, so bindings that use this converter must not push target changes
        /// back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
