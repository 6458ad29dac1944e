using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an audio capture module.
    /// </summary>
    [DataContract, Serializable]
    public class AudioCaptureSettings : ModuleSettings
    {
        /// <summary>
        /// Whether the capture runs.
        /// </summary>
        [DataMember]
        public UserAction UserAction { get; set; }

        /// <summary>
        /// The action button that starts and stops the capture.
        /// </summary>
        [DataMember]
        public ActionButtonID ActionButtonID { get; set; }

        /// <summary>
        /// Sampling format the input is expected to carry.
        /// </summary>
        [DataMember]
        public AudioSamplingFormat ExpectedAudioSamplingFormat { get; set; }

        /// <summary>
        /// True to send silence when the input carries no audio.
        /// </summary>
        [DataMember]
        public bool FailSafeAudioEnabled { get; set; }
    }
}
