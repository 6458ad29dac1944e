/*
 * Converts EncoderState values to localized status text, and parses that text back to a state, for
 * WPF bindings. The five strings are loaded through StringProvider when an instance is created.
 * Both directions compare against these cached values.
 */
using AppCommon;
using Garvevik.Types;
using System;
using System.Globalization;
using System.Windows.Data;

namespace AppWindows
{
	[ValueConversion( typeof(EncoderState), typeof(string ) )]
    public class EncoderStateToTextConverter : IValueConverter
    {
		/// <summary>
		/// The Initializing and Ready keys are the same ones the decoder text converter loads, so
		/// both converters show the same wording for those states.
		/// </summary>
		private readonly string encoderStateInitializingText = StringProvider.LoadString("DeviceStateInitializing");
		private readonly string encoderStateReadyText = StringProvider.LoadString("DeviceStateReady");
		private readonly string encoderStateAwaitingConnectionText = StringProvider.LoadString("DeviceStateAwaitingConnection");
		private readonly string encoderStateEncodingText = StringProvider.LoadString("DeviceStateEncoding");
		private readonly string encoderStateRecordingText = StringProvider.LoadString("DeviceStateRecording");		
		
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture )
        {
            if (value == null)
            {
                return null;
            }

            // The unboxing cast throws for a non-null value of any other type; Initializing and
            // any unlisted member fall through to the return below.
            switch ((EncoderState)value)
            {
                case EncoderState.Ready:
                    return encoderStateReadyText; 
                case EncoderState.AwaitingConnection:
                    return encoderStateAwaitingConnectionText;
                case EncoderState.Encoding:
                    return encoderStateEncodingText;
                case EncoderState.Recording:
                    return encoderStateRecordingText;              
            }

            return encoderStateInitializingText;
        }

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			if( null == value )
			{
				return null;
			}

			var strVal = value as string;

			// string.Equals compares ordinally and with case, so text that differs only in case
			// falls through to the Initializing default.
			if( strVal.Equals( encoderStateInitializingText ) )
			{
				return EncoderState.Initializing;
			}
			else if( strVal.Equals( encoderStateReadyText ) )
			{
				return EncoderState.Ready;
			}
			else if (strVal.Equals(encoderStateAwaitingConnectionText))
			{
				return EncoderState.AwaitingConnection;
			}
			else if( strVal.Equals( encoderStateEncodingText ) )
			{
				return EncoderState.Encoding;
			}
			else if( strVal.Equals( encoderStateRecordingText ) )
			{
				return EncoderState.Recording;
			}

			return EncoderState.Initializing;
		}
	}
}
