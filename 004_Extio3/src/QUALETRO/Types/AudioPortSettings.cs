using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an audio input or output of a unit that apply at once.
    /// </summary>
    [DataContract, Serializable]
    public class AudioPortSettings
    {
        /// <summary>
        /// Index of the input or output; the port index of its module.
        /// </summary>
        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// True to mute the port.
        /// </summary>
        [DataMember]
        public bool Mute { get; set; }

        /// <summary>
        /// Gain of an input.
        /// </summary>
        [DataMember]
        public double Gain { get; set; }

        /// <summary>
        /// Volume of an output.
        /// </summary>
        [DataMember]
        public double Volume { get; set; }
    }
}
