using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Video mode of a decoder output.
    /// </summary>
    [DataContract, Serializable]
    public class VideoOutMode
    {
    }
}
