using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// State of a recorder module as reported by the unit.
    /// </summary>
    [DataContract, Serializable]
    public class RecorderInformation
    {
        /// <summary>
        /// Indicates whether the recorder writes a file.
        /// </summary>
        [DataMember]
        public bool IsRecording { get; set; }

        /// <summary>
        /// Indicates whether a recording is scheduled.
        /// </summary>
        [DataMember]
        public bool IsScheduled { get; set; }

        /// <summary>
        /// Indicates whether the recorder is closing its file.
        /// </summary>
        [DataMember]
        public bool IsFileClosing { get; set; }
    }
}
