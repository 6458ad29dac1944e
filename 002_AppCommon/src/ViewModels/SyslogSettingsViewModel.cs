using System;
using System.Net;
using System.Runtime.CompilerServices;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of the remote syslog server settings of a unit (enabled, address, port).
    /// </summary>
    public class SyslogSettingsViewModel : ObservableObject
    {
        #region Fields

        private bool isEnabled;
        private string address = string.Empty;
        private int port = SyslogServerSettings.DefaultPort;
        private bool certificatePresent;
        private bool internalUpdate;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a syslog setting is changed by the user.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether logs are sent to the syslog server.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set => Set(ref isEnabled, value);
        }

        /// <summary>
        /// Gets or sets the address of the syslog server.
        /// </summary>
        public string Address
        {
            get => address;
            set => Set(ref address, value ?? string.Empty);
        }

        /// <summary>
        /// Gets or sets the port of the syslog server.
        /// </summary>
        public int Port
        {
            get => port;
            set => Set(ref port, value);
        }

        /// <summary>
        /// Gets a value indicating whether the unit is set up for a syslog server (it reports
        /// syslog server settings); only then are the settings shown and sent.
        /// </summary>
        public bool CertificatePresent
        {
            get => certificatePresent;
            private set
            {
                if (certificatePresent != value)
                {
                    certificatePresent = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the enabled server has no valid address or port.
        /// </summary>
        public bool HasInvalidSettings =>
            CertificatePresent && IsEnabled &&
            (string.IsNullOrWhiteSpace(Address) ||
             Uri.CheckHostName(Address.Trim()) == UriHostNameType.Unknown ||
             Port < IPEndPoint.MinPort + 1 || Port > IPEndPoint.MaxPort);

        #endregion

        #region Methods

        /// <summary>
        /// Activates the view model for a unit.
        /// </summary>
        /// <param name="initialSnapshot">First snapshot of the unit.</param>
        public void ActivateViewModel(UnitSnapshot initialSnapshot)
        {
            CertificatePresent = initialSnapshot?.Context?.CommonSettings?.SyslogServerSettings != null;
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
            SyslogServerSettings settings = snapshot?.Context?.CommonSettings?.SyslogServerSettings;
            CertificatePresent = settings != null;
            internalUpdate = true;
            try
            {
                SetViewModelWithSettings(settings);
            }
            finally
            {
                internalUpdate = false;
            }
        }

        /// <summary>
        /// Loads the view model from syslog settings (raises <see cref="SettingsChanged"/> when
        /// not synchronizing).
        /// </summary>
        /// <param name="settings">Settings to show; null shows the defaults.</param>
        public void SetViewModelWithSettings(SyslogServerSettings settings)
        {
            IsEnabled = settings?.IsEnabled ?? false;
            Address = settings?.Address ?? string.Empty;
            Port = settings?.Port ?? SyslogServerSettings.DefaultPort;
        }

        /// <summary>
        /// Writes the view model's values into settings to send.
        /// </summary>
        /// <param name="settings">Settings to fill; nothing is done when null.</param>
        public void SetSettingsWithViewModel(SyslogServerSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            settings.IsEnabled = IsEnabled;
            settings.Address = Address?.Trim();
            settings.Port = Port;
        }

        /// <summary>
        /// Tells whether the view model differs from syslog settings.
        /// </summary>
        /// <param name="settings">Settings to compare with.</param>
        /// <returns>true when a value differs; false when the unit has no syslog settings.</returns>
        public bool AreSettingsDirty(SyslogServerSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            return IsEnabled != settings.IsEnabled ||
                   (Address ?? string.Empty) != (settings.Address ?? string.Empty) ||
                   Port != settings.Port;
        }

        /// <summary>
        /// Empties the view model.
        /// </summary>
        public void Reset()
        {
            internalUpdate = true;
            IsEnabled = false;
            Address = string.Empty;
            Port = SyslogServerSettings.DefaultPort;
            CertificatePresent = false;
            internalUpdate = false;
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
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
