using System;
using System.Collections.Generic;
using System.Linq;
using Extio3.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The groups of imported settings to apply to a unit; every group that the unit's type has is
    /// selected at first.
    /// </summary>
    public class SettingsSelectionViewModel : ObservableObject
    {
        private const SettingsSelection TransmitterSettings =
            SettingsSelection.Connection | SettingsSelection.Network | SettingsSelection.DateTime |
            SettingsSelection.Other | SettingsSelection.EDID | SettingsSelection.Streaming;

        private const SettingsSelection ReceiverSettings =
            SettingsSelection.Connection | SettingsSelection.Monitors | SettingsSelection.USB | SettingsSelection.Audio |
            SettingsSelection.Network | SettingsSelection.DateTime | SettingsSelection.RS232 | SettingsSelection.Other |
            SettingsSelection.KeyboardShortcuts | SettingsSelection.ManualDiscovery | SettingsSelection.Aggregations |
            SettingsSelection.OSD;

        private SettingsSelection selectedSettings;

        public SettingsSelectionViewModel(DeviceType deviceType)
        {
            AvailableSettings = deviceType == DeviceType.Transmitter ? TransmitterSettings
                              : deviceType == DeviceType.Receiver ? ReceiverSettings
                              : SettingsSelection.None;
            selectedSettings = AvailableSettings;
            Groups = Enum.GetValues(typeof(SettingsSelection)).Cast<SettingsSelection>()
                .Where(setting => setting != SettingsSelection.None && AvailableSettings.HasFlag(setting))
                .Select(setting => new Group(this, setting)).ToList();
        }

        /// <summary>
        /// Gets the groups that the unit's type has, each to be chosen on its own.
        /// </summary>
        public List<Group> Groups { get; }

        /// <summary>
        /// Gets the groups that the unit's type has.
        /// </summary>
        public SettingsSelection AvailableSettings { get; }

        /// <summary>
        /// Gets or sets the groups to apply; groups the unit's type does not have are dropped.
        /// </summary>
        public SettingsSelection SelectedSettings
        {
            get => selectedSettings;
            set
            {
                if (SetField(ref selectedSettings, value & AvailableSettings))
                {
                    Groups.ForEach(group => group.Refresh());
                }
            }
        }

        public void EnableAll()
        {
            SelectedSettings = AvailableSettings;
        }

        public void DisableAll()
        {
            SelectedSettings = SettingsSelection.None;
        }

        /// <summary>
        /// One group of settings, selected when SelectedSettings holds it.
        /// </summary>
        public class Group : ObservableObject
        {
            private readonly SettingsSelectionViewModel owner;

            internal Group(SettingsSelectionViewModel owner, SettingsSelection setting)
            {
                this.owner = owner;
                Setting = setting;
            }

            public SettingsSelection Setting { get; }

            public bool IsSelected
            {
                get => owner.SelectedSettings.HasFlag(Setting);
                set => owner.SelectedSettings = value ? owner.SelectedSettings | Setting : owner.SelectedSettings & ~Setting;
            }

            internal void Refresh() => SignalPropertyChanged(nameof(IsSelected));
        }
    }
}
