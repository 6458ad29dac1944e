namespace KVMClient
{
    /// <summary>
    /// Progress of an address range scan: how many of the range's addresses have been scanned.
    /// </summary>
    public class UnitIPProgressInfo
    {
        /// <summary>
        /// Creates a progress report.
        /// </summary>
        /// <param name="currentScannedCount">The number of addresses scanned so far.</param>
        /// <param name="totalScanCount">The number of addresses to scan.</param>
        public UnitIPProgressInfo(int currentScannedCount, int totalScanCount)
        {
            CurrentScannedCount = currentScannedCount;
            TotalScanCount = totalScanCount;
        }

        /// <summary>
        /// Gets the number of addresses scanned so far.
        /// </summary>
        public int CurrentScannedCount { get; }

        /// <summary>
        /// Gets the number of addresses to scan.
        /// </summary>
        public int TotalScanCount { get; }
    }
}
