using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an RTP streamer.
    /// </summary>
    [DataContract, Serializable]
    public class RTPSettings : StreamerSettings
    {
        /// <summary>
        /// Whether the stream is sent to one receiver (unicast) or to a group (multicast).
        /// </summary>
        [DataMember]
        public RoutingScheme RoutingScheme { get; set; }

        /// <summary>
        /// Address of the receiver of a unicast stream.
        /// </summary>
        [DataMember]
        public string UnicastAddress { get; set; }

        /// <summary>
        /// Group address of a multicast stream.
        /// </summary>
        [DataMember]
        public string MulticastAddress { get; set; }

        /// <summary>
        /// How many routers a packet may cross.
        /// </summary>
        [DataMember]
        public int TimeToLive { get; set; } = 64;
    }
}
