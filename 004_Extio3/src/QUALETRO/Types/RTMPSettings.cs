using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an RTMP streamer.
    /// </summary>
    [DataContract, Serializable]
    public class RTMPSettings
    {
    }
}
