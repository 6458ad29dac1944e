/*
 * Builds the import list for saved configurations and saves the chosen entries.
 * FillListFromSelectedFiles loads configurations through the controller resolved from the IoC
 * container and judges each one against the encoder or decoder view model given to the
 * constructor. It renames names already taken by user-defined configurations or earlier imports,
 * validates each configuration and turns its invalid-setting flags into a localized summary, then
 * wraps the result in an item view model. SaveImportedConfigurations clears each chosen
 * configuration's file name and saves it through the same controller.
 */
using AppCommon.Util;
using QUALETRO.Types;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Result = Extio3.Types.Result;

namespace AppCommon.ViewModels
{
	/// <summary>
	/// A row for one loaded configuration; every value is set by the constructor, and the private
	/// setters notify only on change.
	/// </summary>
	public class Sv2ConfigurationImportItemViewModel: ObservableObject
	{
		#region Constructors

		public Sv2ConfigurationImportItemViewModel( ExportedConfiguration exportedConfiguration, bool isConfigCompatible, string settingsInfo, Sv2ExportedConfigurationInvalidSettings invalidSettings )
		{
			this.ExportedConfiguration = exportedConfiguration;
			this.IsCompatible = isConfigCompatible;
			this.SettingsSupportInformation = settingsInfo;
			this.InvalidSettings = invalidSettings;
		}

		#endregion

		#region Public Properties

		public ExportedConfiguration ExportedConfiguration
		{
			get
			{
				return exportedConfiguration;
			}
			private set
			{
				if( value != exportedConfiguration )
				{
					exportedConfiguration = value;
					this.SignalPropertyChanged( "ExportedConfiguration" );
				}
			}
		}

		public bool IsCompatible
		{
			get
			{
				return isCompatible;
			}
			private set
			{
				if( value != isCompatible )
				{
					isCompatible = value;
					this.SignalPropertyChanged( "IsCompatible" );
				}
			}
		}

		public string SettingsSupportInformation
		{
			get
			{
				return settingsSupportInformation;
			}
			private set
			{
				if( value != settingsSupportInformation )
				{
					settingsSupportInformation = value;
					this.SignalPropertyChanged( "SettingsSupportInformation" );
				}
			}
		}

		public Sv2ExportedConfigurationInvalidSettings InvalidSettings
		{
			get
			{
				return invalidSettings;
			}
			private set
			{
				if (value != invalidSettings)
				{
					invalidSettings = value;
					this.SignalPropertyChanged("InvalidSettings");
				}
			}
		}

		#endregion

		#region Private Data

		private ExportedConfiguration exportedConfiguration;
		private bool isCompatible;
		private Sv2ExportedConfigurationInvalidSettings invalidSettings;
		private string settingsSupportInformation = string.Empty;

		#endregion
	}

	public class Sv2ConfigurationImportViewModel: ObservableObject
	{
		#region Constructors

		/// <summary>
		/// Each constructor sets only one of the two settings view models; the other stays null,
		/// and that choice decides which checks FillListFromSelectedFiles runs.
		/// </summary>
		public Sv2ConfigurationImportViewModel( Sv2EncoderSettingsViewModel viewModel )
		{
			this.EncoderSettingsViewModel = viewModel;
		}

		public Sv2ConfigurationImportViewModel( Sv2DecoderSettingsViewModel viewModel )
		{
			this.DecoderSettingsViewModel = viewModel;
		}

		#endregion

		#region Public Properties

		public ImportFilesResult Result { get; set; }

		public Sv2EncoderSettingsViewModel EncoderSettingsViewModel
		{
			get;
			private set;
		}

		public Sv2DecoderSettingsViewModel DecoderSettingsViewModel
		{
			get;
			private set;
		}

		/// <summary>
		/// Overwritten for each loaded configuration, so after a fill it holds the flags of the
		/// last one.
		/// </summary>
		public Sv2ExportedConfigurationInvalidSettings InvalidSettings
		{
			get;
			private set;
		}

		/// <summary>
		/// Items are only added in this class, so repeated fills append to the list.
		/// </summary>
		public ObservableCollection<Sv2ConfigurationImportItemViewModel> ImportList
		{
			get;
			private set;
		} = new ObservableCollection<Sv2ConfigurationImportItemViewModel>();

		#endregion

		#region Public Methods

		public ImportFilesResult FillListFromSelectedFiles( IEnumerable<string> filesPath )
		{
			ExportedConfigurationControllerBase exportedConfigurationController = Autofac.ResolutionExtensions.Resolve<ExportedConfigurationControllerBase>(IoCContainer.Container);
			List<ExportedConfiguration> exportedConfigurations = exportedConfigurationController.LoadFromSelectedFiles(filesPath);
			List<ExportedConfiguration> userDefinedConfigs = exportedConfigurationController.UserDefined;
		
			// A null load result gives Failure. An empty list still gives Successful, with nothing
			// added.
			if( exportedConfigurations != null )
			{
				// Seeds the taken names with all user-defined configurations, so an import is
				// renamed rather than clashing with one of them.
				IList<string> importedFileNames = new List<string>( userDefinedConfigs.Select( m => m.Name ) ); //<! Add all User Defined names;

				foreach( var config in exportedConfigurations )
				{
					bool isConfigCompatible = false;

					if( this.EncoderSettingsViewModel != null && config.SavedSettings != null )
					{
						// Encoder compatibility means the saved pipeline holds as many
						// VideoCapture modules as the current pipeline has captures.
						var captureCount = config.SavedSettings.Pipeline.Modules.Where( m => m is VideoCapture ).Count();
						// compare the number of captures
						isConfigCompatible = (this.EncoderSettingsViewModel.Pipeline.Captures.Count == captureCount);
					}

					// A configuration with decoder settings is compatible with any decoder view
					// model; this check runs after the encoder check and can overwrite its result.
					if (this.DecoderSettingsViewModel != null && config.DecoderSavedSettings != null) 
					{
						isConfigCompatible = true;
					}

					// Names already in use are renamed; every item is then validated.
					if( importedFileNames.Contains( config.Name ) )
					{
						// Numbering starts at 2: a clash on Config tries Config(2), then
						// Config(3), and so on until a free name is found.
						var i = 1;
						string newConfigName;
						do
						{
							newConfigName = $"{ config.Name}({ ++i })";
						} while( importedFileNames.Contains( newConfigName ) );

						config.Name = newConfigName;
					}
					// Every final name is recorded, so duplicates within the same batch are
					// renamed too.
					importedFileNames.Add( config.Name );

					var invalidSettings = Sv2ExportedConfigurationInvalidSettings.None;

					// Validation follows the same encoder-or-decoder choice as the compatibility
					// check; with neither, the flags stay None.
					if( EncoderSettingsViewModel != null && config.SavedSettings != null )
					{
						invalidSettings = EncoderSettingsViewModel.ValidateConfiguration(config);
					}
					else if (DecoderSettingsViewModel != null && config.DecoderSavedSettings != null) {
						invalidSettings = DecoderSettingsViewModel.ValidateConfiguration(config);
					}

					var sb = new StringBuilder();
					var unsupportedSettings = new List<string>();

					// The header line is added only when some flag is set; the two audio flags
					// share a single entry.
					if( invalidSettings != Sv2ExportedConfigurationInvalidSettings.None )
					{
						sb.AppendLine( StringProvider.LoadString( "ExportedConfig_UnsupportedSettings" ) );

						if( invalidSettings.HasFlag( Sv2ExportedConfigurationInvalidSettings.RS232_NotSupported ) )
						{
							unsupportedSettings.Add( StringProvider.LoadString( "ExportedConfig_RS232" ) );
						}
						if( invalidSettings.HasFlag( Sv2ExportedConfigurationInvalidSettings.LocalPreview_NotSupported ) )
						{
							unsupportedSettings.Add( StringProvider.LoadString( "ExportedConfig_LocalPreview" ) );
						}
						if( invalidSettings.HasFlag( Sv2ExportedConfigurationInvalidSettings.PowerRecoveryPolicy_NotSupported ) )
						{
							unsupportedSettings.Add( StringProvider.LoadString( "ExportedConfig_PowerOptions" ) );
						}
						if( invalidSettings.HasFlag( Sv2ExportedConfigurationInvalidSettings.WakeOnLan_NotSupported ) )
						{
							unsupportedSettings.Add( StringProvider.LoadString( "ExportedConfig_WakeOnLan" ) );
						}
						if( invalidSettings.HasFlag( Sv2ExportedConfigurationInvalidSettings.Audio_DisabledOnDevice )
							|| invalidSettings.HasFlag( Sv2ExportedConfigurationInvalidSettings.Audio_NotSupported ) )
						{
							unsupportedSettings.Add( StringProvider.LoadString( "ExportedConfig_Audio" ) );
						}
					}

					// Gives the header followed by a comma-separated list, or an empty string when
					// every setting is supported.
					string invalidSettingsText = sb.Append( string.Join( ", ", unsupportedSettings ) ).ToString();
					// Kept on the view model.
					this.InvalidSettings = invalidSettings;

					this.ImportList.Add( new Sv2ConfigurationImportItemViewModel( config, isConfigCompatible, invalidSettingsText, this.InvalidSettings ) );
				}

				return ImportFilesResult.Successful;
			}
			return ImportFilesResult.Failure;
		}

		public void SaveImportedConfigurations( List<Sv2ConfigurationImportItemViewModel> configurationList )
		{
			var exportedConfigurationController = Autofac.ResolutionExtensions.Resolve<ExportedConfigurationControllerBase>(IoCContainer.Container);

			// Saves each chosen item in list order, each with an empty FileName.
			foreach( var config in configurationList )
			{
				var exportedConfiguration = config.ExportedConfiguration;

				exportedConfiguration.FileName = string.Empty;

				exportedConfigurationController.Save( exportedConfiguration );
			}
		}
		#endregion
	}
}
