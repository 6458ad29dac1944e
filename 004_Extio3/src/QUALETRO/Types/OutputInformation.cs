using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// State of an analog audio output of an encoder.
    /// </summary>
    [DataContract, Serializable]
    public class OutputInformation
    {
        /// <summary>
        /// Index of the output; the port index of its module.
        /// </summary>
        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// True when the volume of the output can be set.
        /// </summary>
        [DataMember]
        public bool IsVolumeAdjustable { get; set; }

        /// <summary>
        /// Lowest volume.
        /// </summary>
        [DataMember]
        public int MinVolume { get; set; }

        /// <summary>
        /// Highest volume.
        /// </summary>
        [DataMember]
        public int MaxVolume { get; set; }

        /// <summary>
        /// Lowest volume, in decibels.
        /// </summary>
        [DataMember]
        public double MinVolumeInDb { get; set; }

        /// <summary>
        /// Highest volume, in decibels.
        /// </summary>
        [DataMember]
        public double MaxVolumeInDb { get; set; }

        /// <summary>
        /// Volume now, in decibels.
        /// </summary>
        [DataMember]
        public double CurrentVolumeInDb { get; set; }
    }
}
