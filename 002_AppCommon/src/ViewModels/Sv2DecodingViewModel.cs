using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AppCommon.Util;
using AppCommon.ViewModels.Decoder;
using AppCommon.ViewModels.Utils;
using KVMClient;
using QUALETRO.Types;
using ArgbPixel = Extio3.Types.ArgbPixel;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.ContextDetails;
using QUALETRO.Types.Decoder.Extensions;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The decoding page of an SV2 decoder: the layouts of the pipeline being edited, each with its
    /// outputs, panels and audio, rebuilt from a unit's settings by Synchronize. It also holds the
    /// streams the unit is decoding and the global pipeline options (names and audio icon on
    /// screen, background colour, fail-safe stream).
    /// </summary>
    public class Sv2DecodingViewModel : ObservableObject
    {
        private readonly ClientSettings clientSettings;
        private UnitSnapshot latestSnapshot;
        private bool isActive;

        public Sv2DecodingViewModel(Sv2DecoderSettingsViewModel owner, ClientSettings clientSettings)
        {
            Owner = owner;
            this.clientSettings = clientSettings;
            PipelineBuilder = new PipelineBuilder(null);
            PreviewProgress = new Progress<Tuple<object, ItemType, ActiveStreamInformation, object>>(OnPreviewReported);
        }

        /// <summary>
        /// Where a decoder reads a stream from.
        /// </summary>
        public enum AStreamType
        {
            AStreamTypeMemory,
            AStreamTypeUsb,
            AStreamTypeNet_Mp2Ts,
            AStreamTypeNet_Srt,
            AStreamTypeNet_Rtsp,
            AStreamTypeNet_RtpUdp,
        }

        /// <summary>
        /// The kind of a preview request.
        /// </summary>
        public enum ItemType
        {
            Video,
            Audio,
        }

        public Sv2DecoderSettingsViewModel Owner { get; private set; }

        public PipelineBuilder PipelineBuilder { get; private set; }

        /// <summary>
        /// The pipeline being edited.
        /// </summary>
        public Pipeline Pipeline => PipelineBuilder.Pipeline;

        public ObservableCollection<LayoutViewModel> Layouts { get; } = new ObservableCollection<LayoutViewModel>();

        /// <summary>
        /// The streams the unit reports decoding.
        /// </summary>
        public ObservableCollection<ActiveStreamInformation> ActiveStreams { get; } = new ObservableCollection<ActiveStreamInformation>();

        /// <summary>
        /// Preview requests (source, kind, stream, preview); a reported preview is stored with the
        /// panel or layout it belongs to.
        /// </summary>
        public IProgress<Tuple<object, ItemType, ActiveStreamInformation, object>> PreviewProgress { get; private set; }

        public UnitSnapshot LatestSnapshot
        {
            get { return latestSnapshot; }
            private set
            {
                latestSnapshot = value;
                SignalPropertyChanged(nameof(LatestSnapshot));
            }
        }

        public bool EnableDisplayMediaNamesOnScreen
        {
            get { return Pipeline.Settings()?.Settings?.DisplayMediaNamesOnScreen ?? false; }
            set
            {
                var settings = Pipeline.Settings()?.Settings;
                if (settings != null && settings.DisplayMediaNamesOnScreen != value)
                {
                    settings.DisplayMediaNamesOnScreen = value;
                    SignalPropertyChanged(nameof(EnableDisplayMediaNamesOnScreen));
                }
            }
        }

        public bool EnableDisplayAudioIconOnScreen
        {
            get { return Pipeline.Settings()?.Settings?.DisplayAudioIconOnScreen ?? false; }
            set
            {
                var settings = Pipeline.Settings()?.Settings;
                if (settings != null && settings.DisplayAudioIconOnScreen != value)
                {
                    settings.DisplayAudioIconOnScreen = value;
                    SignalPropertyChanged(nameof(EnableDisplayAudioIconOnScreen));
                }
            }
        }

        public ArgbPixel BackgroundColor
        {
            get { return Pipeline.Settings()?.Settings?.BackgroundColor; }
            set
            {
                var settings = Pipeline.Settings()?.Settings;
                if (settings != null && settings.BackgroundColor != value)
                {
                    settings.BackgroundColor = value;
                    SignalPropertyChanged(nameof(BackgroundColor));
                }
            }
        }

        /// <summary>
        /// The stream shown when a decoded stream is lost; null for none.
        /// </summary>
        public IStreamContent Failsafe
        {
            get { return Pipeline.Settings()?.Settings?.Failsafe; }
            set
            {
                var settings = Pipeline.Settings()?.Settings;
                if (settings != null)
                {
                    settings.Failsafe = value;
                    SignalPropertyChanged(nameof(Failsafe));
                }
            }
        }

        public void ActivateViewModel()
        {
            isActive = true;
        }

        public void DeactivateViewModel()
        {
            isActive = false;
        }

        /// <summary>
        /// Follows the unit: its decoded streams are refreshed from every snapshot.
        /// </summary>
        public void UpdateUnitSnapshot(UnitSnapshot snapshot)
        {
            LatestSnapshot = snapshot;

            ActiveStreamInformation[] streams = (snapshot?.Context as Context)?.Info?.StreamsInformation?.ActiveStreamInformationList;
            ActiveStreams.Clear();
            if (streams != null)
            {
                foreach (ActiveStreamInformation stream in streams)
                {
                    ActiveStreams.Add(stream);
                }
            }

            SignalPropertyChanged(nameof(ActiveStreams));
        }

        /// <summary>
        /// Rebuilds the page from the latest snapshot's settings.
        /// </summary>
        public void Synchronize()
        {
            Synchronize((LatestSnapshot?.Context as Context)?.Settings);
        }

        /// <summary>
        /// Rebuilds the page from a copy of the settings' pipeline (the settings themselves are not
        /// changed): one layout view model per video layout module, with its outputs (described by
        /// what the unit reports of them), its panels and the audio it plays.
        /// </summary>
        public void Synchronize(Settings settings)
        {
            if (settings?.Pipeline == null)
            {
                return;
            }

            PipelineBuilder.Pipeline = settings.Pipeline.DeepCloneInferred();
            Layouts.Clear();
            var context = LatestSnapshot?.Context as Context;

            foreach (VideoLayout videoLayout in Pipeline.Modules.OfType<VideoLayout>().ToList())
            {
                var layout = new LayoutViewModel(this) { VideoLayout = videoLayout };

                foreach (LocalVideoOut videoOut in videoLayout.Outs().OfType<LocalVideoOut>())
                {
                    QUALETRO.Types.Decoder.ContextDetails.OutputInformation information = context?.Info?.PipelineInformation?.OutputsInformation?.FirstOrDefault(i => i.PortIndex == videoOut.Settings.OutputIndex);
                    var output = information != null ? new OutputViewModel(information) : new OutputViewModel();
                    output.Index = videoOut.Settings.OutputIndex;
                    output.VideoOut = videoOut;
                    output.Layout = layout;
                    if (context?.Statistics?.FixedLatencyStatuses != null && context.Statistics.FixedLatencyStatuses.TryGetValue((uint)output.Index, out FixedLatencyStatus status))
                    {
                        output.FixedLatencyStatus = status;
                    }

                    output.AudioOut = Pipeline.Modules.OfType<LocalAudioOut>().FirstOrDefault(a => a.Settings.OutputIndex == output.Index);
                    layout.Outputs.Add(output);
                }

                foreach (VideoPanel videoPanel in videoLayout.Ins().OfType<VideoPanel>())
                {
                    var panel = new PanelViewModel(this, layout) { VideoPanel = videoPanel };
                    QUALETRO.Types.Decoder.Decoder videoDecoder = videoPanel.Ins().OfType<QUALETRO.Types.Decoder.Decoder>().FirstOrDefault();
                    if (videoDecoder != null)
                    {
                        panel.VideoDecoder = videoDecoder;
                        panel.VideoStream = videoDecoder.Ins().FirstOrDefault();
                    }

                    layout.Panels.Add(panel);
                }

                OutputViewModel audioOutput = layout.Outputs.FirstOrDefault(o => o.AudioOut != null);
                QUALETRO.Types.Decoder.Decoder audioDecoder = audioOutput?.AudioOut.Ins().OfType<QUALETRO.Types.Decoder.Decoder>().FirstOrDefault();
                if (audioDecoder != null)
                {
                    layout.AudioSourceViewModel.AudioDecoder = audioDecoder;
                    layout.AudioSourceViewModel.AudioStream = audioDecoder.Ins().FirstOrDefault();
                }

                Layouts.Add(layout);
            }

            SignalPropertyChanged(nameof(Layouts));
            SignalPropertyChanged(nameof(Pipeline));
        }

        /// <summary>
        /// Dirty when the pipeline being edited differs from the unit's.
        /// </summary>
        public bool IsDirty(Settings settings)
        {
            return settings?.Pipeline != null && !settings.Pipeline.Equals(Pipeline);
        }

        /// <summary>
        /// Dirty when the layouts differ: other layouts, outputs or panel placement.
        /// </summary>
        public bool IsLayoutSettingsDirty(Settings settings)
        {
            if (settings?.Pipeline == null)
            {
                return false;
            }

            return !LayoutModulesEqual<VideoLayout>(settings.Pipeline, Pipeline)
                   || !LayoutModulesEqual<LocalVideoOut>(settings.Pipeline, Pipeline)
                   || !LayoutModulesEqual<VideoPanel>(settings.Pipeline, Pipeline);
        }

        /// <summary>
        /// The credentials entered for the streams of panels and layout audio, by stream address.
        /// </summary>
        public Dictionary<string, Credentials> GetAuthenticatedStreamCredentials()
        {
            var credentials = new Dictionary<string, Credentials>();

            foreach (LayoutViewModel layout in Layouts)
            {
                foreach (ISourceViewModel source in layout.Panels.Cast<ISourceViewModel>().Concat(new ISourceViewModel[] { layout.AudioSourceViewModel }))
                {
                    string key = source?.StreamItem?.PrettyUri?.ToString();
                    if (source?.Credentials != null && key != null)
                    {
                        credentials[key] = source.Credentials;
                    }
                }
            }

            return credentials;
        }

        /// <summary>
        /// When the stream item is the stream the source already reads and only its name differs,
        /// renames the stream module and returns true; the pipeline is otherwise left as is.
        /// </summary>
        public bool UpdateFriendlyNameOfStream(ISourceViewModel source, ISv2DecStreamItemViewModel streamItem)
        {
            ISv2DecStreamItemViewModel current = source?.StreamItem;
            if (current == null || streamItem == null || current.PrettyUri != streamItem.PrettyUri || current.FriendlyName == streamItem.FriendlyName)
            {
                return false;
            }

            var stream = PipelineBuilder.FirstOrDefault(p => (p is IStreamContent) && ((IStreamContent)p).PrettyUri == streamItem.PrettyUri) as IStreamContent;
            if (stream == null)
            {
                return false;
            }

            stream.FriendlyName = streamItem.FriendlyName;
            source.SignalSourceChanged();
            Owner?.UpdateIsDirty();
            return true;
        }

        private static bool LayoutModulesEqual<T>(Pipeline first, Pipeline second) where T : IModule
        {
            var firstModules = first.Modules.OfType<T>().OrderBy(m => m.ModuleID).ToList();
            var secondModules = second.Modules.OfType<T>().OrderBy(m => m.ModuleID).ToList();
            return firstModules.Count == secondModules.Count
                   && firstModules.Zip(secondModules, (a, b) => a.ModuleID == b.ModuleID && a.Equals(b)).All(equal => equal);
        }

        /// <summary>
        /// Stores a reported preview with the panel (video) or layout (audio) it was asked for.
        /// Requests without a preview are kept for when the unit sends one.
        /// </summary>
        private void OnPreviewReported(Tuple<object, ItemType, ActiveStreamInformation, object> report)
        {
            if (!isActive || report == null)
            {
                return;
            }

            if (report.Item1 is PanelViewModel panel && report.Item2 == ItemType.Video)
            {
                if (report.Item3 != null)
                {
                    panel.VideoInformation.ActiveStreamInformation = report.Item3;
                }

                if (report.Item4 != null)
                {
                    panel.VideoInformation.Preview = report.Item4;
                }
            }
        }
    }
}
