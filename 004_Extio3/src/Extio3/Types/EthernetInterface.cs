using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Settings of an Ethernet interface of a unit.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Settings of an Ethernet interface of a unit.")]
    public class EthernetInterface : IDeepCloneable
    {
        /// <summary>
        /// Creates empty settings (for deserialization).
        /// </summary>
        public EthernetInterface()
        {
        }

        /// <summary>
        /// Creates empty settings for an interface.
        /// </summary>
        /// <param name="interfaceID">Identifier of the interface; may be null.</param>
        public EthernetInterface(string interfaceID)
        {
            InterfaceID = interfaceID;
        }

        /// <summary>
        /// Identifier of the interface (e.g. eth0).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(InterfaceID), Description = "Identifier of the interface (e.g. eth0).", IsRequired = true)]
        public string InterfaceID { get; set; }

        /// <summary>
        /// How the IPv4 address is obtained.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IPv4Mode), Description = "How the IPv4 address is obtained.", IsRequired = true)]
        public IPv4Mode IPv4Mode { get; set; }

        /// <summary>
        /// Static IPv4 address.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Ipv4Address), Description = "Static IPv4 address.", IsRequired = false)]
        public string Ipv4Address { get; set; }

        /// <summary>
        /// Static IPv4 net mask.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Ipv4NetMask), Description = "Static IPv4 net mask.", IsRequired = false)]
        public string Ipv4NetMask { get; set; }

        /// <summary>
        /// Static IPv4 gateway.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Ipv4Gateway), Description = "Static IPv4 gateway.", IsRequired = false)]
        public string Ipv4Gateway { get; set; }

        /// <summary>
        /// How the IPv6 address is obtained.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IPv6Mode), Description = "How the IPv6 address is obtained.", IsRequired = true)]
        public IPv6Mode IPv6Mode { get; set; }

        /// <summary>
        /// Static IPv6 address.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Ipv6Address), Description = "Static IPv6 address.", IsRequired = false)]
        public string Ipv6Address { get; set; }

        /// <summary>
        /// Static IPv6 gateway.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Ipv6Gateway), Description = "Static IPv6 gateway.", IsRequired = false)]
        public string Ipv6Gateway { get; set; }

        /// <summary>
        /// Prefix length of the static IPv6 address.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Ipv6PrefixLength), Description = "Prefix length of the static IPv6 address.", IsRequired = true)]
        public int Ipv6PrefixLength { get; set; }

        /// <summary>
        /// IP versions the interface uses.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IpConfiguration), Description = "IP versions the interface uses.", IsRequired = true)]
        public IpConfiguration IpConfiguration { get; set; }

        /// <summary>
        /// Maximum transmission unit, in bytes; null when the unit does not report it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MTU), Description = "Maximum transmission unit, in bytes; null when the unit does not report it.", IsRequired = false)]
        public int? MTU { get; set; }

        /// <summary>
        /// Returns the address to reach the unit through this interface: the IPv6 address when
        /// the interface uses IPv6 only, else the IPv4 address.
        /// </summary>
        /// <returns>The address, or null when the interface has none.</returns>
        public string GetIPAddressToUse()
        {
            string address = IpConfiguration == IpConfiguration.IPv6Only ? Ipv6Address : Ipv4Address;
            return string.IsNullOrWhiteSpace(address) ? null : address;
        }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new EthernetInterface instance</returns>
        public virtual object DeepClone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// State of an Ethernet interface of a unit (read only).
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "State of an Ethernet interface of a unit.")]
    public class EthernetInterfaceInformation
    {
        /// <summary>
        /// Identifier of the interface (e.g. eth0).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(InterfaceID), Description = "Identifier of the interface (e.g. eth0).", IsRequired = true)]
        public string InterfaceID { get; set; }

        /// <summary>
        /// Indicates whether the unit communicates through this interface.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(InUse), Description = "Indicates whether the unit communicates through this interface.", IsRequired = true)]
        public bool InUse { get; set; }

        /// <summary>
        /// Current IPv4 address of the interface.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Ipv4Address), Description = "Current IPv4 address of the interface.", IsRequired = false)]
        public string Ipv4Address { get; set; }

        /// <summary>
        /// Current IPv6 address of the interface.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Ipv6Address), Description = "Current IPv6 address of the interface.", IsRequired = false)]
        public string Ipv6Address { get; set; }

        /// <summary>
        /// IP versions the interface uses.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IpConfiguration), Description = "IP versions the interface uses.", IsRequired = true)]
        public IpConfiguration IpConfiguration { get; set; }

        /// <summary>
        /// Returns the address to reach the unit through this interface: the IPv6 address when
        /// the interface uses IPv6 only, else the IPv4 address.
        /// </summary>
        /// <returns>The address, or null when the interface has none.</returns>
        public string GetIPAddressToUse()
        {
            string address = IpConfiguration == IpConfiguration.IPv6Only ? Ipv6Address : Ipv4Address;
            return string.IsNullOrWhiteSpace(address) ? null : address;
        }
    }
}
