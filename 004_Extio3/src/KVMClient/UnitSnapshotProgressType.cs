namespace KVMClient
{
    /// <summary>
    /// Why a <see cref="UnitSnapshot"/> is being reported.
    /// </summary>
    public enum UnitSnapshotProgressType
    {
        /// <summary>The reason is not known.</summary>
        UnknownProgress = 0,

        /// <summary>The first snapshot handed to a subscriber.</summary>
        InitialSnapshot,

        /// <summary>The latest snapshot held in the cache, not freshly read from the Unit.</summary>
        LatestCached,

        /// <summary>A Unit has been added to the monitored Units.</summary>
        Added,

        /// <summary>A monitored Unit's information has been updated.</summary>
        Updated,

        /// <summary>A monitored Unit's record has been replaced by a new one (e.g. same UUID at a new address).</summary>
        Replaced,

        /// <summary>A Unit has been removed from the monitored Units.</summary>
        Removed,

        /// <summary>The user table of a monitored Unit has been updated.</summary>
        UpdatedUserTable,

        /// <summary>An operation on the Unit is in progress; the snapshot may be partial.</summary>
        Progress,

        /// <summary>The Unit's settings have changed.</summary>
        Changed,

        /// <summary>An operation on the Unit has completed; the snapshot is complete.</summary>
        Completed,

        /// <summary>An operation on the Unit has failed.</summary>
        Failed,

        /// <summary>The Unit no longer answers; the snapshot is its last known state.</summary>
        Lost,

        /// <summary>The snapshot results from settings this client has just applied.</summary>
        Apply
    }
}
