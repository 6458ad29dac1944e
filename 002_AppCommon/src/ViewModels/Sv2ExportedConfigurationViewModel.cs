/*
 * Wraps one exported configuration for editing and display. Name and Description are working
 * copies seeded from the wrapped Util.ExportedConfiguration, and every edit recomputes IsChanged
 * by comparing them with the values still stored there. Save copies the working values back into
 * the configuration and passes it to an ExportedConfigurationControllerBase resolved from the
 * Autofac container. The user-defined collection given at construction holds other view models of
 * this type; it is scanned to flag a configuration whose saved settings equal another entry's
 * under a different name. Each new invalid-settings flag set is turned into a localized summary
 * text.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Autofac;

namespace AppCommon.ViewModels
{
    public class Sv2ExportedConfigurationViewModel : ObservableObject
    {
        /// <summary>
        /// Group name constants; an instance's GroupName comes from the constructor and has no
        /// public setter, so it can't be changed afterwards from outside the class.
        /// </summary>
        public const string UserDefinedGroup = "User Defined";
        public const string ReadOnlyGroup = "ReadOnly";
        public const string DefaultGroup = "Default";

        private bool isChanged;
        private bool isExported;
        private bool isCompatible;
        private bool isMatchingCurrentSettings;
        private bool isConfigDuplicate;

        /// <summary>
        /// The wrapped configuration holds the stored Name and Description, which UpdateIsChanged
        /// compares against the working copies kept in the fields below.
        /// </summary>
        private Util.ExportedConfiguration configuration;

        private Sv2ExportedConfigurationInvalidSettings invalidSettings;
        /// <summary>
        /// Entries scanned by UpdateConfigDuplicateStatus; an entry with the same name as this
        /// configuration is ignored there, so it never counts as its own duplicate.
        /// </summary>
        private ObservableCollection<Sv2ExportedConfigurationViewModel> userDefinedConfigs;

        private string name = string.Empty;
        private string description = string.Empty;
        private string groupName = string.Empty;
        private bool canSave = true;
        private string duplicateFileName = string.Empty;

        private string invalidSettingsInfo = string.Empty;

        public Sv2ExportedConfigurationViewModel(Util.ExportedConfiguration exportedConfig, string group, bool canSave, bool isCompatible, bool isMatchingCurrentSettings, Sv2ExportedConfigurationInvalidSettings invalidSettings, ObservableCollection<Sv2ExportedConfigurationViewModel> userDefinedConfigs)
        {
            // The configuration must be stored before Name and Description are assigned, because
            // their setters call UpdateIsChanged, which reads Configuration; since both values
            // come from it, IsChanged ends up false.
            this.configuration = exportedConfig;
            this.Name = this.configuration.Name;
            this.Description = this.configuration.Description;

            this.GroupName = group;
            this.CanSave = canSave;
            this.IsCompatible = isCompatible;
            this.IsMatchingCurrentSettings = isMatchingCurrentSettings;

            this.InvalidSettings = invalidSettings;
            this.UserDefinedConfigs = userDefinedConfigs;
        }

        public string Name
        {
            get { return this.name; }

            set
            {
                // Only a real change raises the notification and recomputes IsChanged, so typing a
                // name back to its stored value clears IsChanged again.
                if (value != this.name)
                {
                    this.name = value;
                    SignalPropertyChanged("Name");
                    this.UpdateIsChanged();
                }
            }
        }

        public bool IsConfigDuplicate
        {
            get { return this.isConfigDuplicate; }

            set
            {
                if (value != this.isConfigDuplicate)
                {
                    this.isConfigDuplicate = value;
                    SignalPropertyChanged("IsConfigDuplicate");
                }
            }
        }

        public string DuplicateFileName
        {
            get { return this.duplicateFileName; }

            set
            {
                if (value != this.duplicateFileName)
                {
                    this.duplicateFileName = value;
                    SignalPropertyChanged("DuplicateFileName");
                }
            }
        }

        public string Description
        {
            get { return this.description; }

            set
            {
                if (value != this.description)
                {
                    this.description = value;
                    SignalPropertyChanged("Description");
                    this.UpdateIsChanged();
                }
            }
        }

        public string GroupName
        {
            get { return this.groupName; }

            private set
            {
                if (value != this.groupName)
                {
                    this.groupName = value;
                    SignalPropertyChanged("GroupName");
                }
            }
        }

        public bool CanSave
        {
            get { return this.canSave; }

            private set
            {
                if (value != this.canSave)
                {
                    this.canSave = value;
                    SignalPropertyChanged("CanSave");
                }
            }
        }

        public bool IsChanged
        {
            get { return this.isChanged; }
            private set
            {
                if (value != this.isChanged)
                {
                    this.isChanged = value;
                    SignalPropertyChanged("IsChanged");
                }
            }
        }

        public bool IsExported
        {
            get { return this.isExported; }

            set
            {
                if (value != this.isExported)
                {
                    this.isExported = value;
                    SignalPropertyChanged("IsExported");
                }
            }
        }

        public bool IsCompatible
        {
            get { return this.isCompatible; }

            private set
            {
                if (value != this.isCompatible)
                {
                    this.isCompatible = value;
                    SignalPropertyChanged("IsCompatible");
                }
            }
        }

        public bool IsMatchingCurrentSettings
        {
            get { return this.isMatchingCurrentSettings; }

            private set
            {
                if (value != this.isMatchingCurrentSettings)
                {
                    this.isMatchingCurrentSettings = value;
                    SignalPropertyChanged("IsMatchingCurrentSettings");
                }
            }
        }

        public Util.ExportedConfiguration Configuration
        {
            get { return this.configuration; }

            set
            {
                if (value != this.configuration)
                {
                    this.configuration = value;
                    SignalPropertyChanged("Configuration");
                    // Name and Description are refreshed from the new configuration, but the
                    // explicit reset below is still needed because a setter skips UpdateIsChanged
                    // when the working value already equals the new one; e.g. working name "A"
                    // edited against stored "B", then a configuration named "A" arrives: Name
                    // doesn't change, so IsChanged would stay true.
                    this.Description = this.configuration.Description;
                    this.Name = this.configuration.Name;
                    this.IsChanged = false;
                }
            }
        }

        public Sv2ExportedConfigurationInvalidSettings InvalidSettings
        {
            get { return this.invalidSettings; }

            set
            {
                if (value != this.invalidSettings)
                {
                    this.invalidSettings = value;
                    SignalPropertyChanged("InvalidSettings");
                    // Keeps the summary text in step with the flags; InvalidSettingsInfo has no
                    // public setter, so this is where it gets its value.
                    this.UpdateInvalidSettingsInfo();
                }
            }
        }

        public string InvalidSettingsInfo
        {
            get { return this.invalidSettingsInfo; }
            private set
            {
                if (value != this.invalidSettingsInfo)
                {
                    this.invalidSettingsInfo = value;
                    SignalPropertyChanged("InvalidSettingsInfo");
                }
            }
        }

        public ObservableCollection<Sv2ExportedConfigurationViewModel> UserDefinedConfigs
        {
            get { return this.userDefinedConfigs; }
            private set
            {
                if (value != this.userDefinedConfigs)
                {
                    this.userDefinedConfigs = value;
                    SignalPropertyChanged("UserDefinedConfigs");
                }
            }
        }

        public void Save()
        {
            // When CanSave is false, Save returns without writing anything and without reporting
            // an error.
            if (!this.CanSave)
            {
                return;
            }

            // The working values are copied into the configuration before it is handed to the
            // controller, so the object being saved carries the edits.
            this.Configuration.Name = this.Name;
            this.Configuration.Description = this.Description;

            var controller = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>();
            controller.Save(this.Configuration);
        }

        public void UpdateConfigDuplicateStatus()
        {
            // Looks for another entry whose SavedSettings and DecoderSavedSettings both compare
            // equal with == to this configuration's but whose name differs; the first such entry
            // in collection order is used.
            var configMatch = this.userDefinedConfigs.FirstOrDefault(m => m.Configuration.SavedSettings == this.configuration.SavedSettings
                                                                          && m.Configuration.DecoderSavedSettings == this.configuration.DecoderSavedSettings
                                                                          && !m.Configuration.Name.Equals(this.configuration.Name));
            // Only a match changes the flags; when nothing matches, IsConfigDuplicate and
            // DuplicateFileName keep their earlier values.
            if (configMatch != null)
            {
                if (!string.IsNullOrWhiteSpace(configMatch.Configuration.Name))
                {
                    // The message is formatted with the matching entry's name; a match whose name
                    // is blank clears IsConfigDuplicate instead and leaves DuplicateFileName
                    // unchanged.
                    this.DuplicateFileName = string.Format(StringProvider.LoadString("ConfigurationDuplicatedNameFormat"), configMatch.Configuration.Name);
                    this.IsConfigDuplicate = true;
                }
                else
                {
                    this.IsConfigDuplicate = false;
                }
            }
        }

        private void UpdateIsChanged()
        {
            // True when either working value differs from the stored one; e.g. stored name "Lab"
            // with Name edited to "Lab2" gives true, and editing it back to "Lab" gives false.
            this.IsChanged = this.Configuration.Name != this.Name || this.Configuration.Description != this.Description;
        }

        private void UpdateInvalidSettingsInfo()
        {
            var sb = new StringBuilder();
            // Builds a header line followed by a comma-separated list of labels, one per flag
            // checked below, in this fixed order; e.g. RS232_NotSupported | Audio_NotSupported
            // yields the header, a line break, then the RS232 label, ", " and the Audio label.
            if (this.InvalidSettings != Sv2ExportedConfigurationInvalidSettings.None)
            {
                sb.AppendLine(StringProvider.LoadString("ExportedConfig_UnsupportedSettings"));
                var elements = new System.Collections.Generic.List<string>();
                if (this.invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.RS232_NotSupported))
                {
                    elements.Add(StringProvider.LoadString("ExportedConfig_RS232"));
                }

                if (this.invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.LocalPreview_NotSupported))
                {
                    elements.Add(StringProvider.LoadString("ExportedConfig_LocalPreview"));
                }

                if (this.invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.PowerRecoveryPolicy_NotSupported))
                {
                    elements.Add(StringProvider.LoadString("ExportedConfig_PowerOptions"));
                }

                if (this.invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.WakeOnLan_NotSupported))
                {
                    elements.Add(StringProvider.LoadString("ExportedConfig_WakeOnLan"));
                }

                if (this.invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.Audio_NotSupported))
                {
                    elements.Add(StringProvider.LoadString("ExportedConfig_Audio"));
                }

                if (this.invalidSettings.HasFlag(Sv2ExportedConfigurationInvalidSettings.AudioSupportModeNotCompatible))
                {
                    elements.Add(StringProvider.LoadString("ExportedConfig_AudioSupportModeNotCompatible"));
                }

                // When none of the checked flags is set, the text is just the header line with
                // nothing after it.
                this.InvalidSettingsInfo = sb.Append(string.Join(", ", elements)).ToString();
            }
            else
            {
                // None clears any summary left from an earlier flag set.
                this.InvalidSettingsInfo = string.Empty;
            }
        }
    }
}
