/*
 * Two-way WPF converter between AudioBitrate values and display text loaded through
 * StringProvider. The four texts are read into static fields once, when the type is first used.
 * ConvertBack compares incoming text against those same strings, so both directions share one
 * table.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AppCommon;
using Garvevik.Types;

namespace AppWindows
{
    [ValueConversion(typeof(AudioBitrate), typeof(string))]
    internal class AudioBitRateToTextConverter : IValueConverter
    {
        private static readonly string BitRate96Text = StringProvider.LoadString("AudioBitrate_At96K");
        private static readonly string BitRate128Text = StringProvider.LoadString("AudioBitrate_At128K");
        private static readonly string BitRate192Text = StringProvider.LoadString("AudioBitrate_At192K");
        private static readonly string BitRate256Text = StringProvider.LoadString("AudioBitrate_At256K");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Casts directly, so a non-null value that is not an AudioBitrate throws
            // InvalidCastException. Any value without its own case falls through to the 96K text.
            switch ((AudioBitrate)value)
            {
                case AudioBitrate.AudioBitrateAt192K:
                    return BitRate192Text;

                case AudioBitrate.AudioBitrateAt256K:
                    return BitRate256Text;

                case AudioBitrate.AudioBitrateAt128K:
                    return BitRate128Text;

                case AudioBitrate.AudioBitrateAt96K:
                default:
                    return BitRate96Text;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Text that matches none of the known strings, including a non-string value, which
            // becomes null here, maps back to 96K. This mirrors the default in Convert.
            string stringValue = value as string;
            if (stringValue == BitRate128Text)
            {
                return AudioBitrate.AudioBitrateAt128K;
            }
            else if (stringValue == BitRate192Text)
            {
                return AudioBitrate.AudioBitrateAt192K;
            }
            else if (stringValue == BitRate256Text)
            {
                return AudioBitrate.AudioBitrateAt256K;
            }
            else
            {
                return AudioBitrate.AudioBitrateAt96K;
            }
        }
    }
}
