using Extio3.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Shows one output port of a unit: what it carries and the monitor connected to it.
    /// </summary>
    public class OutputInformationViewModel : ObservableObject
    {
        private AVCombination avSupport;
        private bool isConnected;
        private bool isHdcpCapable;
        private string monitorManufacturer = string.Empty;
        private string monitorModel = string.Empty;
        private string monitorSerialNumber = string.Empty;
        private VideoMode monitorRecommendedMode;
        private readonly string portDescription = string.Empty;
        private bool hasStatistic;

        /// <summary>
        /// Builds the view model of an output reported by the unit.
        /// </summary>
        public OutputInformationViewModel(OutputInformation outputInformation, string portDescription)
        {
            // View models number ports from one, while the unit numbers them from zero.
            PortIndex = (outputInformation?.PortIndex ?? 0) + 1;
            this.portDescription = portDescription ?? string.Empty;
            Update(outputInformation);
        }

        /// <summary>
        /// Builds a placeholder for the zero-based output index given, shown while the unit gave
        /// no information.
        /// </summary>
        public OutputInformationViewModel(int portIndex)
        {
            PortIndex = portIndex + 1;
            avSupport = AVCombination.AudioVideo;
        }

        /// <summary>
        /// Gets the one-based port index.
        /// </summary>
        public int PortIndex { get; }

        public string PortDescription
        {
            get { return portDescription; }
        }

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

        /// <summary>
        /// Gets whether a monitor (or an audio device) is connected.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            private set
            {
                if (value != isConnected)
                {
                    isConnected = value;
                    SignalPropertyChanged();
                }
            }
        }

        public bool IsHdcpCapable
        {
            get { return isHdcpCapable; }
            private set
            {
                if (value != isHdcpCapable)
                {
                    isHdcpCapable = value;
                    SignalPropertyChanged();
                }
            }
        }

        public string MonitorManufacturer
        {
            get { return monitorManufacturer; }
            private set
            {
                if (value != monitorManufacturer)
                {
                    monitorManufacturer = value;
                    SignalPropertyChanged();
                }
            }
        }

        public string MonitorModel
        {
            get { return monitorModel; }
            private set
            {
                if (value != monitorModel)
                {
                    monitorModel = value;
                    SignalPropertyChanged();
                }
            }
        }

        public string MonitorSerialNumber
        {
            get { return monitorSerialNumber; }
            private set
            {
                if (value != monitorSerialNumber)
                {
                    monitorSerialNumber = value;
                    SignalPropertyChanged();
                }
            }
        }

        public VideoMode MonitorRecommendedMode
        {
            get { return monitorRecommendedMode; }
            private set
            {
                if (value != monitorRecommendedMode)
                {
                    monitorRecommendedMode = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the unit reports statistics for the source of this output.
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
        /// Refreshes the view model from the output reported by the unit.
        /// </summary>
        public void Update(OutputInformation outputInformation)
        {
            if (outputInformation == null)
            {
                return;
            }

            AVSupport = outputInformation.AVSupport;

            var video = outputInformation.Video;
            IsConnected = video?.IsConnected ?? outputInformation.IsConnected;
            IsHdcpCapable = video?.IsHdcpCapable ?? false;
            MonitorManufacturer = video?.MonitorManufacturer ?? string.Empty;
            MonitorModel = video?.MonitorModel ?? string.Empty;
            MonitorSerialNumber = video?.MonitorSerialNumber ?? string.Empty;
            MonitorRecommendedMode = video?.MonitorRecommendedMode;
        }
    }
}
