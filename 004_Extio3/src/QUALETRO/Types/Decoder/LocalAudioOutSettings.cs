using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a local audio output module.
    /// </summary>
    [DataContract, Serializable]
    public class LocalAudioOutSettings : ModuleSettings
    {
        /// <summary>
        /// True when the output is used.
        /// </summary>
        [DataMember]
        public bool Enable { get; set; }

        /// <summary>
        /// Index of the output of the unit.
        /// </summary>
        [DataMember]
        public int OutputIndex { get; set; }

        /// <summary>
        /// True to mute the output.
        /// </summary>
        [DataMember]
        public bool Mute { get; set; }

        /// <summary>
        /// Volume of the output, in percent.
        /// </summary>
        [DataMember]
        public uint VolumeLevel { get; set; }
    }
}
