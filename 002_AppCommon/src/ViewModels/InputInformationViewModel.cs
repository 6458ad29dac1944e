using Extio3.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Shows one input port of a unit: what it carries and whether a signal is present.
    /// </summary>
    public class InputInformationViewModel : ObservableObject
    {
        private AVCombination avSupport;
        private bool isVideoSignalPresent;
        private VideoMode videoMode;
        private string portDescription;
        private bool isBackChannelAudio;
        private bool hasStatistic;

        /// <summary>
        /// Builds the view model of an input reported by the unit.
        /// </summary>
        /// <param name="inputInformation">The input as reported by the unit.</param>
        /// <param name="numberOfVideoInputs">How many inputs of the unit carry video.</param>
        /// <param name="numberOfBackChannelAudioInputs">How many inputs of the unit carry audio only.</param>
        /// <param name="portDescription">The text shown for the port (e.g. microphone), or empty.</param>
        public InputInformationViewModel(InputInformation inputInformation, int numberOfVideoInputs, int numberOfBackChannelAudioInputs, string portDescription)
        {
            // View models number ports from one, while the unit numbers them from zero.
            PortIndex = (inputInformation?.PortIndex ?? 0) + 1;
            this.portDescription = portDescription ?? string.Empty;
            Update(inputInformation, numberOfVideoInputs, numberOfBackChannelAudioInputs);
        }

        /// <summary>
        /// Gets the one-based port index.
        /// </summary>
        public int PortIndex { get; }

        public AVCombination AVSupport
        {
            get { return avSupport; }
            private set
            {
                if (value != avSupport)
                {
                    avSupport = value;
                    SignalPropertyChanged();
                }
            }
        }

        public bool IsVideoSignalPresent
        {
            get { return isVideoSignalPresent; }
            private set
            {
                if (value != isVideoSignalPresent)
                {
                    isVideoSignalPresent = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the video mode of the signal on the input, or null without a signal.
        /// </summary>
        public VideoMode VideoMode
        {
            get { return videoMode; }
            private set
            {
                if (value != videoMode)
                {
                    videoMode = value;
                    SignalPropertyChanged();
                    SignalPropertyChanged(nameof(Resolution));
                }
            }
        }

        /// <summary>
        /// Gets the resolution of the signal as text (e.g. 1920x1080), or empty.
        /// </summary>
        public string Resolution
        {
            get
            {
                var size = videoMode?.FrameSize;
                return size == null ? string.Empty : $"{size.Width}x{size.Height}";
            }
        }

        public string PortDescription
        {
            get { return portDescription; }
        }

        /// <summary>
        /// Gets whether the input is an audio-only (back channel) input.
        /// </summary>
        public bool IsBackChannelAudio
        {
            get { return isBackChannelAudio; }
            private set
            {
                if (value != isBackChannelAudio)
                {
                    isBackChannelAudio = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the unit reports statistics for this input.
        /// </summary>
        public bool HasStatistic
        {
            get { return hasStatistic; }
            set
            {
                if (value != hasStatistic)
                {
                    hasStatistic = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Refreshes the view model from the input reported by the unit.
        /// </summary>
        public void Update(InputInformation inputInformation, int numberOfVideoInputs, int numberOfBackChannelAudioInputs)
        {
            if (inputInformation == null)
            {
                return;
            }

            AVSupport = inputInformation.AVSupport;
            IsBackChannelAudio = inputInformation.AVSupport == AVCombination.Audio && numberOfBackChannelAudioInputs > 0;
            IsVideoSignalPresent = inputInformation.Video?.IsVideoSignalPresent ?? false;
            VideoMode = IsVideoSignalPresent ? inputInformation.Video?.VideoParameters?.Mode : null;
        }
    }
}
