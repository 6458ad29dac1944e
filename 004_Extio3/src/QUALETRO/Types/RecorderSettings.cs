using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of a recorder module.
    /// </summary>
    [DataContract, Serializable]
    public class RecorderSettings : ModuleSettings
    {
        /// <summary>
        /// Whether the recorder runs: started, stopped or started by the action button.
        /// </summary>
        [DataMember]
        public UserAction UserAction { get; set; }

        /// <summary>
        /// The action button that starts and stops the recorder.
        /// </summary>
        [DataMember]
        public ActionButtonID ActionButtonID { get; set; }

        /// <summary>
        /// ID of the storage the files are written to.
        /// </summary>
        [DataMember]
        public string RecordingPath { get; set; }

        /// <summary>
        /// Start of the names of the files.
        /// </summary>
        [DataMember]
        public string FileNamePrefix { get; set; }

        /// <summary>
        /// Format of the files.
        /// </summary>
        [DataMember]
        public RecordingFileFormat FileFormat { get; set; }

        /// <summary>
        /// True to write fragmented MP4 files.
        /// </summary>
        [DataMember]
        public bool Fmp4Requested { get; set; }

        /// <summary>
        /// True to start a new file after <see cref="MaxFileDuration"/>.
        /// </summary>
        [DataMember]
        public bool LimitFileDuration { get; set; }

        /// <summary>
        /// Longest duration of a file.
        /// </summary>
        [DataMember]
        public TimeSpan MaxFileDuration { get; set; } = TimeSpan.FromHours(1);

        /// <summary>
        /// True to record from <see cref="StartRecordingTime"/> to <see cref="StopRecordingTime"/>.
        /// </summary>
        [DataMember]
        public bool IsRecordingScheduled { get; set; }

        /// <summary>
        /// When a scheduled recording starts.
        /// </summary>
        [DataMember]
        public DateTime StartRecordingTime { get; set; }

        /// <summary>
        /// When a scheduled recording stops.
        /// </summary>
        [DataMember]
        public DateTime StopRecordingTime { get; set; }
    }
}
