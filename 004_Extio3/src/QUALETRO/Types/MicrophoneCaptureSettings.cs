using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of a microphone capture module.
    /// </summary>
    [DataContract, Serializable]
    public class MicrophoneCaptureSettings : ModuleSettings
    {
        /// <summary>
        /// Whether the capture runs.
        /// </summary>
        [DataMember]
        public UserAction UserAction { get; set; }
    }
}
