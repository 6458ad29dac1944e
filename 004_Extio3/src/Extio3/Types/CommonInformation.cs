using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Information common to receivers and transmitters (read only).
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Information common to receivers and transmitters.")]
    public class CommonInformation
    {
        /// <summary>
        /// General type of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DeviceType), Description = "General type of the unit.", IsRequired = true)]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Detailed type of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DetailedDeviceType), Description = "Detailed type of the unit.", IsRequired = true)]
        public DetailedDeviceType DetailedDeviceType { get; set; }

        /// <summary>
        /// Indicates whether the unit is a stand-alone appliance rather than a board; taken from
        /// <see cref="DetailedDeviceType"/>.
        /// </summary>
        [IgnoreDataMember]
        public bool IsAppliance
        {
            get { return DetailedDeviceType.IsAppliance(); }
        }

        /// <summary>
        /// Serial number of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(SerialNumber), Description = "Serial number of the unit.", IsRequired = true)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Revision of the firmware, as a dotted version ("1.2.3.4").
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FirmwareRevision), Description = "Revision of the firmware.", IsRequired = true)]
        public string FirmwareRevision { get; set; }

        /// <summary>
        /// Number of the printed circuit board.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PCBNumber), Description = "Number of the printed circuit board.", IsRequired = true)]
        public string PCBNumber { get; set; }

        /// <summary>
        /// Mode in which the unit operates on the network.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(OperationalMode), Description = "Mode in which the unit operates on the network.", IsRequired = true)]
        public OperationalMode OperationalMode { get; set; }

        /// <summary>
        /// Temporary mode the unit is in, such as a network bandwidth test.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TemporaryOperationalMode), Description = "Temporary mode the unit is in.", IsRequired = true)]
        public TemporaryOperationalMode TemporaryOperationalMode { get; set; }

        /// <summary>
        /// Indicates whether the identification mode of a transmitter board is on.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsIdentificationModeEnabled), Description = "Indicates whether the identification mode is on.", IsRequired = true)]
        public bool IsIdentificationModeEnabled { get; set; }

        /// <summary>
        /// State of the Ethernet interfaces of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EthernetInterfaces), Description = "State of the Ethernet interfaces of the unit.", IsRequired = false, AllowMultiple = true)]
        public EthernetInterfaceInformation[] EthernetInterfaces { get; set; }

        /// <summary>
        /// Information about the output ports, by port index.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(OutputsInformation), Description = "Information about the output ports, by port index.", IsRequired = false, AllowMultiple = true)]
        public OutputInformation[] OutputsInformation { get; set; }

        /// <summary>
        /// Information about the input ports, by port index.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(InputsInformation), Description = "Information about the input ports, by port index.", IsRequired = false, AllowMultiple = true)]
        public InputInformation[] InputsInformation { get; set; }

        /// <summary>
        /// Optional components of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Components), Description = "Optional components of the unit.", IsRequired = true)]
        public UnitComponents Components { get; set; }
    }
}
