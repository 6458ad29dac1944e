using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Information of a decoder that does not change while it runs.
    /// </summary>
    [DataContract, Serializable]
    public class StaticInformation
    {
    }
}
