using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Names the user gave to the connectors of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class ConnectorIdentifiers : Extio3.Types.IDeepCloneable
    {
        /// <summary>
        /// Name the user gave to the first HDMI input.
        /// </summary>
        [DataMember]
        public string InputHDMI1 { get; set; }

        /// <summary>
        /// Name the user gave to the second HDMI input.
        /// </summary>
        [DataMember]
        public string InputHDMI2 { get; set; }

        /// <summary>
        /// Name the user gave to the third HDMI input.
        /// </summary>
        [DataMember]
        public string InputHDMI3 { get; set; }

        /// <summary>
        /// Name the user gave to the fourth HDMI input.
        /// </summary>
        [DataMember]
        public string InputHDMI4 { get; set; }

        /// <summary>
        /// Name the user gave to the first analog audio input.
        /// </summary>
        [DataMember]
        public string AnalogAudioInput1 { get; set; }

        /// <summary>
        /// Name the user gave to the second analog audio input.
        /// </summary>
        [DataMember]
        public string AnalogAudioInput2 { get; set; }

        /// <summary>
        /// Name the user gave to the third analog audio input.
        /// </summary>
        [DataMember]
        public string AnalogAudioInput3 { get; set; }

        /// <summary>
        /// Name the user gave to the fourth analog audio input.
        /// </summary>
        [DataMember]
        public string AnalogAudioInput4 { get; set; }

        /// <summary>
        /// Returns a copy of the names that shares nothing with them.
        /// </summary>
        public object DeepClone()
        {
            return DataContractValue.Clone(this);
        }
    }
}
