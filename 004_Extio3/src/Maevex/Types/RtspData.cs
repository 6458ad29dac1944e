using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Port and path of an encoder's RTSP stream (rtsp://address:Port/Path).
    /// </summary>
    [DataContract, Serializable]
    public class RtspData
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public int Port { get; set; }
    }
}
