using System;
using System.Runtime.Serialization;

namespace Garvevik.Types
{
    /// <summary>
    /// State of a network link.
    /// </summary>
    [DataContract, Serializable]
    public class NetworkStatus
    {
        /// <summary>
        /// Whether the link is up.
        /// </summary>
        [DataMember]
        public bool LinkStatus { get; set; }

        /// <summary>
        /// Link speed in Mbps.
        /// </summary>
        [DataMember]
        public int Speed { get; set; }

        /// <summary>
        /// Duplex of the link.
        /// </summary>
        [DataMember]
        public NetworkDuplex Duplex { get; set; }
    }
}
