/*
 * Turns an enum value into a localized description. It remembers each description it produced, so
 * ConvertBack can return the matching enum value. Without an enum value, the string parameter is
 * turned into a description key instead.
 */
using AppCommon;
using Extio3.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppWindows {
    /// <summary>
    /// Convert an enum to its corresponding description string.
    /// </summary>
    internal class EnumToDescriptionConverter : IValueConverter {
        /// <summary>
        /// Filled only by Convert on this instance. ConvertBack can therefore reverse only
        /// descriptions already shown through the same converter, and 80 is just the starting
        /// capacity.
        /// </summary>
        private readonly Dictionary<string, Enum> enumValuesByString = new Dictionary<string, Enum>(80);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is Enum enumValue) {
                // The key is built from the enum type name and member name. For example, a member
                // Fast of an enum Speed gives "Speed_Fast_Description".
                string description = StringProvider.LoadString(key: $"{enumValue.GetType().Name}_{enumValue.ToString()}_Description");
                if (description != null)
                    enumValuesByString[description] = enumValue;

                return description;
            }

            if (parameter is string key) {
                // Example: a parameter of "Rx.Mode" looks up "Rx_Mode_Description". When that
                // string is missing, the key itself is returned, so it shows on screen.
                string stringKey = key.Replace('.', '_') + "_Description";
                string str = StringProvider.LoadString(stringKey);
                if (str != null)
                    return str;

                return stringKey;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is string description && !string.IsNullOrWhiteSpace(description) && enumValuesByString.TryGetValue(description, out Enum enumValue))
                return enumValue;

            // An unmatched value gives the target type's default: for example, the first
            // zero-valued member for an enum target, or null for a reference type.
            if (targetType.IsValueType)
                return Activator.CreateInstance(targetType);
            return null;
        }
    }
}
