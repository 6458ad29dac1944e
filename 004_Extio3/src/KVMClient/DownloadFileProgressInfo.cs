namespace KVMClient
{
    /// <summary>
    /// Progress of a file transfer with a Unit: the file being transferred and how much of the
    /// whole transfer is done.
    /// </summary>
    public class DownloadFileProgressInfo
    {
        /// <summary>
        /// Creates a progress report.
        /// </summary>
        /// <param name="remoteFilePath">The path of the file on the Unit.</param>
        /// <param name="localFilePath">The path of the local file.</param>
        /// <param name="transferredBytes">The bytes transferred so far, over all files.</param>
        /// <param name="totalBytes">The bytes to transfer, over all files; 0 when unknown.</param>
        public DownloadFileProgressInfo(string remoteFilePath, string localFilePath, long transferredBytes, long totalBytes)
        {
            RemoteFilePath = remoteFilePath;
            LocalFilePath = localFilePath;
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        /// <summary>Gets the path of the file on the Unit.</summary>
        public string RemoteFilePath { get; }

        /// <summary>Gets the path of the local file.</summary>
        public string LocalFilePath { get; }

        /// <summary>Gets the bytes transferred so far, over all files.</summary>
        public long TransferredBytes { get; }

        /// <summary>Gets the bytes to transfer, over all files; 0 when unknown.</summary>
        public long TotalBytes { get; }

        /// <summary>Gets the part of the whole transfer done, in whole percents from 0 to 100.</summary>
        public long TotalProgressPercentage => TotalBytes > 0 ? System.Math.Min(100L, TransferredBytes * 100L / TotalBytes) : 0L;
    }
}
