using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Information about an output of a decoder.
    /// </summary>
    [DataContract, Serializable]
    public class OutputInformation
    {
    }
}
