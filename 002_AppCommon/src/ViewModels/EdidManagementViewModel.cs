using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using AppAndDevice;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The EDID management page: the fixed or cached EDID of each input of one or more
    /// transmitters, edited on the selected inputs and applied per transmitter.
    /// </summary>
    public class EdidManagementViewModel : ObservableObject
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private bool isActive;
        private bool isDirty;
        private bool isValid = true;

        /// <summary>
        /// Raised when a transmitter's EDID settings changed elsewhere while the user edits them;
        /// a handler sets AcceptChanges to take the transmitter's settings and drop the edits.
        /// </summary>
        public static event EventHandler<ImportExternalChangesEventArgs> ImportExternalChangesRequested;

        /// <summary>
        /// Gets the transmitters, one column each.
        /// </summary>
        public ObservableCollection<EdidManagementItemViewModel> Items { get; } = new ObservableCollection<EdidManagementItemViewModel>();

        public bool IsActive
        {
            get => isActive;
            private set => SetField(ref isActive, value);
        }

        /// <summary>
        /// Gets whether an input of any transmitter is edited.
        /// </summary>
        public bool IsDirty
        {
            get => isDirty;
            private set => SetField(ref isDirty, value);
        }

        /// <summary>
        /// Gets whether every edited input can be applied.
        /// </summary>
        public bool IsValid
        {
            get => isValid;
            private set => SetField(ref isValid, value);
        }

        /// <summary>
        /// Gets the selected inputs with their transmitter.
        /// </summary>
        public IEnumerable<Tuple<EdidManagementItemViewModel, EdidManagementInputViewModel>> SelectedPortsByUnit =>
            Items.SelectMany(item => item.Inputs.Where(input => input.IsSelected).Select(input => Tuple.Create(item, input))).ToList();

        /// <summary>
        /// Shows the given transmitters and reads their EDID settings.
        /// </summary>
        public void Activate(List<UnitSnapshot> transmitters)
        {
            IsActive = true;
            foreach (var snapshot in transmitters.Where(s => s != null))
            {
                var item = new EdidManagementItemViewModel(snapshot);
                item.UpdateHandler = (s, p) => UnitSnapshotUpdateHandler(item, s);
                Items.Add(item);
                UnitDistributionCenter.Instance.RegisterUpdate(item.Uuid, item.UpdateHandler);
                _ = ReloadAsync(item, false);
            }
        }

        public void Deactivate()
        {
            foreach (var item in Items)
            {
                UnitDistributionCenter.Instance.UnregisterUpdate(item.Uuid, item.UpdateHandler);
            }
            Items.Clear();
            IsActive = false;
            UpdateState();
        }

        /// <summary>
        /// Takes the transmitters' settings as the baseline once an apply is done; edits that were
        /// not applied stay.
        /// </summary>
        public void ProcessPostApply()
        {
            foreach (var item in Items.Where(i => !i.ApplyInProgress))
            {
                _ = ReloadAsync(item, false);
            }
        }

        /// <summary>
        /// Edits the inputs of every transmitter with imported settings, by port index.
        /// </summary>
        public void SetSettings(Dictionary<int, EdidSettings> edidSettingsByDisplayPortIndex)
        {
            if (edidSettingsByDisplayPortIndex == null)
            {
                return;
            }

            foreach (var input in Items.SelectMany(item => item.Inputs))
            {
                if (edidSettingsByDisplayPortIndex.TryGetValue(input.PortIndex, out var settings))
                {
                    input.SetUncommitted(settings);
                }
            }
        }

        /// <summary>
        /// Gets the edited settings of a transmitter by port index, for export.
        /// </summary>
        public Dictionary<int, EdidSettings> GetEdidSettings(string uuid)
        {
            return Items.FirstOrDefault(i => i.Uuid == uuid)?.GetUncommittedSettings(false) ?? new Dictionary<int, EdidSettings>();
        }

        /// <summary>
        /// Sends the edited inputs of one transmitter to it.
        /// </summary>
        public async Task<Result> ApplyInternalAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var item = Items.FirstOrDefault(i => i.Uuid == uuid);
            if (item == null || !item.IsDirty)
            {
                return new Result(ResultValue.Success);
            }

            item.ApplyInProgress = true;
            try
            {
                var dirtyInputs = item.Inputs.Where(i => i.IsDirty).ToList();
                Result result = await UnitAccess.Instance.SV2Controller.SetFixedEdidSettingsAsync(uuid, uri, item.GetUncommittedSettings(true), cancelToken);
                if (result.IsSuccess)
                {
                    dirtyInputs.ForEach(i => i.Commit());
                }
                return result;
            }
            finally
            {
                item.ApplyInProgress = false;
                if (item.ReloadPending)
                {
                    item.ReloadPending = false;
                    _ = ReloadAsync(item, true);
                }
            }
        }

        /// <summary>
        /// Fixes the selected inputs to an EDID read from a file.
        /// </summary>
        public void UpdateSelectedInputsWithImportedEdid(string fileName, byte[] edid)
        {
            foreach (var selected in SelectedPortsByUnit)
            {
                selected.Item2.SetUncommitted(new EdidSettings { IsFixed = true, Information = Describe(edid) }, fileName);
            }
        }

        /// <summary>
        /// Fixes the selected inputs to the empty EDID (no monitor).
        /// </summary>
        public void UpdateSelectedInputsWithEmptyEdid()
        {
            foreach (var selected in SelectedPortsByUnit)
            {
                selected.Item2.SetUncommitted(new EdidSettings { IsFixed = true, Information = new EdidInformation { Edid = EdidInformation.EmptyEDID } });
            }
        }

        /// <summary>
        /// Puts the transmitter's current EDID back on the selected inputs: fixed when only
        /// <paramref name="updateManualFixedEdids"/> is set, cached when only
        /// <paramref name="updateCachedEdids"/> is set, in the transmitter's own mode when both are.
        /// </summary>
        public void UpdateSelectedInputsWithCurrentEdid(bool updateManualFixedEdids, bool updateCachedEdids)
        {
            foreach (var selected in SelectedPortsByUnit)
            {
                var settings = EdidManagementInputViewModel.Normalize(selected.Item2.CommittedEdidSettings);
                if (!(updateManualFixedEdids && updateCachedEdids))
                {
                    settings.IsFixed = updateManualFixedEdids;
                }
                selected.Item2.SetUncommitted(settings);
            }
        }

        public void ClearSelection()
        {
            foreach (var item in Items)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// The manufacturer ID and monitor name of an EDID, and whether its CEA extension announces
        /// basic audio.
        /// </summary>
        private static EdidInformation Describe(byte[] edid)
        {
            var information = new EdidInformation { Edid = edid.ToArray() };
            if (edid.Length < EdidInformation.EdidBlockLength)
            {
                return information;
            }

            int id = (edid[8] << 8) | edid[9];
            information.Manufacturer = new string(new[] { (char)('A' - 1 + ((id >> 10) & 0x1F)), (char)('A' - 1 + ((id >> 5) & 0x1F)), (char)('A' - 1 + (id & 0x1F)) });
            for (int offset = 54; offset <= 108; offset += 18)
            {
                if (edid[offset] == 0 && edid[offset + 1] == 0 && edid[offset + 3] == 0xFC)
                {
                    information.Model = Encoding.ASCII.GetString(edid, offset + 5, 13).Split('\n')[0].Trim();
                }
            }
            for (int block = EdidInformation.EdidBlockLength; block + EdidInformation.EdidBlockLength <= edid.Length; block += EdidInformation.EdidBlockLength)
            {
                information.IsAudioPresent |= edid[block] == 0x02 && (edid[block + 3] & 0x40) != 0;
            }
            return information;
        }

        private void UnitSnapshotUpdateHandler(EdidManagementItemViewModel item, UnitSnapshot snapshot)
        {
            long mark = snapshot?.Context?.General?.EdidSettingsMark ?? 0;
            if (mark <= item.LatestEdidSettingsMark)
            {
                return;
            }

            item.LatestEdidSettingsMark = mark;
            if (item.ApplyInProgress)
            {
                item.ReloadPending = true;
            }
            else
            {
                _ = ReloadAsync(item, true);
            }
        }

        /// <summary>
        /// Reads a transmitter's EDID settings and takes them as the baseline. When
        /// <paramref name="askOnConflict"/> is set and they differ from the baseline of edited
        /// inputs, the user is asked whether to drop the edits.
        /// </summary>
        private async Task ReloadAsync(EdidManagementItemViewModel item, bool askOnConflict)
        {
            Dictionary<int, EdidSettings> deviceSettings;
            try
            {
                deviceSettings = await UnitAccess.Instance.SV2Controller.GetFixedEdidSettingsAsync(item.Uuid, item.Uri);
            }
            catch (Exception e)
            {
                Log.Warn(e);
                return;
            }

            if (deviceSettings == null || !Items.Contains(item))
            {
                return;
            }

            if (!item.IsLoaded || !deviceSettings.Keys.OrderBy(k => k).SequenceEqual(item.Inputs.Select(i => i.PortIndex)))
            {
                item.Inputs.Clear();
                foreach (var pair in deviceSettings.OrderBy(p => p.Key))
                {
                    item.Inputs.Add(new EdidManagementInputViewModel(item, pair.Key, pair.Value, UpdateState));
                }
                item.IsLoaded = true;
            }
            else
            {
                bool acceptChanges = false;
                if (askOnConflict && item.HasConflictingChanges(deviceSettings))
                {
                    var args = new ImportExternalChangesEventArgs(new List<string> { item.FriendlyName });
                    ImportExternalChangesRequested?.Invoke(this, args);
                    acceptChanges = args.AcceptChanges;
                }

                foreach (var input in item.Inputs)
                {
                    input.SetCommitted(deviceSettings[input.PortIndex], acceptChanges || !input.IsDirty);
                }
            }

            UpdateState();
        }

        private void UpdateState()
        {
            IsDirty = Items.Any(i => i.IsDirty);
            IsValid = Items.All(i => i.IsValid);
        }
    }
}
