using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// The decoding part of a decoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class Decoder
    {
    }
}
