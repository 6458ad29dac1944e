/*
 * Translates DecoderState values to localized display text and back for WPF bindings. Each state's
 * text is loaded once per converter instance as its fields initialize. ConvertBack matches
 * incoming strings against those same cached texts, so both directions agree as long as the loaded
 * strings differ from one another.
 */
using AppCommon;
using Garvevik.Types;
using System;
using System.Globalization;
using System.Windows.Data;

namespace AppWindows
{
	[ValueConversion( typeof(DecoderState), typeof(string ) )]
    public class DecoderStateToTextConverter : IValueConverter
    {
		/// <summary>
		/// Initializing has no case of its own in Convert; it comes out through the default branch,
		/// as does any state not listed there.
		/// </summary>
		private readonly string decoderStateInitializingText = StringProvider.LoadString("DeviceStateInitializing");
		private readonly string decoderStateReadyText = StringProvider.LoadString("DeviceStateReady");
		private readonly string decoderStateTryConnectingText = StringProvider.LoadString("DeviceStateTryConnecting");
		private readonly string decoderStateConnectingText = StringProvider.LoadString("DeviceStateConnecting");
		private readonly string decoderStateDecodingText = StringProvider.LoadString("DeviceStateDecoding");		
		private readonly string decoderStateLocalDecodingText = StringProvider.LoadString("DeviceStateLocalDecoding");		

		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if (value == null)
            {
                return null;
            }

            // A non-null value that is not a DecoderState makes this unboxing cast throw
            // InvalidCastException.
            switch ((DecoderState)value)
            {
                case DecoderState.Ready:
                    return decoderStateReadyText;
                case DecoderState.AttemptingConnect:
                    return decoderStateTryConnectingText;
                case DecoderState.Connecting:
                    return decoderStateConnectingText;                    
                case DecoderState.Decoding:
                    return decoderStateDecodingText;
                case DecoderState.LocalDecoding:
                    return decoderStateLocalDecodingText;
                default:
                    return decoderStateInitializingText;
            }
        }

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			if (null == value)
			{
				return null;
			}

			var strVal = value as string;

			// Checks run in field order, so if two keys loaded identical text the earlier state
			// wins; for example, a string equal to both the Initializing and the Ready text
			// returns Initializing.
			if (strVal.Equals(decoderStateInitializingText))
			{
				return DecoderState.Initializing;
			}
			else if (strVal.Equals(decoderStateReadyText))
			{
				return DecoderState.Ready;
			}
			else if (strVal.Equals(decoderStateTryConnectingText))
			{
				return DecoderState.AttemptingConnect;
			}
			else if (strVal.Equals(decoderStateConnectingText))
			{
				return DecoderState.Connecting;
			}
			else if (strVal.Equals(decoderStateDecodingText))
			{
				return DecoderState.Decoding;
			}
			else if (strVal.Equals(decoderStateLocalDecodingText))
			{
				return DecoderState.LocalDecoding;
			}


			// default...
			return DecoderState.Initializing;
		}
	}
}
