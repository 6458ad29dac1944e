using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Information about an output port of a unit.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Information about an output port of a unit.")]
    public class OutputInformation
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
        /// Indicates whether a device (monitor) is connected to the port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsConnected), Description = "Indicates whether a device (monitor) is connected to the port.", IsRequired = true)]
        public bool IsConnected { get; set; }

        /// <summary>
        /// State of the video output; null for a port without video.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Video), Description = "State of the video output; null for a port without video.", IsRequired = false)]
        public VideoOutputInformation Video { get; set; }
    }

    /// <summary>
    /// State of a video output port and of the monitor connected to it.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "State of a video output port and of the monitor connected to it.")]
    public class VideoOutputInformation
    {
        /// <summary>
        /// Indicates whether a monitor is connected.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsConnected), Description = "Indicates whether a monitor is connected.", IsRequired = true)]
        public bool IsConnected { get; set; }

        /// <summary>
        /// Indicates whether the connected monitor supports HDCP.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsHdcpCapable), Description = "Indicates whether the connected monitor supports HDCP.", IsRequired = true)]
        public bool IsHdcpCapable { get; set; }

        /// <summary>
        /// Manufacturer of the connected monitor, from its EDID.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MonitorManufacturer), Description = "Manufacturer of the connected monitor, from its EDID.", IsRequired = false)]
        public string MonitorManufacturer { get; set; }

        /// <summary>
        /// Model of the connected monitor, from its EDID.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MonitorModel), Description = "Model of the connected monitor, from its EDID.", IsRequired = false)]
        public string MonitorModel { get; set; }

        /// <summary>
        /// Serial number of the connected monitor, from its EDID.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MonitorSerialNumber), Description = "Serial number of the connected monitor, from its EDID.", IsRequired = false)]
        public string MonitorSerialNumber { get; set; }

        /// <summary>
        /// Preferred video mode of the connected monitor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MonitorRecommendedMode), Description = "Preferred video mode of the connected monitor.", IsRequired = false)]
        public VideoMode MonitorRecommendedMode { get; set; }

        /// <summary>
        /// EDID read from the connected monitor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Edid), Description = "EDID read from the connected monitor.", IsRequired = false)]
        public byte[] Edid { get; set; }
    }
}
