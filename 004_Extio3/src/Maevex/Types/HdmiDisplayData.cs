using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// The HDMI display of a unit's local output.
    /// </summary>
    [DataContract, Serializable]
    public class HdmiDisplayData
    {
        [DataMember]
        public bool Enable { get; set; }

        /// <summary>
        /// The output mode used when a specific mode is chosen.
        /// </summary>
        [DataMember]
        public VideoParameters VideoParameters { get; set; }
    }
}
