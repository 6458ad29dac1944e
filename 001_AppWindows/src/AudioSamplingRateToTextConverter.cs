/*
 * Two-way WPF converter between AudioSamplingRate values and display text. The three texts are
 * loaded once through StringProvider into static fields, and ConvertBack matches against them.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AppCommon;
using Garvevik.Types;

namespace AppWindows
{
    [ValueConversion(typeof(AudioSamplingRate), typeof(string))]
    internal class AudioSamplingRateToTextConverter : IValueConverter
    {
        private static readonly string Sampling32kHzText = StringProvider.LoadString("AudioSamplingRate_At32000Hz");
        private static readonly string Sampling44kHzText = StringProvider.LoadString("AudioSamplingRate_At44100Hz");
        private static readonly string Sampling48kHzText = StringProvider.LoadString("AudioSamplingRate_At48000Hz");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Enum values without a case fall through to the 32000 Hz text, and a non-null value
            // of another type throws on the cast.
            switch ((AudioSamplingRate)value)
            {
                case AudioSamplingRate.AudioSamplingRateAt48000Hz:
                    return Sampling48kHzText;

                case AudioSamplingRate.AudioSamplingRateAt44100Hz:
                    return Sampling44kHzText;

                case AudioSamplingRate.AudioSamplingRateAt32000Hz:
                default:
                    return Sampling32kHzText;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Anything not equal to the 44.1 kHz or 48 kHz text, including the 32 kHz text and
            // non-string values, returns 32000 Hz.
            string stringValue = value as string;
            if (stringValue == Sampling44kHzText)
            {
                return AudioSamplingRate.AudioSamplingRateAt44100Hz;
            }
            else if (stringValue == Sampling48kHzText)
            {
                return AudioSamplingRate.AudioSamplingRateAt48000Hz;
            }
            else
            {
                return AudioSamplingRate.AudioSamplingRateAt32000Hz;
            }
        }
    }
}
