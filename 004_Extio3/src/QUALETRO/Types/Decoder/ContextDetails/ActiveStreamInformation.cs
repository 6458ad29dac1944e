using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// A stream a decoder is decoding.
    /// </summary>
    [DataContract, Serializable]
    public class ActiveStreamInformation
    {
    }
}
