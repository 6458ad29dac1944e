using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Fixed latency state of a decoder output.
    /// </summary>
    [DataContract, Serializable]
    public class FixedLatencyStatus
    {
    }
}
