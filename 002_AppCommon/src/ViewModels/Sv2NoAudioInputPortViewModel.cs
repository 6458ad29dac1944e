
/*
 * Supplies a fixed port entry named with the display text for the None audio source, whose signal
 * is always reported present and whose index is -1. One instance is created statically and shared
 * through Instance.
 */
namespace AppCommon.ViewModels
{
    public class Sv2NoAudioInputPortViewModel: ObservableObject, IIOPortInfo
    {
        #region Properties
        public string PortName
        {
            get { return this.portName; }
            set
            {
                if (this.portName != value)
                {
                    this.portName = value;
                    SignalPropertyChanged(nameof(this.PortName));
                }
            }
        }

        /// <summary>
        /// The setter discards its value, so the signal reads as present whatever is assigned.
        /// </summary>
        public bool IsSignalPresent { get { return true; } set { } }

        public int PortIndex { get { return -1; } }

        private string portName = StringProvider.GetEnumText(AudioSourceSelection.None);
        #endregion

        #region Constructor
        public Sv2NoAudioInputPortViewModel()
        {
        }

        public static Sv2NoAudioInputPortViewModel Instance { get; private set; } = new Sv2NoAudioInputPortViewModel();
        #endregion
    }
}
