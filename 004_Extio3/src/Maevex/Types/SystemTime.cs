using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Date and time of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class SystemTime
    {
        /// <summary>
        /// Date and time of the unit.
        /// </summary>
        [DataMember]
        public DateTime DateTime { get; set; }
    }
}
