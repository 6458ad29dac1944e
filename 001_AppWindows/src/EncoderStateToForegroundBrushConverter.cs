/*
 * Maps each EncoderState to a key among the encoder foreground-brush resource names and returns
 * what TryFindResource finds, mirroring the background-brush converter. Binding back is rejected
 * with NotSupportedException.
 */
using Garvevik.Types;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppWindows
{
    public class EncoderStateToForegroundBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Application.Current is read on every call, so each lookup searches the application
            // resources as they are at that moment, and a resource replaced later is seen by the
            // next conversion.
            var app = Application.Current;

            if (value is EncoderState)
            {
                switch ((EncoderState)value)
                {
                    case EncoderState.Initializing:
                        return app.TryFindResource("OEM.EncoderSettings.State.Initializing.ForegroundBrush.Key");

                    case EncoderState.Ready:
                        return app.TryFindResource("OEM.EncoderSettings.State.Ready.ForegroundBrush.Key");

                    case EncoderState.AwaitingConnection:
                        return app.TryFindResource("OEM.EncoderSettings.State.AwaitingConnection.ForegroundBrush.Key");

                    case EncoderState.Encoding:
                        return app.TryFindResource("OEM.EncoderSettings.State.Encoding.ForegroundBrush.Key");

                    case EncoderState.Recording:
                        return app.TryFindResource("OEM.EncoderSettings.State.Recording.ForegroundBrush.Key");
                }
            }

            // Null, a value of another type, and any EncoderState member without a case all land
            // here.
            return app.TryFindResource("OEM.EncoderSettings.State.Default.ForegroundBrush.Key");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
