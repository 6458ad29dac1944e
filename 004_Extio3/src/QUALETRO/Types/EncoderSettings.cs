using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an encoder module.
    /// </summary>
    [DataContract, Serializable]
    public class EncoderSettings : ModuleSettings
    {
        /// <summary>
        /// Preset of the encoding.
        /// </summary>
        [DataMember]
        public AVFastEncodingPresets FastEncodingPreset { get; set; }

        /// <summary>
        /// Video settings of the encoding.
        /// </summary>
        [DataMember]
        public VideoEncodingSettings Video { get; set; } = new VideoEncodingSettings();
    }
}
