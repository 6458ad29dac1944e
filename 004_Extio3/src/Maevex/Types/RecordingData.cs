using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Recording of an encoder to a network share: where, under which file name, in files of which
    /// length, and whether it waits for a scheduled start.
    /// </summary>
    [DataContract, Serializable]
    public class RecordingData
    {
        [DataMember]
        public bool Enable { get; set; }

        /// <summary>
        /// Prefix of the recorded files' names.
        /// </summary>
        [DataMember]
        public string BaseName { get; set; }

        /// <summary>
        /// The network share recorded to (//server/share).
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// Longest recorded file, in seconds.
        /// </summary>
        [DataMember]
        public int MaxFileDuration { get; set; }

        /// <summary>
        /// The recording starts at DelayedStartTime and lasts DelayedDuration.
        /// </summary>
        [DataMember]
        public bool IsDelayed { get; set; }

        [DataMember]
        public SystemTime DelayedStartTime { get; set; }

        /// <summary>
        /// Length of a scheduled recording, in seconds.
        /// </summary>
        [DataMember]
        public int DelayedDuration { get; set; }
    }
}
