/*
 * Represents one video panel in a decoder layout and the stream feeding it, wiring stream, decoder
 * and panel modules through the owning PipelineBuilder. UpdateStream runs when a stream item is
 * chosen: it decides whether anything changed, reuses or creates the stream and decoder modules,
 * passes them to SetSource, then prunes and validates the pipeline and queues a preview request.
 * ReconnectVideo adds only the links that are missing, so repeated calls add no duplicates.
 * Property changes inside VideoInformation are forwarded under dotted names.
 */
namespace AppCommon.ViewModels.Decoder
{
	using System.Linq;
	using QUALETRO.Types;
	using QUALETRO.Types.Decoder;
	using System;
	using System.ComponentModel;
	using AppCommon.ViewModels;
	using AppCommon.ViewModels.Utils;
	using System.Windows;
	using System.Collections.Generic;
	using System.Windows.Threading;
	using AppCommon.ViewModels.Decoder.Extensions;
	using KVMClient;
	using ContextDetails = QUALETRO.Types.Decoder.ContextDetails;

public class PanelViewModel : ObservableObject, ISourceViewModel
{
	private readonly Sv2DecodingViewModel sv2DecodingViewModel;

	private VideoPanel videoPanel = null;
	private Decoder videoDecoder = null;
	private IModule videoStream;
	private LayoutViewModel layout;
	private bool hasRefusedKSVLink;

	public StreamInformation<object> VideoInformation { get; set; } = new StreamInformation<object>();
	/// <summary>
	/// Kept in a field so the finalizer can detach the same delegate the constructor attached.
	/// </summary>
	private readonly PropertyChangedEventHandler onVideoInformationPropertyChange;

	/// <summary>
	/// Leaves the decoding view model and layout unset and subscribes no VideoInformation handler.
	/// </summary>
	public PanelViewModel()
	{
	}

	public PanelViewModel(Sv2DecodingViewModel sv2DecodingViewModel, LayoutViewModel layout)
	{
		this.sv2DecodingViewModel = sv2DecodingViewModel;
		this.layout = layout;

		// For example, a change of Preview inside VideoInformation is raised here as
		// "VideoInformation.Preview".
		onVideoInformationPropertyChange = (s, e) => SignalPropertyChanged($"{nameof(VideoInformation)}.{e.PropertyName}");
		VideoInformation.PropertyChanged += onVideoInformationPropertyChange;
	}

	~PanelViewModel()
	{
		VideoInformation.PropertyChanged -= onVideoInformationPropertyChange;
	}

	public Sv2DecodingViewModel Sv2DecodingViewModel
	{
		get { return sv2DecodingViewModel; }
	}

	[ObservableProperty(nameof(VideoPanel), false, propertiesToSignal: null)]
	public VideoPanel VideoPanel
	{
		get
		{
			return videoPanel;
		}
		set
		{
			SetField(ref videoPanel, value);
		}
	}

	[ObservableProperty(nameof(VideoDecoder), false, propertiesToSignal: null)]
	public Decoder VideoDecoder
	{
		get
		{
			return videoDecoder;
		}
		set
		{
			SetField(ref videoDecoder, value);
		}
	}

	[ObservableProperty(nameof(VideoStream), false, propertiesToSignal: new string[] { nameof(StreamItem) })]
	[ModuleSelectionFilter(typeof(FileReader<FileSettingsLocalStorage>))]
	public IModule VideoStream
	{
		get
		{
			return videoStream;
		}
		set
		{
			SetField(ref videoStream, value, propertiesToSignal: new string[] { nameof(StreamItem) });
		}
	}

	[ObservableProperty(nameof(Layout), false, propertiesToSignal: null)]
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

	public ScalingType ScalingType
	{
		get
		{
			// Stretch is reported when there is no panel or no settings object.
			return this.videoPanel?.Settings?.ScalingType ?? ScalingType.Stretch;
		}
		set
		{
			SetField(this.videoPanel?.Settings, "ScalingType", value);
		}
	}

	public ProcAmps ProcAmps
	{
		get
		{
			return this.videoPanel?.Settings?.ProcAmps;
		}
		set
		{
			SetField(this.videoPanel?.Settings, "ProcAmps", value);
		}
	}

	[ObservableProperty(nameof(HasRefusedKSVLink))]
	public bool HasRefusedKSVLink
	{
		get
		{
			return hasRefusedKSVLink;
		}
		set
		{
			SetField(ref hasRefusedKSVLink, value);
		}
	}

	#region ISourceViewModel
	public ISv2DecStreamItemViewModel StreamItem
	{
		// Builds a new item from the current stream module on every read instead of caching one;
		// null when no stream is set.
		get { return VideoStream?.NewStreamItem(); }
	}

	public Credentials Credentials { get; set; }

	public bool IsCredentialsDirty { get; set; }

	public void SignalPropertyChanged()
	{
		this.SignalPropertyChanged(nameof(SignalPropertyChanged));
	}

	public void SignalSourceChanged()
	{
		this.SignalPropertyChanged(nameof(VideoStream));
		this.SignalPropertyChanged(nameof(StreamItem));
		this.SignalPropertyChanged(nameof(VideoDecoder));
		this.SignalPropertyChanged();
	}

	public void SetSource(IModule stream,
						  Decoder decoder,
						  PipelineBuilder pipelineBuilder)
	{
		if ((this.videoDecoder != null) && (this.videoPanel != null))
		{
			// The old decoder-to-panel link is dropped first, whether or not a new source follows.
			pipelineBuilder.Disconnect(this.videoDecoder, this.videoPanel);
		}

		// A source needs both a stream and a decoder; if either is null both fields are cleared.
		// The fields are assigned without notifications, which UpdateStream raises later through
		// SignalSourceChanged.
		if (stream != null && decoder != null)
		{
			this.videoDecoder = decoder;
			this.videoStream = stream;

			ReconnectVideo(pipelineBuilder);
		}
		else
		{
			this.videoDecoder = null;
			this.videoStream = null;
		}
	}

	public void UpdateStream(ISv2DecStreamItemViewModel streamItemViewModel)
	{
		// Check streamItemViewModels for equality
		ISv2DecStreamItemViewModel currentStreamItem = StreamItem;
		// Either item's comparer is used; when both items are null there is no comparer, the ??
		// true counts them as equal, and only new credentials can still trigger an update.
		System.Collections.IEqualityComparer comparer = streamItemViewModel?.DefaultComparer ?? currentStreamItem?.DefaultComparer;
		bool updateStream = !(comparer?.Equals(currentStreamItem, streamItemViewModel) ?? true);

		// New credentials force an update even when the stream item itself compares equal.
		if (this.DetectNewCredentials(streamItemViewModel))
		{
			this.IsCredentialsDirty = true;
			updateStream = true;
		}

		if (updateStream)
		{
			this.UpdateCredentials(streamItemViewModel);

			this.HasRefusedKSVLink = false;

			// A true result ends the update here, before any module is created or rewired; the
			// preview request and dirty marking are skipped too.
			if (sv2DecodingViewModel.UpdateFriendlyNameOfStream(this, streamItemViewModel))
			{
				return;
			}

			PipelineBuilder pipelineBuilder = sv2DecodingViewModel.PipelineBuilder;

			Decoder decoder = null;
			IModule stream = null;

			// A null item leaves stream and decoder null, so SetSource clears this panel's source.
			if (streamItemViewModel != null)
			{
				// check if the stream already exists
				stream = pipelineBuilder.FirstOrDefault(p => (p is IStreamContent) && ((IStreamContent)p).PrettyUri == streamItemViewModel.PrettyUri);

				if (stream == null)
				{
					// create stream and decoder
					stream = pipelineBuilder.Create<ISv2DecStreamItemViewModel>(streamItemViewModel);
					decoder = pipelineBuilder.Create<DecoderSettings>(new DecoderSettings()) as Decoder;
				}
				else
				{
					// find decoder
					decoder = stream.Outs().First() as Decoder;

					// A reused stream must feed a Decoder as its first output; anything else
					// aborts the update with an exception before SetSource runs.
					if (decoder == null)
					{
						throw new InvalidOperationException($"Expected a decoder to be connected to the video stream ({stream}).");
					}
				}
			}

			// set this as active
			this.SetSource(stream, decoder, pipelineBuilder);

			// remove unused modules
			pipelineBuilder.Prune();

			// now validate connections on all active modules
			pipelineBuilder.Validate();

			// notify source change
			this.SignalSourceChanged();

			// Request a video preview asynchronously.
			Dispatcher.CurrentDispatcher.InvokeAsync(
				() =>
				{
					// Runs later on the current thread's dispatcher, after this method returns;
					// the tuple carries this panel, the Video item type and no stream information.
					sv2DecodingViewModel.PreviewProgress.Report(
						Tuple.Create<object,
							 Sv2DecodingViewModel.ItemType,
							  ContextDetails.ActiveStreamInformation,
							  object>(
							this,
							Sv2DecodingViewModel.ItemType.Video,
							null,
							null));
				});

			sv2DecodingViewModel.Owner.UpdateIsDirty();
		}
	}

	public void ReconnectVideo(PipelineBuilder pipelineBuilder)
	{
		// connect to layout
		if ((this.Layout?.VideoLayout != null) && (this.VideoPanel != null) && (!this.VideoPanel.Outs().Any()))
		{
			// The panel is linked to the layout only while it has no outgoing connection.
			pipelineBuilder.Connect(this.VideoPanel, this.Layout.VideoLayout);
		}

		// connect to video decoder
		if ((this.VideoDecoder != null) && (this.VideoStream != null))
		{
			// Each link below is added only when its target has no inputs yet, so a decoder
			// already fed keeps its existing stream.
			if ((this.VideoPanel != null) && (!this.VideoPanel.Ins().Any()))
			{
				pipelineBuilder.Connect(this.VideoDecoder, this.VideoPanel);
			}

			if (!this.VideoDecoder.Ins().Any())
			{
				pipelineBuilder.Connect(this.VideoStream, this.VideoDecoder);
			}
		}
	}

	public void Disconnect(PipelineBuilder pipelineBuilder)
	{
		if ((this.Layout != null) && (this.VideoPanel != null))
		{
			// Only the panel module is removed; the decoder and stream references are cleared but
			// those modules stay in the pipeline here.
			pipelineBuilder.DisconnectAndRemove(this.VideoPanel);

			this.VideoDecoder = null;
			this.VideoStream = null;

			// Removal from Layout.Panels happens before Layout is cleared, since the collection is
			// reached through that reference.
			this.Layout.Panels.Remove(this);
			this.SignalPropertyChanged();

			this.Layout = null;
		}
	}
	#endregion ISourceViewModel
}
}
