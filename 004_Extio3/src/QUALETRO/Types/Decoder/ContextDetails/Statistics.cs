using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Statistics of a decoder.
    /// </summary>
    [DataContract, Serializable]
    public class Statistics
    {
    }
}
