using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// What the settings of an encoder and of a decoder unit have in common: the name, the network,
    /// the RS-232 port, the local output and its HDMI display.
    /// </summary>
    [DataContract, Serializable]
    [KnownType(typeof(EncoderSettingsData)), KnownType(typeof(DecoderSettingsData))]
    public abstract class SettingsData : Extio3.Types.IDeepCloneable
    {
        /// <summary>
        /// Name of the unit.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// The unit's two Ethernet interfaces.
        /// </summary>
        [DataMember]
        public NetworkSettingsData Network { get; set; }

        /// <summary>
        /// What the RS-232 port is used for, and where an encoder sends its data.
        /// </summary>
        [DataMember]
        public RS232SettingsData RS232Settings { get; set; }

        /// <summary>
        /// The local video output.
        /// </summary>
        [DataMember]
        public LocalOutputData LocalOutput { get; set; }

        /// <summary>
        /// The HDMI display of the local output.
        /// </summary>
        [DataMember]
        public HdmiDisplayData HdmiDisplay { get; set; }

        /// <summary>
        /// Returns a deep copy of these settings.
        /// </summary>
        public object DeepClone()
        {
            return DataContractCloner.Clone(this);
        }
    }
}
