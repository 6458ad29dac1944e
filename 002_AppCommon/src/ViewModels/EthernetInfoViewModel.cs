/*
 * Holds display copies of one interface's addressing, filled by Update from two sources. The
 * reported interface information is preferred for the interface id and the IPv4 and IPv6
 * addresses; the configured settings supply everything else. Each setter raises a change only when
 * the value differs, so repeated updates with the same data notify nothing.
 */
using Extio3.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Shows the addresses of the Ethernet interface a unit uses, read only.
    /// </summary>
    public class EthernetInfoViewModel : ObservableObject
    {
        /// <summary>
        /// Strings start empty rather than null, and Update and CleanUp keep them non-null.
        /// </summary>
        private string interfaceId = string.Empty;
        private IPv4Mode ipv4Mode;
        private string ipv4Address = string.Empty;
        private string ipv4NetMask = string.Empty;
        private string ipv4Gateway = string.Empty;
        private string ipv6Address = string.Empty;
        private string ipv6Gateway = string.Empty;
        private int? mtu;

        public string InterfaceID
        {
            get { return interfaceId; }
            private set { if (value != interfaceId) { interfaceId = value; SignalPropertyChanged(); } }
        }

        public IPv4Mode IPv4Mode
        {
            get { return ipv4Mode; }
            private set { if (value != ipv4Mode) { ipv4Mode = value; SignalPropertyChanged(); } }
        }

        public string Ipv4Address
        {
            get { return ipv4Address; }
            private set { if (value != ipv4Address) { ipv4Address = value; SignalPropertyChanged(); } }
        }

        public string Ipv4NetMask
        {
            get { return ipv4NetMask; }
            private set { if (value != ipv4NetMask) { ipv4NetMask = value; SignalPropertyChanged(); } }
        }

        public string Ipv4Gateway
        {
            get { return ipv4Gateway; }
            private set { if (value != ipv4Gateway) { ipv4Gateway = value; SignalPropertyChanged(); } }
        }

        public string Ipv6Address
        {
            get { return ipv6Address; }
            private set { if (value != ipv6Address) { ipv6Address = value; SignalPropertyChanged(); } }
        }

        public string Ipv6Gateway
        {
            get { return ipv6Gateway; }
            private set { if (value != ipv6Gateway) { ipv6Gateway = value; SignalPropertyChanged(); } }
        }

        public int? MTU
        {
            get { return mtu; }
            private set { if (value != mtu) { mtu = value; SignalPropertyChanged(); } }
        }

        /// <summary>
        /// Refreshes the values. The addresses in use come from the interface information (they
        /// are the ones really obtained, e.g. by DHCP); the settings fill what it does not report.
        /// </summary>
        public void Update(EthernetInterface settings, EthernetInterfaceInformation information)
        {
            // The id prefers the information, then the settings, then an empty string.
            InterfaceID = information?.InterfaceID ?? settings?.InterfaceID ?? string.Empty;
            // With no settings, the mode falls back to the enum's default value.
            IPv4Mode = settings?.IPv4Mode ?? default(IPv4Mode);
            // An empty reported address counts as missing. A reported address wins over the
            // configured one; with none, the configured address is shown, or an empty string when
            // the settings are null too.
            Ipv4Address = !string.IsNullOrEmpty(information?.Ipv4Address) ? information.Ipv4Address : (settings?.Ipv4Address ?? string.Empty);
            // Mask, gateways and MTU come only from the settings; the information is not read for
            // them.
            Ipv4NetMask = settings?.Ipv4NetMask ?? string.Empty;
            Ipv4Gateway = settings?.Ipv4Gateway ?? string.Empty;
            Ipv6Address = !string.IsNullOrEmpty(information?.Ipv6Address) ? information.Ipv6Address : (settings?.Ipv6Address ?? string.Empty);
            Ipv6Gateway = settings?.Ipv6Gateway ?? string.Empty;
            MTU = settings?.MTU;
        }

        /// <summary>
        /// Empties every value, when the unit is no longer shown.
        /// </summary>
        public void CleanUp()
        {
            // Leaves the same values as Update(null, null): empty strings, the default mode and no
            // MTU.
            InterfaceID = string.Empty;
            IPv4Mode = default(IPv4Mode);
            Ipv4Address = string.Empty;
            Ipv4NetMask = string.Empty;
            Ipv4Gateway = string.Empty;
            Ipv6Address = string.Empty;
            Ipv6Gateway = string.Empty;
            MTU = null;
        }
    }
}
