namespace AppCommon.ViewModels
{
    /// <summary>
    /// One video output (monitor) of a receiver, and whether a given transmitter may show video
    /// on it.
    /// </summary>
    public class VideoOutputViewModel : ObservableObject
    {
        private bool allowVideoOutput = true;

        private bool initialAllowVideoOutput = true;

        public VideoOutputViewModel(int outputIndex, string name, bool allowVideoOutput)
        {
            OutputIndex = outputIndex;
            Name = name;
            this.allowVideoOutput = allowVideoOutput;
            this.initialAllowVideoOutput = allowVideoOutput;
        }

        /// <summary>
        /// Zero-based index of the output on the receiver.
        /// </summary>
        public int OutputIndex { get; }

        /// <summary>
        /// Text shown for the output (its number and the monitor connected to it).
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Whether the transmitter may show video on this output.
        /// </summary>
        public bool AllowVideoOutput
        {
            get { return allowVideoOutput; }
            set
            {
                if (value != allowVideoOutput)
                {
                    allowVideoOutput = value;
                    SignalPropertyChanged(nameof(AllowVideoOutput));
                    SignalPropertyChanged(nameof(IsDirty));
                }
            }
        }

        /// <summary>
        /// Whether the value differs from the one the receiver holds.
        /// </summary>
        public bool IsDirty
        {
            get { return allowVideoOutput != initialAllowVideoOutput; }
        }

        /// <summary>
        /// Takes a new value from the receiver; the current value follows unless keepCurrent.
        /// </summary>
        public void SetInitial(bool allowed, bool keepCurrent)
        {
            initialAllowVideoOutput = allowed;
            if (!keepCurrent)
            {
                AllowVideoOutput = allowed;
            }
            SignalPropertyChanged(nameof(IsDirty));
        }
    }
}
