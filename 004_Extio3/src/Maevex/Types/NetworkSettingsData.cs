using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// The Ethernet interfaces of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class NetworkSettingsData
    {
        [DataMember]
        public EthernetSettingsData Ethernet1 { get; set; }

        [DataMember]
        public EthernetSettingsData Ethernet2 { get; set; }
    }
}
