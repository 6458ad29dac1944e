using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AppCommon.Util;
using Autofac;
using log4net;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The stored user-defined configurations that fit one encoder or decoder settings page: the
    /// list the select, edit and export dialogs show, with selecting (loading one into the page),
    /// deleting and exporting. Built for either an encoder or a decoder view model; the other
    /// stays null and decides which configurations are listed.
    /// </summary>
    public class Sv2AllExportedConfigurationViewModel : ObservableObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Sv2AllExportedConfigurationViewModel));

        public Sv2AllExportedConfigurationViewModel(Sv2EncoderSettingsViewModel viewModel)
        {
            EncoderSettingsViewModel = viewModel;
            Rebuild();
        }

        public Sv2AllExportedConfigurationViewModel(Sv2DecoderSettingsViewModel viewModel)
        {
            DecoderSettingsViewModel = viewModel;
            Rebuild();
        }

        public Sv2EncoderSettingsViewModel EncoderSettingsViewModel { get; private set; }

        public Sv2DecoderSettingsViewModel DecoderSettingsViewModel { get; private set; }

        /// <summary>
        /// The user-defined configurations of this kind of unit, in the order of their files.
        /// </summary>
        public ObservableCollection<Sv2ExportedConfigurationViewModel> UserDefinedConfigurations { get; }
            = new ObservableCollection<Sv2ExportedConfigurationViewModel>();

        /// <summary>
        /// The file that <see cref="ExportConfigurations"/> writes to.
        /// </summary>
        public string TargetPath { get; set; }

        /// <summary>
        /// Reads the stored configurations again and lists those of this kind of unit. The
        /// collection is refilled, so its items are new objects afterwards.
        /// </summary>
        public void Rebuild()
        {
            var controller = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>();
            controller.RefreshUserDefined();

            UserDefinedConfigurations.Clear();
            foreach (var configuration in controller.UserDefined.Where(IsOfThisKind))
            {
                var invalidSettings = Validate(configuration);
                UserDefinedConfigurations.Add(new Sv2ExportedConfigurationViewModel(
                    configuration,
                    Sv2ExportedConfigurationViewModel.UserDefinedGroup,
                    true,
                    IsCompatible(configuration),
                    false,
                    invalidSettings,
                    UserDefinedConfigurations));
            }

            foreach (var item in UserDefinedConfigurations)
            {
                item.UpdateConfigDuplicateStatus();
            }
        }

        /// <summary>
        /// Loads <paramref name="configuration"/> into the settings page; it reaches the unit with
        /// the next apply. A decoder takes every group of the configuration.
        /// </summary>
        public void Select(Sv2ExportedConfigurationViewModel configuration)
        {
            if (configuration?.Configuration == null)
            {
                return;
            }

            if (EncoderSettingsViewModel != null)
            {
                EncoderSettingsViewModel.SelectConfiguration(configuration.Configuration);
            }
            else if (DecoderSettingsViewModel != null)
            {
                var selected = configuration.Configuration;
                if (configuration.InvalidSettings != Sv2ExportedConfigurationInvalidSettings.None)
                {
                    // The stored file stays as it is; only the loaded copy loses what this unit
                    // cannot take.
                    selected = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>().Load(selected.FileName);
                    if (!DecoderSettingsViewModel.AdjustConfiguration(selected, configuration.InvalidSettings))
                    {
                        return;
                    }
                }

                DecoderSettingsViewModel.SelectConfiguration(selected, true, true, true, true, true);
            }
        }

        /// <summary>
        /// Deletes the file of <paramref name="configuration"/> and lists the configurations again.
        /// </summary>
        public void Delete(Sv2ExportedConfigurationViewModel configuration)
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

        /// <summary>
        /// Writes <paramref name="configuration"/> to <see cref="TargetPath"/>. Its file name is
        /// cleared while it is written, as the import does, so that the controller writes to the
        /// target and not over the library file.
        /// </summary>
        /// <returns>True when the file was written.</returns>
        public bool ExportConfigurations(Sv2ExportedConfigurationViewModel configuration)
        {
            if (configuration?.Configuration == null || string.IsNullOrEmpty(TargetPath))
            {
                return false;
            }

            var controller = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>();
            var libraryFileName = configuration.Configuration.FileName;
            configuration.Configuration.FileName = string.Empty;
            try
            {
                return !string.IsNullOrEmpty(controller.Save(configuration.Configuration, TargetPath));
            }
            finally
            {
                configuration.Configuration.FileName = libraryFileName;
            }
        }

        private bool IsOfThisKind(ExportedConfiguration configuration)
        {
            return EncoderSettingsViewModel != null ? configuration.SavedSettings != null
                                                    : configuration.DecoderSavedSettings != null;
        }

        /// <summary>
        /// An encoder configuration fits when it has as many video captures as the unit; a decoder
        /// configuration always fits.
        /// </summary>
        private bool IsCompatible(ExportedConfiguration configuration)
        {
            if (EncoderSettingsViewModel != null)
            {
                var captureCount = configuration.SavedSettings.Pipeline?.Modules.Count(m => m is VideoCapture) ?? 0;
                return EncoderSettingsViewModel.Pipeline?.Captures.Count == captureCount;
            }

            return true;
        }

        private Sv2ExportedConfigurationInvalidSettings Validate(ExportedConfiguration configuration)
        {
            if (EncoderSettingsViewModel != null)
            {
                return EncoderSettingsViewModel.ValidateConfiguration(configuration);
            }

            return DecoderSettingsViewModel?.ValidateConfiguration(configuration) ?? Sv2ExportedConfigurationInvalidSettings.None;
        }
    }
}
