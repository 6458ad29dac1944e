using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// IPv4 settings of one Ethernet interface: DHCP, or a static address, net mask and gateway.
    /// </summary>
    [DataContract, Serializable]
    public class EthernetSettingsData
    {
        [DataMember]
        public bool UseDhcp { get; set; }

        [DataMember]
        public string IPv4Address { get; set; }

        [DataMember]
        public string IPv4NetMask { get; set; }

        [DataMember]
        public string IPv4Gateway { get; set; }
    }
}
