using SharedResources;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Provides the view model for a tile.
    /// </summary>
    public class Sv2TileViewModel : ObservableObject, IIOPortInfo
    {
        private string portName = StringProvider.GetEnumText(EncoderLocalPreview.Mode.EncoderLocalPreview);

        /// <summary>
        /// Provide a static instance of Sv2TileViewModel. This instance is provided
        /// to all Sv2OutputViewModels that are paired to tiles.
        /// </summary>
        public static Sv2TileViewModel Instance { get; private set; } = new Sv2TileViewModel();

        public Sv2TileViewModel()
        {
        }

        /// <summary>
        /// PortName
        /// </summary>
        public string PortName
        {
            get
            {
                return portName;
            }
            set
            {
                if (portName != value)
                {
                    portName = value;
                    SignalPropertyChanged(nameof(PortName));
                }
            }
        }

        /// <summary>
        /// Signal is present
        /// </summary>
        public bool IsSignalPresent
        {
            get
            {
                return true;
            }
            // Writes are ignored, so the preview always reports a signal.
            set
            {
                //not used for encoder local preview
            }
        }

        /// <summary>
        /// Port index
        /// </summary>
        public int PortIndex
        {
            // The preview reports the fixed index 5 rather than an index taken from hardware.
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Audio mixer properties
        /// </summary>
        public bool IsAudioFrequencyFullyCompatible
        {
            get
            {
                return true;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return true;
            }
        }

    }
}
