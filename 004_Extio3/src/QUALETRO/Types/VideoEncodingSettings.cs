using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Video settings of an encoder module.
    /// </summary>
    [DataContract, Serializable]
    public class VideoEncodingSettings
    {
        /// <summary>
        /// Frame size of the encoded video.
        /// </summary>
        [DataMember]
        public Size FrameSize { get; set; } = new Size { Width = 1920, Height = 1080 };

        /// <summary>
        /// Bit rate the encoding aims at, in bits per second.
        /// </summary>
        [DataMember]
        public int TargetBitrate { get; set; } = 6000000;

        /// <summary>
        /// The encoder keeps one frame of its processor in this many.
        /// </summary>
        [DataMember]
        public int FrameRateDivider { get; set; } = 1;

        /// <summary>
        /// How the bit rate is kept in bounds.
        /// </summary>
        [DataMember]
        public RateControlSettings RateControl { get; set; } = new RateControlSettings();
    }
}
