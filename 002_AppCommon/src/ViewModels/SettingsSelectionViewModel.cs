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
        }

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
            set => SetField(ref selectedSettings, value & AvailableSettings);
        }

        public void EnableAll()
        {
            SelectedSettings = AvailableSettings;
        }

        public void DisableAll()
        {
            SelectedSettings = SettingsSelection.None;
        }
    }
}
