using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// A stream a decoder found on the network.
    /// </summary>
    [DataContract, Serializable]
    public class DiscoveredStreamInformation
    {
        /// <summary>
        /// The name the stream is shown with.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Where the stream is read from.
        /// </summary>
        [DataMember]
        public Uri Uri { get; set; }

        /// <summary>
        /// The address of the stream as shown to the user, without user information.
        /// </summary>
        [DataMember]
        public Uri PrettyUri { get; set; }

        /// <summary>
        /// Size of the file, in bytes; 0 for a network stream.
        /// </summary>
        [DataMember]
        public long FileSize { get; set; }
    }
}
