/*
 * Converts an audio channel count to display text, and back. Counts 1 to 8 use localized strings
 * loaded once. Other counts use plain digits, and ConvertBack reverses both forms.
 */
using AppCommon;
using System;
using System.Globalization;
using System.Windows.Data;

namespace AppWindows {
    [ValueConversion(typeof(int), typeof(string))]
    class AudioChannelCountToTextConverter : IValueConverter {
        /// <summary>
        /// The static fields are loaded once, when the class is first used, so a language change
        /// after that is not picked up.
        /// </summary>
        static readonly string ChannelCount1Text = StringProvider.LoadString("ChannelCount_1");
        static readonly string ChannelCount2Text = StringProvider.LoadString("ChannelCount_2");
        static readonly string ChannelCount3Text = StringProvider.LoadString("ChannelCount_3");
        static readonly string ChannelCount4Text = StringProvider.LoadString("ChannelCount_4");
        static readonly string ChannelCount5Text = StringProvider.LoadString("ChannelCount_5");
        static readonly string ChannelCount6Text = StringProvider.LoadString("ChannelCount_6");
        static readonly string ChannelCount7Text = StringProvider.LoadString("ChannelCount_7");
        static readonly string ChannelCount8Text = StringProvider.LoadString("ChannelCount_8");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            int channelCount;

            // Any non-int value, including a boxed long or a numeric string, gives null.
            if (value is int)
                channelCount = (int)value;
            else
                return null;

            switch (channelCount) {
            case 1: return ChannelCount1Text;
            case 2: return ChannelCount2Text;
            case 3: return ChannelCount3Text;
            case 4: return ChannelCount4Text;
            case 5: return ChannelCount5Text;
            case 6: return ChannelCount6Text;
            case 7: return ChannelCount7Text;
            case 8: return ChannelCount8Text;

            // Counts outside 1 to 8, such as 0 or 12, are shown as their number. ToString uses the
            // current thread culture, not the culture argument.
            default: return channelCount.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Only strings convert back; anything else gives null.
            if (!(value is string))
                return null;

            string text = (string)value;
            // Matches are exact and case-sensitive, and are tested in count order. If two
            // localized strings were identical, the lower count would win.
            if (text == ChannelCount1Text) return 1;
            if (text == ChannelCount2Text) return 2;
            if (text == ChannelCount3Text) return 3;
            if (text == ChannelCount4Text) return 4;
            if (text == ChannelCount5Text) return 5;
            if (text == ChannelCount6Text) return 6;
            if (text == ChannelCount7Text) return 7;
            if (text == ChannelCount8Text) return 8;

            int channelCount;
            // The TryParse result is ignored. For example, "12" converts back to 12, but "abc" or
            // an empty string becomes 0.
            int.TryParse(text, out channelCount);

            return channelCount;
        }
    }
}
