namespace QUALETRO.Types
{
    /// <summary>
    /// File format of recordings.
    /// </summary>
    public enum RecordingFileFormat
    {
        MP4,
        FMP4,
        TS,
    }
}
