/*
 * Holds the editable addressing of one Ethernet interface and moves it between the view and an
 * EthernetInterface object. Synchronize copies the unit's values in with internalUpdate set, so
 * each setter still refreshes HasInvalidSettings but SettingsChanged stays silent. User edits go
 * through the same setters and do raise it. AreSettingsDirty compares the current values with an
 * interface object, and SetSettingsWithViewModel writes them back, touching the static fields only
 * for a version set to static. Reset returns everything to the both-DHCP defaults without raising
 * SettingsChanged.
 */
using System;
using System.Net;
using System.Net.Sockets;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// One Ethernet interface of an encoder or decoder unit: DHCP or static addressing for IPv4
    /// and IPv6, and the static addresses. Values are loaded from and written to the unit's
    /// interface settings; SettingsChanged tells the owner about every user edit.
    /// </summary>
    public class Sv2EthernetInterfaceViewModel : ObservableObject
    {
        /// <summary>
        /// Both versions start on DHCP with empty static fields and a prefix of 64. Reset restores
        /// these same values, and a fresh view model built from them is valid.
        /// </summary>
        private bool ipv4UseDhcp = true;
        private bool ipv6UseDhcp = true;
        private string ipv4Address = string.Empty;
        private string ipv4NetMask = string.Empty;
        private string ipv4Gateway = string.Empty;
        private string ipv6Address = string.Empty;
        private int ipv6PrefixLength = 64;
        private string ipv6Gateway = string.Empty;
        private bool hasInvalidSettings;
        /// <summary>
        /// Set only inside Synchronize and Reset. OnSettingChanged reads it to hold back
        /// SettingsChanged while values are loaded, and the try/finally blocks clear it even if a
        /// setter throws.
        /// </summary>
        private bool internalUpdate;

        /// <summary>
        /// Raised when a value is changed by the user (not while loading from the unit).
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        public bool IPv4UseDhcp
        {
            get { return ipv4UseDhcp; }
            set
            {
                if (ipv4UseDhcp != value)
                {
                    ipv4UseDhcp = value;
                    SignalPropertyChanged(nameof(IPv4UseDhcp));
                    // IPv4UseStaticIp has no field of its own and is only the negation of this
                    // one, so its binding must be told here or it would keep showing the old
                    // choice.
                    SignalPropertyChanged(nameof(IPv4UseStaticIp));
                    OnSettingChanged();
                }
            }
        }

        public bool IPv4UseStaticIp
        {
            get { return !ipv4UseDhcp; }
            // Routing through IPv4UseDhcp keeps a single stored flag, so both properties, their
            // notifications and the validity check stay in step; setting false selects DHCP.
            set { IPv4UseDhcp = !value; }
        }

        public bool IPv6UseDhcp
        {
            get { return ipv6UseDhcp; }
            set
            {
                if (ipv6UseDhcp != value)
                {
                    ipv6UseDhcp = value;
                    SignalPropertyChanged(nameof(IPv6UseDhcp));
                    OnSettingChanged();
                }
            }
        }

        public string Ipv4Address
        {
            get { return ipv4Address; }
            set
            {
                if (ipv4Address != value)
                {
                    ipv4Address = value;
                    SignalPropertyChanged(nameof(Ipv4Address));
                    OnSettingChanged();
                }
            }
        }

        public string Ipv4NetMask
        {
            get { return ipv4NetMask; }
            set
            {
                if (ipv4NetMask != value)
                {
                    ipv4NetMask = value;
                    SignalPropertyChanged(nameof(Ipv4NetMask));
                    OnSettingChanged();
                }
            }
        }

        public string Ipv4Gateway
        {
            get { return ipv4Gateway; }
            set
            {
                if (ipv4Gateway != value)
                {
                    ipv4Gateway = value;
                    SignalPropertyChanged(nameof(Ipv4Gateway));
                    OnSettingChanged();
                }
            }
        }

        public string Ipv6Address
        {
            get { return ipv6Address; }
            set
            {
                if (ipv6Address != value)
                {
                    ipv6Address = value;
                    SignalPropertyChanged(nameof(Ipv6Address));
                    OnSettingChanged();
                }
            }
        }

        public int Ipv6PrefixLength
        {
            get { return ipv6PrefixLength; }
            set
            {
                if (ipv6PrefixLength != value)
                {
                    ipv6PrefixLength = value;
                    SignalPropertyChanged(nameof(Ipv6PrefixLength));
                    OnSettingChanged();
                }
            }
        }

        public string Ipv6Gateway
        {
            get { return ipv6Gateway; }
            set
            {
                if (ipv6Gateway != value)
                {
                    ipv6Gateway = value;
                    SignalPropertyChanged(nameof(Ipv6Gateway));
                    OnSettingChanged();
                }
            }
        }

        /// <summary>
        /// Static addressing needs a valid address and mask (and a valid gateway when one is
        /// given); DHCP needs nothing.
        /// </summary>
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
        /// Loads the values of the unit's interface without raising SettingsChanged.
        /// </summary>
        public void Synchronize(EthernetInterface ethernetInterface)
        {
            if (ethernetInterface == null)
            {
                return;
            }

            internalUpdate = true;
            try
            {
                // Any mode other than Static counts as DHCP. AreSettingsDirty uses the same test,
                // so a freshly loaded view model is not dirty.
                IPv4UseDhcp = ethernetInterface.IPv4Mode != IPv4Mode.Static;
                IPv6UseDhcp = ethernetInterface.IPv6Mode != IPv6Mode.Static;
                // Null addresses become empty strings. AreSettingsDirty maps null the same way, so
                // a loaded value compares as unchanged.
                Ipv4Address = ethernetInterface.Ipv4Address ?? string.Empty;
                Ipv4NetMask = ethernetInterface.Ipv4NetMask ?? string.Empty;
                Ipv4Gateway = ethernetInterface.Ipv4Gateway ?? string.Empty;
                Ipv6Address = ethernetInterface.Ipv6Address ?? string.Empty;
                Ipv6PrefixLength = ethernetInterface.Ipv6PrefixLength;
                Ipv6Gateway = ethernetInterface.Ipv6Gateway ?? string.Empty;
            }
            finally
            {
                internalUpdate = false;
            }

            // A setter skips OnSettingChanged when its value is equal, so this call makes the flag
            // match the loaded values even if none of them differed.
            UpdateHasInvalidSettings();
        }

        /// <summary>
        /// Writes the edited values into the interface settings to send. Static addresses are only
        /// written for the IP version set to static.
        /// </summary>
        public void SetSettingsWithViewModel(EthernetInterface ethernetInterface)
        {
            if (ethernetInterface == null)
            {
                return;
            }

            // The modes are always written. For a version left on DHCP, the static fields of the
            // target object keep whatever they held before.
            ethernetInterface.IPv4Mode = IPv4UseDhcp ? IPv4Mode.Dhcp : IPv4Mode.Static;
            ethernetInterface.IPv6Mode = IPv6UseDhcp ? IPv6Mode.Dhcp : IPv6Mode.Static;

            if (!IPv4UseDhcp)
            {
                ethernetInterface.Ipv4Address = Ipv4Address;
                ethernetInterface.Ipv4NetMask = Ipv4NetMask;
                ethernetInterface.Ipv4Gateway = Ipv4Gateway;
            }

            if (!IPv6UseDhcp)
            {
                ethernetInterface.Ipv6Address = Ipv6Address;
                ethernetInterface.Ipv6PrefixLength = Ipv6PrefixLength;
                ethernetInterface.Ipv6Gateway = Ipv6Gateway;
            }
        }

        /// <summary>
        /// Dirty when the addressing mode differs, or when a static address differs for the IP
        /// version set to static.
        /// </summary>
        public bool AreSettingsDirty(EthernetInterface ethernetInterface)
        {
            if (ethernetInterface == null)
            {
                return false;
            }

            // Each side reduces to DHCP or not. For example, a unit with IPv4Mode Static and a
            // view with IPv4UseDhcp true gives true != false, so the settings are dirty.
            bool dirty = IPv4UseDhcp != (ethernetInterface.IPv4Mode != IPv4Mode.Static)
                         || IPv6UseDhcp != (ethernetInterface.IPv6Mode != IPv6Mode.Static);

            // Static fields are compared only when the modes already match and the version is
            // static. Edits left in the hidden fields of a DHCP version never count.
            if (!dirty && !IPv4UseDhcp)
            {
                // With the unit's Ipv4Gateway null and the view's gateway empty, both sides are
                // empty, so the gateway counts as unchanged.
                dirty = Ipv4Address != (ethernetInterface.Ipv4Address ?? string.Empty)
                        || Ipv4NetMask != (ethernetInterface.Ipv4NetMask ?? string.Empty)
                        || Ipv4Gateway != (ethernetInterface.Ipv4Gateway ?? string.Empty);
            }

            if (!dirty && !IPv6UseDhcp)
            {
                dirty = Ipv6Address != (ethernetInterface.Ipv6Address ?? string.Empty)
                        || Ipv6PrefixLength != ethernetInterface.Ipv6PrefixLength
                        || Ipv6Gateway != (ethernetInterface.Ipv6Gateway ?? string.Empty);
            }

            return dirty;
        }

        public void Reset()
        {
            internalUpdate = true;
            try
            {
                IPv4UseDhcp = true;
                IPv6UseDhcp = true;
                Ipv4Address = string.Empty;
                Ipv4NetMask = string.Empty;
                Ipv4Gateway = string.Empty;
                Ipv6Address = string.Empty;
                Ipv6PrefixLength = 64;
                Ipv6Gateway = string.Empty;
            }
            finally
            {
                internalUpdate = false;
            }

            // With both versions on DHCP the validity check could find nothing wrong, so the flag
            // is cleared directly rather than recomputed.
            HasInvalidSettings = false;
        }

        /// <summary>
        /// Validity is updated on every change, loads included; only the event is withheld while
        /// internalUpdate is set.
        /// </summary>
        private void OnSettingChanged()
        {
            UpdateHasInvalidSettings();
            if (!internalUpdate)
            {
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads the fields rather than the properties and checks a version only while it is
        /// static, so DHCP with empty fields is valid.
        /// </summary>
        private void UpdateHasInvalidSettings()
        {
            bool invalid = false;

            if (!ipv4UseDhcp)
            {
                invalid |= !IsAddress(ipv4Address, AddressFamily.InterNetwork)
                           || !IsAddress(ipv4NetMask, AddressFamily.InterNetwork)
                           || (!string.IsNullOrWhiteSpace(ipv4Gateway) && !IsAddress(ipv4Gateway, AddressFamily.InterNetwork));
            }

            if (!ipv6UseDhcp)
            {
                // The prefix must lie in 1 to 128. A prefix of 64 passes, while 0 or 129 marks the
                // settings invalid even when the address parses.
                invalid |= !IsAddress(ipv6Address, AddressFamily.InterNetworkV6)
                           || ipv6PrefixLength < 1 || ipv6PrefixLength > 128
                           || (!string.IsNullOrWhiteSpace(ipv6Gateway) && !IsAddress(ipv6Gateway, AddressFamily.InterNetworkV6));
            }

            HasInvalidSettings = invalid;
        }

        /// <summary>
        /// Blank text is rejected before parsing. The text is trimmed so that surrounding spaces
        /// fail neither the parse nor the part count.
        /// </summary>
        private static bool IsAddress(string text, AddressFamily family)
        {
            IPAddress address;
            // IPAddress.TryParse also accepts short IPv4 forms such as "10.1", so for IPv4 the
            // trimmed text must have exactly four dot-separated parts. The family test keeps an
            // IPv6 address out of an IPv4 field and the reverse.
            return !string.IsNullOrWhiteSpace(text)
                   && IPAddress.TryParse(text.Trim(), out address)
                   && address.AddressFamily == family
                   && (family != AddressFamily.InterNetwork || text.Trim().Split('.').Length == 4);
        }
    }
}
