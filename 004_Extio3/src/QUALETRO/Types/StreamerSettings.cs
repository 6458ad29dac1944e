using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings common to every streamer protocol.
    /// </summary>
    [DataContract, Serializable]
    public class StreamerSettings : ModuleSettings
    {
        /// <summary>
        /// The name the stream is shown with.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Whether the streamer runs: started, stopped or started by the action button.
        /// </summary>
        [DataMember]
        public UserAction UserAction { get; set; }

        /// <summary>
        /// The action button that starts and stops the streamer.
        /// </summary>
        [DataMember]
        public ActionButtonID ActionButtonID { get; set; }

        /// <summary>
        /// First network port of the stream; the streamer uses the ports from it on.
        /// </summary>
        [DataMember]
        public int BasePort { get; set; } = 5004;

        /// <summary>
        /// Address the stream is sent from: an address of the unit, or one of <see cref="StreamSourceAddressAutomatic"/>.
        /// </summary>
        [DataMember]
        public string StreamSourceAddress { get; set; }

        /// <summary>
        /// The network interface the stream is sent on.
        /// </summary>
        [DataMember]
        public NetworkInterfaceId NetworkInterface { get; set; }

        /// <summary>
        /// True when the stream is sent over IPv6.
        /// </summary>
        [DataMember]
        public bool IsNetworkInterfaceIPv6 { get; set; }
    }
}
