using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Streams a decoder plays and the ones it discovered (network announcements, local and USB files).
    /// </summary>
    [DataContract, Serializable]
    public class StreamsInformation
    {
        /// <summary>
        /// Streams being played.
        /// </summary>
        [DataMember]
        public ActiveStreamInformation[] ActiveStreamInformationList { get; set; }

        /// <summary>
        /// Streams the decoder found and can play.
        /// </summary>
        [DataMember]
        public DiscoveredStreamInformation[] DiscoveredStreamInformationList { get; set; }
    }
}
