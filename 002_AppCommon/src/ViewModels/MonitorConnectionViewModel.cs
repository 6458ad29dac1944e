namespace AppCommon.ViewModels
{
    /// <summary>
    /// One monitor output of a receiver, as listed and reordered (by drag and drop) on the
    /// monitors page. A port index of -1 marks an empty slot.
    /// </summary>
    public class MonitorConnectionViewModel : ObservableObject
    {
        private int portIndex;
        private bool isConnected;
        private string name;
        private bool isHdcpCapable;

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        /// <param name="index">Zero-based port index of the output, or -1 for an empty slot.</param>
        /// <param name="isConnected">Whether a monitor is connected to the output.</param>
        /// <param name="name">Name of the monitor (or of the output).</param>
        /// <param name="isHdcpCapable">Whether the monitor supports HDCP.</param>
        public MonitorConnectionViewModel(int index, bool isConnected, string name, bool isHdcpCapable)
        {
            this.portIndex = index;
            this.isConnected = isConnected;
            this.name = name ?? string.Empty;
            this.isHdcpCapable = isHdcpCapable;
        }

        /// <summary>
        /// Gets the zero-based port index, -1 for an empty slot.
        /// </summary>
        public int PortIndex
        {
            get { return portIndex; }
            private set
            {
                if (value != portIndex)
                {
                    portIndex = value;
                    SignalPropertyChanged();
                    SignalPropertyChanged(nameof(VisiblePortIndex));
                }
            }
        }

        /// <summary>
        /// Gets the port number shown to the user: one-based, 0 for an empty slot.
        /// </summary>
        public int VisiblePortIndex
        {
            get { return portIndex < 0 ? 0 : portIndex + 1; }
        }

        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (value != isConnected)
                {
                    isConnected = value;
                    SignalPropertyChanged();
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    SignalPropertyChanged();
                }
            }
        }

        public bool IsHdcpCapable
        {
            get { return isHdcpCapable; }
            set
            {
                if (value != isHdcpCapable)
                {
                    isHdcpCapable = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Puts another output in this slot (a drop on the monitors page).
        /// </summary>
        public void Update(int portIndex, bool isConnected)
        {
            PortIndex = portIndex;
            IsConnected = isConnected;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(name) ? VisiblePortIndex.ToString() : name;
        }
    }
}
