/*
 * Colors a decoder status indicator by turning each DecoderState into a SolidColorBrush built from
 * a literal color string, with no resource lookup. Each call creates a new BrushConverter and a
 * new brush, and ConvertBack throws, so the binding is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Maevex.Types;

namespace AppWindows
{
    public class DecoderStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DecoderState)
            {
                var state = (DecoderState)value;
                switch (state)
                {
                    case DecoderState.NoOutputDisplay:
                        // BrushConverter parses the string either as a named color or as #AARRGGBB
                        // hex, and the cast to SolidColorBrush holds for both forms.
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC1A300");

                    case DecoderState.StreamUpActiveSourcePresent:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("Green");

                    case DecoderState.HdmiDisplayHotPlugDetected:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00A800");
                        
                    case DecoderState.TxDisplayOnNoStream:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00C000");

                    case DecoderState.WaitingForEdidSink:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00D000");

                    case DecoderState.HdmiDisplayNoHotPlug:
                        // Uses the same color string as HdmiDisplayHotPlugDetected, so these two
                        // states look identical.
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00A800");
                }
            }

            // Null, values of other types, and unlisted DecoderState values all end here.
            return (SolidColorBrush)new BrushConverter().ConvertFrom("Black");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }
}
