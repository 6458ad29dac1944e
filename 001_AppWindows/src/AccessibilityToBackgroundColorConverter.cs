/*
 * Maps a device's Accessibility value to a background brush for a WPF binding by looking up each
 * state under its own key in the application's resources. The converter is one-way: Convert picks
 * the brush, and ConvertBack refuses any write back to the source.
 */
namespace AppWindows
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    using AppCommon.Util;

    public class AccessibilityToBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, values of any other type, and Accessibility values not listed in the switch
            // all skip the lookup and fall through to the black default.
            if (value is Accessibility)
            {
                var accessibility = (Accessibility)value;
                switch (accessibility)
                {
                    case Accessibility.Accessible:
                        // TryFindResource yields null when the key is absent, and the as cast
                        // yields null for a resource that is not a SolidColorBrush, so the target
                        // then gets null rather than the black default.
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.AccessibleBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.PresentSlowToRespond:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.SlowToRespondBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.PresentUnresponsive:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.UnresponsiveBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.PresentInError:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.InErrorBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.Lost:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.LostBackgroundBrush.Key") as SolidColorBrush;
                    case Accessibility.Unknown:
                        return System.Windows.Application.Current.TryFindResource("OEM.DeviceTile.UnknownBackgroundBrush.Key") as SolidColorBrush;
                }
            }

            return Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
