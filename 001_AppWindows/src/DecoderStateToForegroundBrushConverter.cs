/*
 * Maps a DecoderState value to a foreground brush for WPF bindings by looking up a resource key
 * per state in the application's resources. Anything else falls back to a default key. Conversion
 * is one-way: ConvertBack throws.
 */
using Garvevik.Types;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppWindows
{
    public class DecoderStateToForegroundBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TryFindResource returns null instead of throwing when a key is absent, so a missing
            // brush leaves the bound property null rather than failing the binding.
            var app = Application.Current;

            if (value is DecoderState)
            {
                switch ((DecoderState)value)
                {
                    case DecoderState.Ready:
                        return app.TryFindResource("OEM.DecoderSettings.State.Ready.ForegroundBrush.Key");

                    case DecoderState.Decoding:
                        return app.TryFindResource("OEM.DecoderSettings.State.Decoding.ForegroundBrush.Key");

                    case DecoderState.AttemptingConnect:
                        return app.TryFindResource("OEM.DecoderSettings.State.AttemptingConnect.ForegroundBrush.Key");

                    case DecoderState.Connecting:
                        return app.TryFindResource("OEM.DecoderSettings.State.Connecting.ForegroundBrush.Key");

                    case DecoderState.Initializing:
                        return app.TryFindResource("OEM.DecoderSettings.State.Initializing.ForegroundBrush.Key");

                    case DecoderState.LocalDecoding:
                        return app.TryFindResource("OEM.DecoderSettings.State.LocalDecoding.ForegroundBrush.Key");
                }
            }

            // Reached for null, for values that are not a DecoderState, and for any enum member
            // without a case above.
            return app.TryFindResource("OEM.DecoderSettings.State.Default.ForegroundBrush.Key");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
