/*
 * Colors an encoder signal indicator by turning each EncoderState into a SolidColorBrush parsed
 * from a literal color string. The black default and the throwing ConvertBack work as in the
 * decoder converter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Maevex.Types;

namespace AppWindows
{
    public class EncoderStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is EncoderState)
            {
                var state = (EncoderState)value;
                switch (state)
                {
                    case EncoderState.NoSignal:
                        return (SolidColorBrush) new BrushConverter().ConvertFrom("#FFC1A300");

                    case EncoderState.SignalOverscan:
                        return (SolidColorBrush) new BrushConverter().ConvertFrom("Green");

                    case EncoderState.SignalLocked:
                        return (SolidColorBrush) new BrushConverter().ConvertFrom("#FF00A800");

                    case EncoderState.SignalUnlocked:
                        // SignalUnlocked and SignalReduction share one color string, so the two
                        // states cannot be told apart by color alone.
                        return (SolidColorBrush) new BrushConverter().ConvertFrom("#FF00D000");

                    case EncoderState.SignalReduction:
                        return (SolidColorBrush) new BrushConverter().ConvertFrom("#FF00D000");
                }
            }

            // A boxed value of another enum type, or null, fails the type check and gets black,
            // and so does any EncoderState value outside the five cases.
            return (SolidColorBrush)new BrushConverter().ConvertFrom("Black");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }
}
