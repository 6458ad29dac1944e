using System;
using KVMClient;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The time settings of an SV2 decoder (or of several at once): the NTP server the unit takes
    /// its time from and its time zone. Values are loaded from a unit, compared with a unit's time
    /// settings to tell whether they are dirty, and copied into the settings sent at apply.
    /// </summary>
    public class Sv2DecDateTimeViewModel : ObservableObject
    {
        private readonly ISv2DecoderSettingsViewModel parentSettingsViewModel;
        private string networkTimeProtocolServerAddress;
        private string timeZone;
        private bool hasInvalidSettings;

        public Sv2DecDateTimeViewModel(ISv2DecoderSettingsViewModel parentSettingsViewModel)
        {
            this.parentSettingsViewModel = parentSettingsViewModel;
        }

        public ISv2DecoderSettingsViewModel ParentSettingsViewModel => parentSettingsViewModel;

        public string NetworkTimeProtocolServerAddress
        {
            get { return networkTimeProtocolServerAddress; }
            set
            {
                if (networkTimeProtocolServerAddress != value)
                {
                    networkTimeProtocolServerAddress = value;
                    SignalPropertyChanged(nameof(NetworkTimeProtocolServerAddress));
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// The time zone as the unit names it.
        /// </summary>
        public string TimeZone
        {
            get { return timeZone; }
            set
            {
                if (timeZone != value)
                {
                    timeZone = value;
                    SignalPropertyChanged(nameof(TimeZone));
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

        public void Synchronize(UnitSnapshot snapshot)
        {
            TimeSettings timeSettings = (snapshot?.Context as Context)?.Settings?.TimeSettings;
            if (timeSettings != null)
            {
                NetworkTimeProtocolServerAddress = timeSettings.NTPServerAddress;
                TimeZone = timeSettings.TimeZone;
            }
        }

        /// <summary>
        /// A unit without time settings is never dirty.
        /// </summary>
        public bool AreSettingsDirty(TimeSettings timeSettings)
        {
            return timeSettings != null
                   && (timeSettings.NTPServerAddress != NetworkTimeProtocolServerAddress
                       || timeSettings.TimeZone != TimeZone);
        }

        public bool IsDirty(Settings settings)
        {
            return AreSettingsDirty(settings?.TimeSettings);
        }

        public void CopyToTimeSettings(TimeSettings timeSettings)
        {
            if (timeSettings != null)
            {
                timeSettings.NTPServerAddress = NetworkTimeProtocolServerAddress;
                timeSettings.TimeZone = TimeZone;
            }
        }

        public void Reset()
        {
            NetworkTimeProtocolServerAddress = null;
            TimeZone = null;
            HasInvalidSettings = false;
        }

        /// <summary>
        /// The NTP server must be a host name or an address (no scheme, no spaces); an empty server
        /// means none is used.
        /// </summary>
        private void UpdateHasInvalidSettings()
        {
            bool invalid = false;
            string server = networkTimeProtocolServerAddress?.Trim();
            if (!string.IsNullOrEmpty(server))
            {
                invalid = Uri.CheckHostName(server.Trim('[', ']')) == UriHostNameType.Unknown;
            }

            HasInvalidSettings = invalid;
        }
    }
}
