using KVMClient;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.SettingsDetails;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The RS-232 port settings of an SV2 decoder (or of several decoders at once). Values are
    /// loaded from a unit's settings, edited here, compared with a unit's settings to tell whether
    /// they are dirty, and copied into the settings sent at apply.
    /// </summary>
    public class Sv2DecRs232SettingsViewModel : ObservableObject
    {
        private const int DefaultBaudRate = 9600;
        private const int DefaultDataBits = 8;
        private const int DefaultStopBits = 1;

        private readonly ISv2DecoderSettingsViewModel parentSettingsViewModel;
        private int baudRate = DefaultBaudRate;
        private int dataBits = DefaultDataBits;
        private RS232ParityCheck parity;
        private int stopBits = DefaultStopBits;
        private bool hasInvalidSettings;

        public Sv2DecRs232SettingsViewModel()
        {
        }

        public Sv2DecRs232SettingsViewModel(ISv2DecoderSettingsViewModel parentSettingsViewModel)
        {
            this.parentSettingsViewModel = parentSettingsViewModel;
        }

        public ISv2DecoderSettingsViewModel ParentSettingsViewModel => parentSettingsViewModel;

        /// <summary>
        /// The line speeds the port supports.
        /// </summary>
        public int[] AvailableBaudRates { get; } = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

        public int[] AvailableDataBits { get; } = { 7, 8 };

        public int[] AvailableStopBits { get; } = { 1, 2 };

        public int BaudRate
        {
            get { return baudRate; }
            set
            {
                if (baudRate != value)
                {
                    baudRate = value;
                    SignalPropertyChanged(nameof(BaudRate));
                    UpdateHasInvalidSettings();
                }
            }
        }

        public int DataBits
        {
            get { return dataBits; }
            set
            {
                if (dataBits != value)
                {
                    dataBits = value;
                    SignalPropertyChanged(nameof(DataBits));
                    UpdateHasInvalidSettings();
                }
            }
        }

        public RS232ParityCheck Parity
        {
            get { return parity; }
            set
            {
                if (parity != value)
                {
                    parity = value;
                    SignalPropertyChanged(nameof(Parity));
                }
            }
        }

        public int StopBits
        {
            get { return stopBits; }
            set
            {
                if (stopBits != value)
                {
                    stopBits = value;
                    SignalPropertyChanged(nameof(StopBits));
                    UpdateHasInvalidSettings();
                }
            }
        }

        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            private set
            {
                if (hasInvalidSettings != value)
                {
                    hasInvalidSettings = value;
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        /// <summary>
        /// Loads the port settings of the unit; a snapshot without decoder settings or without a
        /// port leaves the values unchanged.
        /// </summary>
        public void Synchronize(UnitSnapshot snapshot)
        {
            if ((snapshot?.Context as Context)?.Settings?.Rs232 is Rs232Settings rs232Settings)
            {
                Synchronize(rs232Settings);
            }
        }

        public void Synchronize(Rs232Settings rs232Settings)
        {
            if (rs232Settings == null)
            {
                return;
            }

            BaudRate = rs232Settings.BaudRate;
            DataBits = rs232Settings.DataBits;
            Parity = rs232Settings.Parity;
            StopBits = rs232Settings.StopBits;
        }

        /// <summary>
        /// Dirty when the unit has a port whose settings differ from the ones edited here; a unit
        /// without a port is never dirty.
        /// </summary>
        public bool IsDirty(Settings settings)
        {
            var rs232Settings = settings?.Rs232;
            return rs232Settings != null
                   && (rs232Settings.BaudRate != BaudRate
                       || rs232Settings.DataBits != DataBits
                       || rs232Settings.Parity != Parity
                       || rs232Settings.StopBits != StopBits);
        }

        /// <summary>
        /// Writes the edited values into the port settings of the settings to send; a unit without
        /// a port gets none.
        /// </summary>
        public void CopyToRs232Settings(Settings settings)
        {
            if (settings?.Rs232 is Rs232Settings rs232Settings)
            {
                rs232Settings.BaudRate = BaudRate;
                rs232Settings.DataBits = DataBits;
                rs232Settings.Parity = Parity;
                rs232Settings.StopBits = StopBits;
            }
        }

        /// <summary>
        /// Back to the port defaults (9600 baud, 8 data bits, no parity, 1 stop bit).
        /// </summary>
        public void Reset()
        {
            BaudRate = DefaultBaudRate;
            DataBits = DefaultDataBits;
            Parity = default(RS232ParityCheck);
            StopBits = DefaultStopBits;
        }

        private void UpdateHasInvalidSettings()
        {
            HasInvalidSettings = System.Array.IndexOf(AvailableBaudRates, baudRate) < 0
                                 || System.Array.IndexOf(AvailableDataBits, dataBits) < 0
                                 || System.Array.IndexOf(AvailableStopBits, stopBits) < 0;
        }
    }
}
