using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an MPEG-2 TS streamer.
    /// </summary>
    [DataContract, Serializable]
    public class MPEG2TSSettings : StreamerSettings
    {
        /// <summary>
        /// Whether the stream is sent to one receiver (unicast) or to a group (multicast).
        /// </summary>
        [DataMember]
        public RoutingScheme RoutingScheme { get; set; }

        /// <summary>
        /// IPv4 address of the receiver of a unicast stream.
        /// </summary>
        [DataMember]
        public string UnicastAddress { get; set; }

        /// <summary>
        /// IPv6 address of the receiver of a unicast stream.
        /// </summary>
        [DataMember]
        public string IPv6UnicastAddress { get; set; }

        /// <summary>
        /// IPv4 group address of a multicast stream.
        /// </summary>
        [DataMember]
        public string MulticastAddress { get; set; }

        /// <summary>
        /// IPv6 group address of a multicast stream.
        /// </summary>
        [DataMember]
        public string IPv6MulticastAddress { get; set; }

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
        /// True to send the transport stream over SRT.
        /// </summary>
        [DataMember]
        public bool EnableSRT { get; set; }

        /// <summary>
        /// Encryption of the stream sent over SRT.
        /// </summary>
        [DataMember]
        public AES Encryption { get; set; }

        /// <summary>
        /// Passphrase of the encryption.
        /// </summary>
        [DataMember]
        public string Passphrase { get; set; }

        /// <summary>
        /// Latency of the SRT stream, in milliseconds.
        /// </summary>
        [DataMember]
        public int Latency { get; set; }
    }
}
