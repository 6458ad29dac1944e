namespace AppCommon.ViewModels.Decoder
{
    using System.Collections.Generic;
    using System.Linq;
    using QUALETRO.Types;
    using QUALETRO.Types.Decoder;

    /// <summary>
    /// Edits the output video settings of a layout in the output settings window: video mode
    /// (follow the source or a forced mode), pixel format (automatic or forced) and fixed latency.
    /// LoadFrom copies the layout's values in, SaveTo writes the edited values back.
    /// </summary>
    public class OutputVideoSettingsViewModel : ObservableObject
    {
        private bool isForceDisplayModeChecked;
        private VideoOutMode forcedVideoOutMode;
        private bool isForcePixelFormatChecked;
        private bool isFixedLatencyEnabled;
        private uint fixedLatency;

        public bool IsForceDisplayModeChecked
        {
            get { return isForceDisplayModeChecked; }
            set
            {
                if (isForceDisplayModeChecked != value)
                {
                    isForceDisplayModeChecked = value;
                    SignalPropertyChanged(nameof(IsForceDisplayModeChecked));
                    SignalPropertyChanged(nameof(IsAutoVideoModeChecked));
                }
            }
        }

        /// <summary>
        /// The opposite choice of IsForceDisplayModeChecked: the outputs follow the source.
        /// </summary>
        public bool IsAutoVideoModeChecked
        {
            get { return !isForceDisplayModeChecked; }
            set { IsForceDisplayModeChecked = !value; }
        }

        /// <summary>
        /// The modes the layout's first HDMI output supports, offered as the forced video mode.
        /// </summary>
        public List<VideoMode> VideoModes { get; private set; } = new List<VideoMode>();

        /// <summary>
        /// The pixel formats a decoder output can be forced to.
        /// </summary>
        public List<QUALETRO.Types.Decoder.PixelFormat> PixelFormats { get; } = new App.Common.ViewModels.Sv2PixelFormatValuesProvider().GetDecoderOutputValues().ToList();

        /// <summary>
        /// The forced mode edited here: a copy of the layout's, written back by SaveTo.
        /// </summary>
        public VideoOutMode ForcedVideoOutMode
        {
            get { return forcedVideoOutMode; }
            set
            {
                if (forcedVideoOutMode != value)
                {
                    forcedVideoOutMode = value;
                    SignalPropertyChanged(nameof(ForcedVideoOutMode));
                }
            }
        }

        public bool IsForcePixelFormatChecked
        {
            get { return isForcePixelFormatChecked; }
            set
            {
                if (isForcePixelFormatChecked != value)
                {
                    isForcePixelFormatChecked = value;
                    SignalPropertyChanged(nameof(IsForcePixelFormatChecked));
                }
            }
        }

        public bool IsFixedLatencyEnabled
        {
            get { return isFixedLatencyEnabled; }
            set
            {
                if (isFixedLatencyEnabled != value)
                {
                    isFixedLatencyEnabled = value;
                    SignalPropertyChanged(nameof(IsFixedLatencyEnabled));
                }
            }
        }

        /// <summary>
        /// The fixed latency, in milliseconds.
        /// </summary>
        public uint FixedLatency
        {
            get { return fixedLatency; }
            set
            {
                if (fixedLatency != value)
                {
                    fixedLatency = value;
                    SignalPropertyChanged(nameof(FixedLatency));
                }
            }
        }

        /// <summary>
        /// Copies the layout's output settings in; the latency comes from its first HDMI output.
        /// </summary>
        public void LoadFrom(LayoutViewModel layout)
        {
            if (layout == null)
            {
                return;
            }

            IsForceDisplayModeChecked = layout.VideoOutModeOperation == VideoOutModeOperation.VideoOutModeOperationForced;
            VideoModes = layout.HDMIOutputs.FirstOrDefault()?.SupportedVideoParameters?.Select(p => p.Mode).Where(m => m != null).ToList() ?? new List<VideoMode>();
            SignalPropertyChanged(nameof(VideoModes));
            VideoOutMode forced = layout.ForcedVideoOutMode;
            ForcedVideoOutMode = new VideoOutMode { VideoMode = forced?.VideoMode, PixelFormat = forced?.PixelFormat ?? default };
            IsForcePixelFormatChecked = layout.PixelFormatModeOperation != PixelFormatModeOperation.PixelFormatModeOperationDefault;

            LocalVideoOutSettings output = layout.HDMIOutputs.FirstOrDefault()?.VideoOut?.Settings;
            IsFixedLatencyEnabled = output?.LatencyMode == LatencyMode.Fixed;
            FixedLatency = output?.FixedLatency ?? 0;
        }

        /// <summary>
        /// Writes the edited settings to the layout and all its HDMI outputs.
        /// </summary>
        public void SaveTo(LayoutViewModel layout)
        {
            if (layout == null)
            {
                return;
            }

            layout.VideoOutModeOperation = IsForceDisplayModeChecked
                ? VideoOutModeOperation.VideoOutModeOperationForced
                : VideoOutModeOperation.VideoOutModeOperationDefault;
            // The forced mode carries both the video mode and the pixel format.
            if (IsForceDisplayModeChecked || IsForcePixelFormatChecked)
            {
                layout.ForcedVideoOutMode = ForcedVideoOutMode;
            }

            layout.PixelFormatModeOperation = IsForcePixelFormatChecked
                ? PixelFormatModeOperation.PixelFormatModeOperationForced
                : PixelFormatModeOperation.PixelFormatModeOperationDefault;

            foreach (LocalVideoOutSettings output in layout.HDMIOutputs.Select(o => o.VideoOut?.Settings).Where(s => s != null))
            {
                output.LatencyMode = IsFixedLatencyEnabled ? LatencyMode.Fixed : LatencyMode.Normal;
                if (IsFixedLatencyEnabled)
                {
                    output.FixedLatency = FixedLatency;
                }
            }

            layout.OnOutputSettingsChanged();
        }
    }
}
