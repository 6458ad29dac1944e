using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// How an encoder encodes the captured video.
    /// </summary>
    [DataContract, Serializable]
    public class EncodingData
    {
        [DataMember]
        public FrameSizeOrigin FrameSizeOrigin { get; set; }

        /// <summary>
        /// The frame size used when FrameSizeOrigin is Custom.
        /// </summary>
        [DataMember]
        public Size FrameSize { get; set; }

        /// <summary>
        /// Target bit rate in kbit/s.
        /// </summary>
        [DataMember]
        public int TargetBitrate { get; set; }

        [DataMember]
        public EncodingPreset Preset { get; set; }

        [DataMember]
        public RateControlData RateControl { get; set; }

        [DataMember]
        public GopData Gop { get; set; }
    }
}
