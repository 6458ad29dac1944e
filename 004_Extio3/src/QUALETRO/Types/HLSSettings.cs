using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an HLS streamer.
    /// </summary>
    [DataContract, Serializable]
    public class HLSSettings
    {
    }
}
