using System;
using System.Runtime.CompilerServices;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of a unit's network page: its two Ethernet interfaces, link redundancy
    /// (bonding), the WAN/VPN operational mode and, on receivers, the internet link, congestion
    /// control and IGMPv3 options.
    /// </summary>
    public class NetworkViewModel : ObservableObject
    {
        #region Fields

        private UnitSnapshot latestSnapshot;
        private bool enableNetworkBonding;
        private bool isWanModeEnabled;
        private bool isVpnModeEnabled;
        private bool isInternetLinkHighBandwidth;
        private NetworkCongestionControlLevel networkCongestionControl;
        private IGMPv3 igmpv3;
        private bool? enableEapTls;
        private EapolVersion? eapolVersion;
        private bool isActive;
        private bool internalUpdate;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the view model with its two interface view models.
        /// </summary>
        public NetworkViewModel()
        {
            EthernetInterface1ControlViewModel.SettingsChanged += InterfaceSettingsChanged;
            EthernetInterface2ControlViewModel.SettingsChanged += InterfaceSettingsChanged;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when a network setting is changed. For an interface change the sender is the
        /// <see cref="EthernetControlViewModel"/> of that interface.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the view model of the first Ethernet interface.
        /// </summary>
        public EthernetControlViewModel EthernetInterface1ControlViewModel { get; } = new EthernetControlViewModel();

        /// <summary>
        /// Gets the view model of the second Ethernet interface.
        /// </summary>
        public EthernetControlViewModel EthernetInterface2ControlViewModel { get; } = new EthernetControlViewModel();

        /// <summary>
        /// Gets or sets a value indicating whether the two interfaces are bonded (link redundancy).
        /// </summary>
        public bool EnableNetworkBonding
        {
            get => enableNetworkBonding;
            set => Set(ref enableNetworkBonding, value);
        }

        /// <summary>
        /// Gets a value indicating whether the unit is in a WAN operational mode.
        /// </summary>
        public bool IsWanModeEnabled
        {
            get => isWanModeEnabled;
            private set => Set(ref isWanModeEnabled, value, false);
        }

        /// <summary>
        /// Gets a value indicating whether the unit carries its LAN over a WAN (VPN mode).
        /// </summary>
        public bool IsVpnModeEnabled
        {
            get => isVpnModeEnabled;
            private set => Set(ref isVpnModeEnabled, value, false);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the internet link is a high bandwidth one (receivers).
        /// </summary>
        public bool IsInternetLinkHighBandwidth
        {
            get => isInternetLinkHighBandwidth;
            set => Set(ref isInternetLinkHighBandwidth, value);
        }

        /// <summary>
        /// Gets or sets the network congestion control level (receivers).
        /// </summary>
        public NetworkCongestionControlLevel NetworkCongestionControl
        {
            get => networkCongestionControl;
            set => Set(ref networkCongestionControl, value);
        }

        /// <summary>
        /// Gets or sets the IGMPv3 option (receivers).
        /// </summary>
        public IGMPv3 IGMPv3
        {
            get => igmpv3;
            set => Set(ref igmpv3, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether 802.1X EAP-TLS is enabled; null when the unit does not report it.
        /// </summary>
        public bool? EnableEapTls
        {
            get => enableEapTls;
            set => Set(ref enableEapTls, value);
        }

        /// <summary>
        /// Gets or sets the EAPOL version of 802.1X; null when the unit does not report it.
        /// </summary>
        public EapolVersion? EapolVersion
        {
            get => eapolVersion;
            set => Set(ref eapolVersion, value);
        }

        /// <summary>
        /// Gets a value indicating whether an interface holds invalid values.
        /// </summary>
        public bool HasInvalidSettings =>
            EthernetInterface1ControlViewModel.HasInvalidSettings ||
            (EthernetInterface2ControlViewModel.InterfaceID != null && !EnableNetworkBonding &&
             EthernetInterface2ControlViewModel.HasInvalidSettings);

        #endregion

        #region Methods

        /// <summary>
        /// Activates the view model for a unit.
        /// </summary>
        /// <param name="initialSnapshot">First snapshot of the unit.</param>
        public void ActivateViewModel(UnitSnapshot initialSnapshot)
        {
            latestSnapshot = initialSnapshot;
            isActive = true;
            UpdateOperationalMode(initialSnapshot);
        }

        /// <summary>
        /// Deactivates the view model.
        /// </summary>
        public void DeactivateViewModel()
        {
            isActive = false;
        }

        /// <summary>
        /// Loads the view model from a snapshot without raising <see cref="SettingsChanged"/>.
        /// </summary>
        /// <param name="snapshot">Most recent snapshot of the unit.</param>
        public void Synchronize(UnitSnapshot snapshot)
        {
            latestSnapshot = snapshot ?? latestSnapshot;
            Context context = latestSnapshot?.Context;
            CommonSettings settings = context?.CommonSettings;
            if (settings == null)
            {
                return;
            }

            internalUpdate = true;
            try
            {
                bool ipv6 = latestSnapshot.IsReachedViaIPv6;
                EthernetInterface first = settings.FirstEthernetInterface ?? settings.EthernetInterface;
                EthernetControlViewModel firstViewModel = EthernetInterface1ControlViewModel;
                firstViewModel.Synchronize(first, ipv6 || !string.IsNullOrEmpty(first?.Ipv6Address));
                EthernetInterface2ControlViewModel.Synchronize(settings.SecondEthernetInterface,
                    ipv6 || !string.IsNullOrEmpty(settings.SecondEthernetInterface?.Ipv6Address));

                if (context.CommonInformation?.EthernetInterfaces != null)
                {
                    foreach (var information in context.CommonInformation.EthernetInterfaces)
                    {
                        if (information?.InterfaceID == EthernetInterface1ControlViewModel.InterfaceID)
                        {
                            EthernetInterface1ControlViewModel.IsInUse = information.InUse;
                        }
                        else if (information?.InterfaceID == EthernetInterface2ControlViewModel.InterfaceID)
                        {
                            EthernetInterface2ControlViewModel.IsInUse = information.InUse;
                        }
                    }
                }

                EnableNetworkBonding = settings.EnableNetworkBonding;
                EnableEapTls = settings.EnableEapTls;
                EapolVersion = settings.EapolVersion;

                RxSettings rxSettings = context.RxSettings;
                if (rxSettings != null)
                {
                    IsInternetLinkHighBandwidth = rxSettings.IsInternetLinkHighBandwidth;
                    NetworkCongestionControl = rxSettings.NetworkCongestionControl;
                    IGMPv3 = rxSettings.IGMPv3;
                }

                UpdateOperationalMode(latestSnapshot);
            }
            finally
            {
                internalUpdate = false;
            }

            SignalPropertyChanged(nameof(HasInvalidSettings));
        }

        /// <summary>
        /// Sets which IP versions each interface uses (from an imported configuration).
        /// </summary>
        /// <param name="first">Configuration of the first interface.</param>
        /// <param name="second">Configuration of the second interface.</param>
        public void SelectIpConfigurations(IpConfiguration first, IpConfiguration second)
        {
            EthernetInterface1ControlViewModel.IpConfiguration = first;
            EthernetInterface2ControlViewModel.IpConfiguration = second;
        }

        /// <summary>
        /// Writes the view model's values into settings to send.
        /// </summary>
        /// <param name="settings">Common settings to fill (interfaces, bonding).</param>
        /// <param name="rxSettings">Receiver settings to fill, or null for a transmitter.</param>
        public void SetSettingsWithViewModel(CommonSettings settings, RxSettings rxSettings)
        {
            if (settings != null)
            {
                EthernetInterface1ControlViewModel.SetSettingsWithViewModel(settings.FirstEthernetInterface);
                EthernetInterface2ControlViewModel.SetSettingsWithViewModel(settings.SecondEthernetInterface);

                // The generic interface stands for the one in use (or the bond): it takes the
                // values of the interface view model with the same identifier, else the first.
                if (settings.EthernetInterface != null)
                {
                    if (settings.EthernetInterface.InterfaceID != null &&
                        settings.EthernetInterface.InterfaceID == EthernetInterface2ControlViewModel.InterfaceID)
                    {
                        EthernetInterface2ControlViewModel.SetSettingsWithViewModel(settings.EthernetInterface);
                    }
                    else
                    {
                        EthernetInterface1ControlViewModel.SetSettingsWithViewModel(settings.EthernetInterface);
                    }
                }

                settings.EnableNetworkBonding = EnableNetworkBonding;
                settings.EnableEapTls = EnableEapTls;
                settings.EapolVersion = EapolVersion;
            }

            if (rxSettings != null)
            {
                rxSettings.IsInternetLinkHighBandwidth = IsInternetLinkHighBandwidth;
                rxSettings.NetworkCongestionControl = NetworkCongestionControl;
                rxSettings.IGMPv3 = IGMPv3;
            }
        }

        /// <summary>
        /// Tells whether the view model differs from the settings in a snapshot.
        /// </summary>
        /// <param name="snapshot">Snapshot to compare with.</param>
        /// <returns>true when a value differs.</returns>
        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            CommonSettings settings = snapshot?.Context?.CommonSettings;
            if (settings == null)
            {
                return false;
            }

            bool dirty = EthernetInterface1ControlViewModel.AreSettingsDirty(settings.FirstEthernetInterface ?? settings.EthernetInterface) ||
                         EthernetInterface2ControlViewModel.AreSettingsDirty(settings.SecondEthernetInterface) ||
                         EnableEapTls != settings.EnableEapTls || EapolVersion != settings.EapolVersion;

            RxSettings rxSettings = snapshot.Context.RxSettings;
            if (!dirty && rxSettings != null)
            {
                dirty = IsInternetLinkHighBandwidth != rxSettings.IsInternetLinkHighBandwidth ||
                        NetworkCongestionControl != rxSettings.NetworkCongestionControl ||
                        IGMPv3 != rxSettings.IGMPv3;
            }

            return dirty;
        }

        /// <summary>
        /// Empties the view model.
        /// </summary>
        public void Reset()
        {
            internalUpdate = true;
            EthernetInterface1ControlViewModel.Reset();
            EthernetInterface2ControlViewModel.Reset();
            EnableNetworkBonding = false;
            IsWanModeEnabled = false;
            IsVpnModeEnabled = false;
            IsInternetLinkHighBandwidth = false;
            NetworkCongestionControl = default(NetworkCongestionControlLevel);
            IGMPv3 = default(IGMPv3);
            EnableEapTls = null;
            EapolVersion = null;
            internalUpdate = false;
            latestSnapshot = null;
        }

        private void UpdateOperationalMode(UnitSnapshot snapshot)
        {
            OperationalMode? mode = snapshot?.Context?.CommonInformation?.OperationalMode;
            IsWanModeEnabled = mode == OperationalMode.SingleWan || mode == OperationalMode.DualWan;
            IsVpnModeEnabled = mode == OperationalMode.LAN_Over_WAN;
        }

        private void InterfaceSettingsChanged(object sender, EventArgs e)
        {
            SignalPropertyChanged(nameof(HasInvalidSettings));
            if (!internalUpdate)
            {
                SettingsChanged?.Invoke(sender, e);
            }
        }

        private void Set<T>(ref T field, T value, bool isSetting = true, [CallerMemberName] string propertyName = "")
        {
            if (!SetField(ref field, value, propertyName))
            {
                return;
            }

            SignalPropertyChanged(nameof(HasInvalidSettings));

            if (isSetting && !internalUpdate)
            {
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
