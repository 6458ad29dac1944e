using AppCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace AppWindows
{
    /// <summary>
    /// This is an value converter to convert an enum to string that is readable
    /// for the user.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class EnumToHumanReadableConverter : IValueConverter
    {
        #region Private Fields

        /// <summary>
        /// Lookup list from enum value to display string to speed up performance
        /// for values that the user has already seen.
        /// </summary>
        private readonly Dictionary<Enum, string> stringValuesByEnum = new Dictionary<Enum, string>(80);

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Returns a <see cref="string" /> object that is the human
        /// readable value for the specific enum value.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each loaded string is remembered so ConvertBack can map the displayed text back to
            // its enum value.
            if (value is Enum enumValue)
            {
                var stringValue = StringProvider.LoadString(enumValue);
                // Null results are not cached, so an enum with no string is never reachable from
                // ConvertBack.
                if (stringValue != null)
                {
                    stringValuesByEnum[enumValue] = stringValue;
                }

                return stringValue;
            }

            // Non-enum values fall back to the parameter as a resource key, with dots replaced by
            // underscores; for example "Menu.File" looks up "Menu_File" and shows the key itself
            // if nothing is found.
            if (parameter is string stringToLoad)
            {
                var key = stringToLoad.Replace('.', '_');
                var stringValue = StringProvider.LoadString(key) ?? key;

                return stringValue;
            }

            return string.Empty;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Returns the enum value converted from a string value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only values already shown through Convert can be mapped back; the search also checks
            // the enum type so two enums with the same text do not collide.
            if (value is string humanReadable && !string.IsNullOrWhiteSpace(humanReadable))
            {
                return stringValuesByEnum
                    .FirstOrDefault(x =>
                        x.Key.GetType() == targetType
                        && x.Value == humanReadable)
                        .Key;
            }

            // Blank or unknown text yields the default of a value type, for an enum the member
            // with value 0.
            if (targetType.IsValueType)
            {
                return Activator.CreateInstance(targetType);
            }

            return null;
        }
        #endregion Public Methods
    }
}
