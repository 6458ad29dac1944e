using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings common to every streamer protocol.
    /// </summary>
    [DataContract, Serializable]
    public class StreamerSettings
    {
    }
}
