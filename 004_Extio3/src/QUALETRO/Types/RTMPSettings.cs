using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an RTMP streamer.
    /// </summary>
    [DataContract, Serializable]
    public class RTMPSettings : StreamerSettings
    {
        /// <summary>
        /// The streaming service the stream is pushed to.
        /// </summary>
        [DataMember]
        public CdnProviders CdnProvider { get; set; }

        /// <summary>
        /// Address of the RTMP server the stream is pushed to.
        /// </summary>
        [DataMember]
        public string PushLocation { get; set; }

        /// <summary>
        /// Path of the stream (stream key) on the server.
        /// </summary>
        [DataMember]
        public string PathSuffix { get; set; }

        /// <summary>
        /// True when the server asks for a user name and password.
        /// </summary>
        [DataMember]
        public bool UseAuthentication { get; set; }

        /// <summary>
        /// User name on the server.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Password on the server.
        /// </summary>
        [DataMember]
        public string Password { get; set; }
    }
}
