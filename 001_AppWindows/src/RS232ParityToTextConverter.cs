using Extio3.Types;
using System;
using System.Globalization;
using System.Windows.Data;

namespace AppWindows
{
    using AppCommon;

    /// <summary>
    /// Converts an RS232 parity setting into a localized display string and back.
    /// </summary>
    /// <seealso cref="global::System.Windows.Data.IValueConverter" />
    [ValueConversion(typeof(RS232ParityCheck), typeof(string))]
    internal class RS232ParityToTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts parameter enum into a localized display string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Returns the converted value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes through as null; any non-null value that is not an
            // RS232ParityCheck throws on the cast.
            if (value == null) return null;

            var type = (RS232ParityCheck)value;
            switch (type)
            {
                case RS232ParityCheck.Odd:
                    return OddText;

                case RS232ParityCheck.Even:
                    return EvenText;

                case RS232ParityCheck.None:
                // Unknown numeric values display as None and so convert back as None.
                default:
                    return NoneText;
            }
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Returns the converted value.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string textValue = value as string;

            if (textValue == OddText)
            {
                return RS232ParityCheck.Odd;
            }
            else if (textValue == EvenText)
            {
                return RS232ParityCheck.Even;
            }

            // Any text other than the Odd or Even strings, including the None text, maps to None.
            return RS232ParityCheck.None;
        }

        #region Private Fields

        private static readonly string EvenText = StringProvider.LoadString("Parity_Even");
        private static readonly string OddText = StringProvider.LoadString("Parity_Odd");
        /// <summary>
        /// Loaded once per type, so a culture change after first use is not reflected until
        /// restart.
        /// </summary>
        private static readonly string NoneText = StringProvider.LoadString("None");

        #endregion Private Fields
    }
}
