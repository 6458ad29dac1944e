using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Picture adjustments of a video input: brightness, contrast, hue and saturation.
    /// </summary>
    [DataContract, Serializable]
    public class ProcAmps
    {
        /// <summary>
        /// Brightness.
        /// </summary>
        [DataMember]
        public int Brightness { get; set; }

        /// <summary>
        /// Contrast.
        /// </summary>
        [DataMember]
        public int Contrast { get; set; }

        /// <summary>
        /// Hue.
        /// </summary>
        [DataMember]
        public int Hue { get; set; }

        /// <summary>
        /// Saturation.
        /// </summary>
        [DataMember]
        public int Saturation { get; set; }
    }
}
