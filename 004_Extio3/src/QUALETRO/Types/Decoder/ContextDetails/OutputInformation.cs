using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Information about an output of a decoder.
    /// </summary>
    [DataContract, Serializable]
    public class OutputInformation
    {
        /// <summary>
        /// Index of the output.
        /// </summary>
        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// Label of the output on the unit.
        /// </summary>
        [DataMember]
        public string DeviceLabel { get; set; }

        /// <summary>
        /// Manufacturer of the display connected to the output.
        /// </summary>
        [DataMember]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Model of the display connected to the output.
        /// </summary>
        [DataMember]
        public string Model { get; set; }

        /// <summary>
        /// What the display can play: video, audio or both.
        /// </summary>
        [DataMember]
        public AVCombination AVSupport { get; set; }

        /// <summary>
        /// What the output plays now: video, audio or both.
        /// </summary>
        [DataMember]
        public AVCombination AVPresence { get; set; }

        /// <summary>
        /// Kind of audio the output sends.
        /// </summary>
        [DataMember]
        public AudioSignalType AudioOutputType { get; set; }

        /// <summary>
        /// True when the display accepts content protected by HDCP.
        /// </summary>
        [DataMember]
        public bool IsHDCPCapable { get; set; }

        /// <summary>
        /// Video mode of the output.
        /// </summary>
        [DataMember]
        public VideoMode VideoMode { get; set; }

        /// <summary>
        /// The video modes the display supports.
        /// </summary>
        [DataMember]
        public VideoParameters[] SupportedVideoParameters { get; set; }

        /// <summary>
        /// HDMI revision of the display.
        /// </summary>
        [DataMember]
        public string HdmiRevision { get; set; }

        /// <summary>
        /// Latency mode of the output.
        /// </summary>
        [DataMember]
        public LatencyMode LatencyMode { get; set; }
    }
}
