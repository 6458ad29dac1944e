/*
 * Formats a display-output region as text, either through a localized format string or, when the
 * parameter is "UseShortForm", as a compact label. ConvertBack gives null.
 */
using AppCommon;
using Extio3.Types;
using System;
using System.Globalization;
using System.Windows.Data;

namespace AppWindows {
    [ValueConversion(typeof(RxRegionSelection), typeof(string))]
    internal class DisplayRegionToTextConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null gives null. Any other non-RxRegionSelection value makes the cast below throw.
            if (value == null)
                return null;

            var region = (RxRegionSelection) value;
            if (region == RxRegionSelection.None)
                return string.Empty;

            if (parameter is string format && format == "UseShortForm") {
                // Short form example: a display output whose index is 0 and a RegionId of 0 give
                // "1" followed by AlphabetBase.FromInt(1). Both numbers are shifted by one.
                return string.Format(format: $"{RxDisplayOutputIdHelper.ToIndex(region.DisplayOutputId) + 1}{AppAndDevice.AlphabetBase.FromInt(region.RegionId + 1)}");
            }
            // The localized format receives the same two values as the short form, as arguments 0
            // and 1.
            return string.Format(format: StringProvider.LoadString(key: "DisplayRegionAudioSourceFormat"), arg0: RxDisplayOutputIdHelper.ToIndex(region.DisplayOutputId) + 1, arg1: AppAndDevice.AlphabetBase.FromInt(region.RegionId + 1));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // One-way in practice: writing back always yields null.
            return null;
        }
    }
}
