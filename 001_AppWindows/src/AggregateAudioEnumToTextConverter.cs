/*
 * Turns an AudioOutputSource value into a localized label by mapping each known member to a
 * resource key and loading that key through StringProvider. Only Convert does any work.
 * ConvertBack returns null, so bindings that use this converter work in one direction only.
 */
using System;
using System.Windows.Data;
using AppCommon;
using Extio3.Types;

namespace AppWindows
{
    /// <summary>
    /// Converters an enum for aggregate audio types (e.g. DigitalFromTx2) to a nice text to display to the user
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    [ValueConversion(typeof(AudioOutputSource), typeof(string))]
    internal class AggregateAudioEnumToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source, such as an unset binding, yields null rather than a label.
            if (value == null)
            {
                return null;
            }

            // The unboxing cast needs a boxed AudioOutputSource; a non-null value of any other
            // type throws InvalidCastException here.
            var typeValue = (AudioOutputSource)value;
            switch (typeValue)
            {
                case AudioOutputSource.None:
                    return StringProvider.LoadString("AggregationSettings_Audio_None");
                // Tx numbers map one-to-one onto Monitor numbers in the resource keys, so
                // DigitalFromTx3 loads the key ending in DigitalFromMonitor3.
                case AudioOutputSource.DigitalFromTx1:
                    return StringProvider.LoadString("AggregationSettings_Audio_DigitalFromMonitor1");
                case AudioOutputSource.DigitalFromTx2:
                    return StringProvider.LoadString("AggregationSettings_Audio_DigitalFromMonitor2");
                case AudioOutputSource.DigitalFromTx3:
                    return StringProvider.LoadString("AggregationSettings_Audio_DigitalFromMonitor3");
                case AudioOutputSource.DigitalFromTx4:
                    return StringProvider.LoadString("AggregationSettings_Audio_DigitalFromMonitor4");
                case AudioOutputSource.LineInFromTx1:
                    return StringProvider.LoadString("AggregationSettings_Audio_LineInFromTxOnMonitor1");
                case AudioOutputSource.LineInFromTx2:
                    return StringProvider.LoadString("AggregationSettings_Audio_LineInFromTxOnMonitor2");
                case AudioOutputSource.LineInFromTx3:
                    return StringProvider.LoadString("AggregationSettings_Audio_LineInFromTxOnMonitor3");
                case AudioOutputSource.LineInFromTx4:
                    return StringProvider.LoadString("AggregationSettings_Audio_LineInFromTxOnMonitor4");
                case AudioOutputSource.AudioFromAudioTransmitter:
                    return StringProvider.LoadString("AggregationSettings_Audio_LineInFromTx");
                case AudioOutputSource.RegionSelectionFromToggleSelection:
                    return StringProvider.LoadString("AggregationSettings_Audio_RegionSelectionDigital");
                case AudioOutputSource.RegionSelectionFromToggleSelectionAnalog:
                    return StringProvider.LoadString("AggregationSettings_Audio_RegionSelectionAnalog");
            }

            // A member not listed above falls through and is returned as the enum value itself,
            // not as a string, which leaves the formatting to the binding.
            return typeValue;
        }

        /// <summary>
        /// Mapping a label back to the enum is not supported; null is returned for any input.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
