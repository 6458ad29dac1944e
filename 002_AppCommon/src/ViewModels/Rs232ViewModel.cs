using System;
using System.Runtime.CompilerServices;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of a receiver's RS-232 port: whether it is used, its line settings and where
    /// its data goes.
    /// </summary>
    public class Rs232ViewModel : ObservableObject
    {
        #region Fields

        private bool isRS232Enabled = true;
        private bool isEnabled;
        private int baudRate = 9600;
        private int dataBits = 8;
        private RS232ParityCheck parity;
        private int stopBits = 1;
        private FlowControl flowControl;
        private RxRS232Destination destination;
        private bool isDirty;
        private bool internalUpdate;
        private UnitSnapshot latestSnapshot;

        #endregion

        #region Events

        /// <summary>
        /// Raised when an RS-232 setting is changed by the user.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the RS-232 page can be edited at all (not in
        /// the multi-unit view).
        /// </summary>
        public bool IsRS232Enabled
        {
            get => isRS232Enabled;
            set
            {
                if (isRS232Enabled != value)
                {
                    isRS232Enabled = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the port is used.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set => Set(ref isEnabled, value);
        }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        public int BaudRate
        {
            get => baudRate;
            set => Set(ref baudRate, value);
        }

        /// <summary>
        /// Gets or sets the number of data bits.
        /// </summary>
        public int DataBits
        {
            get => dataBits;
            set => Set(ref dataBits, value);
        }

        /// <summary>
        /// Gets or sets the parity check.
        /// </summary>
        public RS232ParityCheck Parity
        {
            get => parity;
            set => Set(ref parity, value);
        }

        /// <summary>
        /// Gets or sets the number of stop bits (1 or 2).
        /// </summary>
        public int StopBits
        {
            get => stopBits;
            set => Set(ref stopBits, value);
        }

        /// <summary>
        /// Gets or sets the flow control.
        /// </summary>
        public FlowControl FlowControl
        {
            get => flowControl;
            set => Set(ref flowControl, value);
        }

        /// <summary>
        /// Gets or sets where the port's data goes.
        /// </summary>
        public RxRS232Destination RS232Destination
        {
            get => destination;
            set => Set(ref destination, value);
        }

        /// <summary>
        /// Gets a value indicating whether the view model holds changes not yet applied.
        /// </summary>
        public bool IsDirty
        {
            get => isDirty;
            private set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the line settings are out of range.
        /// </summary>
        public bool HasInvalidSettings =>
            IsEnabled && (BaudRate <= 0 || DataBits < 5 || DataBits > 8 || (StopBits != 1 && StopBits != 2));

        #endregion

        #region Methods

        /// <summary>
        /// Activates the view model for a receiver.
        /// </summary>
        /// <param name="initialSnapshot">First snapshot of the unit.</param>
        public void ActivateViewModel(UnitSnapshot initialSnapshot)
        {
            latestSnapshot = initialSnapshot;
        }

        /// <summary>
        /// Deactivates the view model.
        /// </summary>
        public void DeactivateViewModel()
        {
            latestSnapshot = null;
        }

        /// <summary>
        /// Loads the view model from a snapshot.
        /// </summary>
        /// <param name="snapshot">Most recent snapshot.</param>
        public void Synchronize(UnitSnapshot snapshot)
        {
            latestSnapshot = snapshot ?? latestSnapshot;
            Rs232Settings settings = latestSnapshot?.Context?.RxSettings?.Rs232;
            if (settings == null)
            {
                return;
            }

            internalUpdate = true;
            try
            {
                Load(settings);
            }
            finally
            {
                internalUpdate = false;
            }

            IsDirty = false;
        }

        /// <summary>
        /// Loads settings from an imported configuration; the view model becomes dirty.
        /// </summary>
        /// <param name="settings">Settings to load.</param>
        public void SetSettings(Rs232Settings settings)
        {
            if (settings != null)
            {
                Load(settings);
            }
        }

        /// <summary>
        /// Writes the view model's values into settings to send.
        /// </summary>
        /// <param name="settings">Settings to fill; nothing is done when null.</param>
        /// <param name="twoOutputsOnly">true when the unit has only two outputs: the destinations
        /// physical outputs 3 and 4 are then left out.</param>
        public void SetSettingsWithViewModel(Rs232Settings settings, bool twoOutputsOnly)
        {
            if (settings == null)
            {
                return;
            }

            settings.IsEnabled = IsEnabled;
            settings.BaudRate = BaudRate;
            settings.DataBits = DataBits;
            settings.Parity = Parity;
            settings.StopBits = StopBits;
            settings.FlowControl = FlowControl;

            RxRS232Destination value = RS232Destination;
            if (twoOutputsOnly)
            {
                value &= ~(RxRS232Destination.PhysicalOutput3 | RxRS232Destination.PhysicalOutput4);
            }

            settings.RS232Destination = value;
        }

        /// <summary>
        /// Tells whether the view model differs from the receiver's RS-232 settings.
        /// </summary>
        /// <param name="snapshot">Snapshot to compare with.</param>
        /// <returns>true when a value differs.</returns>
        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            Rs232Settings settings = snapshot?.Context?.RxSettings?.Rs232;
            bool dirty = settings != null && IsRS232Enabled &&
                         (IsEnabled != settings.IsEnabled ||
                          BaudRate != settings.BaudRate ||
                          DataBits != settings.DataBits ||
                          Parity != settings.Parity ||
                          StopBits != settings.StopBits ||
                          FlowControl != settings.FlowControl ||
                          RS232Destination != settings.RS232Destination);
            IsDirty = dirty;
            return dirty;
        }

        /// <summary>
        /// Empties the view model.
        /// </summary>
        public void Reset()
        {
            internalUpdate = true;
            IsEnabled = false;
            BaudRate = 9600;
            DataBits = 8;
            Parity = default(RS232ParityCheck);
            StopBits = 1;
            FlowControl = default(FlowControl);
            RS232Destination = RxRS232Destination.NONE;
            internalUpdate = false;
            IsDirty = false;
            latestSnapshot = null;
        }

        private void Load(Rs232Settings settings)
        {
            IsEnabled = settings.IsEnabled;
            BaudRate = settings.BaudRate;
            DataBits = settings.DataBits;
            Parity = settings.Parity;
            StopBits = settings.StopBits;
            FlowControl = settings.FlowControl;
            RS232Destination = settings.RS232Destination;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (!SetField(ref field, value, propertyName))
            {
                return;
            }

            SignalPropertyChanged(nameof(HasInvalidSettings));

            if (!internalUpdate)
            {
                IsDirty = true;
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
