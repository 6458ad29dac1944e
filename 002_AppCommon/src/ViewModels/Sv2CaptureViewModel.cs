/*
 * Wraps one HDMI capture input, its video capture module and optional audio capture module, as a
 * bindable view model. Setters write straight into the modules' Settings objects, raise a change
 * notification, and then recompute dirty and invalid state against reference copies.
 * UpdateInformation pushes live device status, such as the video mode and audio parameters, into
 * observable properties. UpdateHasInvalidSettings then derives an InvalidProperty flag set from
 * the current mode, the pixel format and the pipeline's audio processors, and finishes by
 * recomputing warnings. Connector names live in a shared ConnectorIdentifiers object, with the
 * field chosen by the module's zero-based port index, and PortName is the display value with a
 * default fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
	public class Sv2CaptureViewModel : Sv2ModuleViewModelBase, IIOPortInfo
	{
		/// <summary>
		/// Option lists shared by every instance; the Available properties return these same list
		/// objects each time.
		/// </summary>
		private static readonly List<PixelFormat> StaticAvailablePixelFormats = new List<PixelFormat>
		{
			PixelFormat.RGB8,
			PixelFormat.YCbCr420_8,
			PixelFormat.YCbCr422_8,
		};

		private static readonly List<ActionButtonID> StaticAvailableActionButtons = new List<ActionButtonID>
		{
			ActionButtonID.None,
			ActionButtonID.Action1,
			ActionButtonID.Action2,
			ActionButtonID.Action3,
			ActionButtonID.Action4,
			ActionButtonID.Action5,
			ActionButtonID.Action6,
		};

		private static readonly List<AudioSamplingFormat> StaticAvailableDigitalAudioFormats = new List<AudioSamplingFormat>
		{
			AudioSamplingFormat.HDMI_44000,
			AudioSamplingFormat.HDMI_48000,
		};

		/// <summary>
		/// Bit flags, so both problems can be reported together. For example, a 3840x2160 60 fps
		/// input in YCbCr422_8, feeding a fail-safe processor while fail-safe audio is off, gives
		/// 0x3.
		/// </summary>
		[Flags]
		public enum InvalidProperty
		{
			None = 0,
			PixelFormat_Invalid = 0x1,
			FailSafeAudioNotCompatible = 0x2,
		}

		private VideoCapture videoCaptureModule;
		private VideoMode videoMode;
		private ConnectorIdentifiers connectorIdentifiers;
		private AudioCapture audioCaptureModule;
		/// <summary>
		/// Reference copies describe the state last known on the device; UpdateAreSettingsDirty
		/// compares the live modules and identifiers against them.
		/// </summary>
		private AudioCapture referenceAudioCaptureModule;
		private ConnectorIdentifiers referenceConnectorIdentifiers;
		/// <summary>
		/// Derived in the VideoMode setter; left unchanged when VideoMode becomes null.
		/// </summary>
		private double frameRateNumber;
		private string scanTypeLetter = "p";
		private bool isAudioPresent;
		private bool isAudioCompatible;
		private double audioSamplingRate;
		private int audioSampleSize;
		private bool audioIsPCM;
		private int audioChannelCount;
		private String portName;
		private String fixedName;
		private bool isSignalPresent;
		private bool isAudioFrequencyFullyCompatible;
		/// <summary>
		/// Set only in the constructor; when true, UpdateWarningInfo never raises audio warnings.
		/// </summary>
		private bool audioCurrentlyDisabledOnDevice;
		private InvalidProperty invalidProperties;
		/// <summary>
		/// Set only in the constructor; decides whether YCbCr420_8 is accepted for UHD input above
		/// 30.5 frames per second.
		/// </summary>
		private bool is4K60_422Supported;

		/// <summary>
		/// The audio module and its reference may be null, and the audio setters check for that
		/// before writing; the video capture module is used without a check.
		/// </summary>
		public Sv2CaptureViewModel(VideoCapture captureModule, VideoCapture referenceCaptureModule, Pipeline pipeline, ConnectorIdentifiers connectorIdentifiers, ConnectorIdentifiers referenceConnectorIdentifiers, AudioCapture audioCaptureModule, AudioCapture referenceAudioCaptureModule, DateTime currentDeviceTime, bool audioCurrentlyDisabledOnDevice, bool is4K60_422Supported)
			: base(captureModule, referenceCaptureModule, pipeline, currentDeviceTime)
		{
			this.videoCaptureModule = captureModule;
			this.connectorIdentifiers = connectorIdentifiers;
			this.referenceConnectorIdentifiers = referenceConnectorIdentifiers;
			this.audioCaptureModule = audioCaptureModule;
			this.referenceAudioCaptureModule = referenceAudioCaptureModule;
			// PortIndex is one-based for display, while videoCaptureModule.PortIndex stays
			// zero-based and drives the switches below. For example, module port 2 gives PortIndex
			// 3 and FixedName "HDMI 3".
			this.PortIndex = captureModule.PortIndex + 1;

			this.audioCurrentlyDisabledOnDevice = audioCurrentlyDisabledOnDevice;
			this.is4K60_422Supported = is4K60_422Supported;

			this.UpdateHasInvalidSettings();
			// Needs PortIndex already assigned, because the default display name is formatted with
			// it.
			this.UpdateEffectiveHDMIInputName();

			// Only PortIndex 1 to 4 gets a FixedName; any other value leaves it null.
			switch( this.PortIndex )
			{
				case 1:
					FixedName = "HDMI 1";
					break;
				case 2:
					FixedName = "HDMI 2";
					break;
				case 3:
					FixedName = "HDMI 3";
					break;
				case 4:
					FixedName = "HDMI 4";
					break;
			}
		}

		public List<PixelFormat> AvailablePixelFormats
		{
			get { return StaticAvailablePixelFormats; }
		}

		public List<ActionButtonID> AvailableActionButtons
		{
			get { return StaticAvailableActionButtons; }
		}

		public List<AudioSamplingFormat> AvailableDigitalAudioFormats
		{
			get { return StaticAvailableDigitalAudioFormats; }
		}

		public int PortIndex { get; private set; }

		public bool IsSignalPresent
		{
			get
			{
				return isSignalPresent;
			}

			set
			{
				if( value != isSignalPresent )
				{
					isSignalPresent = value;
					SignalPropertyChanged( "IsSignalPresent" );
				}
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

		public String FixedName
		{
			get
			{
				return fixedName;
			}

			set
			{
				if ( fixedName != value )
				{
					fixedName = value;
					SignalPropertyChanged( "FixedName" );
				}
			}
		}

		public UserAction UserAction
		{
			get
			{
				return videoCaptureModule.Settings.UserAction;
			}

			set
			{
				// The audio module, when present, receives the same value, so video and audio are
				// enabled or disabled together. IsEnabled is derived from this value, which is why
				// it gets its own notification.
				if( videoCaptureModule.Settings.UserAction != value )
				{
					videoCaptureModule.Settings.UserAction = value;
					if( audioCaptureModule != null )
					{
						audioCaptureModule.Settings.UserAction = value;
					}
					SignalPropertyChanged( "UserAction" );
					UpdateAreSettingsDirty();
					SignalPropertyChanged( "IsEnabled" );
					UpdateHasInvalidSettings();
				}
			}
		}

		public bool IsEnabled
		{
			get
			{
				// True only for PreferEnabled; every other UserAction counts as disabled.
				return this.UserAction == UserAction.PreferEnabled;
			}
		}

		public ActionButtonID ActionButton
		{
			get
			{
				return videoCaptureModule.Settings.ActionButtonID;
			}

			set
			{
				if( videoCaptureModule.Settings.ActionButtonID != value )
				{
					// Mirrored to the audio module in the same way as UserAction.
					videoCaptureModule.Settings.ActionButtonID = value;

					if( audioCaptureModule != null )
					{
						audioCaptureModule.Settings.ActionButtonID = value;
					}

					SignalPropertyChanged( "ActionButton" );
					this.UpdateAreSettingsDirty();
					this.UpdateHasInvalidSettings();
				}
			}
		}

		public PixelFormat PixelFormat
		{
			get
			{
				return videoCaptureModule.Settings.PixelFormat;
			}

			set
			{
				if( videoCaptureModule.Settings.PixelFormat != value )
				{
					videoCaptureModule.Settings.PixelFormat = value;
					SignalPropertyChanged( "PixelFormat" );
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public bool DisableEDIDPassThrough
		{
			get
			{
				return videoCaptureModule.Settings.DisableEDIDPassThrough;
			}

			set
			{
				if( videoCaptureModule.Settings.DisableEDIDPassThrough != value )
				{
					videoCaptureModule.Settings.DisableEDIDPassThrough = value;

					// Finds the first VideoCapture in the pipeline with the same zero-based port
					// index and copies the flag to it. The ?? -1 makes modules that are not
					// VideoCapture never match. If nothing matches, only the wrapped module
					// changes.
					var dropCapModule = this.Pipeline.Modules.FirstOrDefault(m => ((m as VideoCapture)?.PortIndex ?? -1) == this.videoCaptureModule.PortIndex) as VideoCapture;
					if( dropCapModule != null )
					{
						dropCapModule.Settings.DisableEDIDPassThrough = value;
					}

					this.SignalPropertyChanged( "DisableEDIDPassThrough" );
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public string HDMIInputName
		{
			get
			{
				// Maps the zero-based module port index to one of the four connector name fields;
				// any index other than 0, 1 or 2 falls through to InputHDMI4.
				switch( videoCaptureModule.PortIndex )
				{
					case 0:
						return connectorIdentifiers.InputHDMI1;

					case 1:
						return connectorIdentifiers.InputHDMI2;

					case 2:
						return connectorIdentifiers.InputHDMI3;

					default:
					case 3:
						return connectorIdentifiers.InputHDMI4;
				}
			}
			set
			{
				// Only a real change triggers the notification and the dirty, invalid and
				// display-name updates.
				var changed = false;

				switch( videoCaptureModule.PortIndex )
				{
					case 0:
						if( connectorIdentifiers.InputHDMI1 != value )
						{
							connectorIdentifiers.InputHDMI1 = value;
							changed = true;
						}
						break;

					case 1:
						if( connectorIdentifiers.InputHDMI2 != value )
						{
							connectorIdentifiers.InputHDMI2 = value;
							changed = true;
						}
						break;

					case 2:
						if( connectorIdentifiers.InputHDMI3 != value )
						{
							connectorIdentifiers.InputHDMI3 = value;
							changed = true;
						}
						break;

					default:
					case 3:
						if( connectorIdentifiers.InputHDMI4 != value )
						{
							connectorIdentifiers.InputHDMI4 = value;
							changed = true;
						}
						break;
				}

				if( changed )
				{
					SignalPropertyChanged( "HDMIInputName" );
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
					// Refreshes PortName, which falls back to a default format when the new name
					// is blank.
					UpdateEffectiveHDMIInputName();
				}
			}
		}

		public VideoMode VideoMode
		{
			get { return videoMode; }
			set
			{
				if( videoMode != value )
				{
					videoMode = value;
					// A null mode keeps the previous FrameRateNumber and ScanTypeLetter.
					// Otherwise, a frame rate of 60000/1001, for example, gives about 59.94.
					if( videoMode != null )
					{
						FrameRateNumber = (double)videoMode.FrameRate.Numerator / (double)videoMode.FrameRate.Denominator;
						ScanTypeLetter = videoMode.IsInterlaced ? "i" : "p";
					}
					// Validity depends on the mode's size and frame rate, so it is recomputed on
					// every mode change.
					UpdateHasInvalidSettings();
					SignalPropertyChanged( "VideoMode" );
				}
			}
		}

		public double FrameRateNumber
		{
			get { return frameRateNumber; }
			set
			{
				if( frameRateNumber != value )
				{
					frameRateNumber = value;
					SignalPropertyChanged( "FrameRateNumber" );
				}
			}
		}

		public String ScanTypeLetter
		{
			get
			{
				return scanTypeLetter;
			}

			set
			{
				if( scanTypeLetter != value )
				{
					scanTypeLetter = value;
					SignalPropertyChanged( "ScanTypeLetter" );
				}
			}
		}

		public bool IsAudioPresent
		{
			get { return isAudioPresent; }
			set
			{
				if( isAudioPresent != value )
				{
					isAudioPresent = value;
					SignalPropertyChanged( "IsAudioPresent" );
				}
			}
		}

		public bool IsAudioCompatible
		{
			get { return isAudioCompatible; }
			set
			{
				if( isAudioCompatible != value )
				{
					isAudioCompatible = value;
					SignalPropertyChanged( "IsAudioCompatible" );
				}
			}
		}

		public double AudioSamplingRate
		{
			get { return audioSamplingRate; }
			set
			{
				if( audioSamplingRate != value )
				{
					audioSamplingRate = value;
					SignalPropertyChanged( "AudioSamplingRate" );
				}
			}
		}

		public int AudioSampleSize
		{
			get { return audioSampleSize; }
			set
			{
				if( audioSampleSize != value )
				{
					audioSampleSize = value;
					SignalPropertyChanged( "AudioSampleSize" );
				}
			}
		}

		public bool AudioIsPCM
		{
			get { return audioIsPCM; }
			set
			{
				if( audioIsPCM != value )
				{
					audioIsPCM = value;
					SignalPropertyChanged( "AudioIsPCM" );
				}
			}
		}

		public int AudioChannelCount
		{
			get { return audioChannelCount; }
			set
			{
				if( audioChannelCount != value )
				{
					audioChannelCount = value;
					SignalPropertyChanged( "AudioChannelCount" );
				}
			}
		}

		public bool IsAudioFrequencyFullyCompatible
		{
			get
			{
				return isAudioFrequencyFullyCompatible;
			}

			set
			{
				if( isAudioFrequencyFullyCompatible != value )
				{
					isAudioFrequencyFullyCompatible = value;
					SignalPropertyChanged( "IsAudioFrequencyFullyCompatible" );
				}
			}
		}

		public InvalidProperty InvalidProperties
		{
			get
			{
				return invalidProperties;
			}
			// Only UpdateHasInvalidSettings assigns this.
			private set
			{
				if(invalidProperties != value )
				{
					invalidProperties = value;
					SignalPropertyChanged("InvalidProperties");
				}
			}
		}

		public AudioSamplingFormat DigitalAudioFormat
		{
			get
			{
				// Without an audio module this reads HDMI_44000, and the setter below does
				// nothing.
				return audioCaptureModule?.Settings?.ExpectedAudioSamplingFormat ?? AudioSamplingFormat.HDMI_44000;
			}

			set
			{
				if( audioCaptureModule != null && audioCaptureModule.Settings.ExpectedAudioSamplingFormat != value )
				{
					audioCaptureModule.Settings.ExpectedAudioSamplingFormat = value;
					SignalPropertyChanged( "DigitalAudioFormat" );
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public bool EnableFailSafeAudio
		{
			get
			{
				// Reads false without an audio module, which also keeps UpdateWarningInfo from
				// raising warnings.
				return audioCaptureModule?.Settings?.FailSafeAudioEnabled ?? false;
			}

			set
			{
				if( audioCaptureModule != null && audioCaptureModule.Settings.FailSafeAudioEnabled != value )
				{
					audioCaptureModule.Settings.FailSafeAudioEnabled = value;
					SignalPropertyChanged( "EnableFailSafeAudio" );
					UpdateAreSettingsDirty();
					// Compatibility with fail-safe processors depends on this flag, so validation
					// runs again.
					UpdateHasInvalidSettings();
				}
			}
		}

		public override void RemoveSelf()
		{
			// Always throws, so capture modules cannot be removed through this view model.
			throw new InvalidOperationException( "Capture modules can't be user-deleted" );
		}

		public override void UpdateInformation( IPipelineInformation info, DateTime currentDeviceTime )
		{
			base.UpdateInformation( info, currentDeviceTime );

			// The base update still runs first; with no input information, the live properties
			// keep their last values.
			if( info == null || info.InputsInformation == null )
			{
				return;
			}

			// Matches on the zero-based port index. If no entry matches, capInfo is null and every
			// value below falls back to null, false or zero, which reads as no signal.
			var capInfo = info.InputsInformation.FirstOrDefault( i => i.PortIndex == videoCaptureModule.PortIndex );
			var samplingRate = capInfo?.AudioParameters?.SamplingRate ?? 0;

			VideoMode = capInfo?.VideoParameters?.Mode;
			IsAudioPresent = (capInfo?.IsAudioSignalPresent == true) && (capInfo?.AudioParameters != null);
			IsAudioCompatible = capInfo?.IsAudioSignalCompatible ?? false;
			// Video alone or audio alone counts as a signal; this reads VideoMode after its
			// assignment above.
			IsSignalPresent = VideoMode != null || IsAudioPresent;

			// The rate arrives in Hz and is stored in kHz: 44100 becomes 44.1, the unit
			// UpdateWarningInfo compares against.
			AudioSamplingRate = samplingRate / 1000.0;
			AudioSampleSize = capInfo?.AudioParameters?.SampleSize ?? 0;
			AudioIsPCM = capInfo?.AudioParameters?.IsPCM ?? false;
			AudioChannelCount = capInfo?.AudioParameters?.ChannelCount ?? 0;

			// Zero, which is also the fallback when no audio parameters are reported, counts as
			// compatible, alongside exactly 44100 and 48000 Hz.
			IsAudioFrequencyFullyCompatible = samplingRate == 0
				|| samplingRate == 44100
				|| samplingRate == 48000;

			// Runs last so that validation and warnings see the new mode and audio values.
			UpdateHasInvalidSettings();
		}

		public void UpdateReference( VideoCapture referenceVideoCaptureModule, AudioCapture referenceAudioCaptureModule )
		{
			// The audio reference is swapped first, then the video reference goes to the other
			// UpdateReference overload.
			this.referenceAudioCaptureModule = referenceAudioCaptureModule;
			UpdateReference( referenceVideoCaptureModule );
		}

		public void UpdateConnectorIdentifiers( ConnectorIdentifiers connectorIdentifiers )
		{
			// Only the reference identifiers are replaced; the edited connectorIdentifiers are
			// kept, so a name that differs from the new reference reads as dirty.
			this.referenceConnectorIdentifiers = connectorIdentifiers;
			this.UpdateAreSettingsDirty();
			this.UpdateHasInvalidSettings();
		}

		protected override void UpdateHasInvalidSettings()
		{
			var newInvalidProp = InvalidProperty.None;

			// Applies only to frames at least 3840 by 2160 running above 30.5 frames per second: a
			// 60 fps UHD mode qualifies, a 30 fps one does not. With a null VideoMode the lifted
			// comparisons are false, so the check is skipped.
			if( VideoMode?.FrameSize.Width >= 3840
				&& VideoMode?.FrameSize.Height >= 2160
				&& VideoMode?.FrameRate.AsDouble() > 30.5 )
			{
				// In this case YCbCr422_8 is always flagged, YCbCr420_8 only when
				// is4K60_422Supported is false, and RGB8 never.
				if(this.PixelFormat == PixelFormat.YCbCr422_8)
				{
					newInvalidProp |= InvalidProperty.PixelFormat_Invalid;
				}

				if(!this.is4K60_422Supported && this.PixelFormat == PixelFormat.YCbCr420_8)
				{
					newInvalidProp |= InvalidProperty.PixelFormat_Invalid;
				}
			}

			// Scans every AVProcessor input that is fed by the reference audio module. Any such
			// processor with InputFailSafe set requires fail-safe audio to be enabled here. With
			// no reference module the scan is skipped.
			if( this.referenceAudioCaptureModule != null )
			{
				foreach( var processorObj in this.Pipeline.Modules )
				{
					var proc = processorObj as AVProcessor;
					if( proc != null )
					{
						foreach( var inObj in proc.Ins )
						{
							var processorSrc = inObj as AudioProcessorSource;
							if( processorSrc != null && processorSrc.In.ModuleID == this.referenceAudioCaptureModule.ModuleID )
							{
								if( proc.Settings.InputFailSafe && !this.EnableFailSafeAudio )
								{
									newInvalidProp |= InvalidProperty.FailSafeAudioNotCompatible;
								}
							}
						}
					}
				}
			}

			// The flags are rebuilt from None on each call, so a cleared problem disappears from
			// them.
			InvalidProperties = newInvalidProp;
			this.HasLocalInvalidSettings = (InvalidProperties != InvalidProperty.None);

			// Warnings are refreshed at the end of every validation.
			this.UpdateWarningInfo();
		}

		protected override void UpdateAreSettingsDirty()
		{
			bool hdmiChanges = false;

			// Port indexes outside 0 to 3, or a missing reference, count as no name change.
			if( this.referenceConnectorIdentifiers != null )
			{
				switch( videoCaptureModule.PortIndex )
				{
					case 0:
						hdmiChanges = (connectorIdentifiers.InputHDMI1 != referenceConnectorIdentifiers.InputHDMI1);
						break;

					case 1:
						hdmiChanges = (connectorIdentifiers.InputHDMI2 != referenceConnectorIdentifiers.InputHDMI2);
						break;

					case 2:
						hdmiChanges = (connectorIdentifiers.InputHDMI3 != referenceConnectorIdentifiers.InputHDMI3);
						break;

					case 3:
						hdmiChanges = (connectorIdentifiers.InputHDMI4 != referenceConnectorIdentifiers.InputHDMI4);
						break;
				}
			}

			// Dirty when the connector name for this port differs, when there is no reference
			// module, when the video settings differ, when only one of the two audio modules
			// exists, or when both exist with differing settings.
			this.AreLocalSettingsDirty = hdmiChanges
				|| this.ReferenceModule == null
				|| this.videoCaptureModule.Settings != ((VideoCapture)this.ReferenceModule).Settings
				|| (this.referenceAudioCaptureModule != null) != (this.audioCaptureModule != null)
				|| (this.referenceAudioCaptureModule != null && this.audioCaptureModule != null && this.referenceAudioCaptureModule.Settings != this.audioCaptureModule.Settings);
		}

		private void UpdateEffectiveHDMIInputName()
		{
			// Uses the user-entered connector name; if it is null or blank, a localized format is
			// filled with the one-based PortIndex instead.
			var inputIdentifier = this.HDMIInputName;

			if( string.IsNullOrWhiteSpace(inputIdentifier) )
			{
				var defaultInputName = StringProvider.LoadString("InputIdentifierDefaultFormat");
				this.PortName = string.Format(defaultInputName,this.PortIndex);
				return;
			}
			this.PortName = inputIdentifier;
		}

		bool CaptureAudioMatchExpected(AudioSamplingFormat forcedFailSafeAudioFormat, double audioSamplingRate)
		{
			const double EPS = 0.001; // fixing floating point precision
			// True when the capture is stereo, 16-bit, at the given kHz rate within 0.001, and the
			// expected format matches. For example, 44.1 kHz stereo 16-bit under HDMI_44000
			// matches, while 48 kHz under HDMI_44000 does not.
			return
				Math.Abs(this.AudioSamplingRate - audioSamplingRate) <= EPS
				&& this.AudioChannelCount == 2
				&& this.AudioSampleSize == 16
				&& this.DigitalAudioFormat == forcedFailSafeAudioFormat;
		}

		private void UpdateWarningInfo()
		{
			// Warnings need fail-safe audio enabled, audio not disabled on the device and a
			// measured rate above 0.001 kHz, so no audio or no signal clears them. The expected
			// format chooses the rate checked: 44.1 for HDMI_44000 and 48 for HDMI_48000.
			if( this.EnableFailSafeAudio && !this.audioCurrentlyDisabledOnDevice && this.AudioSamplingRate > 0.001 )
			{
				switch( this.DigitalAudioFormat )
				{
					case AudioSamplingFormat.HDMI_44000:
						this.HasLocalWarnings = !CaptureAudioMatchExpected(AudioSamplingFormat.HDMI_44000, 44.1);
						break;
					case AudioSamplingFormat.HDMI_48000:
						this.HasLocalWarnings = !CaptureAudioMatchExpected(AudioSamplingFormat.HDMI_48000, 48);
						break;
					default:
						this.HasLocalWarnings = false;
						break;
				}
			}
			else
			{
				this.HasLocalWarnings = false;
			}
		}
	}
}
