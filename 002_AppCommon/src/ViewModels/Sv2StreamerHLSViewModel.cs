/*
 * Holds the HLS ladder setup of one streamer module fed by an encoder, either generated from the
 * input size and encoder bitrate or chosen from a manual list built from auto levels, an XML file
 * beside the assembly and the levels already on the device. Every path ends by setting
 * AutoLadderLevelsSettings, whose setter calls UpdatePipeline to remove sibling encoder/streamer
 * pairs and add a cloned pair for each level that differs from the input. Sibling HLS streamers
 * with the same master encoder ID get shared fields copied by SynchronizeHSLModules. The XML data
 * and FPS decimation list are static and reloaded by each constructor.
 */
using Newtonsoft.Json;
using QUALETRO.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
	public class Sv2StreamerHLSViewModel : Sv2StreamerBaseViewModel
	{
		#region Fields

		/// <summary>
		/// Number of levels requested from the auto generator when auto levels are offered as
		/// candidates in manual mode, independent of MaxEncodingLadders.
		/// </summary>
		private static readonly int MaxNbLadderLevels = 6;

		/// <summary>
		/// Resolved against the executing assembly's folder when loading, but against the current
		/// working directory when the template is written.
		/// </summary>
		private static readonly string HLSManualConfigFileName = "HlsCustomResolutionsData.xml";
		private readonly Streamer<HLSSettings> streamerModule;
		/// <summary>
		/// Levels currently chosen for the pipeline in either mode; despite the name, manual
		/// choices also end up here through UpdateManualHLSLevelSettings.
		/// </summary>
		private List<HLSLadderLevelSettings> autoLadderLevelSettings = new List<HLSLadderLevelSettings>();
		private List<ManualLadderLevelItem> availableManualLadderLevels = new List<ManualLadderLevelItem>();
		/// <summary>
		/// Snapshot of the levels last written to the pipeline, compared by IsUpdateRequired; after
		/// a mode switch or a manual gather it refers to the same list object as
		/// manualLaddersLevelsSettingOnDevice.
		/// </summary>
		private List<HLSLadderLevelSettings> laddersLevelsSettingOnDevice = new List<HLSLadderLevelSettings>();
		private List<HLSLadderLevelSettings> manualLaddersLevelsSettingOnDevice = new List<HLSLadderLevelSettings>();
		private int videoSignalWidth = 1920;
		private int videoSignalHeight = 1080;
		private LadderLevelsInformationSource manualLadderLevelsDataGridContent = LadderLevelsInformationSource.Auto;
		/// <summary>
		/// Static, so every instance shares it; LoadManualResolutionListFromXmlFile replaces it
		/// with the union of these dividers and the ones in the XML file.
		/// </summary>
		private static List<FpsDecimation> staticAvailableFpsDecimations = new List<FpsDecimation> { new FpsDecimation(1), new FpsDecimation(2), new FpsDecimation(4), new FpsDecimation(8) };
		private static ManualResolutionsDescription manualSettingsInfoFromXmlFile = new ManualResolutionsDescription();
		#endregion

		#region Constructor
		public Sv2StreamerHLSViewModel(
			Streamer<HLSSettings> streamerModule,
			Streamer<HLSSettings> referenceStreamerModule,
			Pipeline pipeline,
			string unitAddress,
			List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
			DateTime currentDeviceTime,
			int videoSignalWidth,
			int videoSignalHeight)
			: base(streamerModule, referenceStreamerModule, pipeline, streamerModule.Settings, unitAddress, availableStreamingNetworkInterfaces, currentDeviceTime)
		{
			// The field is assigned before LoadManualResolutionListFromXmlFile and the gathers
			// below, which all read it.
			this.streamerModule = streamerModule;
			this.videoSignalWidth = videoSignalWidth;
			this.videoSignalHeight = videoSignalHeight;

			// Loaded first so that BuildManualLadderSettings below can already merge the XML
			// sections.
			LoadManualResolutionListFromXmlFile();

			// The event is static, so it holds this instance until RemoveSelf unsubscribes.
			ObservableObject.ObservablePropertyChanged += ObservablePropertyChangedHandler;

			// Assumes the streamer is fed by an Encoder; any other input makes the cast null and
			// the next line throws.
			var encoder = this.streamerModule.In as Encoder;
			// The master encoder ID must be set before gathering, because both gather methods and
			// the synchronization filter sibling streamers by it.
			this.streamerModule.Settings.MasterEncoderModuleID = encoder.ModuleID;
			if (!UseAutoLadderConfiguration)
			{
				// Gather the Manual settings from HLS modules
				GatherManualSettingsFromHLSModules();

				// Turns the gathered device levels into enabled "From device" candidates, merged
				// with the other selected sources.
				BuildManualLadderSettings();
			}
			else
			{
				// Gather the Auto settings from the HLS modules
				GatherAutoLadderSettingsFromHLSModules();

				// A zero level count is raised to one; the setter then regenerates the auto
				// levels, which in turn updates the pipeline.
				if (MaxEncodingLadders == 0)
					MaxEncodingLadders = 1;
			}

			// Run last so validity reflects all settings gathered above.
			UpdateHasInvalidSettings();
		}

		#endregion

		#region Public properties
		public List<ManualLadderLevelItem> AvailableManualLadderSettings
		{
			get => availableManualLadderLevels;
			set
			{
				// Compared by reference, so assigning a freshly built list always raises the
				// change and revalidates.
				if (availableManualLadderLevels != value)
				{
					availableManualLadderLevels = value;

					// The list itself is not pushed to the pipeline here;
					// UpdateManualHLSLevelSettings converts the enabled items later.
					SignalPropertyChanged("AvailableManualLadderSettings");

					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public string HLSMasterName
		{
			get => streamerModule.Settings.HlsMaster;
			set
			{
				if (streamerModule.Settings.HlsMaster != value)
				{
					streamerModule.Settings.HlsMaster = value;

					// The master name is a shared field, so siblings are updated before listeners
					// are notified.
					SynchronizeHSLModules();

					SignalPropertyChanged("HLSMasterName");

					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public List<HLSLadderLevelSettings> AutoLadderLevelsSettings
		{
			get => autoLadderLevelSettings;
			set
			{
				// Reference comparison: any newly built list, even with equal content, runs the
				// pipeline update, which then uses IsUpdateRequired to decide whether modules
				// really change.
				if (autoLadderLevelSettings != value)
				{
					autoLadderLevelSettings = value;

					SignalPropertyChanged("AutoLadderLevelsSettings");

					// update the pipeline
					UpdatePipeline();

					UpdateAreSettingsDirty();
					UpdateHasInvalidSettings();
				}
			}
		}

		public bool UseAutoLadderConfiguration
		{
			get => streamerModule.Settings.UseAutoLadderConfiguration;
			set
			{
				if (streamerModule.Settings.UseAutoLadderConfiguration != value)
				{
					streamerModule.Settings.UseAutoLadderConfiguration = value;

					// The device snapshot is swapped between modes: entering auto keeps the
					// current snapshot as the manual one, and leaving auto restores it so the
					// manual candidates show what was on the device.
					if (value)
					{
						// we go from manual to auto
						manualLaddersLevelsSettingOnDevice = laddersLevelsSettingOnDevice;
						// update the auto setting
						GenerateAutoLadderLevels();
					}
					else
					{
						// we go from auto to manual
						laddersLevelsSettingOnDevice = manualLaddersLevelsSettingOnDevice;
						// update the manual 
						BuildManualLadderSettings();
					}

					// Propagates the new mode flag to sibling streamers sharing the master encoder
					// ID.
					SynchronizeHSLModules();

					SignalPropertyChanged("UseAutoLadderConfiguration");
					UpdateAreSettingsDirty();
				}
			}
		}

		public int MaxEncodingLadders
		{
			get => streamerModule.Settings.MaxLadderLevel;
			set
			{
				if (streamerModule.Settings.MaxLadderLevel != value)
				{
					streamerModule.Settings.MaxLadderLevel = value;

					// Regenerates the auto levels even in manual mode; through the
					// AutoLadderLevelsSettings setter this can rebuild the pipeline.
					GenerateAutoLadderLevels();

					SignalPropertyChanged("MaxEncodingLadders");
					UpdateAreSettingsDirty();
				}
			}
		}

		public string StreamURI => GetFormattedStreamSourceAddress();

		public bool IncludeAutoLadderLevels
		{
			// The Include* properties below read and toggle single bits of the same source mask;
			// each toggle rebuilds the manual candidate list.
			get => manualLadderLevelsDataGridContent.HasFlag(LadderLevelsInformationSource.Auto);
			set
			{
				if (manualLadderLevelsDataGridContent.HasFlag(LadderLevelsInformationSource.Auto) != value)
				{
					if (value)
						manualLadderLevelsDataGridContent |= LadderLevelsInformationSource.Auto;
					else
						manualLadderLevelsDataGridContent &= ~LadderLevelsInformationSource.Auto;

					BuildManualLadderSettings();

					SignalPropertyChanged("IncludeAutoLadderLevels");
				}
			}
		}

		public bool ShowCheckboxInclude16by9SectionFromXML
		{
			// When the XML description is null, the lifted comparison null > 0 yields false,
			// hiding the checkbox.
			get => manualSettingsInfoFromXmlFile?.ItemsAspect16_9.Count > 0;
		}

		public bool ShowCheckboxInclude4by3SectionFromXML
		{
			get => manualSettingsInfoFromXmlFile?.ItemsAspect4_3.Count > 0;
		}

		public bool ShowCheckboxIncludeCustomSectionFromXML
		{
			get => manualSettingsInfoFromXmlFile?.ItemsAspectCustom.Count > 0;
		}

		public bool Include4by3SectionFromXML
		{
			get => manualLadderLevelsDataGridContent.HasFlag(LadderLevelsInformationSource.Aspect4_3);
			set
			{
				if (manualLadderLevelsDataGridContent.HasFlag(LadderLevelsInformationSource.Aspect4_3) != value)
				{
					if (value)
						manualLadderLevelsDataGridContent |= LadderLevelsInformationSource.Aspect4_3;
					else
						manualLadderLevelsDataGridContent &= ~LadderLevelsInformationSource.Aspect4_3;

					BuildManualLadderSettings();

					SignalPropertyChanged("Include4by3SectionFromXML");
				}
			}
		}

		public bool Include16by9SectionFromXML
		{
			get => manualLadderLevelsDataGridContent.HasFlag(LadderLevelsInformationSource.Aspect16_9);
			set
			{
				if (manualLadderLevelsDataGridContent.HasFlag(LadderLevelsInformationSource.Aspect16_9) != value)
				{
					if (value)
						manualLadderLevelsDataGridContent |= LadderLevelsInformationSource.Aspect16_9;
					else
						manualLadderLevelsDataGridContent &= ~LadderLevelsInformationSource.Aspect16_9;

					BuildManualLadderSettings();

					SignalPropertyChanged("Include16by9SectionFromXML");
				}
			}
		}

		public bool IncludeCustomSectionFromXML
		{
			get => manualLadderLevelsDataGridContent.HasFlag(LadderLevelsInformationSource.Aspect_custom);
			set
			{
				if (manualLadderLevelsDataGridContent.HasFlag(LadderLevelsInformationSource.Aspect_custom) != value)
				{
					if (value)
						manualLadderLevelsDataGridContent |= LadderLevelsInformationSource.Aspect_custom;
					else
						manualLadderLevelsDataGridContent &= ~LadderLevelsInformationSource.Aspect_custom;

					BuildManualLadderSettings();

					SignalPropertyChanged("IncludeCustomSectionFromXML");
				}
			}
		}

		public bool IsNetworkInterfaceIPv6
		{
			get => streamerModule.Settings.IsNetworkInterfaceIPv6;
			set
			{
				if (streamerModule.Settings.IsNetworkInterfaceIPv6 != value)
				{
					streamerModule.Settings.IsNetworkInterfaceIPv6 = value;

					SignalPropertyChanged("IsNetworkInterfaceIPv6");
				}
			}
		}

		public List<FpsDecimation> AvailableFpsDecimations => staticAvailableFpsDecimations;
		#endregion

		#region Public Methods
		public string GetFormattedStreamSourceAddress()
		{
			string ipAddress = GetStreamSourceAddress();
			// A colon marks an IPv6 literal, which gets brackets so it can be joined with a port
			// in a URI; IPv4 and names pass through unchanged.
			if (ipAddress.Contains(":"))
			{ // wraps IPv6 in square brackets
				return "[" + ipAddress + "]";
			}
			return ipAddress;
		}

		public override void RefreshHasInvalidSettings()
		{
			UpdateHasInvalidSettings();
		}

		public override string GetDefaultFriendlyName()
		{
			// Combines the localized protocol name with the master playlist name, separated by an
			// underscore.
			return StringProvider.LoadString(Protocol) + "_" + streamerModule.Settings.HlsMaster;
		}

		/// <summary>
		/// Walks every encoder's outputs rather than the module list, so only streamers connected
		/// to an encoder are reached.
		/// </summary>
		public void SynchronizeHSLModules()
		{
			// search encoder module in the pipeline
			foreach (Encoder encoder in Pipeline.Modules.Where(m => m is Encoder))
			{
				// Is there some HLS module outs of that encoder
				foreach (Streamer<HLSSettings> streamer in encoder.Outs.Where(m => m is Streamer<HLSSettings>))
				{
					// Siblings are matched by master encoder ID, so cloned ladder streamers
					// created by UpdatePipeline (which carry the same ID in their cloned settings)
					// receive these shared fields.
					Streamer<HLSSettings> hlsModule = streamer as Streamer<HLSSettings>;

					// Synchronize only the HLS modules with the same Encoder Module ID and not the editing HLS module
					if (hlsModule.Settings.MasterEncoderModuleID == streamerModule.Settings.MasterEncoderModuleID
						&& hlsModule != streamerModule)
					{
						// Force the synchronization of the HSL Master modules
						hlsModule.Settings.MaxLadderLevel = streamerModule.Settings.MaxLadderLevel;
						hlsModule.Settings.HlsMaster = streamerModule.Settings.HlsMaster;
						hlsModule.Settings.ActionButtonID = streamerModule.Settings.ActionButtonID;
						hlsModule.Settings.UserAction = streamerModule.Settings.UserAction;
						hlsModule.Settings.NetworkInterface = streamerModule.Settings.NetworkInterface;
						hlsModule.Settings.StreamSourceAddress = streamerModule.Settings.StreamSourceAddress;
						hlsModule.Settings.FriendlyName = streamerModule.Settings.FriendlyName;
						hlsModule.Settings.UseAutoLadderConfiguration = streamerModule.Settings.UseAutoLadderConfiguration;
					}
				}
			}
		}

		public override void PropagateStreamingNetworkInterfaceChange()
		{
			HLSSettings innerModuleSettings = streamerModule.Settings;
			// IPv6 is assumed when the source address is an IPv6 unicast literal or the automatic
			// IPv6 marker; anything else, including the automatic IPv4 marker, counts as IPv4.
			IsNetworkInterfaceIPv6 = IPAddressStringHelper.IsIPv6UnicastAddress(innerModuleSettings.StreamSourceAddress) || innerModuleSettings.StreamSourceAddress == StreamSourceAddressAutomatic.Ipv6;
			// Synchronize only the HLS modules with the same Encoder PID not the editing HLS module
			SynchronizeHSLModules();
			// StreamURI is computed from the address, so it is re-signalled explicitly.
			SignalPropertyChanged("StreamURI");
			UpdateAreSettingsDirty();
		}

		public override void RemoveSelf()
		{
			// Unsubscribes first so the static event no longer reaches this instance during
			// teardown.
			ObservableObject.ObservablePropertyChanged -= ObservablePropertyChangedHandler;

			// Delete all Ladders if any
			RemoveAllLaddersModules();

			// The ladder pairs are removed before this streamer itself, because
			// RemoveAllLaddersModules matches siblings through this streamer's settings.
			Pipeline.DisconnectAndRemove(Module);

			SignalRemovedSelf();
			SignalPropertyChanged("HLSMasterName");

			// remove the selection from the selection list.
			IsSelected = false;
		}

		public void UpdateVideoInputData(int videoSignalWidth, int videoSignalHeight)
		{
			// Same dimensions do nothing; otherwise auto mode regenerates levels and the pipeline,
			// while manual mode only rebuilds candidates and leaves the pipeline until the user
			// applies them.
			if (this.videoSignalWidth != videoSignalWidth || this.videoSignalHeight != videoSignalHeight)
			{
				this.videoSignalWidth = videoSignalWidth;
				this.videoSignalHeight = videoSignalHeight;

				if (UseAutoLadderConfiguration)
				{
					GenerateAutoLadderLevels();
					UpdatePipeline();
				}
				else
				{
					BuildManualLadderSettings();
				}
			}
		}

		/// <summary>
		/// Converts enabled manual items into ladder settings in list order, numbering them from
		/// zero and stamping each with the total.
		/// </summary>
		public void UpdateManualHLSLevelSettings()
		{
			List<HLSLadderLevelSettings> ladderLevelSettings = new List<HLSLadderLevelSettings>();
			int index = 0;
			// Example: three enabled items give indexes 0, 1 and 2, each with LadderCount 3.
			int nbLadderCount = AvailableManualLadderSettings.Count(p => p.IsEnabled);
			foreach (var item in AvailableManualLadderSettings.Where(p => p.IsEnabled))
			{
				ladderLevelSettings.Add(new HLSLadderLevelSettings
				{
					LadderVideoSize = new Size
					{
						Width = item.VideoFrameSize.Width,
						Height = item.VideoFrameSize.Height
					},
					VideoBitRate = (int)(item.VideoTargetBitRate * 1000),
					LadderIndex = index++,
					LadderCount = nbLadderCount,
					FrameRateDivider = item.FpsDecimation.FrameRateDivider,
				});
			}
			// Going through the property setter is what triggers UpdatePipeline.
			AutoLadderLevelsSettings = ladderLevelSettings;
		}

		protected override void UpdateHasInvalidSettings()
		{
			InvalidProperty invalidProperties = this.GetBaseInvalidProperties();
			// Clears the StreamURI bit from the base result so it never counts as invalid here.
			invalidProperties &= ~InvalidProperty.StreamURI; // stream URI is not applicable

			InvalidProperties = invalidProperties;  // this will trigger notifications in the WPF app
			HasLocalInvalidSettings = invalidProperties != 0;
		}

		protected override void UpdateAreSettingsDirty()
		{
			// Dirty when there is no reference module or its settings differ by the settings
			// type's != operator; a reference that is not an HLS streamer yields null and so
			// compares as different.
			bool areSettingsDirty = (ReferenceModule == null || streamerModule.Settings != (ReferenceModule as Streamer<HLSSettings>)?.Settings);
			AreLocalSettingsDirty = areSettingsDirty;
		}

		private static void LoadManualResolutionListFromXmlFile()
		{
			// A missing file leaves the static description and FPS list as they were.
			string xmlPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), HLSManualConfigFileName);
			if (File.Exists(xmlPath))
			{
				try
				{
					// Create an XmlReader object for the input stream.
					using (var stream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read))
					{
						if (stream == null)
						{
							throw new ArgumentNullException("stream");
						}

						try
						{
							using (XmlReader xml = XmlReader.Create(stream))
							{
								XmlSerializer xmlSerializer = new XmlSerializer(typeof(ManualResolutionsDescription));

								// The deserialized description replaces the static one before the
								// FPS union is built, so a failure after this line keeps the new
								// description with the old FPS list.
								manualSettingsInfoFromXmlFile = xmlSerializer.Deserialize(xml) as ManualResolutionsDescription;

								// add supported FPS decimations from the published one
								HashSet<FpsDecimation> fpss = new HashSet<FpsDecimation>(staticAvailableFpsDecimations, new FpsDecimationEqualityComparer());

								// add from local param file
								foreach (var item16_9 in manualSettingsInfoFromXmlFile.ItemsAspect16_9)
								{
									fpss.Add(item16_9.FpsDecimation);
								}
								foreach (var item4_3 in manualSettingsInfoFromXmlFile.ItemsAspect4_3)
								{
									fpss.Add(item4_3.FpsDecimation);
								}
								foreach (var itemCustom in manualSettingsInfoFromXmlFile.ItemsAspectCustom)
								{
									fpss.Add(itemCustom.FpsDecimation);
								}
								// order them
								staticAvailableFpsDecimations = fpss.OrderBy(t => t.FrameRateDivider).ToList();
							}
						}
						catch (XmlException)
						{
						}
						catch (InvalidOperationException)
						{
						}
					}
				}
				catch (SystemException)
				{ }
			}
		}

		// used to create the HlsCustomResolutionsData.xml template
		private static void CreateTemplateXmlFile()
		{
			var xmlDesc = new ManualResolutionsDescription();

			// These rules are only stated in the file text; nothing in this class checks them when
			// the file is loaded.
			xmlDesc.Description = "File for specifying the custom resolutions, video bitrate and fps to be added when HSL streaming levels are configured using manual option." +
				"The height must be between 64 and 4096 and be even." +
				"The width must be between 64 and 4096 and be a multiple of 16. " +
				"The bitrate is rounded to the next kb boundary.";

			// add two custom 16:9 ladders
			xmlDesc.ItemsAspect16_9.Add(new ManualLadderLevelItem { VideoTargetBitRate = 15.0, VideoFrameSize = new Size { Width = 1280, Height = 720 }, Description = "HD Ready (720p)", FpsDecimation = new FpsDecimation(1) });
			xmlDesc.ItemsAspect16_9.Add(new ManualLadderLevelItem { VideoTargetBitRate = 25.0, VideoFrameSize = new Size { Width = 2560, Height = 1440 }, Description = "QHD (1440p)", FpsDecimation = new FpsDecimation(2) });

			// add two custom 4:3 ladders
			xmlDesc.ItemsAspect4_3.Add(new ManualLadderLevelItem { VideoTargetBitRate = 10.0, VideoFrameSize = new Size { Width = 1920, Height = 1440 }, Description = "4:3 - 1920×1440", FpsDecimation = new FpsDecimation(3) });
			xmlDesc.ItemsAspect4_3.Add(new ManualLadderLevelItem { VideoTargetBitRate = 15.0, VideoFrameSize = new Size { Width = 1024, Height = 768 }, Description = "4:3 - XGA", FpsDecimation = new FpsDecimation(4) });

			// add 16:10 ladders
			xmlDesc.ItemsAspectCustom.Add(new ManualLadderLevelItem { VideoTargetBitRate = 15.0, VideoFrameSize = new Size { Width = 1280, Height = 800 }, Description = "16:10 - 1280×800", FpsDecimation = new FpsDecimation(8) });
			xmlDesc.ItemsAspectCustom.Add(new ManualLadderLevelItem { VideoTargetBitRate = 15.0, VideoFrameSize = new Size { Width = 1680, Height = 1050 }, Description = "16:10 - 1680×1050", FpsDecimation = new FpsDecimation(1) });

			// serialize into xml
			using (var stream = new FileStream(HLSManualConfigFileName, FileMode.Create, FileAccess.Write))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ManualResolutionsDescription));
				serializer.Serialize(stream, xmlDesc);
				stream.Close();
			}
		}

		// get manual ladder levels from the enabled HLS streamer settings
		private void GatherManualSettingsFromHLSModules()
		{
			// Cleared and refilled in place; since the two device-snapshot fields can refer to the
			// same list, this also empties the other one when they do.
			manualLaddersLevelsSettingOnDevice.Clear();

			// search from other streamer HLS in the pipeline
			foreach (Streamer<HLSSettings> streamer in Pipeline.Modules.Where(m => m is Streamer<HLSSettings>))
			{
				Streamer<HLSSettings> hlsModule = streamer as Streamer<HLSSettings>;

				// only the HLS modules with the same Encoder Module ID
				if (hlsModule.Settings.MasterEncoderModuleID == streamerModule.Settings.MasterEncoderModuleID
					&& hlsModule.Settings.LadderLevelSettings.IsEnabled
					&& !hlsModule.Settings.UseAutoLadderConfiguration)
				{
					manualLaddersLevelsSettingOnDevice.Add(hlsModule.Settings.LadderLevelSettings);
				}
			}

			// From here on both snapshot fields refer to the same list object.
			laddersLevelsSettingOnDevice = manualLaddersLevelsSettingOnDevice;
		}

		// get auto ladder levels from the HLS streamer settings
		private void GatherAutoLadderSettingsFromHLSModules()
		{
			// Clears in place, which also affects the manual snapshot when both fields refer to
			// one list.
			laddersLevelsSettingOnDevice.Clear();

			// search from other streamer HLS in the pipeline
			foreach (Streamer<HLSSettings> streamer in Pipeline.Modules.Where(m => m is Streamer<HLSSettings>))
			{
				Streamer<HLSSettings> hlsModule = streamer as Streamer<HLSSettings>;

				// only the HLS modules with the same Encoder Module ID
				if (hlsModule.Settings.MasterEncoderModuleID == streamerModule.Settings.MasterEncoderModuleID
					&& hlsModule.Settings.UseAutoLadderConfiguration)
				{
					// Only streamers in auto mode on the same master encoder count toward the auto
					// snapshot.
					laddersLevelsSettingOnDevice.Add(hlsModule.Settings.LadderLevelSettings);
				}
			}
		}

		private void UpdatePipeline()
		{
			// Skips all module changes when the chosen levels already match the last written
			// snapshot.
			if (IsUpdateRequired())
			{
				var encoder = streamerModule.In as Encoder;

				if (encoder != null)
				{
					// Remove existing all Ladders if any
					RemoveAllLaddersModules();

					// As we will have an Auto ladder, let's disable the existing general setting
					streamerModule.Settings.LadderLevelSettings.IsEnabled = false;

					foreach (var m in AutoLadderLevelsSettings)
					{
						// if a specific resolution or video fps is set : add it to a new Encoder -> Streamer couple in the pipeline
						if (m.LadderVideoSize.Width != videoSignalWidth || m.LadderVideoSize.Height != videoSignalHeight || m.FrameRateDivider > 1)
						{
							// instanciate new Streamer m.
							var sv2Streamer = new Streamer<HLSSettings>()
							{
								Settings = streamerModule.Settings.DeepClone() as HLSSettings
							};
							// write the ladder info for this instance
							sv2Streamer.Settings.LadderLevelSettings = m;
							sv2Streamer.Settings.LadderLevelSettings.IsEnabled = true;

							// instanciate new Encoder m.
							var sv2Encoder = new Encoder
							{
								Settings = encoder.Settings.DeepClone() as EncoderSettings
							};
							// write the video info for this instance
							sv2Encoder.Settings.Video.FrameSize.Height = m.LadderVideoSize.Height;
							sv2Encoder.Settings.Video.FrameSize.Width = m.LadderVideoSize.Width;
							sv2Encoder.Settings.Video.TargetBitrate = m.VideoBitRate;
							sv2Encoder.Settings.Video.RateControl.MaxBitrate = m.VideoBitRate;
							// Target and maximum bitrate are both set to the level's bitrate,
							// while other encoder settings stay as cloned from the master encoder.
							sv2Encoder.Settings.Video.FrameRateDivider = m.FrameRateDivider;

							// add in the Pipeline
							Pipeline.Modules.Add(sv2Encoder);
							Pipeline.Modules.Add(sv2Streamer);

							// connect out the other module
							Pipeline.Connect(encoder.In, sv2Encoder);
							Pipeline.Connect(sv2Encoder, sv2Streamer);
						}
						else // uses the existing level
						{
							// A clone is stored so later edits to the chosen list do not change
							// this streamer's settings.
							streamerModule.Settings.LadderLevelSettings = m.DeepClone() as HLSLadderLevelSettings;
							streamerModule.Settings.LadderLevelSettings.IsEnabled = true;
						}
					}

					// store the settings that we currently have on device
					laddersLevelsSettingOnDevice = AutoLadderLevelsSettings;
				}
			}
		}

		private bool IsUpdateRequired()
		{
			// In auto mode, a level count different from MaxEncodingLadders also forces an update,
			// so a generator returning fewer levels than requested rebuilds on every call.
			if (UseAutoLadderConfiguration)
			{
				// Lets detect an update of the pipeline is required
				if ((MaxEncodingLadders != AutoLadderLevelsSettings.Count())
					|| (laddersLevelsSettingOnDevice.Count() != AutoLadderLevelsSettings.Count())
					|| laddersLevelsSettingOnDevice.Where((l, i) => l != AutoLadderLevelsSettings[i]).Any())
				{
					return true;
				}
			}
			else
			{
				// Manual: do not update if same number of levels and content
				if (laddersLevelsSettingOnDevice.Count() == AutoLadderLevelsSettings.Count())
				{
					for (int i = 0; i < AutoLadderLevelsSettings.Count(); i++)
					{
						if (laddersLevelsSettingOnDevice[i] != AutoLadderLevelsSettings[i])
						{
							// content for manual resolution have updated
							return true;
						}
					}
				}
				else
				{
					// the number of levels has changed
					return true;
				}
			}

			// else no change
			return false;
		}

		// remove all ladders (Encoder and Streamer) from the pipeline
		private void RemoveAllLaddersModules()
		{
			// Modules are collected first and removed afterwards, because removing them while
			// iterating Pipeline.Modules and encoder outputs would change those collections
			// mid-enumeration.
			List<IModule> moduleToRemove = new List<IModule>();
			// search encoder module in the pipeline
			foreach (Encoder encoder in Pipeline.Modules.Where(m => m is Encoder))
			{
				// Is there some HLS module outs of that encoder
				foreach (Streamer<HLSSettings> streamer in encoder.Outs.Where(m => m is Streamer<HLSSettings>))
				{
					Streamer<HLSSettings> hlsModule = streamer as Streamer<HLSSettings>;

					// only the HLS modules with the same Encoder Module ID and not the editing HLS module
					if (hlsModule.Settings.MasterEncoderModuleID == streamerModule.Settings.MasterEncoderModuleID
						&& hlsModule != streamerModule)
					{
						// Each sibling's feeding encoder is removed together with it; this
						// streamer and its master encoder are excluded.
						moduleToRemove.Add(hlsModule.In);
						moduleToRemove.Add(streamer);
					}
				}
			}

			foreach (var module in moduleToRemove)
			{
				Pipeline.DisconnectAndRemove(module);
			}
		}

		private void GenerateAutoLadderLevels()
		{
			// Assigning the generated list through the property lets the setter update the
			// pipeline.
			var maxEncodingLadders = MaxEncodingLadders;
			var ladderLevels = GetAutoLaddersLevels(maxEncodingLadders);
			AutoLadderLevelsSettings = ladderLevels;
		}

		private List<HLSLadderLevelSettings> GetAutoLaddersLevels(int maxEncodingLadders)
		{
			// Without an encoder input, an empty list is returned and no levels are generated.
			var encoder = streamerModule.In as Encoder;
			List<HLSLadderLevelSettings> ladderLevels = new List<HLSLadderLevelSettings>();

			if (encoder != null)
			{
				// Levels are derived from the current input size and the master encoder's target
				// bitrate.
				ladderLevels = HLSLadderLevelsHelper.GetLadderLevels(maxEncodingLadders, new Size { Width = videoSignalWidth, Height = videoSignalHeight }, encoder.Settings.Video.TargetBitrate);
			}

			return ladderLevels;
		}

		private void BuildManualLadderSettings()
		{
			// Candidates are appended in a fixed order: auto levels, 16:9, 4:3, custom XML items,
			// then device levels.
			List<ManualLadderLevelItem> manualSettings = new List<ManualLadderLevelItem>();

			if (IncludeAutoLadderLevels)
			{
				var autoSettings = GetAutoLaddersLevels(MaxNbLadderLevels);
				foreach (var autoSetting in autoSettings)
				{
					// Auto candidates are capped at MaxNbLadderLevels and always use divider 1;
					// 4500 in ladder units shows as 4.5.
					manualSettings.Add(new ManualLadderLevelItem() { Description = "Auto generated", VideoFrameSize = autoSetting.LadderVideoSize, VideoTargetBitRate = autoSetting.VideoBitRate / 1000d, FpsDecimation = new FpsDecimation(1) });
				}
			}

			if (Include16by9SectionFromXML)
			{
				// XML items are added as the same objects held in the static description, so edits
				// to them are shared by every instance.
				manualSettings.AddRange(manualSettingsInfoFromXmlFile?.ItemsAspect16_9);
			}
			if (Include4by3SectionFromXML)
			{
				manualSettings.AddRange(manualSettingsInfoFromXmlFile?.ItemsAspect4_3);
			}
			if (IncludeCustomSectionFromXML)
			{
				manualSettings.AddRange(manualSettingsInfoFromXmlFile?.ItemsAspectCustom);
			}

			// setting from the device
			foreach (HLSLadderLevelSettings ladderLevelV in manualLaddersLevelsSettingOnDevice)
			{
				// Device levels are the only candidates explicitly marked enabled, so a rebuilt
				// list starts out with exactly what the device has.
				manualSettings.Add(new ManualLadderLevelItem() { Description = "From device", VideoFrameSize = ladderLevelV.LadderVideoSize, VideoTargetBitRate = ladderLevelV.VideoBitRate / 1000d, FpsDecimation = new FpsDecimation(ladderLevelV.FrameRateDivider), IsEnabled = true });
			}

			// Always a new list, so the setter raises its change and revalidates.
			AvailableManualLadderSettings = manualSettings;
		}

		// Synchronize the HLS Outs modules
		private void ObservablePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// The static event reports changes from every observable object, so only this
			// instance's own changes are handled.
			if (sender as Sv2StreamerHLSViewModel == this)
			{
				// Only UserAction and FriendlyName trigger propagation here; other shared fields
				// are synchronized by their own setters.
				if (e?.PropertyName == "UserAction" ||
					e?.PropertyName == "FriendlyName")
				{
					SynchronizeHSLModules();
				}
			}
		}
		#endregion

		/// <summary>
		/// Bit flags combine: Auto together with Aspect16_9 is the value 5, meaning auto levels and
		/// the 16:9 XML section are both offered.
		/// </summary>
		[Flags]
		public enum LadderLevelsInformationSource
		{
			None = 0,
			Auto = 1 << 0,
			Aspect4_3 = 1 << 1,
			Aspect16_9 = 1 << 2,
			Aspect_custom = 1 << 3,
			Custom_from_device = 1 << 4,
		};
	}
}
