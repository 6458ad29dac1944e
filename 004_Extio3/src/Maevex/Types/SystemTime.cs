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
        /// Creates a time of DateTime's default value.
        /// </summary>
        public SystemTime()
        {
        }

        /// <summary>
        /// Creates the time <paramref name="dateTime"/>.
        /// </summary>
        public SystemTime(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        /// <summary>
        /// Date and time of the unit.
        /// </summary>
        [DataMember]
        public DateTime DateTime { get; set; }
    }
}
