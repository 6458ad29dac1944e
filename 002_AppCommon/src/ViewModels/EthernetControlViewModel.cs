using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Extio3.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of one Ethernet interface of a unit: addressing mode (DHCP or static) for IPv4
    /// and IPv6, addresses, which IP versions are used and the MTU.
    /// </summary>
    public class EthernetControlViewModel : ObservableObject
    {
        #region Fields

        private string interfaceID;
        private bool ipv4UseDhcp = true;
        private bool ipv6UseDhcp = true;
        private string ipv4Address = string.Empty;
        private string ipv4NetMask = string.Empty;
        private string ipv4Gateway = string.Empty;
        private string ipv6Address = string.Empty;
        private string ipv6Gateway = string.Empty;
        private int ipv6PrefixLength;
        private IpConfiguration ipConfiguration;
        private bool isIpv6Available;
        private int? mtu;
        private bool isInUse;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a setting of the interface is changed.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the identifier of the interface (e.g. "eth0"); null when the unit has no
        /// such interface.
        /// </summary>
        public string InterfaceID
        {
            get => interfaceID;
            set => Set(ref interfaceID, value, false);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the interface is the one in use.
        /// </summary>
        public bool IsInUse
        {
            get => isInUse;
            set => Set(ref isInUse, value, false);
        }

        /// <summary>
        /// Gets or sets a value indicating whether IPv4 is configured by DHCP.
        /// </summary>
        public bool IPv4UseDhcp
        {
            get => ipv4UseDhcp;
            set => Set(ref ipv4UseDhcp, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether IPv6 is configured automatically.
        /// </summary>
        public bool IPv6UseDhcp
        {
            get => ipv6UseDhcp;
            set => Set(ref ipv6UseDhcp, value);
        }

        /// <summary>
        /// Gets or sets the static IPv4 address.
        /// </summary>
        public string Ipv4Address
        {
            get => ipv4Address;
            set => Set(ref ipv4Address, value);
        }

        /// <summary>
        /// Gets or sets the static IPv4 net mask.
        /// </summary>
        public string Ipv4NetMask
        {
            get => ipv4NetMask;
            set => Set(ref ipv4NetMask, value);
        }

        /// <summary>
        /// Gets or sets the static IPv4 gateway.
        /// </summary>
        public string Ipv4Gateway
        {
            get => ipv4Gateway;
            set => Set(ref ipv4Gateway, value);
        }

        /// <summary>
        /// Gets or sets the static IPv6 address.
        /// </summary>
        public string Ipv6Address
        {
            get => ipv6Address;
            set => Set(ref ipv6Address, value);
        }

        /// <summary>
        /// Gets or sets the static IPv6 gateway.
        /// </summary>
        public string Ipv6Gateway
        {
            get => ipv6Gateway;
            set => Set(ref ipv6Gateway, value);
        }

        /// <summary>
        /// Gets or sets the IPv6 prefix length.
        /// </summary>
        public int Ipv6PrefixLength
        {
            get => ipv6PrefixLength;
            set => Set(ref ipv6PrefixLength, value);
        }

        /// <summary>
        /// Gets or sets which IP versions the interface uses.
        /// </summary>
        public IpConfiguration IpConfiguration
        {
            get => ipConfiguration;
            set => Set(ref ipConfiguration, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the unit supports IPv6 on this interface.
        /// </summary>
        public bool IsIpv6Available
        {
            get => isIpv6Available;
            set => Set(ref isIpv6Available, value, false);
        }

        /// <summary>
        /// Gets or sets the MTU; null when the unit does not report one.
        /// </summary>
        public int? MTU
        {
            get => mtu;
            set => Set(ref mtu, value);
        }

        /// <summary>
        /// Gets a value indicating whether the static addressing entered is invalid.
        /// </summary>
        public bool HasInvalidSettings
        {
            get
            {
                if (InterfaceID == null)
                {
                    return false;
                }

                bool usesIPv6Only = IsIpv6Available && IpConfiguration == IpConfiguration.IPv6Only;
                if (!usesIPv6Only && !IPv4UseDhcp &&
                    (!IsAddress(Ipv4Address, AddressFamily.InterNetwork) ||
                     !IsAddress(Ipv4NetMask, AddressFamily.InterNetwork) ||
                     (!string.IsNullOrWhiteSpace(Ipv4Gateway) && !IsAddress(Ipv4Gateway, AddressFamily.InterNetwork))))
                {
                    return true;
                }

                bool usesIPv6 = IsIpv6Available && IpConfiguration != IpConfiguration.IPv4Only;
                if (usesIPv6 && !IPv6UseDhcp &&
                    (!IsAddress(Ipv6Address, AddressFamily.InterNetworkV6) ||
                     Ipv6PrefixLength < 1 || Ipv6PrefixLength > 128))
                {
                    return true;
                }

                return MTU.HasValue && (MTU.Value < 576 || MTU.Value > 9000);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the view model from an interface's settings without raising
        /// <see cref="SettingsChanged"/>.
        /// </summary>
        /// <param name="ethernetInterface">Settings of the interface; null empties the view model.</param>
        /// <param name="ipv6Available">Whether the unit supports IPv6.</param>
        public void Synchronize(EthernetInterface ethernetInterface, bool ipv6Available)
        {
            suppressSettingsChanged = true;
            try
            {
                if (ethernetInterface == null)
                {
                    Reset();
                    return;
                }

                InterfaceID = ethernetInterface.InterfaceID;
                IsIpv6Available = ipv6Available;
                IPv4UseDhcp = ethernetInterface.IPv4Mode == IPv4Mode.Dhcp;
                IPv6UseDhcp = ethernetInterface.IPv6Mode != IPv6Mode.Static;
                Ipv4Address = ethernetInterface.Ipv4Address ?? string.Empty;
                Ipv4NetMask = ethernetInterface.Ipv4NetMask ?? string.Empty;
                Ipv4Gateway = ethernetInterface.Ipv4Gateway ?? string.Empty;
                Ipv6Address = ethernetInterface.Ipv6Address ?? string.Empty;
                Ipv6Gateway = ethernetInterface.Ipv6Gateway ?? string.Empty;
                Ipv6PrefixLength = ethernetInterface.Ipv6PrefixLength;
                IpConfiguration = ethernetInterface.IpConfiguration;
                MTU = ethernetInterface.MTU;
            }
            finally
            {
                suppressSettingsChanged = false;
            }
        }

        /// <summary>
        /// Writes the view model's values into an interface's settings.
        /// </summary>
        /// <param name="ethernetInterface">Settings to fill; nothing is done when null.</param>
        public void SetSettingsWithViewModel(EthernetInterface ethernetInterface)
        {
            if (ethernetInterface == null)
            {
                return;
            }

            ethernetInterface.IPv4Mode = IPv4UseDhcp ? IPv4Mode.Dhcp : IPv4Mode.Static;
            ethernetInterface.Ipv4Address = Ipv4Address;
            ethernetInterface.Ipv4NetMask = Ipv4NetMask;
            ethernetInterface.Ipv4Gateway = Ipv4Gateway;

            if (IsIpv6Available)
            {
                ethernetInterface.IPv6Mode = IPv6UseDhcp ? IPv6Mode.Dhcp : IPv6Mode.Static;
                ethernetInterface.Ipv6Address = Ipv6Address;
                ethernetInterface.Ipv6Gateway = Ipv6Gateway;
                ethernetInterface.Ipv6PrefixLength = Ipv6PrefixLength;
                ethernetInterface.IpConfiguration = IpConfiguration;
            }

            if (MTU.HasValue)
            {
                ethernetInterface.MTU = MTU;
            }
        }

        /// <summary>
        /// Tells whether the view model differs from an interface's settings.
        /// </summary>
        /// <param name="ethernetInterface">Settings to compare with.</param>
        /// <returns>true when a value differs.</returns>
        public bool AreSettingsDirty(EthernetInterface ethernetInterface)
        {
            if (ethernetInterface == null || InterfaceID == null)
            {
                return false;
            }

            bool dirty = IPv4UseDhcp != (ethernetInterface.IPv4Mode == IPv4Mode.Dhcp) ||
                         (!IPv4UseDhcp && (Ipv4Address != (ethernetInterface.Ipv4Address ?? string.Empty) ||
                                           Ipv4NetMask != (ethernetInterface.Ipv4NetMask ?? string.Empty) ||
                                           Ipv4Gateway != (ethernetInterface.Ipv4Gateway ?? string.Empty))) ||
                         (MTU.HasValue && MTU != ethernetInterface.MTU);

            if (!dirty && IsIpv6Available)
            {
                dirty = IpConfiguration != ethernetInterface.IpConfiguration ||
                        IPv6UseDhcp != (ethernetInterface.IPv6Mode != IPv6Mode.Static) ||
                        (!IPv6UseDhcp && (Ipv6Address != (ethernetInterface.Ipv6Address ?? string.Empty) ||
                                          Ipv6Gateway != (ethernetInterface.Ipv6Gateway ?? string.Empty) ||
                                          Ipv6PrefixLength != ethernetInterface.Ipv6PrefixLength));
            }

            return dirty;
        }

        /// <summary>
        /// Empties the view model.
        /// </summary>
        public void Reset()
        {
            bool suppress = suppressSettingsChanged;
            suppressSettingsChanged = true;
            InterfaceID = null;
            IsInUse = false;
            IPv4UseDhcp = true;
            IPv6UseDhcp = true;
            Ipv4Address = string.Empty;
            Ipv4NetMask = string.Empty;
            Ipv4Gateway = string.Empty;
            Ipv6Address = string.Empty;
            Ipv6Gateway = string.Empty;
            Ipv6PrefixLength = 0;
            IpConfiguration = default(IpConfiguration);
            IsIpv6Available = false;
            MTU = null;
            suppressSettingsChanged = suppress;
        }

        private bool suppressSettingsChanged;

        private static bool IsAddress(string text, AddressFamily family)
        {
            return !string.IsNullOrWhiteSpace(text) &&
                   IPAddress.TryParse(text.Trim(), out IPAddress address) &&
                   address.AddressFamily == family &&
                   (family != AddressFamily.InterNetwork || KVMClient.IPV4Address.TryParse(text.Trim(), out KVMClient.IPV4Address _));
        }

        private void Set<T>(ref T field, T value, bool isSetting = true, [CallerMemberName] string propertyName = "")
        {
            if (!SetField(ref field, value, propertyName))
            {
                return;
            }

            SignalPropertyChanged(nameof(HasInvalidSettings));

            if (isSetting && !suppressSettingsChanged)
            {
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
