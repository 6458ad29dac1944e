using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an SRT streamer.
    /// </summary>
    [DataContract, Serializable]
    public class SRTSettings
    {
    }
}
