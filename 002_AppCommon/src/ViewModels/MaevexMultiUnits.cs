using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AppCommon.Util;
using KVMClient;
using Maevex.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The units of a page that edits several older encoders or decoders at once: one page per unit,
    /// one of them marked as the master. Each multi-unit page derives from its single-unit page and
    /// holds one of these.
    /// </summary>
    public class MaevexMultiUnits<TUnit> where TUnit : MaevexDeviceSettingsViewModel
    {
        private readonly Dictionary<string, UnitSnapshot> snapshots = new Dictionary<string, UnitSnapshot>();

        public ObservableCollection<TUnit> Units { get; } = new ObservableCollection<TUnit>();

        /// <summary>
        /// Opens a page made by <paramref name="createUnit"/> on each of <paramref name="units"/>, marks the
        /// master (<paramref name="uuidMaster"/>, or the first unit when it is not among them) and opens
        /// <paramref name="page"/> on it. Each unit's page is loaded from its unit, so that an apply
        /// keeps what is not copied to it (its name, its address).
        /// </summary>
        public void Open(TUnit page, IEnumerable<UnitSnapshot> units, IMainWindowControl windowControl, string uuidMaster, Func<TUnit> createUnit)
        {
            snapshots.Clear();
            Units.Clear();
            foreach (UnitSnapshot snapshot in units)
            {
                snapshots[snapshot.Uuid] = snapshot;
                TUnit unit = createUnit();
                unit.ActivateViewModel(snapshot, null, false);
                unit.Synchronize();
                Units.Add(unit);
            }

            string master = snapshots.ContainsKey(uuidMaster ?? string.Empty) ? uuidMaster : Units.FirstOrDefault()?.Uuid;
            if (master != null)
            {
                MarkMaster(master);
                page.ActivateViewModel(snapshots[master], windowControl);
            }
        }

        public void Close()
        {
            foreach (TUnit unit in Units)
            {
                unit.DeactivateViewModel();
                unit.Reset();
            }
        }

        public void SynchronizeAll(TUnit page)
        {
            foreach (TUnit unit in Units)
            {
                unit.Synchronize();
            }

            page.Synchronize();
        }

        /// <summary>
        /// Marks the unit <paramref name="uuid"/> as the master and returns its latest snapshot; null,
        /// marking nothing, when the unit is unknown.
        /// </summary>
        public UnitSnapshot MarkMaster(string uuid)
        {
            UnitSnapshot snapshot = UnitAccess.Instance.Monitor.Units.FirstOrDefault(u => u.Uuid == uuid);
            if (snapshot == null && !snapshots.TryGetValue(uuid ?? string.Empty, out snapshot))
            {
                return null;
            }

            foreach (TUnit unit in Units)
            {
                unit.IsMultiUnitMaster = unit.Uuid == uuid;
            }

            return snapshot;
        }

        /// <summary>
        /// Writes the marked sections into each unit's page with <paramref name="copyMarkedSections"/> and
        /// applies it: one task per unit.
        /// </summary>
        public MultiUnitOperationResultEventArgs ApplyAll(Action<TUnit> copyMarkedSections)
        {
            try
            {
                var tasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
                foreach (TUnit unit in Units)
                {
                    copyMarkedSections(unit);
                    tasks.Add(ApplyUnitAsync(unit), new TaskInfo(string.IsNullOrWhiteSpace(unit.FriendlyName) ? unit.Uuid : unit.FriendlyName));
                }

                return new MultiUnitOperationResultEventArgs(tasks);
            }
            catch (Exception ex)
            {
                return new MultiUnitOperationResultEventArgs(ex);
            }
        }

        private static async Task<TaskCompletionInfo> ApplyUnitAsync(TUnit unit)
        {
            ResultCollection results = await unit.ApplyAsync();
            bool success = results.IsCompleteSuccess();
            return new TaskCompletionInfo { IsSuccess = success, Details = success ? StringProvider.LoadString("Success") : StringProvider.GetErrorMessageFromResult(results) };
        }
    }
}
