using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// State of an input of an encoder: the signal it carries.
    /// </summary>
    [DataContract, Serializable]
    public class InputInformation
    {
        /// <summary>
        /// Index of the input; the port index of its capture modules.
        /// </summary>
        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// True when the input carries a video signal.
        /// </summary>
        [DataMember]
        public bool IsVideoSignalPresent { get; set; }

        /// <summary>
        /// The video mode of the signal, or null when there is none.
        /// </summary>
        [DataMember]
        public VideoParameters VideoParameters { get; set; }

        /// <summary>
        /// True when the input carries an audio signal.
        /// </summary>
        [DataMember]
        public bool IsAudioSignalPresent { get; set; }

        /// <summary>
        /// True when the unit can capture the audio signal.
        /// </summary>
        [DataMember]
        public bool IsAudioSignalCompatible { get; set; }

        /// <summary>
        /// What the audio signal is made of, or null when there is none.
        /// </summary>
        [DataMember]
        public AudioParameters AudioParameters { get; set; }

        /// <summary>
        /// Lowest gain of an analog or microphone input.
        /// </summary>
        [DataMember]
        public int MinGain { get; set; }

        /// <summary>
        /// Highest gain of an analog or microphone input.
        /// </summary>
        [DataMember]
        public int MaxGain { get; set; }

        /// <summary>
        /// Lowest gain, in decibels.
        /// </summary>
        [DataMember]
        public double MinGainInDb { get; set; }

        /// <summary>
        /// Highest gain, in decibels.
        /// </summary>
        [DataMember]
        public double MaxGainInDb { get; set; }

        /// <summary>
        /// Gain applied now, in decibels.
        /// </summary>
        [DataMember]
        public double CurrentGainInDb { get; set; }
    }
}
