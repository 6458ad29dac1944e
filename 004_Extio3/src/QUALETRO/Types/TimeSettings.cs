using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Date and time settings of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class TimeSettings
    {
        /// <summary>
        /// Address of the network time server; empty when the time is set by hand.
        /// </summary>
        [DataMember]
        public string NTPServerAddress { get; set; }

        /// <summary>
        /// Time zone of the unit.
        /// </summary>
        [DataMember]
        public string TimeZone { get; set; }
    }
}
