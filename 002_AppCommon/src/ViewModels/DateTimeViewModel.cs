using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of a unit's date and time page: what to do with the clock on apply (keep it,
    /// send the PC time, send a chosen time, turn NTP on or off), the NTP server and the time zone.
    /// </summary>
    public class DateTimeViewModel : ObservableObject
    {
        #region Fields

        private UnitSnapshot latestSnapshot;
        private TimeAdjustOperation dateTimeOperation = TimeAdjustOperation.KeepCurrent;
        private bool timeZoneOperation;
        private DateTime specificDateTime = DateTime.Now;
        private bool isNtpEnabled;
        private string ntpServerAddress = string.Empty;
        private string timeZone = string.Empty;
        private bool isDnsSet = true;
        private bool isDirty;
        private bool internalUpdate;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a date and time setting is changed by the user.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets what is done with the unit's clock on apply.
        /// </summary>
        public TimeAdjustOperation DateTimeOperation
        {
            get => dateTimeOperation;
            set
            {
                if (Set(ref dateTimeOperation, value))
                {
                    if (value == TimeAdjustOperation.EnableNetworkTimeProtocolServer)
                    {
                        IsNtpEnabled = true;
                    }
                    else if (value == TimeAdjustOperation.DisableNetworkTimeProtocolServer)
                    {
                        IsNtpEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the time zone is to be changed on apply.
        /// </summary>
        public bool TimeZoneOperation
        {
            get => timeZoneOperation;
            set => Set(ref timeZoneOperation, value);
        }

        /// <summary>
        /// Gets or sets the time sent when <see cref="TimeAdjustOperation.UserDefined"/> is chosen.
        /// </summary>
        public DateTime SpecificDateTime
        {
            get => specificDateTime;
            set => Set(ref specificDateTime, value);
        }

        /// <summary>
        /// Gets the present time, offered as the starting value of time fields.
        /// </summary>
        public DateTimeOffset CurrentDateTime => DateTimeOffset.Now;

        /// <summary>
        /// Gets or sets a value indicating whether the unit takes its time from an NTP server.
        /// </summary>
        public bool IsNtpEnabled
        {
            get => isNtpEnabled;
            set => Set(ref isNtpEnabled, value);
        }

        /// <summary>
        /// Gets or sets the NTP server address.
        /// </summary>
        public string NtpServerAddress
        {
            get => ntpServerAddress;
            set => Set(ref ntpServerAddress, value ?? string.Empty);
        }

        /// <summary>
        /// Gets or sets the time zone.
        /// </summary>
        public string TimeZone
        {
            get => timeZone;
            set => Set(ref timeZone, value ?? string.Empty);
        }

        /// <summary>
        /// Gets a value indicating whether a DNS server is available to the unit (an interface
        /// takes its addressing from DHCP), so that the NTP server may be given by name.
        /// </summary>
        public bool IsDnsSet
        {
            get => isDnsSet;
            private set
            {
                if (isDnsSet != value)
                {
                    isDnsSet = value;
                    SignalPropertyChanged();
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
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
        /// Gets a value indicating whether the NTP server entered cannot be used.
        /// </summary>
        public bool HasInvalidSettings
        {
            get
            {
                if (!IsNtpEnabled)
                {
                    return false;
                }

                string server = NtpServerAddress?.Trim();
                if (string.IsNullOrEmpty(server))
                {
                    return true;
                }

                if (IPAddress.TryParse(server, out _))
                {
                    return false;
                }

                // A host name needs a DNS server to be resolved.
                return !IsDnsSet || Uri.CheckHostName(server) != UriHostNameType.Dns;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Activates the view model for a unit.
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
        }

        /// <summary>
        /// Loads the view model from a snapshot.
        /// </summary>
        /// <param name="snapshot">Most recent snapshot.</param>
        public void Synchronize(UnitSnapshot snapshot)
        {
            latestSnapshot = snapshot ?? latestSnapshot;
            TimeSettings settings = latestSnapshot?.Context?.CommonSettings?.TimeSettings;

            internalUpdate = true;
            try
            {
                LoadTimeSettings(settings);
                if (settings != null)
                {
                    DateTimeOperation = TimeAdjustOperation.KeepCurrent;
                    TimeZoneOperation = false;
                }
            }
            finally
            {
                internalUpdate = false;
            }

            IsDirty = false;
        }

        /// <summary>
        /// Loads the view model from an encoder's own time settings, where NTP is on when a
        /// server is named.
        /// </summary>
        /// <param name="settings">The encoder's time settings.</param>
        public void Synchronize(QUALETRO.Types.TimeSettings settings)
        {
            internalUpdate = true;
            try
            {
                LoadTimeSettings(settings == null ? null : new TimeSettings { IsNTPEnabled = !string.IsNullOrWhiteSpace(settings.NTPServerAddress), NTPServerAddress = settings.NTPServerAddress, TimeZone = settings.TimeZone });
                DateTimeOperation = TimeAdjustOperation.KeepCurrent;
                TimeZoneOperation = false;
            }
            finally
            {
                internalUpdate = false;
            }

            IsDirty = false;
        }

        /// <summary>
        /// Writes the view model's values into an encoder's time settings; the server is left
        /// empty when NTP is off.
        /// </summary>
        /// <param name="settings">Settings to fill; nothing is done when null.</param>
        public void SetTimeSettingsWithViewModel(QUALETRO.Types.TimeSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            settings.NTPServerAddress = IsNtpEnabled ? NtpServerAddress?.Trim() ?? string.Empty : string.Empty;
            settings.TimeZone = TimeZone;
        }

        /// <summary>
        /// Loads time settings from an imported configuration; the view model becomes dirty.
        /// </summary>
        /// <param name="settings">Settings to load.</param>
        public void SetTimeSettings(TimeSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            LoadTimeSettings(settings);
            TimeZoneOperation = true;
            IsDirty = true;
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the view model's values into time settings to send.
        /// </summary>
        /// <param name="settings">Settings to fill; nothing is done when null.</param>
        /// <param name="keepDnsConfiguration">true to write the NTP server as entered; false to
        /// leave out a server given by name while no DNS server is available.</param>
        public void SetTimeSettingsWithViewModel(TimeSettings settings, bool keepDnsConfiguration)
        {
            if (settings == null)
            {
                return;
            }

            settings.IsNTPEnabled = IsNtpEnabled;

            string server = NtpServerAddress?.Trim() ?? string.Empty;
            if (keepDnsConfiguration || IsDnsSet || IPAddress.TryParse(server, out _))
            {
                settings.NTPServerAddress = server;
            }

            settings.TimeZone = TimeZone;
        }

        /// <summary>
        /// Tells whether the view model differs from the unit's time settings or a clock
        /// operation is pending.
        /// </summary>
        /// <param name="snapshot">Snapshot to compare with.</param>
        /// <returns>true when something is to be applied.</returns>
        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            bool dirty = DateTimeOperation != TimeAdjustOperation.KeepCurrent || TimeZoneOperation;

            TimeSettings settings = snapshot?.Context?.CommonSettings?.TimeSettings;
            if (!dirty && settings != null)
            {
                dirty = IsNtpEnabled != settings.IsNTPEnabled ||
                        NtpServerAddress != (settings.NTPServerAddress ?? string.Empty) ||
                        TimeZone != (settings.TimeZone ?? string.Empty);
            }

            IsDirty = dirty;
            return dirty;
        }

        /// <summary>
        /// Re-evaluates <see cref="IsDnsSet"/> from the unit's two interfaces.
        /// </summary>
        /// <param name="interface1">First interface.</param>
        /// <param name="interface2">Second interface.</param>
        public void UpdateIsDnsSetInSettings(EthernetControlViewModel interface1, EthernetControlViewModel interface2)
        {
            bool UsesDhcp(EthernetControlViewModel nic) =>
                nic != null && nic.InterfaceID != null &&
                (nic.IPv4UseDhcp || (nic.IsIpv6Available && nic.IPv6UseDhcp));

            IsDnsSet = UsesDhcp(interface1) || UsesDhcp(interface2);
        }

        /// <summary>
        /// Carries out the chosen clock operation on a unit. NTP and time zone changes travel
        /// with the settings; this sends the time itself when the PC time or a chosen time is to
        /// be set.
        /// </summary>
        /// <param name="uuid">Uuid of the unit.</param>
        /// <param name="uri">URI of the unit.</param>
        /// <param name="cancelToken">Cancellation token.</param>
        /// <param name="controller">Controller used to reach the unit.</param>
        /// <returns>The result of the time change, or Success when nothing was to be sent.</returns>
        public async Task<Result> ProcessTimeAdjustAsync(string uuid, UnitUri uri, CancellationToken cancelToken, SV2Controller controller)
        {
            if (controller == null)
            {
                return new Result(ResultValue.InvalidValue, nameof(ProcessTimeAdjustAsync), nameof(controller));
            }

            DateTime? timeToSend = null;
            switch (DateTimeOperation)
            {
                case TimeAdjustOperation.System:
                    timeToSend = DateTime.Now;
                    break;
                case TimeAdjustOperation.UserDefined:
                    timeToSend = SpecificDateTime;
                    break;
            }

            if (timeToSend == null)
            {
                return new Result(ResultValue.Success);
            }

            cancelToken.ThrowIfCancellationRequested();
            return await controller.SetSystemTimeAsync(uuid, uri, new SystemTime(timeToSend.Value), cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Empties the view model.
        /// </summary>
        public void Reset()
        {
            internalUpdate = true;
            DateTimeOperation = TimeAdjustOperation.KeepCurrent;
            TimeZoneOperation = false;
            IsNtpEnabled = false;
            NtpServerAddress = string.Empty;
            TimeZone = string.Empty;
            SpecificDateTime = DateTime.Now;
            internalUpdate = false;
            IsDnsSet = true;
            IsDirty = false;
            latestSnapshot = null;
        }

        private void LoadTimeSettings(TimeSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            IsNtpEnabled = settings.IsNTPEnabled;
            NtpServerAddress = settings.NTPServerAddress ?? string.Empty;
            TimeZone = settings.TimeZone ?? string.Empty;
        }

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (!SetField(ref field, value, propertyName))
            {
                return false;
            }

            SignalPropertyChanged(nameof(HasInvalidSettings));

            if (!internalUpdate)
            {
                IsDirty = true;
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }

            return true;
        }

        #endregion
    }
}
