/*
 * Describes the audio an encoder captures: its input port, bitrate and sampling rate, as a data
 * contract whose three properties are all serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// The sound an encoder captures.
    /// </summary>
    [DataContract, Serializable]
    public class AudioInData
    {
        [DataMember]
        public AudioInPort Port { get; set; }

        [DataMember]
        public AudioBitrate Bitrate { get; set; }

        [DataMember]
        public AudioSamplingRate SamplingRate { get; set; }
    }
}
