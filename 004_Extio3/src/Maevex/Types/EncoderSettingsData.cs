using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Settings of an encoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class EncoderSettingsData : SettingsData
    {
        /// <summary>
        /// Whether the encoder runs (Start) or not (Stop).
        /// </summary>
        [DataMember]
        public StreamAction Action { get; set; }

        [DataMember]
        public CaptureData CaptureData { get; set; }

        [DataMember]
        public EncodingData EncodingData { get; set; }

        [DataMember]
        public RecordingData Recording { get; set; }

        [DataMember]
        public RtspData RTSP { get; set; }

        [DataMember]
        public MulticastData Multicast { get; set; }

        [DataMember]
        public EncoderVideoOutData EncoderVideoOut { get; set; }
    }
}
