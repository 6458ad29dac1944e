/*
 * Converts EAPOL version values to the strings "1" and "2" and back. Unrecognised values are left
 * unset or made invalid.
 */
using Extio3.Types;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppWindows
{
    class EapolVersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is EapolVersion) {
                // Any other version value, like any non-EapolVersion input, returns UnsetValue, so
                // the binding uses its fallback value instead of showing text.
                switch ((EapolVersion) value) {
                    case EapolVersion.EAPOLv1: return "1";
                    case EapolVersion.EAPOLv2: return "2";

                    default:
                        return DependencyProperty.UnsetValue;
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // An EapolVersion passes through unchanged, which lets the target hold the enum
            // directly.
            if (value is EapolVersion)
                return value;

            if (value is string str) {
                switch (str) {
                    case "1": return EapolVersion.EAPOLv1;
                    case "2": return EapolVersion.EAPOLv2;
                }
            }
            // Any other input becomes the enum cast of -1, a value outside the named versions. The
            // unchecked context only documents that intent, since a constant cast of -1 does not
            // overflow.
            return unchecked((EapolVersion) (-1));
        }
    }
}
