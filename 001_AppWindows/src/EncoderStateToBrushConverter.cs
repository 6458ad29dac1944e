/*
 * Chooses a background brush for an EncoderState by looking up a resource key per state in the
 * application resources. Null, input that is not an EncoderState, and unlisted states use a
 * default key. Only one-way binding is supported; ConvertBack throws NotSupportedException.
 */
using Garvevik.Types;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppWindows
{
    public class EncoderStateToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TryFindResource yields null when a key is missing from the resource tree, so the
            // bound property receives null rather than an exception.
            var app = Application.Current;

            if (value is EncoderState)
            {
                switch ((EncoderState)value)
                {
                    case EncoderState.Initializing:
                        return app.TryFindResource("OEM.EncoderSettings.State.Initializing.BackgroundBrush.Key");

                    case EncoderState.Ready:
                        return app.TryFindResource("OEM.EncoderSettings.State.Ready.BackgroundBrush.Key");

                    case EncoderState.AwaitingConnection:
                        return app.TryFindResource("OEM.EncoderSettings.State.AwaitingConnection.BackgroundBrush.Key");

                    case EncoderState.Encoding:
                        return app.TryFindResource("OEM.EncoderSettings.State.Encoding.BackgroundBrush.Key");

                    case EncoderState.Recording:
                        return app.TryFindResource("OEM.EncoderSettings.State.Recording.BackgroundBrush.Key");
                }
            }

            // This key follows the same naming pattern as the per-state keys, so resources must
            // define it too for the fallback to show a brush.
            return app.TryFindResource("OEM.EncoderSettings.State.Default.BackgroundBrush.Key");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
