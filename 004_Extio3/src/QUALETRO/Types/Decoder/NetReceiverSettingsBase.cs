using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings common to every network receiver.
    /// </summary>
    [DataContract, Serializable]
    public abstract class NetReceiverSettingsBase : ModuleSettings
    {
        /// <summary>
        /// The name the stream is shown with.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Where the stream is received from.
        /// </summary>
        [DataMember]
        public Uri Uri { get; set; }

        /// <summary>
        /// How the stream is routed to the decoder; null for the receiver's default.
        /// </summary>
        [DataMember]
        public RoutingScheme? RoutingScheme { get; set; }

        /// <summary>
        /// The encoder the stream comes from, when the receiver has to reach it (an SRT caller or
        /// rendezvous) or filter on it (a source-specific multicast); null otherwise.
        /// </summary>
        [DataMember]
        public Uri EncoderUri { get; set; }
    }
}
