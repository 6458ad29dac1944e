using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// The local video output of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class LocalOutputData
    {
        [DataMember]
        public bool Enable { get; set; }

        /// <summary>
        /// The output goes to the HDMI port.
        /// </summary>
        [DataMember]
        public bool Hdmi { get; set; }

        /// <summary>
        /// An encoder shows its input as it comes, rather than what it captures.
        /// </summary>
        [DataMember]
        public bool PassThrough { get; set; }

        /// <summary>
        /// The output uses the video parameters of the HDMI display instead of following the source.
        /// </summary>
        [DataMember]
        public bool UseSpecificMode { get; set; }
    }
}
