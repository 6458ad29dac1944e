using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an Ethernet interface of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class EthernetInterface
    {
        /// <summary>
        /// The IP versions the interface uses and how their addresses are obtained.
        /// </summary>
        [DataMember]
        public IpConfig IpConfig { get; set; }

        /// <summary>
        /// How the IPv4 address is obtained.
        /// </summary>
        [DataMember]
        public IPv4Mode IPv4Mode { get; set; }

        /// <summary>
        /// The IPv4 address set by hand.
        /// </summary>
        [DataMember]
        public string Ipv4Address { get; set; }

        /// <summary>
        /// The IPv4 network mask set by hand.
        /// </summary>
        [DataMember]
        public string Ipv4NetMask { get; set; }

        /// <summary>
        /// The IPv4 gateway set by hand.
        /// </summary>
        [DataMember]
        public string Ipv4Gateway { get; set; }

        /// <summary>
        /// How the IPv6 address is obtained.
        /// </summary>
        [DataMember]
        public IPv6Mode IPv6Mode { get; set; }

        /// <summary>
        /// The IPv6 address set by hand.
        /// </summary>
        [DataMember]
        public string Ipv6Address { get; set; }

        /// <summary>
        /// Length of the IPv6 network prefix, in bits.
        /// </summary>
        [DataMember]
        public int Ipv6PrefixLength { get; set; }

        /// <summary>
        /// The IPv6 gateway set by hand.
        /// </summary>
        [DataMember]
        public string Ipv6Gateway { get; set; }
    }
}
