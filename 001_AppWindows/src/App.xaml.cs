using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using AppAndDevice;
using AppCommon;
using AppCommon.Util;
using AppCommon.ViewModels;
using AppWindows.Helpers;
using DevExpress.Xpf.Core;
using Autofac;

namespace AppWindows
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public App()
		{
			// Log process memory: USE THIS FORMAT, which can be imported in Excel as CSV
			Log.DebugRaw("[Memory]|Elapsed (seconds)|Managed|Total");
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			// This only logs; the exception is not marked observed.
			TaskScheduler.UnobservedTaskException += (sender, e) =>
			{
				if (!e.Observed)
				{
					Log.Error(e.Exception);
				}
			};
		}

		private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();

		private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
		private Timer forceGarbageCollectionTimer;
		private ClientSettings currentClientSettings;
        private MainWindow mainWindow;
        private long lastChangesCounter;
        private DispatcherTimer clientSettingsTimer;

        protected override async void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			ApplicationThemeHelper.ApplicationThemeName = "Seven";

			// Load the custom OEM resources before the window is loaded
			LoadOEMResources();

            // FindOemResource depends on LoadOEMResources having merged OEM.xaml into the
            // application resources first.
            var application = Current;
            T FindOemResource<T>(string resourceKey) where T : class
            {
                try
                {
                    // Returns null when the key is missing or the resource is not a T, so each
                    // caller falls back to its own default.
                    return application.TryFindResource(resourceKey) as T;
                }
                catch (NullReferenceException)
                {
                    return null;
                }
            }

            StringProvider.ManufacturerName = FindOemResource<string>("OEM.ManufacturerName");
            StringProvider.ManufacturerDivisionName = FindOemResource<string>("OEM.ManufacturerDivisionName");
            StringProvider.ProductFamilyName = FindOemResource<string>("OEM.ProductFamilyName");
            StringProvider.ProductFamilyNameIndefiniteArticle = FindOemResource<string>("OEM.ProductFamilyNameIndefiniteArticle");
            StringProvider.SoftwareName = FindOemResource<string>("OEM.ApplicationName");
            StringProvider.SoftwareNameIndefiniteArticle = FindOemResource<string>("OEM.ApplicationNameIndefiniteArticle");
            StringProvider.Extio3 = FindOemResource<string>("OEM.Extio3");
            StringProvider.Transmitter = FindOemResource<string>("OEM.Extio3.Transmitter");
            StringProvider.Receiver = FindOemResource<string>("OEM.Extio3.Receiver");
            StringProvider.TransmitterName = FindOemResource<string>("OEM.TransmitterName");
            StringProvider.ReceiverName = FindOemResource<string>("OEM.ReceiverName");
            StringProvider.TxNickname = FindOemResource<string>("OEM.TxNickname");
            StringProvider.RxNickname = FindOemResource<string>("OEM.RxNickname");
            // An empty default lets the title version below be the plain file version.
            StringProvider.OemVersionSuffix = FindOemResource<string>("OEM.VersionSuffix") ?? string.Empty;

            // Override is always called, with the built-in URNs when OEM.xaml does not supply
            // them.
            var extio3TxUrn = FindOemResource<string>("OEM.Extio3Tx.URN") ?? KVMClient.UnitURN.Extio3Tx;
            var extio3RxUrn = FindOemResource<string>("OEM.Extio3Rx.URN") ?? KVMClient.UnitURN.Extio3Rx;
            KVMClient.UnitURN.Override(extio3TxUrn, extio3RxUrn);

            FileLocations.EnsureDataFilePathsExist();

            // Settings must be loaded before the certificate option and discovery below read them.
            currentClientSettings = Load();

			AppInit.Initialize();
			// To support egress-only, HTTPS is forced inside the tool.
			KVMClient.UnitAccess.Instance.AlternateCertificateValidationString = FindOemResource<string>("OEM.ProvidedSelfSignedCertificateValidation") ?? string.Empty;
			// Client setting option overrides inside the tool
			KVMClient.UnitAccess.Instance.RefuseSelfSignedCertificates = currentClientSettings.RefuseSelfSignedCertificates;
			// Enable garbage collection by timer to stay within max working set when application is in idle.
			forceGarbageCollectionTimer = new Timer(60000);
			forceGarbageCollectionTimer.Elapsed += ForceGarbageCollectionTimer_Elapsed;
			forceGarbageCollectionTimer.Start();
			try
			{
				AppInit.SetOptionsFromCommandLineArgs(e.Args);
			}
			catch (ArgumentException ex)
			{
				// A refused command line ends the program, with the refusal shown.
				Log.Error(ex, "Invalid command line");
				UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"), StringProvider.LoadString("ApplicationErrorTitle"), ex.Message, UIHelper.ImageSourceError, null);
				Shutdown(-1);
				return;
			}
			// The main window is created only after discovery start completes.
			await AppInit.StartDiscoveryAsync(currentClientSettings);

			var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            mainWindow = new MainWindow(new MainWindowViewModel(new Sv2UsersManagementViewModel(new SecuredSettingsController(), Helpers.GetUserNameHelper.GetUserFullName()), new TxSettingsViewModel(false), new RxSettingsViewModel(false), new MultiExtio3SettingsViewModel(), new MultiExtio3SettingsViewModel(), new WhiteListViewModel(currentClientSettings), currentClientSettings.UIUnitPersistedInfo, fileVersionInfo.FileVersion + StringProvider.OemVersionSuffix, currentClientSettings), currentClientSettings);
            mainWindow.Show();

            var mainWindowViewModel = mainWindow.DataContext as MainWindowViewModel;
            // Automatic sign-in runs only when the protected data is readable. The title is
            // updated on both paths.
            if (IoCContainer.Container.Resolve<IUserPersistedInfoController>().CanLoadPersistedData())
            {
                mainWindowViewModel.ValidateCredentials();
                mainWindowViewModel.UpdateApplicationTitle();
            }
            else
            {
                Log.Info("A problem was encountered accessing the protected user data, automatic login in ECM cannot proceed.");
                mainWindowViewModel.UpdateApplicationTitle();
                UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("ApplicationErrorTitle"), StringProvider.LoadString("ProtectedUserDataErrorMessage"), UIHelper.ImageSourceError, Current.MainWindow);
            }

            // After the login check, the getting-started checklist opens until its steps are all done.
            if (!mainWindowViewModel.IsFirstBootConfigurationDone)
            {
                mainWindow.ShowOnBoarding();
            }

            // Ticks on the UI dispatcher, so saves run on the same thread as the save at exit.
            clientSettingsTimer = new DispatcherTimer(TimeSpan.FromSeconds(30), DispatcherPriority.Normal, ClientSettingsTimerTick, Dispatcher);
            clientSettingsTimer.Start();
        }

		protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
		{
			base.OnSessionEnding(e);
			// This and OnExit can both run, so the release method must tolerate being called
			// twice.
			ReleaseRessourcesAndSaveClientSettings();
		}

		private void PART_Back_Click(object sender, RoutedEventArgs e)
		{
			mainWindow.CancelButtonClick(sender, new RoutedEventArgs());
		}

		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
			ReleaseRessourcesAndSaveClientSettings();
            ThumbnailsDistributionCenter.Instance.Dispose();
            NLog.LogManager.Shutdown();
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				var exception = e.ExceptionObject as Exception;

				if (exception != null)
					Log.Fatal(exception, $"Unhandled exception - process crash");
				else
					Log.Fatal($"Unhandled exception, not an exception type: {e}");
			}
			catch (Exception) { }
			finally
			{
				NLog.LogManager.Shutdown();
				// Logs are flushed before the forced exit. The empty catch keeps a logging failure
				// from skipping termination.
				Environment.Exit(-1);
			}
		}

		private static void Save(ClientSettings clientSettings)
		{
			// Positions are rewritten to the list index before every write, so the persisted order
			// always matches the list order.
			for (int position = 0; position < clientSettings.UIUnitPersistedInfo.Count; position++)
			{
				clientSettings.UIUnitPersistedInfo[position].Position = position;
			}
			using (var stream = new System.IO.StreamWriter(FileLocations.AppSettingsFilePath, false))
			{
				// Stamping the running version makes the next Load take the equal-version path.
				clientSettings.FileVersion = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version;
				ClientSettings.Serializer.WriteObject(stream.BaseStream, clientSettings);
			}
		}

		private static ClientSettings Load()
		{
			// An empty path skips loading and yields defaults.
			if (!String.IsNullOrWhiteSpace(FileLocations.AppSettingsFilePath))
			{
				if (System.IO.File.Exists(FileLocations.AppSettingsFilePath))
				{
					bool deleteSettingsFile = false;
					Version appFileVersion = null;
					string backupFileExtension = ".backup";
					// Loaded inside braces to avoid closing the file prematurely when desserialized object is returned
					try
					{
						using (var stream = new System.IO.StreamReader(FileLocations.AppSettingsFilePath))
						{
							ClientSettings clientSettings = (ClientSettings)ClientSettings.Serializer.ReadObject(stream.BaseStream);

							// Put the release version after AssemblyVersion for automatic increment
							appFileVersion = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version;
							// Pre-upgrade scenario: settings file version are absent or lower than the app one:
							// - the serializer is header agnostic, thus can load an output of a previous serialization
							//   even if other fields are different,
							// - field defaut values in the clientSettings object (which are set by the previous serializer) 
							//   are fallbacks to app ones, as defined in the current App
							// - later serialization in the client settings timer will reflect the upgrade though defaults
							//   ( see settings change scenario)
							// Directly input a version in the file to test the next upgrade
							if ((clientSettings.FileVersion == null) || (clientSettings.FileVersion < appFileVersion))
							{
								// Legacy file upgrade: backup the file, overwrite  the original until the next client settings save
								string backUpFilePath = backupFileExtension;
								if (clientSettings.FileVersion != null)
								{
									backUpFilePath += "." + clientSettings.FileVersion.ToString();
								}
								// The backup name is the settings path plus ".backup" and the old
								// version, e.g. "…backup.2.0.0.0", or plain ".backup" when the
								// file had no version.
								using (System.IO.StreamWriter backupStream = new System.IO.StreamWriter(FileLocations.AppSettingsFilePath + backUpFilePath, false))
								{
									// The deserializer read the base stream directly, so the
									// reader's buffer is cleared and the stream rewound to copy
									// the whole file into the backup as text.
									stream.DiscardBufferedData();
									//Fix: Clientsettings.xml is getting deleted when we install the higher version of manager.
									stream.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
									stream.BaseStream.Position = 0;
									backupStream.Write(stream.ReadToEnd());
								}
								// The original file stays as it was, and the object keeps its old
								// FileVersion until the next Save stamps the current one.
								return clientSettings;
							}
							// Settings change scenario: settings file has current app version
							else if (clientSettings.FileVersion == appFileVersion)
							{
								return clientSettings;
							}
							// Debug only: "release" versions are 1.0.0.0 and developper settings must always prevail
							else if (appFileVersion == new Version(1, 0, 0, 0))
							{
								var warningString = "!!! Loading settings file blindly (no version check) because this is a debug build !!!";
								Log.Warn(warningString);
								return clientSettings;
							}
							else
							{
								// Post-downgrade scenario: settings files has upgraded above app version 
								deleteSettingsFile = true;
							}
						}// ~using
					}
					catch (Exception ex) when (ex is System.Runtime.Serialization.InvalidDataContractException
												|| ex is System.Runtime.Serialization.SerializationException
												|| ex is System.Xml.XmlException)
					{
						// Failed to deserizalize, replace by fresh default mainSettings object
					}

					// Only the downgrade branch sets this flag. An unreadable file is kept,
					// defaults are returned, and the next save overwrites it.
					if (deleteSettingsFile)
					{
						try
						{
							Log.Info("Deleting settings file - version is incompatible");
							System.IO.File.Delete(FileLocations.AppSettingsFilePath);
						}
						catch (Exception ex) when (ex is System.IO.IOException || ex is System.Security.SecurityException)
						{
							Log.Error(ex, "Unable to delete settings file (deletion triggered by version incompatibility)");
							// No other option than to live with an aging setting file
						}
						if (appFileVersion != null)
						{
							var settingsFilePath = FileLocations.AppSettingsFilePath + backupFileExtension + "." + appFileVersion.ToString();
							if (System.IO.File.Exists(settingsFilePath))
							{
								using (var stream = new System.IO.StreamReader(settingsFilePath))
								{
									// If you get error at run-time here while trying to downgrade
									// It is because the previous version did not implement FileVersion properly in ClientSettings.
									ClientSettings clientSettings = (ClientSettings)ClientSettings.Serializer.ReadObject(stream.BaseStream);
									using (var backupStream = new System.IO.StreamWriter(FileLocations.AppSettingsFilePath, false))
									{
										stream.DiscardBufferedData();
										stream.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
										stream.BaseStream.Position = 0;
										backupStream.Write(stream.ReadToEnd());
									}
									return clientSettings;
								}
							}
						}
					}
				}// ~File.Exists
			}
			return new ClientSettings();
		}

		private void ReleaseRessourcesAndSaveClientSettings()
		{
            if (clientSettingsTimer != null)
            {
                clientSettingsTimer.Stop();
            }

            if (forceGarbageCollectionTimer != null)
            {
                forceGarbageCollectionTimer.Elapsed -= ForceGarbageCollectionTimer_Elapsed;
                forceGarbageCollectionTimer.Dispose();
                // Nulling the field makes a second call skip the dispose.
                forceGarbageCollectionTimer = null;
            }
			Save(currentClientSettings);
            mainWindow = null;
        }

		private void ForceGarbageCollectionTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// System.Timers.Timer raises this on a thread-pool thread, not the UI thread.
			GC.WaitForPendingFinalizers();
			System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;

			using (Process process = Process.GetCurrentProcess()) {
				// GetTotalMemory(true) forces a full blocking collection, which also applies the
				// one-time LOH compaction requested above. The fields match the '|' header logged
				// in the constructor.
				Log.DebugRaw($"[Memory]|{Stopwatch.Elapsed.TotalSeconds}|{GC.GetTotalMemory(true)}|{process.WorkingSet64}");
			}
		}

        private void LoadOEMResources()
        {
            // Looked up in the program's folder, as the help file is.
            string themeFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OEM.xaml");
            try
            {
                if (System.IO.File.Exists(themeFilePath))
                {
                    using (System.IO.FileStream stream = new System.IO.FileStream(themeFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // A root element that is not a ResourceDictionary throws here and is
                        // logged by the general catch.
                        ResourceDictionary resourceDictionary = (ResourceDictionary)XamlReader.Load(stream);
                        this.Resources.MergedDictionaries.Add(resourceDictionary);
                    }
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                Log.Error(ex, $"Custom Extio Central Manager theme configuration file '{ex.FileName}' can't be found.");
            }
            catch (System.Windows.Markup.XamlParseException ex)
            {
                string message = $"Failed to load the custom Extio Central Manager theme configuration file: {themeFilePath}.";
                string details = string.Format("Details: XamlParseException {0}{1}", Environment.NewLine, ex);
                Log.Error(ex, message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"An exception occurred in trying to load the {themeFilePath} theme configuration file");
            }
        }

        private void ClientSettingsTimerTick(object sender, EventArgs e)
        {
            long tempCount = currentClientSettings.ChangesCounter;
            // The first tick saves whenever the counter is nonzero, because lastChangesCounter
            // starts at 0.
            if (tempCount != lastChangesCounter)
            {
                lastChangesCounter = tempCount;
                // Persist client settings
                App.Save(currentClientSettings);
            }
        }
    }
}
