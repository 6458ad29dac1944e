using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A panel of a decoder layout: a region of an output that shows one source.
    /// </summary>
    [DataContract, Serializable]
    public class VideoPanel
    {
    }
}
