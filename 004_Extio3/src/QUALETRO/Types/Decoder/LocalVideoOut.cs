using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A video output module of a decoder.
    /// </summary>
    [DataContract, Serializable]
    public class LocalVideoOut
    {
    }
}
