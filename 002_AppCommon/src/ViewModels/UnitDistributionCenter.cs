/*
 * Acts as one shared hub between the unit monitor and the view models: it keeps a dictionary of
 * the latest snapshot per unit UUID and routes monitor progress reports to listeners. Add and
 * remove reports update the dictionary and are forwarded to at most one external listener.
 * Update-type reports replace known snapshots and call the delegates registered for that UUID,
 * while user-table reports call a separate set of delegates. StartDiscovery seeds the dictionary
 * from the monitor's current units and only then registers for changes; StopDiscovery unregisters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KVMClient;

namespace AppCommon.ViewModels
{
    public class UnitDistributionCenter
    {
        private static UnitDistributionCenter instance;

        /// <summary>
        /// Progress&lt;T&gt; captures the synchronization context current when the singleton is
        /// first created and posts each report there, or to the thread pool when there is none, so
        /// the switch below runs on that context.
        /// </summary>
        private readonly Progress<UnitProgressSnapshot> progress;
        private IProgress<UnitProgressSnapshot> externalSnapshotProgress;
        /// <summary>
        /// Each value is a multicast delegate combining every handler registered for the UUID.
        /// </summary>
        private readonly Dictionary<string, UpdateDel> updateDelegates = new Dictionary<string, UpdateDel>(50);
        private readonly Dictionary<string, UnitSnapshot> unitSnapshots = new Dictionary<string, UnitSnapshot>(50);
        private readonly Dictionary<string, UpdateDel> updateUsersDelegates = new Dictionary<string, UpdateDel>(50);

        private UnitDistributionCenter()
        {
            // Any progress type not listed in the switch is ignored.
            progress = new Progress<UnitProgressSnapshot>(progressInfo =>
            {
                switch (progressInfo.ProgressType)
                {
                    case UnitSnapshotProgressType.Added:
                        AddDevice(progressInfo);
                        break;
                    case UnitSnapshotProgressType.Updated:
                    case UnitSnapshotProgressType.Changed:
                    case UnitSnapshotProgressType.Replaced:
                        UpdateDevice(progressInfo);
                        break;
                    case UnitSnapshotProgressType.Removed:
                        RemoveDevice(progressInfo);
                        break;
                    case UnitSnapshotProgressType.UpdatedUserTable:
                        UpdateDeviceUserTable(progressInfo);
                        break;
                }
            });
        }

        public static UnitDistributionCenter Instance
        {
            get
            {
                if (instance == null)
                {
                    var newInstance = new UnitDistributionCenter();
                    // If two threads create an instance at once, only the first to swap in wins
                    // and both callers return it; the other new object is discarded.
                    Interlocked.CompareExchange(ref instance, newInstance, null);
                }

                return instance;
            }
        }

        public UnitSnapshot[] Units => unitSnapshots.Values.ToArray();

        public void StartDiscovery()
        {
            var unitMonitor = UnitAccess.Instance.Monitor;
            foreach (UnitSnapshot snapshot in unitMonitor.Units)
            {
                // Snapshots already present keep their stored value rather than being overwritten
                // by the monitor's copy.
                if (!unitSnapshots.ContainsKey(snapshot.Uuid))
                {
                    unitSnapshots.Add(snapshot.Uuid, snapshot);
                }
            }

            unitMonitor.RegisterProgress(progress);
        }

        public void StopDiscovery()
        {
            UnitAccess.Instance.Monitor.UnregisterProgress(progress);
        }

        public bool RegisterUniqueAddRemove(IProgress<UnitProgressSnapshot> progress)
        {
            // Succeeds only when no external listener is set; a second registration returns false
            // and leaves the first in place.
            return Interlocked.CompareExchange(ref externalSnapshotProgress, progress, null) == null;
        }

        public bool UnregisterUniqueAddRemove(IProgress<UnitProgressSnapshot> progress)
        {
            // Clears the slot only if it still holds this same listener; passing any other
            // instance returns false and changes nothing.
            return Interlocked.CompareExchange(ref externalSnapshotProgress, null, progress) == progress;
        }

        public void RegisterUpdate(string uuid, UpdateDel updateDel)
        {
            if (!updateDelegates.ContainsKey(uuid))
            {
                updateDelegates.Add(uuid, updateDel);
            }
            else
            {
                UpdateDel existingDelegate = updateDelegates[uuid];
                // Delegate combination appends the new handler, so registering the same handler
                // twice makes it run twice per update.
                existingDelegate += updateDel;
                updateDelegates[uuid] = existingDelegate;
            }
        }

        public void UnregisterUpdate(string uuid, UpdateDel updateDel)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                return;
            }

            if (updateDelegates.TryGetValue(uuid, out var existingDelegate))
            {
                // Subtraction removes the last matching occurrence; when it was the only handler
                // the result is null and the UUID entry is dropped.
                existingDelegate -= updateDel;

                if (existingDelegate == null)
                {
                    updateDelegates.Remove(uuid);
                }
                else
                {
                    updateDelegates[uuid] = existingDelegate;
                }
            }
        }

        public void RegisterUsersUpdate(string uuid, UpdateDel updateUsersDel)
        {
            if (!updateUsersDelegates.ContainsKey(uuid))
            {
                updateUsersDelegates.Add(uuid, updateUsersDel);
            }
            else
            {
                UpdateDel existingDelegate = updateUsersDelegates[uuid];
                existingDelegate += updateUsersDel;
                updateUsersDelegates[uuid] = existingDelegate;
            }
        }

        public void UnregisterUsersUpdate(string uuid, UpdateDel updateUsersDel)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                return;
            }

            if (updateUsersDelegates.TryGetValue(uuid, out var existingDelegate))
            {
                existingDelegate -= updateUsersDel;

                if (existingDelegate == null)
                {
                    updateUsersDelegates.Remove(uuid);
                }
                else
                {
                    updateUsersDelegates[uuid] = existingDelegate;
                }
            }
        }

        /// <summary>
        /// Returns null for a blank UUID or one not in the dictionary.
        /// </summary>
        public UnitSnapshot GetUnit(string uuid)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                return null;
            }

            unitSnapshots.TryGetValue(uuid, out var snapshot);
            return snapshot;
        }

        private void AddDevice(UnitProgressSnapshot progressInfo)
        {
            if (progressInfo.Snapshot != null && 
                !unitSnapshots.ContainsKey(progressInfo.Snapshot.Uuid))
            {
                unitSnapshots.Add(progressInfo.Snapshot.Uuid, progressInfo.Snapshot);
            }

            // The external listener is told about every add report, including ones whose UUID was
            // already known or whose snapshot is null.
            externalSnapshotProgress?.Report(progressInfo);
        }

        private void RemoveDevice(UnitProgressSnapshot progressInfo)
        {
            if (progressInfo.Snapshot != null && 
                unitSnapshots.ContainsKey(progressInfo.Snapshot.Uuid))
            {
                unitSnapshots.Remove(progressInfo.Snapshot.Uuid);
            }

            externalSnapshotProgress?.Report(progressInfo);
        }

        private void UpdateDevice(UnitProgressSnapshot progressInfo)
        {
            if (progressInfo.Snapshot != null)
            {
                // Unknown UUIDs are not added here, since only Added reports insert entries.
                // Delegates registered for an unknown UUID are still called.
                if (unitSnapshots.ContainsKey(progressInfo.Snapshot.Uuid))
                {
                    unitSnapshots[progressInfo.Snapshot.Uuid] = progressInfo.Snapshot;
                }

                if (updateDelegates.TryGetValue(progressInfo.Snapshot.Uuid, out UpdateDel updateDel))
                {
                    // Update reports are not forwarded to the external add/remove listener.
                    updateDel(progressInfo.Snapshot, progressInfo.ProgressType);
                }
            }
        }

        private void UpdateDeviceUserTable(UnitProgressSnapshot progressInfo)
        {
            if (progressInfo.Snapshot != null)
            {
                if (unitSnapshots.ContainsKey(progressInfo.Snapshot.Uuid))
                {
                    unitSnapshots[progressInfo.Snapshot.Uuid] = progressInfo.Snapshot;
                }

                // User-table reports go only to the users delegates, never to the general update
                // delegates.
                if (updateUsersDelegates.TryGetValue(progressInfo.Snapshot.Uuid, out UpdateDel updateUsersDel))
                {
                    updateUsersDel(progressInfo.Snapshot, progressInfo.ProgressType);
                }
            }
        }
    }
}
