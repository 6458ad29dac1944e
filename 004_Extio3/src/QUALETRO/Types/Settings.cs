using System;
using System.IO;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// The settings of a unit, as read from it and applied to it.
    /// </summary>
    [DataContract, Serializable]
    public partial class Settings
    {
        /// <summary>
        /// Returns a copy of these settings that shares nothing with them.
        /// </summary>
        /// <returns>A new Settings instance with the same values.</returns>
        public virtual object DeepClone()
        {
            var serializer = new DataContractSerializer(GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                return serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// The name the unit is shown with.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// True to ask the DHCP server for the friendly name as host name.
        /// </summary>
        [DataMember]
        public bool RequestFriendlyNameAsHostname { get; set; }

        /// <summary>
        /// The modules of the unit and how they are connected.
        /// </summary>
        [DataMember]
        public Pipeline Pipeline { get; set; }

        /// <summary>
        /// Settings of the network interface of a decoder.
        /// </summary>
        [DataMember]
        public EthernetInterface EthernetInterface { get; set; }

        /// <summary>
        /// Settings of the first network interface of an encoder.
        /// </summary>
        [DataMember]
        public EthernetInterface EthernetInterface1 { get; set; }

        /// <summary>
        /// Settings of the second network interface of an encoder.
        /// </summary>
        [DataMember]
        public EthernetInterface EthernetInterface2 { get; set; }

        /// <summary>
        /// Date and time settings.
        /// </summary>
        [DataMember]
        public TimeSettings TimeSettings { get; set; }

        /// <summary>
        /// Settings of the RS-232 port, or null for a unit without one.
        /// </summary>
        [DataMember]
        public Decoder.SettingsDetails.Rs232Settings Rs232 { get; set; }

        /// <summary>
        /// The names the unit gives its connectors.
        /// </summary>
        [DataMember]
        public ConnectorIdentifiers ConnectorIdentifiers { get; set; }

        /// <summary>
        /// What the unit does when power comes back.
        /// </summary>
        [DataMember]
        public PowerRecoveryPolicy PowerRecoveryPolicy { get; set; }

        /// <summary>
        /// True to let a long press of the power button restart the unit.
        /// </summary>
        [DataMember]
        public bool AllowForceReboot { get; set; }

        /// <summary>
        /// True to ignore the power button.
        /// </summary>
        [DataMember]
        public bool DisablePowerButton { get; set; }

        /// <summary>
        /// True to let a network packet wake the unit.
        /// </summary>
        [DataMember]
        public bool EnableWakeOnLan { get; set; }

        /// <summary>
        /// True to accept content protected by HDCP.
        /// </summary>
        [DataMember]
        public bool EnableHDCP { get; set; }
    }
}
