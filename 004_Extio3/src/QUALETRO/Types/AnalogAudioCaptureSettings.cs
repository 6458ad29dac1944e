using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an analog audio capture module.
    /// </summary>
    [DataContract, Serializable]
    public class AnalogAudioCaptureSettings : ModuleSettings
    {
        /// <summary>
        /// Whether the capture runs.
        /// </summary>
        [DataMember]
        public UserAction UserAction { get; set; }
    }
}
