using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AppCommon.Util;
using Autofac;
using log4net;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The stored user-defined configurations of the kind of unit (transmitter or receiver) that
    /// one Extio3 settings page shows: the list the select and edit dialogs show, with selecting
    /// (loading one into the page) and deleting.
    /// </summary>
    public class AllExportedConfigurationViewModel : ObservableObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AllExportedConfigurationViewModel));

        private readonly Extio3SettingsViewModelBase settingsViewModel;

        public AllExportedConfigurationViewModel(Extio3SettingsViewModelBase settingsViewModel)
        {
            this.settingsViewModel = settingsViewModel;
            Rebuild();
        }

        /// <summary>
        /// The user-defined configurations of this kind of unit, in the order of their files.
        /// </summary>
        public ObservableCollection<ExportedConfigurationViewModel> UserDefinedConfigurations { get; }
            = new ObservableCollection<ExportedConfigurationViewModel>();

        /// <summary>
        /// Whether <see cref="Select"/> also loads the network settings (the select dialog's Network box).
        /// </summary>
        public bool IncludeNetwork { get; set; }

        /// <summary>
        /// Whether <see cref="Select"/> also loads the date and time settings (the select dialog's Time box).
        /// </summary>
        public bool IncludeTime { get; set; }

        /// <summary>
        /// Reads the stored configurations again and lists those of this kind of unit. The
        /// collection is refilled, so its items are new objects afterwards.
        /// </summary>
        public void Rebuild()
        {
            var controller = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>();
            controller.RefreshUserDefined();

            var deviceType = settingsViewModel?.CommonDeviceProperties.DeviceType;
            UserDefinedConfigurations.Clear();
            foreach (var configuration in controller.UserDefined.Where(c => c.SavedCommonSettings != null && c.Type == deviceType))
            {
                UserDefinedConfigurations.Add(new ExportedConfigurationViewModel(configuration, ExportedConfigurationViewModel.UserDefinedGroup, true));
            }
        }

        /// <summary>
        /// Loads every group of <paramref name="configuration"/> into the settings page, the
        /// network and time ones only when included; it reaches the unit with the next apply.
        /// </summary>
        public void Select(ExportedConfigurationViewModel configuration)
        {
            if (configuration?.Configuration == null || settingsViewModel == null)
            {
                return;
            }

            var allSettings = Enum.GetValues(typeof(SettingsSelection)).Cast<SettingsSelection>()
                .Where(group => (IncludeNetwork || group != SettingsSelection.Network) && (IncludeTime || group != SettingsSelection.DateTime))
                .Aggregate(SettingsSelection.None, (all, group) => all | group);
            settingsViewModel.SelectConfiguration(configuration.Configuration, allSettings);
        }

        /// <summary>
        /// Deletes the file of <paramref name="configuration"/> and lists the configurations again.
        /// </summary>
        public void Delete(ExportedConfigurationViewModel configuration)
        {
            var fileName = configuration?.Configuration?.FileName;
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            try
            {
                File.Delete(fileName);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                Log.Error($"Unable to delete the configuration file '{fileName}'.", ex);
            }

            Rebuild();
        }
    }
}
