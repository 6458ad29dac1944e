using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace AppWindows
{
    using AppCommon;
    using AppCommon.Util;

    /// <summary>
    /// Converts a display output port into a localized display string and back.
    /// </summary>
    /// <seealso cref="global::System.Windows.Data.IValueConverter" />
    [ValueConversion(typeof(DisplayOutputPort), typeof(string))]
    internal class DisplayOutputPortToTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts the display output port into its localized text.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Returns the converted value.
        /// </returns>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes through as null so an unset binding shows no text instead of
            // throwing on the cast below.
            if (value == null) return null;

            // Direct cast: any non-null value that is not a DisplayOutputPort throws
            // InvalidCastException here.
            var displayOutputPort = (DisplayOutputPort)value;
            switch (displayOutputPort)
            {
                case DisplayOutputPort.None:
                    return NoneText;

                case DisplayOutputPort.Hdmi:
                    return HdmiText;

                case DisplayOutputPort.Vga:
                    return VgaText;

                case DisplayOutputPort.Both:
                    return BothText;

                // Values outside the four named members fall back to the None text, so they
                // round-trip back as None.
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

            string text = value as string;

            if (text == HdmiText)
            {
                return DisplayOutputPort.Hdmi;
            }
            else if (text == VgaText)
            {
                return DisplayOutputPort.Vga;
            }
            else if (text == BothText)
            {
                return DisplayOutputPort.Both;
            }
            // Text that matches none of the three strings, including the None text and non-string
            // values, maps to None.
            return DisplayOutputPort.None;
        }

        #region Private Fields

        /// <summary>
        /// Strings are loaded once per type, so a culture change after first use is not reflected
        /// until restart.
        /// </summary>
        private static readonly string NoneText = StringProvider.LoadString("DisplayOutputPort_None");
        private static readonly string HdmiText = StringProvider.LoadString("DisplayOutputPort_Hdmi");
        private static readonly string VgaText = StringProvider.LoadString("DisplayOutputPort_Vga");
        private static readonly string BothText = StringProvider.LoadString("DisplayOutputPort_Both");
        #endregion Private Fields
    }
}
