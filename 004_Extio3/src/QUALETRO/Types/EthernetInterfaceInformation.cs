using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Information about an Ethernet interface of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class EthernetInterfaceInformation
    {
        /// <summary>
        /// The interface.
        /// </summary>
        [DataMember]
        public NetworkInterfaceId Id { get; set; }

        /// <summary>
        /// IP address of the interface; null or empty when it has none.
        /// </summary>
        [DataMember]
        public string IPAddress { get; set; }
    }
}
