using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A layout of a decoder: its panels on its outputs.
    /// </summary>
    [DataContract, Serializable]
    public class VideoLayout
    {
    }
}
