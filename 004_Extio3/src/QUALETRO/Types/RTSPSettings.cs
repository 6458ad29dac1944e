using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an RTSP streamer.
    /// </summary>
    [DataContract, Serializable]
    public class RTSPSettings : StreamerSettings
    {
        /// <summary>
        /// Port the RTSP server of the unit listens on.
        /// </summary>
        [DataMember]
        public int RTSPPort { get; set; }

        /// <summary>
        /// Path of the stream on the RTSP server.
        /// </summary>
        [DataMember]
        public string PathSuffix { get; set; }
    }
}
