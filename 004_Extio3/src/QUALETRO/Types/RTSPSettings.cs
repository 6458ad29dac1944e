using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an RTSP streamer.
    /// </summary>
    [DataContract, Serializable]
    public class RTSPSettings
    {
    }
}
