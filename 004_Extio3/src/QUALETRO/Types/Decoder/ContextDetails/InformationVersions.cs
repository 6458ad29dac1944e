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
        /// <summary>
        /// Version of the software image of the unit.
        /// </summary>
        [DataMember]
        public string ImageVersion { get; set; }
    }
}
