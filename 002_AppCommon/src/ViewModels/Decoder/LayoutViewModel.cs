using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using QUALETRO;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Extensions;
using AppCommon.ViewModels.Decoder.Extensions;
using AppCommon.ViewModels.Source;
using AppCommon.ViewModels.Utils;
using Autofac;
using KVMClient;

namespace AppCommon.ViewModels.Decoder
{
	#region LayoutViewModel

	public class LayoutViewModel :
		ObservableObject,
		IDisplayLayout,
		INotifyPropertyChanged
	{
		#region Variables

		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(LayoutViewModel));
		private readonly Sv2DecodingViewModel sv2DecodingViewModel;
		private PropertyChangedEventHandler onAudioInformationPropertyChange;

		private CollectionPropertyChangeHelper<PanelViewModel>
			panelCollectionPropertyChangeHelper;

		private CollectionPropertyChangeHelper<OutputViewModel>
			outputCollectionPropertyChangeHelper;
		private CollectionPropertyChangeHelper<OutputViewModel>
			hdmiCollectionPropertyChangeHelper;

		private LayoutLock curLayoutLock;

		#endregion Variables

		#region Properties

		private VideoLayout videoLayout;
		[ObservableProperty(null, null)]
		public VideoLayout VideoLayout
		{
			get { return videoLayout; }
			set {
				SetField<VideoLayout>(
					ref videoLayout, value, propName: "VideoLayout");
			}
		}

		public ObservableCollection<PanelViewModel> Panels { get; } =
			new ObservableCollection<PanelViewModel>();

		[ReadOnly(true)]
		/// <summary>
		/// Update this reference if output is moved from/to outside layout to/inside layout
		/// </summary>
		public ObservableCollection<OutputViewModel> Outputs { get; } =
			new ObservableCollection<OutputViewModel>();

		public OutputViewModel AudioOutput
		{
			get
			{
				return Outputs?
					.Where(p => p.AudioOut != null)
					.FirstOrDefault();
			}
		}

		public OutputViewModel AnalogAudioOutput
		{
			get
			{
				// Port index 4 marks the analog audio out.
				return Outputs?
					.Where(p => p.AudioOut != null)
					.Where(p => p.AudioOut.PortIndex == 4)
					.FirstOrDefault();
			}
		}

		public AudioSourceViewModel AudioSourceViewModel { get; }

		public StreamInformation<ObservableCollection<byte>>
			AudioInformation { get; set; } =
			new StreamInformation<ObservableCollection<byte>>();

		public int BezelInformationX
		{
			get { return bezelInformationX; }
			set { SetField<int>(ref bezelInformationX, value,
				null, () => RefreshLayoutOutputs(), propName: "BezelInformationX"); }
		}

		public int BezelInformationY
		{
			get { return bezelInformationY; }
			set { SetField<int>(ref bezelInformationY, value,
				null, () => RefreshLayoutOutputs(), propName: "BezelInformationY"); }
		}

		public VideoOutModeOperation VideoOutModeOperation
		{
			get
			{
				return Outputs?
					.Where(p => p.VideoOut != null)
					.FirstOrDefault()?
					.VideoOut?.Settings?
					.ModeOperation
					?? VideoOutModeOperation.VideoOutModeOperationDefault;
			}
			set
			{
				// Writes and notifies only when some output has video with missing or different
				// settings. Outputs whose settings are null are skipped by the write.
				if (Outputs?
					.Where(p =>
					{
						if (p.VideoOut != null)
						{
							var settings = p.VideoOut.Settings;
							return settings == null ||
								settings.ModeOperation != value;
						}

						return false;
					}).Any() ?? false)
				{
					Outputs
						.Select(p => p.VideoOut)
						.Where(p => p?.Settings != null)
						.ToList()
						.ForEach(p => p.Settings.ModeOperation = value);
					SignalPropertyChanged("VideoOutModeOperation");
				}
			}
		}

		public PixelFormatModeOperation PixelFormatModeOperation
		{
			get
			{
				return Outputs?
					.Where(p => p.VideoOut != null)
					.FirstOrDefault()?
					.VideoOut?.Settings?
					.PixelFormatModeOperation
					?? PixelFormatModeOperation.PixelFormatModeOperationDefault;
			}
			set
			{
				if (Outputs?
					.Where(p =>
					{
						if (p.VideoOut != null)
						{
							var settings = p.VideoOut.Settings;
							return settings == null ||
								settings.PixelFormatModeOperation != value;
						}

						return false;
					}).Any() ?? false)
				{
					Outputs
						.Select(p => p.VideoOut)
						.Where(p => p?.Settings != null)
						.ToList()
						.ForEach(p => p.Settings.PixelFormatModeOperation = value);
					SignalPropertyChanged("PixelFormatModeOperation");
				}
			}
		}

		public VideoOutMode ForcedVideoOutMode
		{
			get
			{
				return Outputs?
					.Where(p => p.VideoOut != null)
					.FirstOrDefault()?
					.VideoOut?.Settings?
					.ForcedVideoOutMode;
			}
			set
			{
				if (Outputs?
					.Where(p =>
					{
						var videoOut = p.VideoOut;
						return videoOut != null && videoOut.Settings?.ForcedVideoOutMode != value;
					}).Any() ?? false)
				{
					Outputs
						.Select(p => p.VideoOut)
						.Where(p => p?.Settings != null)
						.ToList()
						.ForEach(p => p.Settings.ForcedVideoOutMode = value);
					SignalPropertyChanged("ForcedVideoOutMode");
				}
			}
		}

		public ObservableCollection<UserLayoutViewModel> UserDefinedLayouts
		{
			get;
		} = new ObservableCollection<UserLayoutViewModel>();

		public bool IsUserDefinedLayouts
		{
			get { return UserDefinedLayouts.Count > 0; }
		}

		private UserLayoutViewModel currentUserLayout = null;
		public UserLayoutViewModel UserLayoutVM
		{
			get { return currentUserLayout; }
		}

		public LayoutPanelType LayoutPanelType
		{
			get
			{
				return Panels?
					.Select(p => new Tuple<RectangleDouble, int>(
						p.VideoPanel.Settings?.LayoutRect,
						p.VideoPanel.Settings?.ZOrder ?? 0))
					.ToLayoutPanelType()
					?? LayoutPanelType.Layout_None;
			}
		}

		public bool MatchSourceResolutionWhenPossible
		{
			get
			{
				return VideoLayout?.Settings?.MatchSourceResolutionWhenPossible
					?? false;
			}
			set
			{
				SetField(VideoLayout.Settings, "MatchSourceResolutionWhenPossible",
					value,
					propName: "MatchSourceResolutionWhenPossible");
			}
		}

		public DateTime LastAudioHistogramUpdate { get; set; }

		private MonitorLayoutType monitorLayout = MonitorLayoutType.Horizontal;
		private int bezelInformationX;
		private int bezelInformationY;
		private readonly object syncLayoutLock = new object();

		public MonitorLayoutType MonitorLayout
		{
			get { return monitorLayout; }
			set
			{
				SetField<MonitorLayoutType>(ref monitorLayout, value,
					null, () => { RefreshLayoutOutputs(); SignalPropertyChanged("HDMIOutputs"); },
					new string[] { "HDMIOutputs", }, "MonitorLayout");
			}
		}
		
		[ReadOnly(true)]
		public ObservableCollection<OutputViewModel> HDMIOutputs { get; } =
			new ObservableCollection<OutputViewModel>();

		private bool supportedLayout = true;
		[ReadOnly(true)]
		public bool SupportedLayout
		{
			get { return supportedLayout; }
			private set
			{
				SetField<bool>(
					ref supportedLayout, value, propName: "SupportedLayout");
			}
		}
		#endregion

		#region Code

		#region Static Methods

		/// <summary>
		/// Prepare the layout before modifying an output.
		/// </summary>
		/// <param name="output">Ouput to modify in the layout</param>
		/// <remarks>Usually this is needed as the layout recompute all handled outputs
		/// The outputs are recomputed before add/delete/move is performed</remarks>
		public static void PreAddRemoveOutputFromLayout(OutputViewModel output)
		{
			LayoutViewModel layout = output.Layout;
			if (layout != null)
			{
				// One lock spans the whole removal. The nested refresh and compute calls get the
				// same key so they still run, while property setters that call
				// RefreshLayoutOutputs with no key return early.
				using (IDisposable layoutLock = layout.GetLayoutLock())
				{
					var oldMonitorLayout = layout.MonitorLayout;
					layout.RemoveOutputNoPruning(output);
					layout.RefreshLayoutOutputs(null, layoutLock);
					// Layout information is recomputed only when the refresh changed the monitor
					// arrangement.
					if (oldMonitorLayout != layout.MonitorLayout)
					{
						layout.ComputeLayoutInformation(layoutLock);
					}
				}
			}
		}	
		#endregion

		#region Constructor

		public LayoutViewModel()
		{
			Initialize();
		}

		public LayoutViewModel(Sv2DecodingViewModel sv2DecodingViewModel)
		{
			this.sv2DecodingViewModel = sv2DecodingViewModel;
			AudioSourceViewModel = new AudioSourceViewModel(sv2DecodingViewModel, this);
			Initialize();
		}

		~LayoutViewModel()
		{
			// The finalizer unhooks handlers. The hdmi helper is not disposed here.
			panelCollectionPropertyChangeHelper?.Dispose();
			outputCollectionPropertyChangeHelper?.Dispose();
			AudioInformation.PropertyChanged -= onAudioInformationPropertyChange;
			if (AudioSourceViewModel != null)
			{
				AudioSourceViewModel.PropertyChanged -= OnPropertiesChanged;
			}

			PropertyChanged -= OnPropertiesChanged;
		}

		public Sv2DecodingViewModel Sv2DecodingViewModel
		{
			get { return sv2DecodingViewModel; }
		}

		#endregion

		#region Methods
		#region Public

		public void ReconnectVideo(PipelineBuilder pipelineBuilder)
		{
			foreach (var output in Outputs)
			{
				if (output.VideoOut != null &&
					!output.VideoOut.Ins().Any())
				{
					pipelineBuilder.Connect(VideoLayout, output.VideoOut);
				}
			}

			if (VideoLayout != null)
			{
				foreach (PanelViewModel panel in Panels)
				{
					panel.ReconnectVideo(pipelineBuilder);
				}
			}
		}

		public void ReconnectAudio(PipelineBuilder pipelineBuilder)
		{
			OutputViewModel audioOutputViewModel;
			{
				var audioDecoder = AudioSourceViewModel.AudioDecoder;
				if (audioDecoder != null)
				{
					if (!audioDecoder.Ins().Any())
					{
						pipelineBuilder.Connect(AudioSourceViewModel.AudioStream, audioDecoder);
					}

					// Audio is routed to the first output that holds an AudioOut.
					audioOutputViewModel = AudioOutput;
					if (audioOutputViewModel != null)
					{
						if (audioOutputViewModel.AudioOut != null &&
							!audioOutputViewModel.AudioOut.Ins().Any())
						{
							pipelineBuilder.Connect(audioDecoder, audioOutputViewModel.AudioOut);
						}
					}
				}
			}
		}

		public void Disconnect(PipelineBuilder pipelineBuilder)
		{
			foreach (OutputViewModel outputViewModel in Outputs.ToList())
			{
				outputViewModel.Disconnect(pipelineBuilder);
				outputViewModel.VideoOut = null;
				outputViewModel.AudioOut = null;
			}

			foreach (PanelViewModel panelViewModel in Panels.ToList())
			{
				panelViewModel.Disconnect(pipelineBuilder);
			}

			AudioSourceViewModel.AudioDecoder = null;
			AudioSourceViewModel.AudioStream = null;

			sv2DecodingViewModel.Owner.
				Sv2DecEmergencyNotificationsViewModel.UpdateENSInPipeline();
		}

		public void DisconnectAudioOut(PipelineBuilder pipelineBuilder)
		{
			if (AudioSourceViewModel?.AudioDecoder != null)
			{
				foreach (OutputViewModel output in Outputs.Where(p => p.AudioOut != null))
				{
					pipelineBuilder.Disconnect(AudioSourceViewModel?.AudioDecoder, output.AudioOut);
				}

				AudioSourceViewModel.AudioDecoder = null;
				AudioSourceViewModel.AudioStream = null;
			}
		}

		public void DefineAudioOut(PipelineBuilder pipelineBuilder)
		{
			var audioOut = Outputs.Any(p => p.AudioOut != null);
			if (!audioOut)
			{
				var output = Outputs.FirstOrDefault();
				if (output == null)
					throw new InvalidOperationException("Expected at least one output in a layout.");

				output.AudioOut =
					pipelineBuilder.Create(
						new LocalAudioOutSettings
						{
							Enable = true,
							OutputIndex = output.Index
						}) as LocalAudioOut;
			}
		}

		public void RemovePrunedAudioOut(PipelineBuilder pipelineBuilder)
		{
			foreach (OutputViewModel output in Outputs.Where(p => p.AudioOut != null))
			{
				var pipeline = pipelineBuilder.Pipeline;
				if (!pipeline.Modules.Contains(output.AudioOut))
				{
					output.AudioOut = null;
				}
			}
		}


		public void OnOutputSettingsChanged()
		{
			SignalPropertyChanged("OnOutputSettingsChanged");
		}

		public void SignalPanelChanged()
		{
			SignalPropertyChanged("Panels");
		}

		public void RestoreSourcesCredentials()
		{
			AudioSourceViewModel?.RestoreCredentials();
			foreach (PanelViewModel panel in Panels)
			{
				panel.RestoreCredentials();
			}
		}

		public void AddPanel(PanelViewModel panel)
		{
			PipelineBuilder pipelineBuilder = sv2DecodingViewModel.PipelineBuilder;
			Panels.Add(panel);
			ReconnectVideo(pipelineBuilder);
		}

		/// <summary>
		/// Add an output view model to the layout. 
		/// That means a managed output created directly from a device (Sv2Device)
		/// </summary>
		/// <param name="output">output to add to layout</param>
		/// <remarks>
		/// This call:
		///   - Add the output to the layout
		///   - Computes/Forces the multi-screen layout mode (if applicable)
		///   - Computes the MonitorLayout
		///   - Notify local and hdmi outputs change on 
		/// </remarks>
		/// <seealso cref="RemoveOutput"/> for the removal call
		public void AddOutput(OutputViewModel output)
		{
			// Compute the bounds of the outputs before modifying anything
			PreAddRemoveOutputFromLayout(output);

			// Create local output if it is null. This is
			//  not the case when a manged output ViewModel is already present
			//  (That cannot be during the application lifetime, a managed output
			//   from a device is needed at start)
			PipelineBuilder pipelineBuilder = sv2DecodingViewModel.PipelineBuilder;
			if (output.VideoOut == null)
			{
				output.VideoOut =
					pipelineBuilder.Create(
						new LocalVideoOutSettings
						{
							Enable = true,
							OutputIndex = output.Index
						}) as LocalVideoOut;
			}
			else
			{
				// ViewModel may have been reused! Force it in layout if necessary
				var pipeline = pipelineBuilder.Pipeline;
				if (!pipeline.Modules.Contains(output.VideoOut))
				{
					pipeline.Modules.Add(output.VideoOut);
				}
			}

			// Registers the parent layout and computes video mode if necessary
			output.Layout = this;
			// The multi-screen mode is applied only when this output joins outputs already in the
			// layout. If no common mode can be found the output is disconnected again, but it is
			// still added below.
			if (Outputs.Count > 0)
			{
				if (!ComputeAndApplyMultiScreenLayoutMode(output))
				{
					RemoveOutputNoPruning(output);
				}

				// With more than one monitor, the layout keeps the forced common mode instead of
				// following the source resolution.
				MatchSourceResolutionWhenPossible = false;
			}

			// Update layout
			using (IDisposable layoutLock = GetLayoutLock())
			{
				RefreshLayoutOutputs(output, layoutLock);
				Outputs.Add(output);
			}

			// This second refresh runs unlocked, after the new output is part of Outputs.
			RefreshLayoutOutputs();
			ReconnectVideo(pipelineBuilder);
			
			sv2DecodingViewModel.Owner.
				Sv2DecEmergencyNotificationsViewModel.UpdateENSInPipeline();
		}

		public void RemoveAllOutputs()
		{
			using (GetLayoutLock())
			{
				// Only outputs with index below 4 appear in HDMIOutputs, so only those are removed
				// here. A copy is iterated because removal can change the collection.
				foreach (OutputViewModel elem in new List<OutputViewModel>(HDMIOutputs))
				{
					RemoveOutputNoPruning(elem);
					elem.VideoOut = null;
					elem.AudioOut = null;
				}
			}

			// Pruning runs once after all outputs are detached, not once per output.
			PipelineBuilder pipelineBuilder = sv2DecodingViewModel.PipelineBuilder;
			pipelineBuilder.Prune();
			pipelineBuilder.Validate();
	
			SignalPropertyChanged("RemoveAllOutputs");
		}

		/// <summary>
		/// Remove an output viewmodel from the layout. 
		/// </summary>
		/// <seealso cref="AddOutput"/> for the add call
		/// <param name="output"></param>
		/// <mark>This call:</mark>
		///   <list type="bullet">
		///     <item><description>Remove the output from the layout</description></item>
		///     <item><description>Connect the LocalVideoOut/LocalAudioOut to null</description></item>
		///     <item><description>Remove pending video decoders without layout (similar to pruning)</description></item>
		///     <item><description>Notify local and hdmi outputs change</description></item>
		///      <item><description>Recompute MonitorLayout (only if monitor layout does not change)</description></item>
		///    </list>
		public void RemoveOutput(OutputViewModel output,
			bool updateLayoutRects = true)
		{
			using (IDisposable layoutLock = GetLayoutLock())
			{
				RemoveOutputNoPruning(output);
				output.VideoOut = null;
				output.AudioOut = null;

				PipelineBuilder pipelineBuilder = sv2DecodingViewModel.PipelineBuilder;
				pipelineBuilder.Prune();
				pipelineBuilder.Validate();

				SignalPropertyChanged("RemoveOutput");

				// When a caller removes several outputs in a row, it can skip the rectangle update
				// here by passing false.
				if (updateLayoutRects)
				{
					var oldMonitorLayout = MonitorLayout;
					RefreshLayoutOutputs(null, layoutLock);
					if (oldMonitorLayout != MonitorLayout)
					{
						ComputeLayoutInformation(layoutLock);
					}
				}
			}
		}

		/// <summary>
		/// Check if there are local outputs with layout and video panel with its stream
		/// and video decoder. Without any of this, there is no video playback.
		/// </summary>
		/// <returns>True if there is video</returns>
		public bool HasVideoSignal()
		{
			if (VideoLayout != null)
			{
				if (Outputs.Any(p => p.VideoOut != null))
				{
					return Panels.Any(p => p.VideoDecoder != null && p.VideoStream != null);
				}
			}

			return false;
		}

		public bool HasAudioSignal()
		{
			if (AudioSourceViewModel.AudioDecoder != null &&
				AudioSourceViewModel.AudioStream != null)
			{
				return Outputs.Any(p => p.AudioOut != null);
			}

			return false;
		}

		/// <summary>
		/// Modify the layout of this video layout to use desired video panels layout. 
		/// </summary>
		/// <param name="newLayoutConfig">Desired layout</param>
		/// <remarks>
		/// All video panels are reconnected to video layout or disconnected from any source
		/// </remarks>
		public void ModifyVideoPanels(LayoutPanelType newLayoutConfig)
		{
			// Preset panel layouts come before BlendedDisplay1And2 in the enum. Values from there
			// on are custom or user-defined layouts and go through ModifyCustomVideoPanels.
			if (newLayoutConfig >= LayoutPanelType.Layout_Custom)
			{
				throw new Exception("ModifiyVideoPanels can't be used with Custom or User Defined Layouts!");
			}

			if (newLayoutConfig == LayoutPanelType)
			{
				return;
			}

			#region Disable AudioStream

			// Audio is detached before the panels are torn down.
			AudioSourceViewModel.UpdateStream(null);

			#endregion Disable AudioStream

			foreach (PanelViewModel panel in Panels)
			{
				Sv2DecodingViewModel.PipelineBuilder.Disconnect(panel.VideoPanel, panel.Layout.VideoLayout);
				if (panel.VideoDecoder != null)
				{
					Sv2DecodingViewModel.PipelineBuilder.Disconnect(panel.VideoDecoder, panel.VideoPanel);
				}

				panel.VideoDecoder = null;
				panel.VideoStream = null;
			}
			// Panels is cleared before SetupPanels, so SetupPanels never reuses a panel here and
			// every panel is created new.
			Panels.Clear();

			var newOutputRectList = newLayoutConfig.ToRectanglesInfo().ToArray();
			if (newOutputRectList == null)
			{
				SetupPanels(0, (p, i) => {});
			}
			else
			{
				SetupPanels(newOutputRectList.Count(), (p, i) =>
				{
					p.VideoPanel.Settings.LayoutRect = newOutputRectList[i].Item1;
					p.VideoPanel.Settings.ZOrder = newOutputRectList[i].Item2;
				});
			}

			// Switching to a preset layout forgets the user layout, so choosing the same user
			// layout again rebuilds it.
			currentUserLayout = null;
		}

		/// <summary>
		/// Modify the layout of this video layout to use a 
		/// user defined layout (typically user input layout XML file).
		/// </summary>
		/// <param name="userLayout">User defined layout</param>
		/// <remarks>
		/// The user up configuration of the video panels are deep cloned from user defined
		/// video panel settings. So user is free to modify the video panels with the client 
		/// modules included in CustomVideoLayout
		/// </remarks>
		public void ModifyCustomVideoPanels(UserLayoutViewModel userLayout)
		{
			// Choosing the user layout that is already active does nothing.
			if (currentUserLayout != null && currentUserLayout == userLayout)
			{
				return;
			}

			currentUserLayout = userLayout;

			AudioSourceViewModel.UpdateStream(null);

			foreach (PanelViewModel panel in Panels)
			{
				Sv2DecodingViewModel.PipelineBuilder.Disconnect(panel.VideoPanel, panel.Layout.VideoLayout);
				if (panel.VideoDecoder != null)
				{
					Sv2DecodingViewModel.PipelineBuilder.Disconnect(panel.VideoDecoder, panel.VideoPanel);
				}

				panel.VideoDecoder = null;
				panel.VideoStream = null;
			}
			Panels.Clear();

			var customLayout = userLayout.UserLayout.CustomVideoLayout;
			if (customLayout.PanelsSettings.Count == 0)
			{
				SetupPanels(0, (p, i) => {});
			}
			else
			{
				SetupPanels(customLayout.PanelsSettings.Count, (p, i) =>
				{
					// Here is the point where we dupe the settings as we are going to modify it
					// By doing this, we cannot deep clone in RectanglesInfo again as stated in the 
					// past
					p.VideoPanel.Settings = customLayout.PanelsSettings[i].DeepCloneInferred();
				});
			}
		}
		#endregion // Public

		#region Private

		private void Initialize()
		{
			PropertyChanged += OnPropertiesChanged;

			// Computes and registers the user defined layouts in this layout view model
			var customLayoutLoader = IoCContainer.Container?.Resolve<CustomLayoutLoaderBase>();
			if (customLayoutLoader != null)
			{
				customLayoutLoader.Refresh(false);
				foreach (CustomLayoutLoaderBase.UserLayout userLayout in customLayoutLoader.UserDefinedLayouts)
				{
					UserDefinedLayouts.Add(new UserLayoutViewModel { LayoutVM = this, UserLayout = userLayout });
				}
			}

			// Ensure we use the right entity for AudioOutput
			if (AudioSourceViewModel != null)
			{
				AudioSourceViewModel.PropertyChanged += OnPropertiesChanged;
			}

			// Audio information changes are forwarded with a "VideoInformation." prefix.
			onAudioInformationPropertyChange = (s,e) => SignalPropertyChanged("VideoInformation."+ e.PropertyName);
			AudioInformation.PropertyChanged += onAudioInformationPropertyChange;

			panelCollectionPropertyChangeHelper = new CollectionPropertyChangeHelper<PanelViewModel>(
				Panels,
				(s, e) => { SignalPropertyChanged("Layout.Panels"); },
				(s, e) => { SignalPropertyChanged("Panel." + e.PropertyName); }
			);

			outputCollectionPropertyChangeHelper = new CollectionPropertyChangeHelper<OutputViewModel>(
				Outputs,
				(s, e) => {
					SignalPropertyChanged("Layout.Outputs");
					SignalPropertyChanged("AudioOutput");
				},
				(s, e) => {
					SignalPropertyChanged("Output." + e.PropertyName);
					SignalPropertyChanged("AudioOutput");
					SignalPropertyChanged("BezelInformationX");
					SignalPropertyChanged("BezelInformationY");
				},
				new[] {
					new CollectionPropertyChangeHelper<OutputViewModel>.DrivenCollectionInfo
						{ Collection = HDMIOutputs, Predicate = item => item.Index < 4 ? item : null }
				}
			);

			hdmiCollectionPropertyChangeHelper = new CollectionPropertyChangeHelper<OutputViewModel>(
				HDMIOutputs,
				(s, e) => RecomputeLayoutInformation(),
				(s, e) => RecomputeLayoutInformation());

			ComputeLayoutInformation();
		}

		/// <summary>
		/// Compute the video mode used to compute the MonitorLayout
		/// A side effect is that it sets the MonitorLayout to Unsupported or others video modes
		/// </summary>
		/// <returns>The suggested video mode or a default one if ambiguous</returns>
		/// <remarks>
		/// Strategy of the code is:
		///  * If there is an unique Forced Video Mode in the supplied outputlist, use that (if multiple outputs)
		///  * If there is an unique Video Mode in the supplied outputlist, use that
		///  * If there is a screen with HDMI and this has preferred video mode, use that
		///  * Default to V1024x768i60
		/// </remarks>
		private VideoMode ComputeLayoutVideoMode(IEnumerable<OutputViewModel> outputList)
		{
			VideoMode videoMode = null;

			// If there is an unique Forced video mode in the supplied output list, use that
			if (HDMIOutputs.Count > 1)
			{
				var localVideoOut = outputList.FirstOrDefault()?.VideoOut;
				var localVideoOutStgs = localVideoOut?.Settings;
				var forcedVideoMode = localVideoOutStgs?.ForcedVideoOutMode?.VideoMode;
				if (localVideoOutStgs != null &&
					localVideoOutStgs.ForcedVideoOutMode != null &&
					localVideoOutStgs.ModeOperation == VideoOutModeOperation.VideoOutModeOperationForced)
				{
					videoMode = localVideoOutStgs.ForcedVideoOutMode.VideoMode;
				}
			}

			// If there is an unique Video Mode in the supplied output list, use that
			if (videoMode == null)
			{
				videoMode = outputList.Where(p => p.VideoMode != null).FirstOrDefault()?.VideoMode;
			}

			// If there is a screen with HDMI and this has preferred video mode, use that
			if (videoMode == null)
			{
				videoMode = outputList
					.Where(p => p.AVPresence.HasFlag(QUALETRO.Types.AVCombination.HDMI))
					.Where(p => p.PreferredVideoMode?.Mode != null)
					.FirstOrDefault()
					?.PreferredVideoMode?.Mode;
			}

			// Final fallback, so callers always get a non-null mode: 1024x768 at 60/1.
			if (videoMode == null)
			{
				videoMode = new VideoMode
				{
					FrameSize = new Size { Width = 1024, Height = 768 },
					FrameRate = new FrameRate { Numerator = 60, Denominator = 1 }
				};
			}

			return videoMode;
		}

		/// <summary>
		/// Re-entrant guard: only the first caller gets a LayoutLock; while one is held every
		/// further call returns null. Disposing a null in a using block does nothing, so nested
		/// callers neither take nor release the lock, and only the outermost holder ends it.
		/// </summary>
		public IDisposable GetLayoutLock()
		{
			LayoutLock layoutLock = null;
			lock (syncLayoutLock)
			{
				if (curLayoutLock == null)
				{
					layoutLock = new LayoutLock(this);
					curLayoutLock = layoutLock;
				}
			}

			return layoutLock;
		}

		/// <summary>
		/// True when some lock is held and it is not the one passed in. Passing the held lock as
		/// the key lets its owner run refresh and compute methods that would otherwise return
		/// early.
		/// </summary>
		private bool IsLayoutLocked(IDisposable layoutLockKey = null)
		{
			lock (syncLayoutLock)
			{
				return curLayoutLock != null && curLayoutLock != layoutLockKey;
			}
		}

		/// <summary>
		/// Clears the current lock only when it is the given instance, so disposing an old or
		/// foreign lock never releases the one in force.
		/// </summary>
		private void RemoveLayoutLock(LayoutLock layoutLock)
		{
			lock (syncLayoutLock)
			{
				if (curLayoutLock == layoutLock)
					curLayoutLock = null;
			}
		}

		/// <summary>
		/// Refreshes the output of the layout to be consistent with aspect ratio and
		/// 
		/// </summary>
		/// <remarks>
		/// Calls <see cref="OutputViewModelsEnumerableExtensions.Normalize"/> 
		/// that uses <see ref="OutputViewModel.OrigLayoutRect"/> to normalize all the 
		/// outputs layout rectangle and compatibilize with hdmi modes. Outputs are not
		/// moved any way.
		/// 
		/// Implements support for 1x2, 2x1 and 2x2 only
		/// </remarks>
		/// <seealso cref="OutputViewModel.OrigLayoutRect"/>
		/// <seealso cref="OutputViewModelsEnumerableExtensions.Normalize"/>
		public void RefreshLayoutOutputs(
			OutputViewModel additionalElem = null, IDisposable layoutLock = null)
		{
			// Returns early while another holder owns the layout lock, so changes made in bulk
			// trigger one recompute instead of many.
			if (IsLayoutLocked(layoutLock))
				return;

			if (Outputs == null)
			{
				SupportedLayout = false;
				return;
			}

			// Only outputs with index 0 to 3 take part in the monitor layout; the same rule feeds
			// HDMIOutputs.
			IEnumerable<OutputViewModel> outputList =
				Outputs.Where(p => p.Index < 4);

			if (additionalElem != null)
			{
				outputList = outputList.Concat(new[] { additionalElem });
			}

			// No layout of device has a video signal
			if (outputList.Any(p => p.VideoOut == null))
			{
				return;
			}

			var videoMode = ComputeLayoutVideoMode(outputList);
			bool layoutChanged = false;
			if (videoMode != null)
			{
				MonitorLayout = ComputeMonitorLayout(MonitorLayout, videoMode, outputList, BezelInformationX, BezelInformationY,
					(output, rectangle) =>
					{
						// Records whether any rectangle actually changed, so the notifications and
						// the pipeline push below fire only on a real change.
						layoutChanged |= output.VideoOut.Settings.OrigLayoutRect != rectangle;
						output.VideoOut.Settings.OrigLayoutRect = rectangle;
					}
				);
			}

			// Normalizing after placement brings all output rectangles back into the shared 0..1
			// space.
			outputList.Normalize();
			foreach (OutputViewModel output in outputList)
			{
				output.OnOutputSettingsChanged();
			}

			if (layoutChanged)
			{
				SignalPropertyChanged("HDMIOutputs");
				SignalPropertyChanged("Outputs");
				OnOutputSettingsChanged(); // Fire the event that does Push()
				sv2DecodingViewModel.Owner.Sv2DecEmergencyNotificationsViewModel.UpdateENSInPipeline();
			}
		}

		/// <summary>
		/// Compute the layout if the output that is the most top left and the 
		/// output that is the most bottom right. Compute the bezel information.
		/// </summary>
		/// <param name="layoutLock"></param>
		/// <remarks>
		/// This computes the most top left (or right) output and the most bottom right
		/// (or left). With that we can compute the missing MonitorLayoutType that is only 
		/// 1x2, 2x2, and Horizontal
		/// </remarks>
		public void ComputeLayoutInformation(IDisposable layoutLock = null)
		{
			if (IsLayoutLocked(layoutLock))
				return;

			var outputList = Outputs.Where(p => p.Index < 4);

			// Picks an output that is above or left of the current pick. The test uses OR, so with
			// diagonal monitors the result depends on enumeration order, and the later method
			// treats it as an assumption.
			OutputViewModel topLeftMonitor = outputList.Aggregate(
				(OutputViewModel)null,
				(accum, e) => {
					var accumRect = accum != null ? accum.GetRectDouble() : null;
					var eRect = e.GetRectDouble();
					return accum == null || eRect.Top < accumRect.Top || eRect.Left < accumRect.Left ? e : accum;
				});

			var bottomRightMonitor = outputList.Aggregate(
				(OutputViewModel)null,
				(accum, e) => {
					var accumRect = accum != null ? accum.GetRectDouble() : null;
					var eRect = e.GetRectDouble();
					return accum == null || eRect.Top > accumRect.Top || eRect.Left > accumRect.Left ? e : accum;
				});

			ComputeMonitorLayoutType(topLeftMonitor, bottomRightMonitor, layoutLock);
		}

		/// <summary>
		/// Compute the current MonitorLayout. 
		/// </summary>
		/// <param name="topLeftMonitor"></param>
		/// <param name="bottomRightMonitor"></param>
		/// <param name="layoutLock"><tag>Not implemented here</tag></param>
		/// <remarks>
		/// It is computed by assuming that topLeftMonitor and bottomRightMonitor
		/// are really top left and bottom right monitors.
		/// </remarks>
		private void ComputeMonitorLayoutType(
			OutputViewModel topLeftMonitor, OutputViewModel bottomRightMonitor, IDisposable layoutLock = null)
		{
			if (IsLayoutLocked(layoutLock))
				return;

			// With no outputs in range, the layout falls back to Horizontal and counts as
			// supported.
			if (topLeftMonitor == null && bottomRightMonitor == null)
			{
				MonitorLayout = MonitorLayoutType.Horizontal;
				SupportedLayout = true;
				return;
			}

			var videoMode = ComputeLayoutVideoMode(HDMIOutputs);
			if (videoMode != null)
			{
				var origOutputRectList = Outputs
					.Where(p => p.Index < 4)
					.Select(p => p.GetRectDouble()).Normalize();
				var newOutputRectList = new List<RectangleDouble>();

				var topLeftRect = topLeftMonitor.GetRectDouble();
				var bottomRightRect = bottomRightMonitor.GetRectDouble();
				var equalTop = topLeftRect.Top == bottomRightRect.Top;
				var equalLeft = topLeftRect.Left == bottomRightRect.Left;
				// Different top and different left give 2x2. Same top, or a single monitor, gives
				// Horizontal. Only a shared left with different tops gives 1x2.
				var guessedMonitorLayout =
					!equalLeft && !equalTop ?
						MonitorLayoutType.Layout2x2 :
					(!equalLeft || topLeftMonitor == bottomRightMonitor) ?
						MonitorLayoutType.Horizontal :
						MonitorLayoutType.Vertical;

				bool forceValid = false;
				// A layout that was 2x2 but now looks like fewer monitors, for example while one
				// is being removed, is treated as Horizontal and accepted without checking.
				if (MonitorLayout == MonitorLayoutType.Layout2x2 && guessedMonitorLayout != MonitorLayoutType.Layout2x2)
				{
					guessedMonitorLayout = MonitorLayoutType.Horizontal;
					forceValid = true;
				}

				ComputeBezelInformation(topLeftMonitor, out var bezelX, out var bezelY);
				var updatedMonitorLayout = ComputeMonitorLayout(guessedMonitorLayout, videoMode, origOutputRectList, bezelX, bezelY,
					(output, rectangle) =>
					{
						newOutputRectList.Add(rectangle);
					}
				);
				newOutputRectList = newOutputRectList.Normalize().ToList();

				// The guess is accepted only when applying it to the current rectangles gives back
				// the same type and the same set of rectangles, compared with a tolerance of 4,
				// after both sets are normalized.
				SupportedLayout =
					forceValid ||
					(
						updatedMonitorLayout == guessedMonitorLayout &&
						origOutputRectList.Count() == newOutputRectList.Count &&
						origOutputRectList.All(
							rect => newOutputRectList.Contains(
								rect, new RectangleDoubleEqualityComparer(4)))
					);
				if (SupportedLayout)
				{
					MonitorLayout = guessedMonitorLayout;
					// Bezels are stored as whole pixels. For example, 23.6 becomes 24.
					BezelInformationX = (int)Math.Round(bezelX);
					BezelInformationY = (int)Math.Round(bezelY);
				}
				else
				{
					MonitorLayout = MonitorLayoutType.Unsupported;
				}
			}
		}

		/// <summary>
		/// Compute the MonitorLayout values for resizing and moving
		/// </summary>
		/// <param name="monitorLayoutType">MonitorLayout that defines the MonitorLayoutType</param>
		/// <param name="videoMode">The source videoMode used to compute the ratio</param>
		/// <param name="elemList">List of elements. It should be in normalized (by OutputViewModel.OrigLayouRect) coordinates</param>
		/// <param name="bezelX">The bezel to add in X dirction (to the right of the monitor)</param>
		/// <param name="bezelY">The bezel to add in Y direction (to the bottom of the monitor)</param>
		/// <param name="predicate">The callback called for each new element after the computation finishes</param>
		/// <returns>
		///<code> MonitorLayoutType</code> computed. It can be MonitorLayoutType.Unsupported if resize is not possible. 
		/// </returns>
		/// <remarks>
		/// Elements list is not really T, it should be a <code>RectangelDouble</code> in all instances, as in order to work, it needs
		/// <code>T.OutRectDouble</code> to provide the bounds in normalized coordinates (0..1)
		/// </remarks>
		private MonitorLayoutType ComputeMonitorLayout<T>(
			MonitorLayoutType monitorLayoutType, VideoMode videoMode, IEnumerable<T> elemList, double bezelX, double bezelY,
			Action<T, RectangleDouble> predicate)
		{
			// Each monitor cell is the frame size plus the bezel. For example, 1920x1080 with
			// bezels of 40 and 20 gives a 1960x1100 cell.
			return monitorLayoutType.ApplyToList(elemList, (SizeDouble)videoMode.FrameSize, new SizeDouble
				{
					Width = videoMode.FrameSize.Width + bezelX,
					Height = videoMode.FrameSize.Height + bezelY,
				},
				predicate);
		}

		/// <summary>
		/// Compute the bezel information based on the position of the left-top monitor 
		/// compared to the adjacent monitors and the VideoMode
		/// There can be only two directions: X and Y (see <code>MonitorLayoutType</code>)
		/// </summary>
		/// <param name="topLeftMonitor"></param>
		/// <param name="bezelX"></param>
		/// <param name="bezelY"></param>
		private void ComputeBezelInformation(
			OutputViewModel topLeftMonitor, out double bezelX, out double bezelY)
		{
			if (topLeftMonitor != null && HDMIOutputs.Count() > 1)
			{
				var frameSize = ComputeLayoutVideoMode(HDMIOutputs)?.FrameSize;
				var topLeftRect = topLeftMonitor.GetRectDouble();
				// These factors convert normalized gaps into pixels. For example, a frame width of
				// 1920 and a normalized monitor width of 0.5 give 3840 per unit, so a gap of 0.01
				// becomes a bezel of 38.4 px.
				var normBezelRect = new RectangleDouble
				{
					Right = frameSize.Width / topLeftRect.Width,
					Bottom = frameSize.Height / topLeftRect.Height,
				};

				var horizontalOutputs = HDMIOutputs.Where(p => p.GetRectDouble().Left > topLeftMonitor.GetRectDouble().Left);
				double bezelNX = 0;
				if (horizontalOutputs.Count() > 0)
				{
					// The smallest gap to any monitor further right is taken as the horizontal
					// bezel.
					bezelNX = normBezelRect.Width *
						horizontalOutputs.Min(p => p.GetRectDouble().Left - topLeftMonitor.GetRectDouble().Right);
				}

				var verticalOutputs = HDMIOutputs.Where(p => p.GetRectDouble().Top > topLeftMonitor.GetRectDouble().Top);
				double bezelNY = 0;
				if (verticalOutputs.Count() > 0)
				{
					bezelNY = normBezelRect.Height *
						verticalOutputs.Min(p => p.GetRectDouble().Top - topLeftMonitor.GetRectDouble().Bottom);
				}

				bezelX = bezelNX;
				bezelY = bezelNY;
			}
			else
			{
				bezelX = 0;
				bezelY = 0;
			}
		}

		/// <summary>
		/// Evaluate the setup action for each new video panel in the layout after 
		/// all the necessary pipeline changes
		/// </summary>
		/// <param name="numberOfPanels">Number of panels in the layout</param>
		/// <param name="setupAction">The action to perform on each video panel</param>
		/// <remarks>
		/// If <code>HDMIOutputs.Count == 0</code> then it only removes video panels as there are
		/// nothing to connect remaining video panels to
		/// </remarks>
		private void SetupPanels(int numberOfPanels, Action<PanelViewModel, int> setupAction)
		{
			// Split panels in reused and new panels
			var panels = Panels.Take(numberOfPanels).ToList();
			var newPanels = new List<PanelViewModel>();

			// Remaining panels won't be used
			foreach (PanelViewModel elem in Panels.Skip(numberOfPanels).ToList())
			{
				elem.Disconnect(Sv2DecodingViewModel.PipelineBuilder);
			}

			// If there are not enough panels in layout, create new ones
			while (panels.Count + newPanels.Count < numberOfPanels)
			{
				var newPanelVM = new PanelViewModel(sv2DecodingViewModel, this)
				{
					VideoPanel = sv2DecodingViewModel.PipelineBuilder.Create(new VideoPanelSettings()) as VideoPanel
				};

				newPanels.Add(newPanelVM);
			}

			// Make all panels consistent (new and old)
			var index = 0;
			// The index runs over reused panels first and then new ones, matching the order of the
			// settings list.
			foreach (PanelViewModel elem in panels.Concat(newPanels))
			{
				setupAction(elem, index);
				elem.SignalPropertyChanged();
				++index;
			}

			// Add new panels
			foreach (PanelViewModel elem in newPanels)
			{
				Panels.Add(elem);
			}

			ReconnectVideo(Sv2DecodingViewModel.PipelineBuilder);
			SignalPropertyChanged("Panels");
		}

		private void OnPropertiesChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender == AudioSourceViewModel)
			{
				if (e.PropertyName == "AudioStream")
				{
					foreach (OutputViewModel output in Outputs)
					{
						// Every output follows whether an audio stream exists.
						output.IsAudioEnabled = AudioSourceViewModel.AudioStream != null;
					}
				}
			}
		}

		/// <summary>
		/// If there are multiple screens, computes the common values in each output and
		/// apply it in the outputs that correspond to this layout
		/// </summary>
		/// <param name="newOutput">New output that is going to be added to the layout</param>
		/// <remarks>
		/// So far, this operation supports:
		///   * Add an output to a layout with 2 or more outputs
		///   * Whether two or more outputs are present, layout forces all the 
		///     display formats to the formats that all monitors support
		/// </remarks>
		private bool ComputeAndApplyMultiScreenLayoutMode(OutputViewModel newOutput)
		{
			IEnumerable<OutputViewModel> outputsList = Enumerable.Empty<OutputViewModel>();
			if (newOutput != null)
			{
				outputsList = Outputs.Concat(new[] { newOutput });
			}
			else
			{
				outputsList = Outputs;
			}

			// With a single output there is nothing to reconcile, so the call counts as success.
			if (outputsList.Count() <= 1) // If the new output is added would be the second one
			{
				return true;
			}

			VideoMode videoMode = ComputeMultiScreenLayoutMode(newOutput);
			if (videoMode != null)
			{
				foreach (OutputViewModel output in outputsList)
				{
					// Every output is switched to forced mode with the same VideoMode, because
					// mixed resolutions are not supported across screens. A missing forced mode is
					// created with a default pixel format before its VideoMode is set.
					output.VideoOut.Settings.ModeOperation =
						VideoOutModeOperation.VideoOutModeOperationForced;
					
					if (output.VideoOut.Settings.ForcedVideoOutMode == null)
					{
						output.VideoOut.Settings.ForcedVideoOutMode = new VideoOutMode
						{
							// Setting video format is the mandatory minimum to perform this operation
							PixelFormat = default,
						};
					}

					output.VideoOut.Settings.ForcedVideoOutMode.VideoMode = videoMode;
				}
			}

			return videoMode != null;
		}

		/// <summary>
		/// Computes the multi-screen layout mode with a supplied additional output
		/// </summary>
		/// <param name="newOutput"></param>
		/// <returns>A VideoMode that should be used in forced mode</returns>
		/// <remarks>
		/// <para>
		/// This is a very important specialization. Basically defines that mixed output
		/// resolution and formats are not supported in multiscreen mode.
		/// </para>
		/// <para>
		/// That means that the output preferred modes should/will be overriden by forced
		/// modes. This implementation always provides a valid output mode or it is null
		/// (in that case either any output is connected, or not output has supported video formats)
		/// </para>
		/// </remarks>
		public VideoMode ComputeMultiScreenLayoutMode(OutputViewModel newOutput)
		{
			IEnumerable<OutputViewModel> outputsList = Enumerable.Empty<OutputViewModel>();
			if (newOutput != null)
			{
				outputsList = Outputs.Concat(new[] { newOutput });
			}
			else
			{
				outputsList = Outputs;
			}

			// An existing forced mode wins. The first forced output is taken as the mode for all
			// of them.
			VideoMode videoMode = outputsList
				.Select(p => p.VideoOut?.Settings) // Select configuration from all outputs
				.Where(p => p != null) // Ignore nulls if any (output with no display is present)
				.Where(p => p.ModeOperation == VideoOutModeOperation.VideoOutModeOperationForced) // Take only forced outputs
				.FirstOrDefault()?.ForcedVideoOutMode?.VideoMode; // Assumes all outputs using the same mode
			if (videoMode == null)
			{
				// No forced output was there. Check if all outputs have the preferred mode
				var outputModes = outputsList
					.Select(p => outputsList
						.Where(o => o.Index == p.Index)
						.Select(o => Tuple.Create(o.VideoMode, o.SupportedVideoParameters.Select(vp => vp.Mode)))
						.FirstOrDefault());
				// The intersection of every output's supported modes. It stays null when there are
				// no outputs.
				var sortedOutputModes = outputModes
					.Aggregate(
						(IEnumerable<VideoMode>)null,
						(accum, p) => accum == null ? p.Item2 : accum.Intersect(p.Item2));
				// Prefers the first output's leading supported mode that all outputs share.
				// Otherwise the best common mode is chosen by the comparer.
				VideoMode candidateMode = outputModes
					.Select(p => p.Item2)
					// There's at least one mode support by all outputs
					.Where(p => p.Count() > 0 && sortedOutputModes.Contains(p.First()))
					.FirstOrDefault()?.First();
				if (candidateMode == null)
				{
					// No singles modes are suppoerted by all outputs. Scale out lower common output mode
					videoMode = sortedOutputModes
						.OrderBy(p => p, new MultiScreenVideoModeComparer())
						.FirstOrDefault();
				}
				else
				{
					videoMode = candidateMode;
				}
			}

			return videoMode;
		}

		private void RemoveOutputNoPruning(OutputViewModel output)
		{
			PipelineBuilder pipelineBuilder = sv2DecodingViewModel.PipelineBuilder;
			output.Disconnect(pipelineBuilder);

			// When the last output with any video or audio out is gone, the whole layout is
			// disconnected and removed from the decoder's layouts.
			if (Outputs.Where(p => p.VideoOut != null || p.AudioOut != null).Count() == 0)
			{
				Disconnect(pipelineBuilder);
				sv2DecodingViewModel.Layouts.Remove(this);
			}
		}

		#endregion // Private

		#endregion // Methods

		#endregion

		#region Other

		private class MultiScreenVideoModeComparer : Comparer<VideoMode>
		{
			/// <summary>
			/// Orders by larger pixel area first, for example 1920x1080 before 1280x720. At equal
			/// area it orders by lower frame rate, then by the interlace flag.
			/// </summary>
			public override int Compare(VideoMode x, VideoMode y)
			{
				var xxx = x.FrameSize.Width * x.FrameSize.Height;
				var yyy = y.FrameSize.Width * y.FrameSize.Height;
				if (xxx == yyy)
				{
					double xxxx = x.FrameRate.AsDouble();
					double yyyy = y.FrameRate.AsDouble();
					if (xxxx == yyyy)
					{
						return x.IsInterlaced.CompareTo(y.IsInterlaced);
					}
					else
					{
						return xxxx.CompareTo(yyyy);
					}
				}
				else
				{
					return yyy.CompareTo(xxx);
				}
			}
		}

		public class UserLayoutViewModel
		{
			public LayoutViewModel LayoutVM { get; set; }
			public CustomLayoutLoaderBase.UserLayout UserLayout { get; set; }

			public LayoutPanelType LayoutType
			{
				get { return UserLayout.LayoutType; }
			}
		}

		private void RecomputeLayoutInformation()
		{
			using (IDisposable layoutLock = GetLayoutLock())
			{
				ComputeLayoutInformation(layoutLock);
			}
		}
		private class LayoutLock : IDisposable
		{
			private bool disposedValue = false;

			public LayoutLock(LayoutViewModel owner)
			{
				this.owner = owner;
			}

			~LayoutLock()
			{
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected virtual void Dispose(bool disposing)
			{
				if (!disposedValue)
				{
					if (disposing)
					{
						// The owner is only reached on an explicit Dispose. A lock that is
						// finalized without being disposed is not removed here, so the layout
						// stays locked.
						owner.RemoveLayoutLock(this);
					}

					disposedValue = true;
				}
			}
			private LayoutViewModel owner;
		}
		#endregion
	}

	#endregion // LayoutViewModel
}
