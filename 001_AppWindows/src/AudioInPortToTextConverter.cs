/*
 * Two-way WPF converter between AudioInPort values and display text. The text is loaded once
 * through StringProvider into static fields, and ConvertBack compares against those same strings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AppCommon;
using Garvevik.Types;

namespace AppWindows
{
    [ValueConversion(typeof(AudioInPort), typeof(string))]
    internal class AudioInPortToTextConverter : IValueConverter
    {
        private static readonly string HdmiText = StringProvider.LoadString("AudioInPort_Hdmi");
        private static readonly string AnalogText = StringProvider.LoadString("AudioInPort_Analog");
        private static readonly string NoneText = StringProvider.LoadString("AudioInPort_None");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A non-null value of another type throws on the cast, and enum values without a case
            // show the HDMI text.
            switch ((AudioInPort)value)
            {
                case AudioInPort.AudioInputNone:
                    return NoneText;

                case AudioInPort.AudioInputStereo:
                    return AnalogText;

                case AudioInPort.AudioInputHdmi:
                default:
                    return HdmiText;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Unrecognized text, or a value that is not a string, maps back to AudioInputHdmi, the
            // same fallback Convert uses.
            string stringValue = value as string;
            if (stringValue == AnalogText)
            {
                return AudioInPort.AudioInputStereo;
            }
            else if (stringValue == NoneText)
            {
                return AudioInPort.AudioInputNone;
            }
            else
            {
                return AudioInPort.AudioInputHdmi;
            }
        }
    }
}
