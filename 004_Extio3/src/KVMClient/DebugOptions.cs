namespace KVMClient
{
    /// <summary>
    /// Debugging options given on the command line: recording of the Units' discovery and state
    /// reports to a file, their playback from such a file instead of the network, and bypassing
    /// the system proxy.
    /// </summary>
    public class DebugOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Units reported by the monitor are recorded
        /// to <see cref="RecordingLocation"/>.
        /// </summary>
        public bool IsRecordingActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Units are played back from
        /// <see cref="RecordingLocation"/> instead of being discovered on the network.
        /// </summary>
        public bool IsPlaybackActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a recording is appended to an existing file
        /// rather than replacing it.
        /// </summary>
        public bool IsRecordingAppended { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a playback reports the recorded Units at once
        /// rather than at their recorded pace.
        /// </summary>
        public bool IsPlaybackFastForwarded { get; set; }

        /// <summary>
        /// Gets or sets the path of the recording file; empty for the default
        /// (<see cref="DefaultRecordingFileName"/> in the working directory).
        /// </summary>
        public string RecordingLocation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether requests to Units bypass the system proxy.
        /// </summary>
        public bool IgnoreProxy { get; set; }

        /// <summary>
        /// The recording file used when <see cref="RecordingLocation"/> is empty.
        /// </summary>
        public const string DefaultRecordingFileName = "UnitsRecording.jsonl";
    }
}
