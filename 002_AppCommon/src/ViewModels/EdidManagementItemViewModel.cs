using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// One transmitter on the EDID management page (a column of the page, with its header) and its
    /// inputs.
    /// </summary>
    public class EdidManagementItemViewModel : ObservableObject
    {
        private bool isSelected;
        private bool isLoaded;

        /// <summary>
        /// Initializes the item from the transmitter's snapshot; the inputs are added when its EDID
        /// settings are read.
        /// </summary>
        /// <param name="snapshot">The transmitter's snapshot.</param>
        public EdidManagementItemViewModel(UnitSnapshot snapshot)
        {
            Uuid = snapshot.Uuid;
            Uri = snapshot.UnitUri;
            FriendlyName = snapshot.Context?.CommonSettings?.FriendlyName ?? snapshot.LastKnownFriendlyName ?? snapshot.Uuid;
            LatestEdidSettingsMark = snapshot.Context?.General?.EdidSettingsMark ?? 0;
        }

        /// <summary>
        /// Gets the transmitter's UUID.
        /// </summary>
        public string Uuid { get; }

        /// <summary>
        /// Gets the transmitter's address.
        /// </summary>
        public UnitUri Uri { get; }

        /// <summary>
        /// Gets the transmitter's name shown in the header.
        /// </summary>
        public string FriendlyName { get; }

        /// <summary>
        /// Gets the inputs, ordered by port index.
        /// </summary>
        public ObservableCollection<EdidManagementInputViewModel> Inputs { get; } = new ObservableCollection<EdidManagementInputViewModel>();

        /// <summary>
        /// Gets or sets whether the whole column is selected; setting it selects or unselects every
        /// input of the transmitter.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                foreach (var input in Inputs)
                {
                    input.IsSelected = value;
                }
                SignalPropertyChanged();
            }
        }

        /// <summary>
        /// Gets whether the transmitter's EDID settings have been read.
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
            internal set { SetField(ref isLoaded, value); }
        }

        /// <summary>
        /// Gets whether any input is edited.
        /// </summary>
        public bool IsDirty => Inputs.Any(input => input.IsDirty);

        /// <summary>
        /// Gets whether every input can be applied.
        /// </summary>
        public bool IsValid => Inputs.All(input => input.IsValid);

        /// <summary>
        /// The EDID settings mark of the transmitter last handled; a higher mark in a snapshot means
        /// the settings changed on the transmitter.
        /// </summary>
        internal long LatestEdidSettingsMark { get; set; }

        /// <summary>
        /// Set while this application applies EDID settings to the transmitter.
        /// </summary>
        internal bool ApplyInProgress { get; set; }

        /// <summary>
        /// Set when the transmitter's settings changed during an apply, so they are read again once
        /// the apply is done.
        /// </summary>
        internal bool ReloadPending { get; set; }

        /// <summary>
        /// The handler registered with the distribution center for this transmitter.
        /// </summary>
        internal UpdateDel UpdateHandler { get; set; }

        /// <summary>
        /// Returns copies of the edited settings by port index; only those of edited inputs when
        /// <paramref name="dirtyOnly"/> is set.
        /// </summary>
        public Dictionary<int, EdidSettings> GetUncommittedSettings(bool dirtyOnly)
        {
            return Inputs.Where(input => !dirtyOnly || input.IsDirty)
                         .ToDictionary(input => input.PortIndex, input => EdidManagementInputViewModel.Normalize(input.UncommittedEdidSettings));
        }

        /// <summary>
        /// Returns whether any edited input's baseline differs from the transmitter's
        /// <paramref name="deviceSettings"/>, i.e. whether the transmitter was changed elsewhere
        /// while the user edits it.
        /// </summary>
        internal bool HasConflictingChanges(Dictionary<int, EdidSettings> deviceSettings)
        {
            foreach (var input in Inputs.Where(i => i.IsDirty))
            {
                if (!deviceSettings.TryGetValue(input.PortIndex, out var deviceSetting) ||
                    !EdidManagementInputViewModel.AreEquivalent(input.CommittedEdidSettings, EdidManagementInputViewModel.Normalize(deviceSetting)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
