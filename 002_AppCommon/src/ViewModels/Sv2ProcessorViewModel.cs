/*
 * Lets a user edit one audio/video processor module in a pipeline, along with the video sources
 * feeding it, the encoders it feeds and the audio input it mixes in. The view model writes edits
 * straight into the processor's settings and into the pipeline's module graph. It compares the
 * result with a reference module to report dirty state, and computes flags for invalid settings
 * and warnings. A static list of layout lists, loaded once from XML, supplies the layouts used to
 * place and count video sources. Changes to frame size, the selected layout, pixel format, frame
 * rate or audio are passed on to every encoder, which recomputes its input data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Autofac;
using QUALETRO.Types;
using ArgbPixel = Extio3.Types.ArgbPixel;

namespace AppCommon.ViewModels
{
	/// <summary>
	/// Child view models are built from the processor's inputs and outputs, and their RemovedSelf
	/// events keep the local collections in step with the pipeline.
	/// </summary>
	public class Sv2ProcessorViewModel: Sv2ModuleViewModelBase
	{
		/// <summary>
		/// Filled only by PopulateLayoutListsFromStream and shared by every instance; with no lists
		/// loaded, no layout is ever selected.
		/// </summary>
		private static readonly List<ProcessorSourceLayoutList> VideoLayoutLists;
		/// <summary>
		/// Built once in the static constructor and returned unchanged by AvailablePixelFormats.
		/// </summary>
		private static readonly List<PixelFormat> StaticAvailablePixelFormats;
		/// <summary>
		/// Shared counter for new synchronization groups; the constructor raises it past every
		/// reference group ID it sees, and each newly created group takes the current value and
		/// then increments it.
		/// </summary>
		private static int groupID;

		private Sv2PipelineViewModel pipelineViewModel;
		private AVProcessor processorModule;
		private bool areVideoSettingsAdjustable;
		private ObservableCollection<Sv2ProcessorSourceViewModel> videoSources = new ObservableCollection<Sv2ProcessorSourceViewModel>();
		private ObservableCollection<Sv2EncoderViewModel> encoders = new ObservableCollection<Sv2EncoderViewModel>();
		private ObservableCollection<ProcessorSourceLayoutViewModel> videoLayouts = new ObservableCollection<ProcessorSourceLayoutViewModel>();
		private ObservableCollection<IIOPortInfo> audioSources = new ObservableCollection<IIOPortInfo>();
		private IIOPortInfo audioSource;
		/// <summary>
		/// Backs VidSourceSyncing; at construction it is true when the last reference source has a
		/// group ID above zero.
		/// </summary>
		private bool vidSourceSyncing;
		/// <summary>
		/// Group ID that UpdateVidSourceSyncing reuses; it keeps its value when syncing is turned
		/// off, so turning syncing back on restores the same group.
		/// </summary>
		private int currentGroupId;
		private List<KnownFrameRate> frameRates;
		private ProcessorSourceLayoutList selectedLayoutList;
		private ProcessorSourceLayoutViewModel selectedLayoutViewModel;
		private string unitAddress;
		/// <summary>
		/// The most recent information passed to UpdateInformation, used when new sources are added
		/// to pick a port that has a video signal; null until the first update.
		/// </summary>
		private IPipelineInformation latestInformation;
		private InvalidProperty invalidProperties;
		private WarningProperty warningProperties;
		private List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces;
		private Sv2RecorderDestinationsViewModel recordingDestinationsViewModel;

		static Sv2ProcessorViewModel()
		{
			VideoLayoutLists = new List<ProcessorSourceLayoutList>();
			StaticAvailablePixelFormats = new List<PixelFormat>();
			groupID = 1;

			// Enumerates every PixelFormat except Invalid and follows the enum order, with one
			// exception for the two v210 formats. Each is inserted in front of its partner format
			// when that partner is already in the list. If the partner has not been added yet,
			// FindIndex gives -1 and Math.Max clamps it to 0, so the format goes to the front.
			// Example: with [A, YUV_422_10Bit] already present, YUV_422_v210 is inserted at index
			// 1, directly before the 10-bit entry.
			foreach (PixelFormat pixelFormat in Enum.GetValues(typeof(PixelFormat)))
			{
				if (pixelFormat != PixelFormat.Invalid)
				{
					if (pixelFormat == PixelFormat.YUV_422_v210)
					{
						int displaySplit = Math.Max(0, StaticAvailablePixelFormats.FindIndex(p => p == PixelFormat.YUV_422_10Bit));
						StaticAvailablePixelFormats.Insert(displaySplit, pixelFormat);
					}
					else if (pixelFormat == PixelFormat.YUV_420_v210)
					{
						int displaySplit = Math.Max(0, StaticAvailablePixelFormats.FindIndex(p => p == PixelFormat.YUV_422_12Bit));
						StaticAvailablePixelFormats.Insert(displaySplit, pixelFormat);
					}
					else
					{
						StaticAvailablePixelFormats.Add(pixelFormat);
					}
				}
			}
		}

		public Sv2ProcessorViewModel(AVProcessor processorModule,
		                             AVProcessor processorReferenceModule,
		                             Sv2PipelineViewModel pipelineViewModel,
		                             string address,
									 List<StreamingNetworkInterfaceViewModel> availableSteamingNetworkInterfaces,
		                             Sv2RecorderDestinationsViewModel recordingDestinationsViewModel,
		                             DateTime currentDeviceTime)
			: base(processorModule, processorReferenceModule, pipelineViewModel.PipelineModel, currentDeviceTime)
		{
			unitAddress = address;
			this.pipelineViewModel = pipelineViewModel;
			this.processorModule = processorModule;
			// ObservablePropertyChanged is static, so this subscription keeps the instance
			// reachable until RemoveSelf detaches it.
			ObservableObject.ObservablePropertyChanged += ObservablePropertyChangedHandler;
			this.availableStreamingNetworkInterfaces = availableSteamingNetworkInterfaces;
			this.recordingDestinationsViewModel = recordingDestinationsViewModel;

			#region Avaliable Encoders

			AvailableEncoders.Add(CdnProviders.AkamaiFms);
			AvailableEncoders.Add(CdnProviders.AkamaiFolder);
			AvailableEncoders.Add(CdnProviders.HLS);
			AvailableEncoders.Add(CdnProviders.CustomByUser);
			AvailableEncoders.Add(CdnProviders.CustomS3);
			AvailableEncoders.Add(CdnProviders.LimeHD);
			AvailableEncoders.Add(CdnProviders.SamsungMediaHub);
			AvailableEncoders.Add(CdnProviders.StreamingCloudS3);
			AvailableEncoders.Add(CdnProviders.CDN_GoogleYouTubeLive);
			AvailableEncoders.Add(CdnProviders.CdnProvider_FacebookLive);
			AvailableEncoders.Add(CdnProviders.CDN_Twitch);
			AvailableEncoders.Add(CdnProviders.CDN_Akamai);
			AvailableEncoders.Add(CdnProviders.CdnProvider_Restream);
			AvailableEncoders.Add(CdnProviders.CdnProvider_Ustream);
			AvailableEncoders.Add(CdnProviders.CdnProvider_Vimeo);
			AvailableEncoders.Add(CdnProviders.CdnProvider_WowzaVa8);

			#endregion //Avaliable Encoders

			int cosmeticOrder = 1;

			// Fills AudioSources before the audio selection is read below, because
			// GetAudioSelectionFromProcessorSources falls back to entries in that list.
			AddEnabledAudioSource();

			List<IModule> videoPSources = new List<IModule>(processorModule.Ins.Where(m => m is VideoProcessorSource));
			foreach (IModule videoPSourceModule in videoPSources)
			{
				// The matching reference source may be null for a new processor, and then every
				// group ID read below counts as 0.
				IModule psourceReferenceModule = processorReferenceModule?.Ins?.FirstOrDefault(m => m.ModuleID == videoPSourceModule.ModuleID);
				Sv2ProcessorSourceViewModel psourceViewModel = new Sv2ProcessorSourceViewModel(videoPSourceModule as VideoProcessorSource,
				                                                                               psourceReferenceModule as VideoProcessorSource,
				                                                                               pipelineViewModel,
				                                                                               CurrentDeviceTime);
				// Raises the shared counter to one past this source's reference group ID. Example:
				// a reference group ID of 3 makes groupID at least 4, so a new group never reuses
				// 3. currentGroupId and vidSourceSyncing are overwritten on each pass, so the last
				// source decides them.
				groupID = Math.Max(groupID, ((psourceReferenceModule as VideoProcessorSource)?.Settings?.SynchronizationGroupID ?? 0) + 1);
				currentGroupId = (psourceReferenceModule as VideoProcessorSource)?.Settings?.SynchronizationGroupID ?? 0;
				vidSourceSyncing = ((psourceReferenceModule as VideoProcessorSource)?.Settings?.SynchronizationGroupID ?? 0) >0;
				psourceViewModel.HasMultipleSources = videoPSources.Count > 1;
				psourceViewModel.CosmeticOrder = cosmeticOrder++;
				psourceViewModel.PropertyChanged += SourceViewModel_PropertyChangedHandler;
				psourceViewModel.RemovedSelf += SourceViewModel_RemovedSelfHandler;
				this.videoSources.Add(psourceViewModel);
			}

			// gets the input selection representation from the audio processor source, if it exists
			audioSource = GetAudioSelectionFromProcessorSources(this.processorModule);

			// An encoder view model is created only for an output that has a matching reference
			// module.
			foreach (IModule outputModule in processorModule.Outs)
			{
				IModule encoderReferenceModule = processorReferenceModule?.Outs?.FirstOrDefault(m => m.ModuleID == outputModule.ModuleID);
				ContentDeliveryProviderTargetInfo providerTargetInfo = null;
				bool sibblingHlsMissingMaster = false;
				if (outputModule is Encoder encoder)
				{
					// When an encoder has several streamers, the last RTMP streamer decides the
					// provider info and the last HLS streamer decides the flag.
					foreach (IModule outEncoder in encoder.Outs)
					{
						if (outEncoder is Streamer<RTMPSettings> rtmpOut)
						{
							providerTargetInfo = ContentDeliveryProviderTargetInfo.BuildProviderInfo(rtmpOut.Settings.CdnProvider, pipelineViewModel.UserPersistedInfoController);
						}
						if(outEncoder is Streamer<HLSSettings> hlsOut)
						{
							// The flag is true when the HLS streamer names a different encoder as
							// its master; such an encoder gets no view model of its own.
							sibblingHlsMissingMaster = hlsOut?.Settings.MasterEncoderModuleID != encoder.ModuleID;
						}
					}
				}
				if (encoderReferenceModule != null && !sibblingHlsMissingMaster)
				{
					// Encoders with no RTMP streamer get provider info built for a fixed default
					// provider, so the view model always receives a non-null target.
					Sv2EncoderViewModel encoderViewModel = new Sv2EncoderViewModel(outputModule as Encoder, encoderReferenceModule as Encoder, pipelineViewModel.PipelineModel, unitAddress, availableStreamingNetworkInterfaces, this.recordingDestinationsViewModel, CurrentDeviceTime, providerTargetInfo ?? ContentDeliveryProviderTargetInfo.BuildProviderInfo(CdnProviders.AkamaiFms, pipelineViewModel.UserPersistedInfoController));
					encoderViewModel.RemovedSelf += EncoderViewModel_RemovedSelfHandler;
					encoders.Add(encoderViewModel);
				}
			}

			Sv2ModuleViewModelBase.UpdateModuleHasSiblings(this.videoSources, this.videoSources.Count);
			Sv2ModuleViewModelBase.UpdateModuleHasSiblings(this.encoders, this.encoders.Count);

			// Runs before the CollectionChanged handlers are attached, so any sources that the
			// chosen layout adds or removes here do not trigger those handlers.
			UpdateLayoutListAndSelection();

			videoSources.CollectionChanged += Sources_CollectionChangedHandler;
			encoders.CollectionChanged += Encoders_CollectionChangedHandler;

			FrameSize = new SizeViewModel(this.processorModule.Settings.FrameSize);
			FrameSize.PropertyChanged += FrameSizePropertyChangedHandler;

			foreach (Sv2AnalogAudioCaptureViewModel analogAudioCaptureViewModel in this.pipelineViewModel.AnalogAudioCaptures)
			{
				analogAudioCaptureViewModel.PropertyChanged += AudioEnable_PropertyChanged;
			}
			foreach (Sv2CaptureViewModel sv2CaptureViewModel in this.pipelineViewModel.Captures)
			{
				sv2CaptureViewModel.PropertyChanged += AudioEnable_PropertyChanged;
			}
			if (this.pipelineViewModel.MicrophoneAudioCapture != null)
			{
				this.pipelineViewModel.MicrophoneAudioCapture.PropertyChanged += AudioEnable_PropertyChanged;
			}

			// Settings are adjustable only when the processor combines more than one source or has
			// input fail-safe on. While they are not adjustable, frame checks and settings
			// comparison are skipped.
			AreVideoSettingsAdjustable = videoSources.Count > 1 || InputFailSafe;

			UpdateHasInvalidSettings();
		}

		/// <summary>
		/// The four bounds below are the same ones used by UpdateHasInvalidSettings and
		/// IsFrameSizeValid: width and height must each lie in 64..4096, width must be a multiple
		/// of 16 and height must be even.
		/// </summary>
		public double MinFrameSize
		{
			get { return 64; }
		}

		public double MaxFrameSize
		{
			get { return 4096; }
		}

		public double FrameWidthIncrement
		{
			get { return 16; }
		}

		public double FrameHeightIncrement
		{
			get { return 2; }
		}

		public ObservableCollection<IIOPortInfo> AudioSources
		{
			get { return audioSources; }
		}

		public ObservableCollection<Sv2ProcessorSourceViewModel> VideoSources
		{
			get { return videoSources; }
		}

        public ObservableCollection<Sv2EncoderViewModel> Encoders
        {
            get { return encoders; }
        }

        public ObservableCollection<ProcessorSourceLayoutViewModel> Layouts
		{
			get { return videoLayouts; }
		}

		public List<KnownFrameRate> AvailableFrameRates
		{
			get { return frameRates; }
		}

		public List<PixelFormat> AvailablePixelFormats
		{
			get { return StaticAvailablePixelFormats; }
		}

		public bool AreVideoSettingsAdjustable
		{
			get { return areVideoSettingsAdjustable; }
			set
			{
				if (areVideoSettingsAdjustable != value)
				{
					areVideoSettingsAdjustable = value;
					SignalPropertyChanged("AreVideoSettingsAdjustable");
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		/// <summary>
		/// The order matters: sources are added or removed to fit the new layout first, then
		/// synchronization groups are assigned so that new sources join the group, and only then is
		/// dirty, invalid and warning state refreshed.
		/// </summary>
		public ProcessorSourceLayoutViewModel SelectedLayout
		{
			get { return selectedLayoutViewModel; }
			set
			{
				if (selectedLayoutViewModel != value)
				{
					selectedLayoutViewModel = value;
					UpdateVideoProcessorSourcesToSelectedLayout();
					UpdateVidSourceSyncing();
					SignalPropertyChanged("SelectedLayout");
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
					RefreshHasWarningProperties();
					RefreshEncodersInputData();
				}
			}
		}

		public IIOPortInfo AudioSource
		{
			get { return audioSource; }
			set
			{
				if (audioSource != value)
				{
					audioSource = value;
					// Rebuilds the audio processor source in the pipeline to match the new
					// selection before change listeners run.
					SetAudioProcessorSourceFromAudioSelection(value);
					SignalPropertyChanged("AudioSource");
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
					RefreshEncodersInputData();
				}
			}
		}

		public ArgbPixel BackgroundColor
		{
			get { return this.processorModule.Settings.BackgroundColor; }
			set
			{
				if (this.processorModule.Settings.BackgroundColor != value)
				{
					this.processorModule.Settings.BackgroundColor = value;
					SignalPropertyChanged("BackgroundColor");
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public KnownFrameRate FrameRate
		{
			// Returns a new wrapper on each read, and the setter compares the underlying frame
			// rate values, so setting an equal rate does nothing. A null value is ignored.
			get { return new KnownFrameRate(this.processorModule.Settings.FrameRate); }
			set
			{
				if (value != null && this.processorModule.Settings.FrameRate != value.FrameRate)
				{
					this.processorModule.Settings.FrameRate = value.FrameRate;
					SignalPropertyChanged("FrameRate");
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
					RefreshEncodersInputData();
				}
			}
		}

		public PixelFormat PixelFormat
		{
			get { return this.processorModule.Settings.PixelFormat; }
			set
			{
				if (this.processorModule.Settings.PixelFormat != value)
				{
					this.processorModule.Settings.PixelFormat = value;
					SignalPropertyChanged("PixelFormat");
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
					RefreshHasWarningProperties();
					RefreshEncodersInputData();
				}
			}
		}

		public bool InputFailSafe
		{
			get { return this.processorModule.Settings.InputFailSafe; }
			set
			{
				if (this.processorModule.Settings.InputFailSafe != value)
				{
					this.processorModule.Settings.InputFailSafe = value;
					SignalPropertyChanged("InputFailSafe");
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
					// Turning fail-safe on makes settings adjustable even with a single source;
					// turning it off leaves them adjustable only with two or more sources.
					AreVideoSettingsAdjustable = videoSources.Count > 1 | value;
					RefreshEncodersInputData();
				}
			}
		}

		public bool VidSourceSyncing
		{
			get { return vidSourceSyncing; }
			set
			{
				if (vidSourceSyncing != value)
				{
					vidSourceSyncing = value;
					UpdateVidSourceSyncing();
					SignalPropertyChanged("VidSourceSyncing");
					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public SizeViewModel FrameSize { get; private set; }

		public InvalidProperty InvalidProperties
		{
			get { return invalidProperties; }
			set
			{
				if (invalidProperties != value)
				{
					invalidProperties = value;
					SignalPropertyChanged("InvalidProperties");
				}
			}
		}

		public WarningProperty WarningProperties
		{
			get { return warningProperties; }
			private set
			{
				if (warningProperties != value)
				{
					warningProperties = value;
					SignalPropertyChanged("WarningProperties");
				}
			}
		}

		public ObservableCollection<CdnProviders> AvailableEncoders { get; } = new ObservableCollection<CdnProviders>();

		/// <summary>
		/// Replaces the shared layout lists for every instance. Because Clear runs first, an
		/// XmlException or InvalidOperationException while reading leaves the lists empty without
		/// throwing. A null stream throws ArgumentNullException before anything is cleared.
		/// </summary>
		public static void PopulateLayoutListsFromStream(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			VideoLayoutLists.Clear();

			try
			{
				using (XmlReader reader = XmlReader.Create(stream))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(ProcessorSourceLayoutList[]));
					ProcessorSourceLayoutList[] pslLists = serializer.Deserialize(reader) as ProcessorSourceLayoutList[];
					VideoLayoutLists.AddRange(pslLists);
				}
			}
			catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
			{
			}
		}

		/// <summary>
		/// Does nothing when no VideoCapture has this port index. Otherwise it adds a
		/// VideoProcessorSource wired capture → source → processor, and its view model has no
		/// reference module. Adding it to videoSources fires Sources_CollectionChangedHandler.
		/// </summary>
		public void AddVideoSource(int capturePortIndex)
		{
			// Find the capture by port index
			IModule capturemodule = Pipeline.Modules.FirstOrDefault(m => m is VideoCapture && ((VideoCapture)m).PortIndex == capturePortIndex);

			if (capturemodule != null)
			{
				// Create a new video processor source
				VideoProcessorSource newVidPSource = new VideoProcessorSource();
				// The new source's synchronization group ID is set to the capture port index.
				newVidPSource.Settings.SynchronizationGroupID = capturePortIndex;
				Pipeline.Modules.Add(newVidPSource);

				// Connect it to the capture module
				Pipeline.Connect(capturemodule, newVidPSource);

				// Connect it to the processor
				Pipeline.Connect(newVidPSource, processorModule);

				Sv2ProcessorSourceViewModel sourceViewModel = new Sv2ProcessorSourceViewModel(newVidPSource,
				                                                                              null,
				                                                                              pipelineViewModel,
				                                                                              CurrentDeviceTime);
				sourceViewModel.PropertyChanged += SourceViewModel_PropertyChangedHandler;
				sourceViewModel.RemovedSelf += SourceViewModel_RemovedSelfHandler;
				videoSources.Add(sourceViewModel);
			}
		}

		/// <summary>
		/// The encoder gets an RTMP streamer to the provider target (the streaming service picked
		/// in the add-encoder list), or with no target when it is null.
		/// </summary>
		public Sv2EncoderViewModel AddEncoder(ContentDeliveryProviderTargetInfo streamerTarget)
		{
			Encoder newEncoder = new Encoder();
			Pipeline.Modules.Add(newEncoder);
			// The encoder is connected to the processor before its view model is created, and the
			// streamer is added before the encoder joins the collection, so collection listeners
			// see an encoder that already has its streamer.
			Pipeline.Connect(processorModule, newEncoder);

			Sv2EncoderViewModel encoderViewModel = new Sv2EncoderViewModel(newEncoder, null, Pipeline, unitAddress, availableStreamingNetworkInterfaces, recordingDestinationsViewModel, CurrentDeviceTime, streamerTarget);
			encoderViewModel.RemovedSelf += EncoderViewModel_RemovedSelfHandler;

			encoderViewModel.AddStreamer(StreamingProtocol.RTMP, streamerTarget);
			encoders.Add(encoderViewModel);

			return encoderViewModel;
		}

		public override void RemoveSelf()
		{
			// Works on array copies because each child's removal raises RemovedSelf, and those
			// handlers remove the child from these collections during the loop.
			foreach (Sv2ProcessorSourceViewModel vps in videoSources.ToArray())
			{
				vps.RemoveSelf();
			}

			foreach (Sv2EncoderViewModel encoder in encoders.ToArray())
			{
				encoder.RemoveSelf();
			}

			FrameSize.PropertyChanged -= FrameSizePropertyChangedHandler;
			videoSources.CollectionChanged -= Sources_CollectionChangedHandler;
			encoders.CollectionChanged -= Encoders_CollectionChangedHandler;
			ObservableObject.ObservablePropertyChanged -= ObservablePropertyChangedHandler;
			foreach (Sv2AnalogAudioCaptureViewModel analogAudioCaptureViewModel in this.pipelineViewModel.AnalogAudioCaptures)
			{
				analogAudioCaptureViewModel.PropertyChanged -= AudioEnable_PropertyChanged;
			}
			foreach (Sv2CaptureViewModel sv2CaptureViewModel in this.pipelineViewModel.Captures)
			{
				sv2CaptureViewModel.PropertyChanged -= AudioEnable_PropertyChanged;
			}

			if (this.pipelineViewModel.MicrophoneAudioCapture != null)
			{
				this.pipelineViewModel.MicrophoneAudioCapture.PropertyChanged -= AudioEnable_PropertyChanged;
			}

			// The audio processor source is not part of videoSources, so it has to be taken out of
			// the pipeline separately before the processor itself.
			IModule audioProcessorSourceModule = processorModule.Ins.FirstOrDefault(m => m is AudioProcessorSource);
			if (audioProcessorSourceModule != null)
			{
				Pipeline.DisconnectAndRemove(audioProcessorSourceModule);
			}

			IsSelected = false;
			Pipeline.DisconnectAndRemove(Module);

			SignalRemovedSelf();
		}

		public override void UpdateInformation(IPipelineInformation info, DateTime currentDeviceTime)
		{
			base.UpdateInformation(info, currentDeviceTime);

			// Kept for UpdateVideoProcessorSourcesToSelectedLayout, which reads InputCount and
			// per-input signal presence from it.
			latestInformation = info;

			foreach (Sv2ProcessorSourceViewModel vps in videoSources)
			{
				vps.UpdateInformation(info, currentDeviceTime);
			}

			foreach (Sv2EncoderViewModel enc in encoders)
			{
				enc.UpdateInformation(info, currentDeviceTime);
			}
		}
		
		/// <summary>
		/// Only one warning exists; it is set when IsPixelFormatSubOptimal reports true, and
		/// otherwise the warnings are reset to None.
		/// </summary>
		public void RefreshHasWarningProperties()
		{
			WarningProperty newWarnings = WarningProperty.None;
			if (IsPixelFormatSubOptimal())
			{
				newWarnings |= WarningProperty.PixelFormat_SubOptimal;
			}

			WarningProperties = newWarnings;
		}

		/// <summary>
		/// Recomputed from scratch each time, so fixing a setting clears its flag. Frame checks
		/// apply only while settings are adjustable. Example: 1920x1080 passes (1920 % 16 == 0,
		/// 1080 is even), while a width of 1000 sets FrameWidth because 1000 % 16 == 8.
		/// </summary>
		protected override void UpdateHasInvalidSettings()
		{
			InvalidProperty newInvalidProperties = InvalidProperty.None;

			if (areVideoSettingsAdjustable)
			{
				AVProcessorSettings settings = this.processorModule.Settings;

				if (settings.FrameRate.Denominator <= 0 || settings.FrameRate.Numerator <= 0)
				{
					newInvalidProperties |= InvalidProperty.FrameRate;
				}

				if (settings.FrameSize.Width < MinFrameSize || settings.FrameSize.Width > MaxFrameSize || settings.FrameSize.Width % FrameWidthIncrement != 0)
				{
					newInvalidProperties |= InvalidProperty.FrameWidth;
				}

				if (settings.FrameSize.Height < MinFrameSize || settings.FrameSize.Height > MaxFrameSize || settings.FrameSize.Height % FrameHeightIncrement != 0)
				{
					newInvalidProperties |= InvalidProperty.FrameHeight;
				}
			}

			if (InputFailSafe)
			{
				// Flags fail-safe as incompatible only when the chosen audio is a digital capture
				// whose fail-safe audio is off; analog, microphone or no-audio selections never
				// set this flag.
				if (audioSource is Sv2CaptureViewModel mdigital && !mdigital.EnableFailSafeAudio)
				{
					newInvalidProperties |= InvalidProperty.FailSafeAudioNotCompatible;
				}
			}
			
			InvalidProperties = newInvalidProperties;

			// Any flag makes the value nonzero, which marks this module as having local invalid
			// settings.
			HasLocalInvalidSettings = (uint)newInvalidProperties != 0;
		}
		
		protected override void UpdateAreSettingsDirty()
		{
			// With no reference module the processor counts as new and therefore dirty. The
			// settings comparison runs only while settings are adjustable, and audio selection is
			// compared only when nothing else is dirty.
			bool areSettingsDirty =
				ReferenceModule == null ||
				(areVideoSettingsAdjustable && this.processorModule.Settings != ((AVProcessor)ReferenceModule).Settings);

			if (!areSettingsDirty)
			{
				areSettingsDirty = GetAudioSelectionFromProcessorSources(processorModule) != GetAudioSelectionFromProcessorSources((AVProcessor)ReferenceModule);
			}

			AreLocalSettingsDirty = areSettingsDirty;
		}
		
		/// <summary>
		/// Maps the processor's audio processor source back to an entry that can be selected. With
		/// no source, or one with no input, it returns the first non-null entry of AudioSources;
		/// after AddEnabledAudioSource that is the no-audio entry. Otherwise the port index is
		/// looked up among digital captures, then analog captures. After that come the microphone
		/// capture, with no port check, and finally the no-audio entry.
		/// </summary>
		private IIOPortInfo GetAudioSelectionFromProcessorSources(AVProcessor processorModule)
		{
			AudioProcessorSource audioProcessorSource = processorModule.Ins.FirstOrDefault(m => m is AudioProcessorSource) as AudioProcessorSource;
			if (audioProcessorSource?.In == null)
			{
				return audioSources.FirstOrDefault(m => m != null);
			}

			int portIndex = Pipeline.GetCapturePortIndex(audioProcessorSource.In);

			return pipelineViewModel.Captures.FirstOrDefault(m => Pipeline.GetCapturePortIndex(m.Module) == portIndex) ??
			       (IIOPortInfo)pipelineViewModel.AnalogAudioCaptures.FirstOrDefault(m => Pipeline.GetCapturePortIndex(m.Module) == portIndex) ??
			       pipelineViewModel.MicrophoneAudioCapture ??
			       audioSources.FirstOrDefault(m => m is Sv2NoAudioInputPortViewModel);
		}

		/// <summary>
		/// Always removes any existing audio processor source first. A digital, analog or
		/// microphone selection then gets a new source wired capture → source → processor. Any
		/// other selection, including null or the no-audio entry, leaves the processor with no
		/// audio input.
		/// </summary>
		private void SetAudioProcessorSourceFromAudioSelection(IIOPortInfo selection)
		{
			IModule existingAudioSource = processorModule.Ins.FirstOrDefault(m => m is AudioProcessorSource);
			if (existingAudioSource != null)
			{
				Pipeline.DisconnectAndRemove(existingAudioSource);
			}

			int portIndex = 0;
			IModule capture = null;
			bool setAudio = false;

			if (selection is Sv2CaptureViewModel)
			{
				// A digital selection wraps a VideoCapture, and its audio comes from the
				// AudioCapture on the same port. First throws InvalidOperationException when no
				// matching capture module exists.
				portIndex = ((VideoCapture)(selection as Sv2CaptureViewModel).Module).PortIndex;
				capture = Pipeline.Modules.First(m => m is AudioCapture && ((AudioCapture)m).PortIndex == portIndex);
				setAudio = true;
			}
			else if (selection is Sv2AnalogAudioCaptureViewModel)
			{
				portIndex = ((AnalogAudioCapture)(selection as Sv2AnalogAudioCaptureViewModel).Module).PortIndex;
				capture = Pipeline.Modules.First(m => m is AnalogAudioCapture && ((AnalogAudioCapture)m).PortIndex == portIndex);
				setAudio = true;
			}
			else if (selection is Sv2MicrophoneCaptureViewModel)
			{
				portIndex = ((MicrophoneCapture)(selection as Sv2MicrophoneCaptureViewModel).Module).PortIndex;
				capture = Pipeline.Modules.First(m => m is MicrophoneCapture && ((MicrophoneCapture)m).PortIndex == portIndex);
				setAudio = true;
			}

			if (setAudio)
			{
				AudioProcessorSource audioProcessorSource = new AudioProcessorSource();
				Pipeline.Modules.Add(audioProcessorSource);
				Pipeline.Connect(capture, audioProcessorSource);
				Pipeline.Connect(audioProcessorSource, processorModule);
			}
		}

		private void MicrophoneAudioCapture_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "UserAction")
			{
				if (pipelineViewModel.MicrophoneAudioCapture.UserAction == UserAction.Add)
				{
					audioSources.Add(pipelineViewModel.MicrophoneAudioCapture);
				}
				else
				{
					audioSources.Remove(pipelineViewModel.MicrophoneAudioCapture);
				}
			}
		}

		private void Capture_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Sv2CaptureViewModel capture = sender as Sv2CaptureViewModel;
			if (e.PropertyName == "UserAction")
			{
				if (capture.UserAction == UserAction.Add)
				{
					audioSources.Add(capture);
				}
				else
				{
					audioSources.Remove(capture);
				}
			}
		}

		/// <summary>
		/// Rebuilds AudioSources whenever any capture's UserAction changes. The previous selection
		/// is kept if it is still listed; otherwise it falls back to index 0, which is always the
		/// no-audio entry.
		/// </summary>
		private void AudioEnable_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "UserAction")
			{
				IIOPortInfo prevAudio = AudioSource;
				AddEnabledAudioSource();

				if (audioSources.IndexOf(prevAudio) != -1)
				{
					AudioSource = prevAudio;
				}
				else
				{
					AudioSource = audioSources[0];
				}
			}
		}

		/// <summary>
		/// The no-audio entry always goes first. Digital captures, analog captures and the
		/// microphone follow, each only when its UserAction is Add.
		/// </summary>
		private void AddEnabledAudioSource()
		{
			audioSources.Clear();

			audioSources.Add(Sv2NoAudioInputPortViewModel.Instance);

			foreach (Sv2CaptureViewModel capture in pipelineViewModel.Captures.Where(m => m.UserAction == UserAction.Add))
			{
				audioSources.Add(capture);
			}

			foreach (Sv2AnalogAudioCaptureViewModel analogAudioCapture in pipelineViewModel.AnalogAudioCaptures.Where(m => m.UserAction == UserAction.Add))
			{
				audioSources.Add(analogAudioCapture);
			}

			if (pipelineViewModel.MicrophoneAudioCapture != null && pipelineViewModel.MicrophoneAudioCapture.UserAction == UserAction.Add)
			{
				audioSources.Add(pipelineViewModel.MicrophoneAudioCapture);
			}
		}

		/// <summary>
		/// The layout list is picked again only for a valid frame size, so a value that is out of
		/// range while being typed does not switch lists. Source positions and encoder data are
		/// still updated for every change.
		/// </summary>
		private void FrameSizePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			if (IsFrameSizeValid(this.processorModule.Settings.FrameSize))
			{
				UpdateLayoutListAndSelection();
			}

			UpdateProcessorSourcePositions();
			UpdateAreSettingsDirty();
			UpdateHasInvalidSettings();
			RefreshEncodersInputData();
		}

		private bool IsFrameSizeValid(Size frameSize)
		{
			if(frameSize == null)
			{
				return false;
			}
			if (frameSize.Width < MinFrameSize || frameSize.Width > MaxFrameSize || frameSize.Width % FrameWidthIncrement != 0)
			{
				return false;
			}
			if (frameSize.Height < MinFrameSize || frameSize.Height > MaxFrameSize || frameSize.Height % FrameHeightIncrement != 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Detaches from the encoder before removing it, so a removed encoder keeps no link to this
		/// view model.
		/// </summary>
		private void EncoderViewModel_RemovedSelfHandler(object sender, ModuleViewEventArgs e)
		{
			e.ModuleViewModel.RemovedSelf -= EncoderViewModel_RemovedSelfHandler;
			encoders.Remove(e.ModuleViewModel as Sv2EncoderViewModel);
		}

		private void SourceViewModel_RemovedSelfHandler(object sender, ModuleViewEventArgs e)
		{
			e.ModuleViewModel.PropertyChanged -= SourceViewModel_PropertyChangedHandler;
			e.ModuleViewModel.RemovedSelf -= SourceViewModel_RemovedSelfHandler;
			videoSources.Remove(e.ModuleViewModel as Sv2ProcessorSourceViewModel);
		}

		private void SourceViewModel_PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of capture or frame rate divider affects encoder input. A change in a
			// source's dirty state is passed up into this module's dirty state.
			if (e.PropertyName == "Capture" || e.PropertyName == "FrameRateDivider")
			{
				RefreshEncodersInputData();
			}
			else if(e.PropertyName == "AreLocalSettingsDirty")
			{
				UpdateAreSettingsDirty();
			}
		}

		private void Sources_CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Adding or removing a source can change whether settings are adjustable; sibling
			// flags are refreshed for the new count.
			AreVideoSettingsAdjustable = videoSources.Count > 1 || InputFailSafe;
			UpdateAreConnectionsDirty();
			Sv2ModuleViewModelBase.UpdateModuleHasSiblings(this.videoSources, this.videoSources.Count);
		}

		private void Encoders_CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateAreConnectionsDirty();
			Sv2ModuleViewModelBase.UpdateModuleHasSiblings(this.encoders, this.encoders.Count);
		}

		private void RefreshEncodersInputData()
		{
			// For each encoder the H.264 level is recalculated first, then the effective input
			// data, and then its invalid and warning state, which depend on those values.
			foreach(Sv2EncoderViewModel encoder in encoders)
			{
				encoder.UpdateH264Level();
				encoder.UpdateEffectiveInputData();
				encoder.RefreshHasInvalidSettings();
                encoder.RefreshHasWarningProperties();
            }
		}

		/// <summary>
		/// Chooses the layout list that best fits the frame aspect ratio and keeps the previous
		/// layout ID where possible. The fallbacks are a layout that matches the current source
		/// placement, and then the first layout. When no layout list is loaded, the selection is
		/// cleared.
		/// </summary>
		private void UpdateLayoutListAndSelection()
		{
			ProcessorSourceLayoutViewModel newSelectedLayout = null;

			ProcessorSourceLayoutList bestFitLayoutList = FindBestMatchLayoutList(processorModule);

			if (bestFitLayoutList == null)
			{
				selectedLayoutList = null;
				SelectedLayout = null;
				return;
			}

			string prevSelectedLayoutID = SelectedLayout?.Layout?.LayoutID;

			// Views are rebuilt only when the best list changes; otherwise the previous selection
			// is looked up among the existing views.
			if (selectedLayoutList != bestFitLayoutList)
			{
				selectedLayoutList = bestFitLayoutList;
				Layouts.Clear();
				foreach (ProcessorSourceLayout l in selectedLayoutList.Layouts)
				{
					// the aspect ratio is best for this list, but not every layout will be good for the video input count
					ProcessorSourceLayoutViewModel layoutViewModel = IoCContainer.Container.Resolve<ProcessorSourceLayoutViewModel>(new Autofac.NamedParameter("layout", l));
					if (layoutViewModel.Layout.Items.Count <= pipelineViewModel.Captures.Count) //removes corpus with count of sources bigger than the max sources count
					{
						Layouts.Add(layoutViewModel);
					}
					if (l.LayoutID == prevSelectedLayoutID)
					{
						newSelectedLayout = layoutViewModel;
					}
				}
			}
			else
			{
				newSelectedLayout = Layouts.FirstOrDefault(vm => vm.Layout.LayoutID == prevSelectedLayoutID);
			}

			if (newSelectedLayout == null)
			{
				newSelectedLayout = FindMatchingLayout();
			}

			SelectedLayout = newSelectedLayout ?? Layouts.FirstOrDefault();
		}

		/// <summary>
		/// Looks for a layout whose item count equals the number of video processor sources and
		/// whose items match the sources' destination regions. A layout with one item matches by
		/// count alone. For more items, each scaled item rectangle is compared with every source,
		/// and the layout is accepted when the number of distinct matched sources equals the item
		/// count. Returns null when nothing matches.
		/// </summary>
		private ProcessorSourceLayoutViewModel FindMatchingLayout()
		{
			List<IModule> videoSources = new List<IModule>(processorModule.Ins.Where(m => m is VideoProcessorSource));

			foreach (ProcessorSourceLayoutViewModel layoutVm in Layouts)
			{
				if (layoutVm.Layout.Items.Count == videoSources.Count)
				{
					if (layoutVm.Layout.Items.Count == 1)
					{
						return layoutVm;
					}
					else
					{
						HashSet<Guid> matchingItems = new HashSet<Guid>();

						foreach (ProcessorSourceLayoutItem layoutItem in layoutVm.Layout.Items)
						{
							Rectangle destRegion = ScaleLayoutRectangleToFrameSize(layoutItem.Bounds, layoutVm.Layout.WorkSurfaceSize);

							foreach (IModule videoSource in videoSources)
							{
								VideoProcessorSource vps = (VideoProcessorSource)videoSource;

								if (destRegion == vps.Settings.DestinationRegion && !matchingItems.Contains(vps.ModuleID))
								{
									matchingItems.Add(vps.ModuleID);
								}
							}
						}

						if (matchingItems.Count == layoutVm.Layout.Items.Count)
						{
							return layoutVm;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// A list whose aspect-ratio range contains the frame's ratio wins with delta 0, and the
		/// last such list takes precedence. Otherwise the list with the smallest distance outside
		/// its range wins. Example: 1920/1080 ≈ 1.778 is 0.278 from a range [1.3, 1.5] and 0.122
		/// from a range [1.9, 2.4], so the second list is chosen.
		/// </summary>
		private ProcessorSourceLayoutList FindBestMatchLayoutList(AVProcessor processorModule)
		{
			if (processorModule == null)
			{
				return null;
			}

			ProcessorSourceLayoutList bestLayoutList = null;
			double aspectRatioDelta = double.MaxValue;
			double sourceRectAspectRatio = (double)processorModule.Settings.FrameSize.Width / (double)processorModule.Settings.FrameSize.Height;

			foreach (ProcessorSourceLayoutList layoutList in VideoLayoutLists)
			{
				if (sourceRectAspectRatio >= layoutList.MinimumAspectRatio && sourceRectAspectRatio <= layoutList.MaximumAspectRatio)
				{
					aspectRatioDelta = 0.0;
					bestLayoutList = layoutList;
				}
				else if (sourceRectAspectRatio < layoutList.MinimumAspectRatio)
				{
					double delta = layoutList.MinimumAspectRatio - sourceRectAspectRatio;
					if (aspectRatioDelta > delta)
					{
						aspectRatioDelta = delta;
						bestLayoutList = layoutList;
					}
				}
				else
				{
					double delta = sourceRectAspectRatio - layoutList.MaximumAspectRatio;
					if (aspectRatioDelta > delta)
					{
						aspectRatioDelta = delta;
						bestLayoutList = layoutList;
					}
				}
			}

			return bestLayoutList;
		}

		/// <summary>
		/// Changes the number of sources to the selected layout's item count and then places and
		/// renumbers them. With no selected layout, nothing changes.
		/// </summary>
		private void UpdateVideoProcessorSourcesToSelectedLayout()
		{
			if (selectedLayoutViewModel?.Layout == null)
			{
				return;
			}

			ProcessorSourceLayout layoutModel = selectedLayoutViewModel.Layout;

			// Remove extra video sources
			if (layoutModel.Items.Count < videoSources.Count)
			{
				// Goes from the highest index down so that each removal from the end leaves the
				// remaining lower indices valid.
				for (int source = videoSources.Count - 1; source >= layoutModel.Items.Count; source--)
				{
					videoSources[source].RemoveSelf();
				}
			}

			// Add additional video sources
			for (int source = videoSources.Count; source < layoutModel.Items.Count; source++)
			{
				IPipelineInformation currInfo = latestInformation;

				int startPortIndex = 0;
				if (videoSources.Count > 0)
				{
					// The search starts one port after the last source's port, and the minus one
					// is undone by the +1 below. Without pipeline information, port 0 is used; a last
					// source with no capture counts as on port 0.
					startPortIndex = ((videoSources[videoSources.Count - 1]).Capture?.PortIndex ?? 1) - 1;
				}

				if (currInfo != null)
				{
					int info_newPortIndex = (startPortIndex + 1) % currInfo.InputCount;
					// Walks the ports in a ring, wrapping modulo InputCount, and stops at the
					// first port that reports a video signal. If it gets back to the start without
					// finding one, startPortIndex is kept as it is.
					do
					{
						if (currInfo.InputsInformation?[info_newPortIndex].IsVideoSignalPresent ?? false)
						{
							startPortIndex = info_newPortIndex;
							break;
						}

						info_newPortIndex = (info_newPortIndex + 1) % currInfo.InputCount;
					} while (info_newPortIndex != startPortIndex);
				}

				AddVideoSource(startPortIndex);
			}

			UpdateProcessorSourcePositions();

			int cosmeticOrder = 1;
			foreach (Sv2ProcessorSourceViewModel vps in videoSources)
			{
				vps.HasMultipleSources = videoSources.Count > 1;
				vps.CosmeticOrder = cosmeticOrder++;
			}
		}

		/// <summary>
		/// With one source, its destination region is turned off so it fills the frame. With more
		/// sources, a selected layout is needed with at least as many items as sources: item i
		/// gives source i its region, Z order and display order.
		/// </summary>
		private void UpdateProcessorSourcePositions()
		{
			if (videoSources.Count == 1)
			{
				videoSources[0].UseDestinationRegion = false;
				return;
			}

			ProcessorSourceLayout layoutModel = selectedLayoutViewModel.Layout;

			for (int source = 0; source < videoSources.Count; source++)
			{
				videoSources[source].UseDestinationRegion = true;
				Rectangle rect = ScaleLayoutRectangleToFrameSize(layoutModel.Items[source].Bounds, layoutModel.WorkSurfaceSize);
				Size size = rect.GetSize();
				videoSources[source].DestinationRegion.Left = rect.Left;
				videoSources[source].DestinationRegion.Top = rect.Top;
				videoSources[source].DestinationRegion.Width = size.Width;
				videoSources[source].DestinationRegion.Height = size.Height;
				videoSources[source].ZOrder = layoutModel.Items[source].ZOrder;
				videoSources[source].HasMultipleSources = videoSources.Count > 1;
				videoSources[source].CosmeticOrder = source + 1;
			}
		}

		/// <summary>
		/// Scales from the layout's work surface to the current frame size, truncating to whole
		/// pixels. Example: a 1000x1000 surface with item (500,0)–(1000,500) on a 1920x1080 frame
		/// gives scales 1.92 and 1.08 and the rectangle (960,0)–(1920,540).
		/// </summary>
		private Rectangle ScaleLayoutRectangleToFrameSize(Rectangle layoutRectangle, Size layoutSurfaceSize)
		{
			double horizontalScale = (double)this.processorModule.Settings.FrameSize.Width / layoutSurfaceSize.Width;
			double verticalScale = (double)this.processorModule.Settings.FrameSize.Height / layoutSurfaceSize.Height;

			return new Rectangle
			{
				Left = (int)(layoutRectangle.Left * horizontalScale),
				Top = (int)(layoutRectangle.Top * verticalScale),
				Right = (int)(layoutRectangle.Right * horizontalScale),
				Bottom = (int)(layoutRectangle.Bottom * verticalScale)
			};
		}

		/// <summary>
		/// True only when there are at least two sources and the helper reports the processor
		/// format as sub-optimal for every source's capture format; a single mismatch clears it.
		/// </summary>
		private bool IsPixelFormatSubOptimal()
		{
			if (VideoSources.Count <= 1)
			{
				return false;
			}

			bool isAllJPEG = true;
			foreach (Sv2ProcessorSourceViewModel proS in VideoSources)
			{
				if (!PixelFormatExtensions.IsPixelFormatSubOptimal(PixelFormat, proS.Capture.PixelFormat))
				{
					isAllJPEG = false;
				}
			}

			return isAllJPEG;
		}

		/// <summary>
		/// While syncing is on, all sources share the largest group ID found among currentGroupId
		/// and the sources. If that is 0, they take the shared counter, which then advances so the
		/// next group gets a different ID. Example: sources with IDs 0 and 3 both end up in group
		/// 3. Turning syncing off puts every source in group 0.
		/// </summary>
		private void UpdateVidSourceSyncing()
		{
			if (vidSourceSyncing)
			{
				foreach (Sv2ProcessorSourceViewModel vps in VideoSources)
				{
					currentGroupId = Math.Max(currentGroupId, vps.SynchronizationGroupID ?? 0);
				}

				if (currentGroupId > 0)
				{
					foreach (Sv2ProcessorSourceViewModel vps in VideoSources)
					{
						vps.SynchronizationGroupID = currentGroupId;
					}
				}
				else
				{
					foreach (Sv2ProcessorSourceViewModel vps in VideoSources)
					{
						vps.SynchronizationGroupID = groupID;
					}

					groupID++;
				}
			}
			else
			{
				foreach (Sv2ProcessorSourceViewModel vps in VideoSources)
				{
					vps.SynchronizationGroupID = 0;
				}
			}
		}

		/// <summary>
		/// Receives the static event for all observable objects and reacts only to capture view
		/// models whose audio format or fail-safe audio setting changed, since those affect the
		/// fail-safe compatibility check.
		/// </summary>
		private void ObservablePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			if (sender is Sv2CaptureViewModel)
			{
				if (e?.PropertyName == "DigitalAudioFormat" || e?.PropertyName == "EnableFailSafeAudio")
				{
					UpdateHasInvalidSettings();
				}
			}
		}

		/// <summary>
		/// Single-bit flags combined with OR in UpdateHasInvalidSettings, so several invalid
		/// properties can be reported at once.
		/// </summary>
		[Flags]
		public enum InvalidProperty
		{
			None = 0,
			BackgroundColor = 1,
			FrameRate = 2,
			PixelFormat = 4,
			FrameWidth = 8,
			FrameHeight = 0x10,
			AudioSource = 0x20,
            FailSafeAudioNotCompatible = 0x40
		}

		[Flags]
		public enum WarningProperty
		{
			None = 0,
			PixelFormat_SubOptimal = 1,
		}
	}
}
