using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A message a decoder shows over every layout while it is enabled.
    /// </summary>
    [DataContract, Serializable]
    public class EmergencyNotificationSettings
    {
        /// <summary>
        /// True to show the message.
        /// </summary>
        [DataMember]
        public bool Enable { get; set; }

        /// <summary>
        /// The message.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
    }
}
