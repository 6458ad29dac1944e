using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.SettingsDetails
{
    /// <summary>
    /// RS-232 port settings of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class Rs232Settings
    {
        /// <summary>
        /// Speed in bits per second.
        /// </summary>
        [DataMember]
        public int BaudRate { get; set; }

        /// <summary>
        /// Data bits per character.
        /// </summary>
        [DataMember]
        public int DataBits { get; set; }

        /// <summary>
        /// Parity check.
        /// </summary>
        [DataMember]
        public RS232ParityCheck Parity { get; set; }

        /// <summary>
        /// Stop bits per character.
        /// </summary>
        [DataMember]
        public int StopBits { get; set; }
    }
}
