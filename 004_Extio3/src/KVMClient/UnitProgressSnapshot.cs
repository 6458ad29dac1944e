namespace KVMClient
{
    /// <summary>
    /// Encapsulates the product of a non-blocking UnitSnapshot query API call, to easily distinguish
    /// snapshots returned in progress calls (some availability, completion state is inferable from the query API choice).
    /// </summary>
    public class UnitProgressSnapshot
    {
        #region Internal Constructors

        /// <summary>
        /// Pairs a snapshot with its progress type; neither value is checked.
        /// </summary>
        internal UnitProgressSnapshot(
            UnitSnapshot snapshot,
            UnitSnapshotProgressType progressType)
        {
            Snapshot = snapshot;
            ProgressType = progressType;
        }

        #endregion Internal Constructors

        #region Public Properties

        /// <summary>
        /// Gets the complete (or partial) snapshot information of a Unit
        /// </summary>
        public UnitSnapshot Snapshot { get; }

        /// <summary>
        /// Gets a value indicating whether the snapshot model is complete or only partial
        /// </summary>
        public UnitSnapshotProgressType ProgressType { get; }

        #endregion Public Properties
    }
}
