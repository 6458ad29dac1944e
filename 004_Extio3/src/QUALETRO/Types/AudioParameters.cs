using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// What an audio signal is made of.
    /// </summary>
    [DataContract, Serializable]
    public class AudioParameters
    {
        /// <summary>
        /// Samples per second, in hertz.
        /// </summary>
        [DataMember]
        public int SamplingRate { get; set; }

        /// <summary>
        /// Bits per sample.
        /// </summary>
        [DataMember]
        public int SampleSize { get; set; }

        /// <summary>
        /// True for uncompressed (PCM) audio.
        /// </summary>
        [DataMember]
        public bool IsPCM { get; set; }

        /// <summary>
        /// Number of channels.
        /// </summary>
        [DataMember]
        public int ChannelCount { get; set; }
    }
}
