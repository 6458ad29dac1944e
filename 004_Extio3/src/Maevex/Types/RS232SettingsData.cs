using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// RS-232 port of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class RS232SettingsData
    {
        [DataMember]
        public Rs232Mode EnableMode { get; set; }

        /// <summary>
        /// Address of the decoder an encoder sends its RS-232 data to in conduit mode.
        /// </summary>
        [DataMember]
        public string TargetDeviceAddress { get; set; }
    }
}
