/*
 * Represents the Cycle local-preview choice as a port that can be listed beside real capture ports
 * through IIOPortInfo. It always reports a signal, full audio compatibility and an enabled state;
 * only PortName can change.
 */
using QUALETRO.Types;
using System;

namespace AppCommon.ViewModels
{
	public class Sv2CycleViewModel : ObservableObject, IIOPortInfo
	{
		private static readonly Sv2CycleViewModel instance = new Sv2CycleViewModel();
		private string portName = StringProvider.GetEnumText( EncoderLocalPreview.Mode.Cycle );

		public static Sv2CycleViewModel Instance
		{
			get
			{
				return instance;
			}
		}

		public String PortName
		{
			get
			{
				return portName;
			}

			set
			{
				if( portName != value )
				{
					portName = value;
					SignalPropertyChanged( "PortName" );
				}
			}
		}

		public bool IsSignalPresent
		{
			get
			{
				return true;
			}
			// Writes are ignored, so the port always reads as having a signal.
			set
			{
			}
		}

		public int PortIndex
		{
			get
			{
				// A fixed index, not tied to any capture module.
				return 6;
			}
		}

		public bool IsAudioFrequencyFullyCompatible
		{
			get
			{
				return true;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return true;
			}
		}
	}
}
