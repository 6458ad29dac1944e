/*
 * Holds one decoder output port for binding: device details copied from an OutputInformation
 * record, plus the video and audio pipeline modules and the layout the output belongs to. Setters
 * raise change notifications through SetField, and derived properties such as
 * FriendlyConnectorName, the audio flags and FixedLatencyWarning are signalled when the values
 * they read change. The audio properties keep no field of their own; they read and write the
 * AudioOut settings object, and mute and volume changes also mark the owning decoding view model
 * dirty. Disconnect removes the modules from a PipelineBuilder and detaches the output from its
 * layout.
 */
namespace AppCommon.ViewModels.Decoder
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Threading;
	using AppCommon.ViewModels.Utils;
	using QUALETRO.Types;
	using QUALETRO.Types.Decoder;
	using ContextDetails = QUALETRO.Types.Decoder.ContextDetails;

public class OutputViewModel : ObservableObject
{
	private int index;
	private LocalVideoOut videoOut = null;
	private LocalAudioOut audioOut = null;

	private LayoutViewModel layout;

	private string manufacturer;
	private string model;
	private bool isHDCPCapable;
	private AVCombination avSupport;
	private AVCombination avPresence;
	private AudioSignalType audioOutputType;
	private VideoMode videoMode;
	private string hdmiRevision;
	private string identifier;
	private double? latency;
	private LatencyMode latencyMode;
	private List<VideoParameters> supportedVideoParameters;
	private VideoParameters preferredVideMode;
	private ContextDetails.FixedLatencyStatus fixedLatencyStatus;

	public OutputViewModel()
		: base()
	{
	}

	public OutputViewModel(ContextDetails.OutputInformation outputInformation)
		: this()
	{
		this.UpdateViewModelWithOutputInformation(outputInformation);
	}

	[ObservableProperty(nameof(Index), false, propertiesToSignal: new string[] { nameof(FriendlyConnectorName) })]
	public int Index
	{
		get
		{
			return index;
		}
		set
		{
			// Changing the index also signals FriendlyConnectorName, which shows the index
			// one-based.
			SetField(ref index, value, propertiesToSignal: new string[] { nameof(FriendlyConnectorName) });
		}
	}

	public string FriendlyConnectorName
	{
		get
		{
			// HasFlag needs both Video and Audio set; port index 0 with both gives "HDMI 1", with
			// only one or neither gives "Output 1".
			return $"{(AVSupport.HasFlag(AVCombination.Video | AVCombination.Audio) ? "HDMI" : "Output")} {Index + 1}";
		}
	}

	[ObservableProperty(nameof(Identifier))]
	public string Identifier
	{
		get
		{
			return this.identifier;
		}

		set
		{
			this.SetField(ref this.identifier, value);
		}
	}

	[ObservableProperty(nameof(VideoOut))]
	public LocalVideoOut VideoOut
	{
		get
		{
			return videoOut;
		}
		set
		{
			SetField(ref videoOut, value);
		}
	}

	[ObservableProperty(nameof(AudioOut), false, propertiesToSignal: new string[] { nameof(IsAudioEnabled), nameof(IsAudioMuted), nameof(AudioVolumeLevel) })]
	public LocalAudioOut AudioOut
	{
		get
		{
			return audioOut;
		}
		set
		{
			SetField(ref audioOut, value, propertiesToSignal: new string[] { nameof(IsAudioEnabled), nameof(IsAudioMuted), nameof(AudioVolumeLevel) });
		}
	}

	[ObservableProperty(nameof(Layout))]
	public LayoutViewModel Layout
	{
		get
		{
			return layout;
		}
		set
		{
			SetField(ref layout, value);
		}
	}

	public bool IsAudioEnabled
	{
		get
		{
			// Reports false when there is no AudioOut or no settings object.
			return this.audioOut?.Settings?.Enable ?? false;
		}
		set
		{
			// Passes the settings object and the member name "Enable" to SetField, and signals
			// AudioOut as well as the property itself.
			SetField(this.audioOut?.Settings, "Enable", value, propertiesToSignal: new string[] { nameof(AudioOut) });
		}
	}

	public bool IsAudioMuted
	{
		get
		{
			return this.audioOut?.Settings?.Mute ?? false;
		}
		set
		{
			SetField(this.audioOut?.Settings, "Mute", value, propertiesToSignal: new string[] { nameof(AudioOut) });
			// Unlike Enable, a mute change marks the owning decoding view model dirty through the
			// layout; with no layout nothing is marked.
			Layout?.Sv2DecodingViewModel.Owner.UpdateIsDirty();
		}
	}

	public uint AudioVolumeLevel
	{
		get
		{
			// 50 is the level reported when there is no AudioOut or no settings object.
			return this.audioOut?.Settings?.VolumeLevel ?? 50;
		}
		set
		{
			SetField(this.audioOut?.Settings, "VolumeLevel", value, propertiesToSignal: new string[] { nameof(AudioOut) });
			Layout?.Sv2DecodingViewModel.Owner.UpdateIsDirty();
		}
	}

	[ObservableProperty(nameof(Manufacturer))]
	public string Manufacturer
	{
		get
		{
			return manufacturer;
		}
		set
		{
			SetField(ref manufacturer, value);
		}
	}

	[ObservableProperty(nameof(Model))]
	public string Model
	{
		get
		{
			return model;
		}
		set
		{
			SetField(ref model, value);
		}
	}

	[ObservableProperty(nameof(IsHDCPCapable))]
	public bool IsHDCPCapable
	{
		get
		{
			return isHDCPCapable;
		}
		set
		{
			SetField(ref isHDCPCapable, value);
		}
	}

	[ObservableProperty(nameof(AVSupport), false, propertiesToSignal: new string[] { nameof(FriendlyConnectorName) })]
	public AVCombination AVSupport
	{
		get
		{
			return avSupport;
		}
		set
		{
			SetField(ref avSupport, value, propertiesToSignal: new string[] { nameof(FriendlyConnectorName) });
		}
	}

	[ObservableProperty(nameof(AVPresence))]
	public AVCombination AVPresence
	{
		get
		{
			return avPresence;
		}
		set
		{
			SetField(ref avPresence, value);
		}
	}

	[ObservableProperty(nameof(AudioOutputType))]
	public AudioSignalType AudioOutputType
	{
		get
		{
			return audioOutputType;
		}
		set
		{
			SetField(ref audioOutputType, value);
		}
	}

	[ObservableProperty(nameof(VideoMode))]
	public VideoMode VideoMode
	{
		get
		{
			return videoMode;
		}
		set
		{
			SetField(ref videoMode, value);
		}
	}

	[ObservableProperty(nameof(HdmiRevision))]
	public string HdmiRevision
	{
		get
		{
			return hdmiRevision;
		}
		set
		{
			SetField(ref hdmiRevision, value);
		}
	}

	[ObservableProperty(nameof(SupportedVideoParameters), false, propertiesToSignal: null)]
	[System.ComponentModel.ReadOnly(true)]
	public List<VideoParameters> SupportedVideoParameters
	{
		get
		{
			return supportedVideoParameters;
		}
		private set
		{
			SetField(ref supportedVideoParameters, value);
		}
	}

	[ObservableProperty(nameof(PreferredVideoMode), false, propertiesToSignal: null)]
	[System.ComponentModel.ReadOnly(true)]
	public VideoParameters PreferredVideoMode
	{
		get
		{
			return preferredVideMode;
		}
		private set
		{
			SetField(ref preferredVideMode, value);
		}
	}

	[ObservableProperty(nameof(LatencyInMS))]
	public double? LatencyInMS
	{
		get
		{
			return latency;
		}
		set
		{
			SetField(ref latency, value);
		}
	}

	[ObservableProperty(nameof(LatencyMode))]
	public LatencyMode LatencyMode
	{
		get
		{
			return latencyMode;
		}
		set
		{
			SetField(ref latencyMode, value);
		}
	}

	[ObservableProperty(nameof(FixedLatencyWarning))]
	public string FixedLatencyWarning
	{
		get
		{
			// No status, or a status of None, gives null, so there is no warning text.
			if ((FixedLatencyStatus == null) || (FixedLatencyStatus.StatusType == ContextDetails.Types.FixedLatencyStatusType.None))
			{
				return null;
			}

			if (FixedLatencyStatus.StatusType == ContextDetails.Types.FixedLatencyStatusType.Unsupported)
			{
				// Fixed latency value was outside the supported range
				var fixedLatencyInMS = (uint)(Math.Round(FixedLatencyStatus.FixedLatencyUsec / 1000d));
				// Microsecond values become milliseconds: the requested value is rounded, the
				// minimum rounded up and the maximum rounded down so the quoted range lies inside
				// the real one, e.g. a minimum of 1500 µs gives 2 ms and a maximum of 9800 µs
				// gives 9 ms.
				var minLatencyInMS = (uint)(Math.Ceiling(fixedLatencyStatus.MinLatencyUsec / 1000d));
				var maxLatencyInMS = (uint)(Math.Floor(FixedLatencyStatus.MaxLatencyUsec / 1000d));

				return $"The requested forced latency ({fixedLatencyInMS} ms) could not be enforced " +
						$"because it is outside of the supported range ({minLatencyInMS}-{maxLatencyInMS} ms) " +
						"for the current configuration.";
			}
			else if (FixedLatencyStatus.StatusType == ContextDetails.Types.FixedLatencyStatusType.UnsupportedConfiguration)
			{
				// Forced latency is unsupported on this configuration
				return $"The requested forced latency could not be enforced because forced latency is not supported for the current configuration.";
			}

			// Other unknown error
			return $"The requested forced latency could not be enforced for an unexpected reason.";
		}
	}

	public ContextDetails.FixedLatencyStatus FixedLatencyStatus
	{
		get { return fixedLatencyStatus; }
		set
		{
			this.fixedLatencyStatus = value;
			// The field is assigned directly, so the status itself raises no change notification;
			// only the derived warning text is signalled.
			this.SignalPropertyChanged(nameof(FixedLatencyWarning));
		}
	}

	public void OnOutputSettingsChanged()
	{
		// Raises a change notification named after this method rather than after a property.
		this.SignalPropertyChanged(nameof(OnOutputSettingsChanged));
	}

	public void UpdateViewModelWithOutputInformation(ContextDetails.OutputInformation outputInformation)
	{
		// Copies device details from the reported information; FixedLatencyStatus and LatencyInMS
		// are not touched here, and the supported parameters are copied into a new list with
		// ToList.
		this.Index = outputInformation.PortIndex;
		this.Identifier = outputInformation.DeviceLabel;
		this.Manufacturer = outputInformation.Manufacturer;
		this.Model = outputInformation.Model;
		this.AVSupport = outputInformation.AVSupport;
		this.AVPresence = outputInformation.AVPresence;
		this.AudioOutputType = outputInformation.AudioOutputType;
		this.IsHDCPCapable = outputInformation.IsHDCPCapable;
		this.VideoMode = outputInformation.VideoMode?.DeepClone();
		this.HdmiRevision = outputInformation.HdmiRevision;
		this.LatencyMode = outputInformation.LatencyMode;
		this.SupportedVideoParameters = outputInformation.SupportedVideoParameters?.ToList();
		// The first supported entry is taken as preferred; an empty list gives the default.
		this.PreferredVideoMode = outputInformation.SupportedVideoParameters?.FirstOrDefault();
	}

	public void Disconnect(PipelineBuilder pipelineBuilder)
	{
		// An output with no layout is left as it is, so the call then does nothing.
		if (this.Layout != null)
		{
			if (this.VideoOut != null)
			{
				pipelineBuilder.DisconnectAndRemove(this.VideoOut);

				// If there are no more LocalVideoOut connectors connected to VideoLayout, remove the VideoLayout from the pipeline.
				if (this.Layout.VideoLayout.Outs.Where(p => p.ModuleID != this.VideoOut.ModuleID).Count() == 0)
				{
					// The Where excludes this output's own module ID, so the count is of other
					// outputs still on the layout; zero means the shared VideoLayout is removed as
					// well.
					pipelineBuilder.DisconnectAndRemove(this.Layout.VideoLayout);
				}
			}

			if (AudioOut != null)
			{
				pipelineBuilder.DisconnectAndRemove(AudioOut);
			}

			// Removal from the layout's Outputs must come before Layout is cleared, because the
			// collection is reached through that reference.
			this.Layout.Outputs.Remove(this);
			this.Layout = null;
		}
	}

	/// <summary>
	/// The Layout and FixedLatencyStatus references are shared with the source, while the modules
	/// and VideoMode go through their clone methods; SupportedVideoParameters, PreferredVideoMode
	/// and LatencyInMS are not copied.
	/// </summary>
	public void DeepClone(OutputViewModel source)
	{
		this.Index = source.Index;
		this.Identifier = source.Identifier;
		this.VideoOut = source.VideoOut.DeepCloneInferred();
		this.AudioOut = source.AudioOut.DeepCloneInferred();
		this.Layout = source.Layout;
		this.Manufacturer = source.Manufacturer;
		this.Model = source.Model;
		this.AVSupport = source.AVSupport;
		this.AVPresence = source.AVPresence;
		this.AudioOutputType = source.AudioOutputType;
		this.IsHDCPCapable = source.IsHDCPCapable;
		this.VideoMode = source.VideoMode?.DeepClone();
		this.HdmiRevision = source.HdmiRevision;
		this.LatencyMode = source.LatencyMode;
		this.FixedLatencyStatus = source.FixedLatencyStatus;
	}
}
}
