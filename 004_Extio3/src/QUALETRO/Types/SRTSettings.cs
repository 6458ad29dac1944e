using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an SRT streamer.
    /// </summary>
    [DataContract, Serializable]
    public class SRTSettings : StreamerSettings
    {
        /// <summary>
        /// How the SRT connection is made: the unit listens, calls or meets the receiver.
        /// </summary>
        [DataMember]
        public SrtConnectionMode SrtConnectionMode { get; set; }

        /// <summary>
        /// Whether the stream is sent to one receiver (unicast) or to a group (multicast).
        /// </summary>
        [DataMember]
        public RoutingScheme RoutingScheme { get; set; }

        /// <summary>
        /// IPv4 address of the receiver.
        /// </summary>
        [DataMember]
        public string UnicastAddress { get; set; }

        /// <summary>
        /// IPv6 address of the receiver.
        /// </summary>
        [DataMember]
        public string IPv6UnicastAddress { get; set; }

        /// <summary>
        /// How many routers a packet may cross.
        /// </summary>
        [DataMember]
        public int TimeToLive { get; set; } = 64;

        /// <summary>
        /// Type of service of the packets.
        /// </summary>
        [DataMember]
        public byte IpTos { get; set; }

        /// <summary>
        /// Encryption of the stream.
        /// </summary>
        [DataMember]
        public AES Encryption { get; set; }

        /// <summary>
        /// Passphrase of the encryption.
        /// </summary>
        [DataMember]
        public string Passphrase { get; set; }

        /// <summary>
        /// Latency of the stream, in milliseconds.
        /// </summary>
        [DataMember]
        public int Latency { get; set; }
    }
}
