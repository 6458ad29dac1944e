using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Versions of the software parts of a decoder.
    /// </summary>
    [DataContract, Serializable]
    public class InformationVersions
    {
    }
}
