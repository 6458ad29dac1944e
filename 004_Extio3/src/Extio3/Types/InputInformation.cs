using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Information about an input port of a unit.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Information about an input port of a unit.")]
    public class InputInformation
    {
        /// <summary>
        /// Zero-based index of the port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PortIndex), Description = "Zero-based index of the port.", IsRequired = true)]
        public int PortIndex { get; set; }

        /// <summary>
        /// Audio and video kinds the port supports.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AVSupport), Description = "Audio and video kinds the port supports.", IsRequired = true)]
        public AVCombination AVSupport { get; set; }

        /// <summary>
        /// State of the video input; null for a port without video.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Video), Description = "State of the video input; null for a port without video.", IsRequired = false)]
        public VideoInputInformation Video { get; set; }
    }

    /// <summary>
    /// State of a video input port.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "State of a video input port.")]
    public class VideoInputInformation
    {
        /// <summary>
        /// Indicates whether a video signal is present.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsVideoSignalPresent), Description = "Indicates whether a video signal is present.", IsRequired = true)]
        public bool IsVideoSignalPresent { get; set; }

        /// <summary>
        /// Parameters of the video received; null without signal.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(VideoParameters), Description = "Parameters of the video received; null without signal.", IsRequired = false)]
        public VideoParameters VideoParameters { get; set; }
    }

    /// <summary>
    /// Parameters of a video signal.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Parameters of a video signal.")]
    public class VideoParameters
    {
        /// <summary>
        /// Video mode of the signal.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Mode), Description = "Video mode of the signal.", IsRequired = true)]
        public VideoMode Mode { get; set; }
    }
}
