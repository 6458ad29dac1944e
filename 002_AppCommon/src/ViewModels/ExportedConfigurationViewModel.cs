/*
 * Wraps an exported configuration for editing, keeping editable copies of its name, description
 * and device type apart from the wrapped object until Save writes name and description back. Each
 * editable setter raises a change notification and recomputes IsChanged by comparing the copies
 * with the wrapped configuration's values. Assigning Configuration reloads the copies and clears
 * IsChanged. Group name and the save permission are set at construction and only read afterwards.
 */
using AppCommon.Util;
using Autofac;
using Extio3.Types;
using DeviceType = Extio3.Types.DeviceType;

namespace AppCommon.ViewModels
{
    public class ExportedConfigurationViewModel : ObservableObject
    {
        public const string UserDefinedGroup = "User Defined";
        public const string ReadOnlyGroup = "ReadOnly";
        public const string DefaultGroup = "Default";

        private bool isChanged;
        private ExportedConfiguration configuration;
        private DeviceType deviceType;
        private string name = string.Empty;
        private string description = string.Empty;
        private string groupName = string.Empty;
        private bool canSave = true;

        public ExportedConfigurationViewModel(ExportedConfiguration exportedConfig, string group, bool canSave)
        {
            // The field is assigned before Name and Description because their setters call
            // UpdateIsChanged, which reads Configuration; a null exportedConfig throws on the next
            // line.
            configuration = exportedConfig;
            deviceType = exportedConfig.Type;
            // Copying from the same configuration makes the comparison equal, so IsChanged stays
            // false after construction.
            Name = configuration.Name;
            Description = configuration.Description;
            GroupName = group;
            CanSave = canSave;
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (value != name)
                {
                    name = value;
                    SignalPropertyChanged("Name");
                    UpdateIsChanged();
                }
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                return deviceType;
            }

            set
            {
                if (value != deviceType)
                {
                    deviceType = value;
                    SignalPropertyChanged("DeviceType");
                    // Device type is not part of the comparison, so changing it alone leaves
                    // IsChanged false.
                    UpdateIsChanged();
                }
            }
        }

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                if (value != description)
                {
                    description = value;
                    SignalPropertyChanged("Description");
                    UpdateIsChanged();
                }
            }
        }

        public string GroupName
        {
            get
            {
                return groupName;
            }

            private set
            {
                if (value != groupName)
                {
                    groupName = value;
                    SignalPropertyChanged("GroupName");
                }
            }
        }

        public bool CanSave
        {
            get
            {
                return canSave;
            }

            private set
            {
                if (value != canSave)
                {
                    canSave = value;
                    SignalPropertyChanged("CanSave");
                }
            }
        }

        public bool IsChanged
        {
            get
            {
                return isChanged;
            }

            private set
            {
                if (value != isChanged)
                {
                    isChanged = value;
                    SignalPropertyChanged("IsChanged");
                }
            }
        }

        public ExportedConfiguration Configuration
        {
            get
            {
                return configuration;
            }

            set
            {
                if (value != configuration)
                {
                    configuration = value;
                    SignalPropertyChanged("Configuration");
                    // Each of these setters may briefly set IsChanged while the copies still
                    // differ from the new configuration; the reset below clears it once all copies
                    // match.
                    Description = configuration.Description;
                    Name = configuration.Name;
                    DeviceType = configuration.Type;
                    IsChanged = false;
                }
            }
        }

        /// <summary>
        /// Writes Name and Description back, then saves the configuration in the library of
        /// user-defined configurations; IsChanged keeps its value until the next edit or
        /// Configuration assignment.
        /// </summary>
        public void Save()
        {
            // With CanSave false the call returns without writing Name or Description back.
            if (!CanSave)
            {
                return;
            }

            Configuration.Name = Name;
            Configuration.Description = Description;
            // The controller is resolved from the container on every call rather than held in a
            // field.
            IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>().Save(Configuration);
        }

        private void UpdateIsChanged()
        {
            // Strings compare by value, so editing Name from "A" to "B" and back to "A" returns
            // IsChanged to false.
            IsChanged = Configuration.Name != Name || Configuration.Description != Description;
        }
    }
}
