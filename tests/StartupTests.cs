/*
 * Runs the program's start and its main window's view model against real local files and running
 * units. Each test instance snapshots the protected credentials file on construction, and Dispose
 * restores or deletes it. NewRun drops the cached persisted information, so the next controller
 * reads the file again as a new run would. Tests that set UnitAccess credentials clear them
 * afterwards, and StandIn.Start resets the unit access for the tests that need units. Internal
 * program types, the persisted-info and secured-settings controllers and the credentials path, are
 * reached by name through reflection on AppInit's assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using AppCommon;
using AppCommon.Util;
using AppCommon.ViewModels;
using AppWindows;
using Autofac;
using DeviceStandIn;
using Extio3.Types;
using KVMClient;
using Xunit;
using Accessibility = AppCommon.Util.Accessibility;
using DeviceType = Extio3.Types.DeviceType;
using IoCContainer = AppCommon.IoCContainer;

namespace Tests
{
    /// <summary>
    /// The program's start as App.OnStartup runs it, up to the main window's view model, and the
    /// local files it reads: the protected credentials and the exported configurations.
    /// </summary>
    public class StartupTests : IDisposable
    {
        /// <summary>
        /// GetType returns null if no type has this name, and every Activator.CreateInstance on it
        /// would then throw.
        /// </summary>
        private static readonly Type PersistedInfoControllerType = typeof(AppInit).Assembly.GetType("AppWindows.UserPersistedInfoController");

        /// <summary>
        /// The path is read once from a static field, so every test and Dispose refer to the same
        /// file.
        /// </summary>
        private static readonly string CredentialsFile = (string)typeof(AppInit).Assembly.GetType("AppWindows.FileLocations").GetField("AppCredentialsFilePath").GetValue(null);

        /// <summary>
        /// xUnit builds a new instance for each test, so this snapshot is taken before each test;
        /// null means no file existed then.
        /// </summary>
        private readonly byte[] savedCredentialsFile = File.Exists(CredentialsFile) ? File.ReadAllBytes(CredentialsFile) : null;

        public void Dispose()
        {
            // Writes the bytes back when a file existed before the test; otherwise removes
            // whatever file the test left.
            if (savedCredentialsFile != null)
            {
                File.WriteAllBytes(CredentialsFile, savedCredentialsFile);
            }
            else
            {
                File.Delete(CredentialsFile);
            }

            // Without this, the next test could be served the cached information read from the
            // file this test changed.
            NewRun();
        }

        /// <summary>A new run of the program: the persisted information is read from its file again.</summary>
        private static void NewRun() => MemoryCache.Default.Remove("UserPersistedInfo");

        /// <summary>
        /// Each call gives a new controller; the cache, not the instance, carries data between
        /// them, which is why tests call NewRun.
        /// </summary>
        private static IUserPersistedInfoController PersistedInfoController() => (IUserPersistedInfoController)Activator.CreateInstance(PersistedInfoControllerType);

        /// <summary>The main window's view model, built as App.OnStartup builds it.</summary>
        private static MainWindowViewModel MainWindow(ClientSettings settings, string version)
        {
            var securedSettings = (ISecuredSettingsController)Activator.CreateInstance(typeof(AppInit).Assembly.GetType("AppWindows.SecuredSettingsController"));
            return new MainWindowViewModel(new Sv2UsersManagementViewModel(securedSettings, AppWindows.Helpers.GetUserNameHelper.GetUserFullName()),
                new TxSettingsViewModel(false), new RxSettingsViewModel(false), new MultiExtio3SettingsViewModel(), new MultiExtio3SettingsViewModel(),
                new WhiteListViewModel(), settings.UIUnitPersistedInfo, version + StringProvider.OemVersionSuffix, settings);
        }

        [Fact]
        public void Start_LogsInWithThePersistedCredentials_AndTitlesTheWindow()
        {
            // The credentials are saved through one controller, and NewRun then ensures Initialize
            // reads them back from the file rather than from the cache.
            var previousRun = PersistedInfoController();
            previousRun.PersistedInfo.Credentials = new Credentials { UserName = "ops@corp.test", Password = "0ps-secret" };
            Assert.True(previousRun.Save());
            NewRun();
            // Cleared so that the assertion below shows the credentials were set by Initialize.
            UnitAccess.Instance.SV2Credentials = null;
            var softwareName = StringProvider.SoftwareName;

            // Initialize runs on its own thread and is joined, so all it sets is done before the
            // assertions.
            var initialize = new Thread(AppInit.Initialize);
            initialize.Start();
            initialize.Join();
            try
            {
                Assert.Equal("0ps-secret", UnitAccess.Instance.SV2Credentials?.Password);
                Assert.True(IoCContainer.Container.Resolve<IUserPersistedInfoController>().CanLoadPersistedData());
                Assert.IsType<ExportedConfigurationController>(IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>());
                // Setting the name and then null leaves the first name in place, as the title
                // asserted below shows.
                StringProvider.SoftwareName = "Brand Central";
                StringProvider.SoftwareName = null;
                StringProvider.OemVersionSuffix = " OEM";
                var viewModel = MainWindow(new ClientSettings(), "2.1.0.7");
                var requested = 0;
                viewModel.CredentialsRequested += (s, e) => requested++;

                viewModel.ValidateCredentials();
                viewModel.UpdateApplicationTitle();

                Assert.True(viewModel.AreSv2CredentialsSet);
                Assert.False(viewModel.IsSv2UserLocal);
                Assert.Equal(0, requested);
                // The title is the software name, a space, the version with its suffix, then " - "
                // and the user name from the persisted credentials.
                Assert.Equal("Brand Central 2.1.0.7 OEM - ops@corp.test", viewModel.ApplicationTitle);
            }
            finally
            {
                // Restores the software name, the suffix and the credentials, even when an
                // assertion fails.
                StringProvider.SoftwareName = softwareName;
                StringProvider.OemVersionSuffix = null;
                UnitAccess.Instance.SV2Credentials = null;
            }
        }

        [Fact]
        public void MissingOrUnreadableCredentials_StartSignedOut_AndTheWindowAsksForThem()
        {
            // With no file the controller still reports that it can load, and it has no
            // credentials.
            File.Delete(CredentialsFile);
            NewRun();
            var controller = PersistedInfoController();
            Assert.True(controller.CanLoadPersistedData());
            Assert.Null(controller.PersistedInfo.Credentials);

            // Nine bytes the controller cannot read as its protected file; after NewRun the same
            // controller instance reads them, fails, and still has no credentials.
            File.WriteAllBytes(CredentialsFile, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            NewRun();
            Assert.False(controller.CanLoadPersistedData());
            Assert.Null(controller.PersistedInfo.Credentials);

            UnitAccess.Instance.SV2Credentials = null;
            var viewModel = MainWindow(new ClientSettings(), "2.1.0.7");
            var requested = 0;
            CredentialsViewModel login = null;
            viewModel.CredentialsRequested += (s, e) => { requested++; login = e.Value; };
            viewModel.ValidateCredentials();

            Assert.False(viewModel.AreSv2CredentialsSet);
            Assert.Equal(1, requested);
            // The login that is asked for is a first-time one that lets the user edit the name and
            // the local password.
            Assert.True(login.IsFirstTime && login.EditUsername && login.UpdateLocalPassword);
            // With no credentials the title has no " - user" part, only the name, a space and the
            // version.
            Assert.Equal(StringProvider.SoftwareName + " 2.1.0.7", viewModel.ApplicationTitle);
        }

        [Fact]
        public async Task ARequestToAUnitWithNoLogin_AsksTheWindowForCredentials()
        {
            UnitAccess.Instance.SV2Credentials = null;
            var viewModel = MainWindow(new ClientSettings(), "2.1.0.7");
            var requested = new TaskCompletionSource<CredentialsViewModel>();
            // TrySetResult keeps a second request from throwing on the completed source.
            viewModel.CredentialsRequested += (s, e) => requested.TrySetResult(e.Value);

            var result = await UnitAccess.Instance.SV2Controller.SetSettingsAsync("st-tx-60", StandIn.UriOf("127.0.0.80"), UnitURN.Extio3Tx, new CommonSettings(), null, new TxSettings());

            Assert.Equal(ResultValue.AuthenticationFailed, result.Item1.Value);
            // The 10-second delay bounds the wait; Assert.Same passes only when the credentials
            // request finished first.
            Assert.Same(requested.Task, await Task.WhenAny(requested.Task, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.True(requested.Task.Result.IsFirstTime);
        }

        [Fact]
        public async Task RequestsToUnitsWithNoLogin_WhileThePasswordWindowIsOpen_OpenNoSecondWindow()
        {
            UnitAccess.Instance.SV2Credentials = null;
            // Only the view model's construction runs under this queue, so what it captures from
            // the current context then posts into the queue, while the test's own awaits continue
            // without it.
            var uiThread = new QueuedContext();
            SynchronizationContext.SetSynchronizationContext(uiThread);
            MainWindowViewModel viewModel;
            try
            {
                viewModel = MainWindow(new ClientSettings(), "2.1.0.7");
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }

            var requested = 0;
            // The password window is modal: while it is open the UI thread runs what is posted to it.
            viewModel.CredentialsRequested += (s, e) => { requested++; uiThread.Run(); };

            // One apply to two transmitters: each request is refused and asks for the login.
            foreach (var (uuid, host) in new[] { ("st-tx-63", "127.0.0.83"), ("st-tx-64", "127.0.0.84") })
            {
                // The two requests run one after the other, and both are refused without
                // credentials.
                var result = await UnitAccess.Instance.SV2Controller.SetSettingsAsync(uuid, StandIn.UriOf(host), UnitURN.Extio3Tx, new CommonSettings(), null, new TxSettings());
                Assert.Equal(ResultValue.AuthenticationFailed, result.Item1.Value);
            }

            // Drains what is still queued; two refusals must have raised only one request.
            uiThread.Run();
            Assert.Equal(1, requested);
        }

        /// <summary>A UI thread's queue: what is posted runs when <see cref="Run"/> is called.</summary>
        private sealed class QueuedContext : SynchronizationContext
        {
            /// <summary>
            /// A concurrent queue, because posts can come from thread-pool threads while Run drains
            /// on the test's thread.
            /// </summary>
            private readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object)> posted = new System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object)>();

            /// <summary>
            /// Post only queues; Send is not overridden, so the base class runs it at once on the
            /// caller's thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

            public void Run()
            {
                // Runs items in the order they were posted, and also those posted while it runs,
                // until the queue is empty.
                while (posted.TryDequeue(out var item))
                {
                    item.Item1(item.Item2);
                }
            }
        }

        [Fact]
        public async Task UnitsListed_AreKeptAsKnownUnits_AndAMoveToANewGroupIsSaved()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 61", "st-tx-61", "127.0.0.81"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            try
            {
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Tx, new UnitUri("http://127.0.0.81"), CancellationToken.None, true));
                var settings = new ClientSettings();
                // The settings start empty, so building the window is what records the monitored
                // unit as known.
                var viewModel = MainWindow(settings, "2.1.0.7");

                var known = Assert.Single(settings.KnownUnits, k => k.Uuid == "st-tx-61");
                Assert.Equal(UnitURN.Extio3Tx, known.Urn);
                Assert.Equal("127.0.0.81", known.LastKnownUnitUri.Primary.Host);
                // A unit shown for the first time goes into the new-unit group, whose name is
                // added to the group order.
                Assert.Contains(DeviceTileViewModel.NewUnitGroupName, settings.UIGroupOrder);

                // The counter is read before the move, so an increase shows the change was
                // recorded for saving.
                var counter = settings.ChangesCounter;
                viewModel.Devices.Single(d => d.Uuid == "st-tx-61").Group = "Room 61";

                Assert.True(settings.ChangesCounter > counter);
                Assert.Equal("Room 61", settings.UIUnitPersistedInfo.Single(i => i.Uuid == "st-tx-61").Group);
                // A group that did not exist before is appended at the end of the order.
                Assert.Equal("Room 61", settings.UIGroupOrder.Last());
            }
            finally
            {
                UnitAccess.Instance.SV2Credentials = null;
            }
        }

        [Fact]
        public async Task TheDeviceList_IsFilteredByText_AndByState()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 65", "st-rx-65", "127.0.0.85"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 66", "st-tx-66", "127.0.0.86"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            try
            {
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Rx, new UnitUri("http://127.0.0.85"), CancellationToken.None, true));
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Tx, new UnitUri("http://127.0.0.86"), CancellationToken.None, true));
                // Both contexts must be present before the window is built, so both tiles exist.
                Assert.True(await StandIn.WaitUntil(() => new[] { "st-rx-65", "st-tx-66" }.All(u => StandIn.Unit(u)?.Context != null)));
                var viewModel = MainWindow(new ClientSettings(), "2.1.0.7");
                Assert.True(await StandIn.WaitUntil(() => viewModel.Devices.All(d => d.Accessibility == Accessibility.Accessible)));
                var filter = viewModel.DevicesFilter;
                // Sorted, so that the comparisons do not depend on the order of the list.
                string[] Shown() => filter.FilteredDevices.Select(d => d.Uuid).OrderBy(u => u).ToArray();

                // "RACK" matches the friendly name "Rack 66" but not "Desk 65" or either uuid, so
                // the text match ignores case.
                filter.ProvideStringToFilter("RACK");
                Assert.Equal(new[] { "st-tx-66" }, Shown());
                // The empty string clears the text filter. Toggling Lost once shows only lost
                // units, none here since both are accessible, and toggling it again removes that
                // filter.
                filter.ProvideStringToFilter(string.Empty);
                filter.ToggleAccessibilityFilter(Accessibility.Lost);
                Assert.Empty(Shown());
                filter.ToggleAccessibilityFilter(Accessibility.Lost);
                Assert.Equal(new[] { "st-rx-65", "st-tx-66" }, Shown());
            }
            finally
            {
                UnitAccess.Instance.SV2Credentials = null;
            }
        }

        [Fact]
        public async Task TransmitterPreviews_StartAsTheSettingsKeepThem_AndTheBoxIsKept()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 67", "st-rx-67", "127.0.0.87"),
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 68", "st-rx-68", "127.0.0.88"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            try
            {
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Rx, new UnitUri("http://127.0.0.87"), CancellationToken.None, true));
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Rx, new UnitUri("http://127.0.0.88"), CancellationToken.None, true));
                Assert.True(await StandIn.WaitUntil(() => new[] { "st-rx-67", "st-rx-68" }.All(u => StandIn.Unit(u)?.Context != null)));
                // Previews start hidden, and the receiver pages must follow this setting.
                var settings = new ClientSettings { HideTransmitterPreviews = true };
                var viewModel = MainWindow(settings, "2.1.0.7");
                var tiles = viewModel.Devices.Where(d => d.Uuid.StartsWith("st-rx-6")).ToArray();

                viewModel.SelectDevices(new[] { tiles[0] });
                var receiver = Assert.IsType<RxSettingsViewModel>(viewModel.CurrentSettingsViewModel);
                Assert.False(receiver.RetrieveTransmitterPreviews || receiver.SourcesViewModel.RetrieveTransmitterPreviews);
                // Turning previews on in the page writes back to the shared settings as the
                // reverse flag.
                receiver.RetrieveTransmitterPreviews = true;
                Assert.False(settings.HideTransmitterPreviews);

                settings.HideTransmitterPreviews = true;
                // Selecting both receivers opens the multi-unit page, whose active receiver page
                // follows the setting set just above.
                viewModel.SelectDevices(tiles);
                var multi = Assert.IsType<MultiExtio3SettingsViewModel>(viewModel.CurrentSettingsViewModel);
                Assert.False(((RxSettingsViewModel)multi.ActiveViewModel).RetrieveTransmitterPreviews);
                // The single receiver page, opened again, follows the setting changed meanwhile.
                viewModel.SelectDevices(new[] { tiles[0] });
                // The window holds one receiver page, so this same instance is opened again and
                // reads the setting once more.
                Assert.False(receiver.RetrieveTransmitterPreviews);
            }
            finally
            {
                UnitAccess.Instance.SV2Credentials = null;
            }
        }

        [Fact]
        public void StreamingServiceSettings_AreSavedAndLoadedFromTheirOwnFile()
        {
            var controller = PersistedInfoController();
            // Kept to be restored in finally; Load can return null, which the restore replaces
            // with an empty object.
            var saved = controller.Load();
            try
            {
                Assert.True(controller.Save(new Maevex2UserPersistedInfo
                {
                    YouTubeSettings = new ContentDeliveryProviderSettings { HostServerUrl = "rtmp://a.rtmp.youtube.com/live2", ApiKey = "yt-key" },
                    WowzaSettings = new WowzaSettings { ApiKey = "w-key", AccessKey = "w-access" },
                }));

                // A second, new controller loads what the first one saved.
                var loaded = PersistedInfoController().Load();

                Assert.Equal("yt-key", loaded.YouTubeSettings.ApiKey);
                Assert.Equal("w-access", loaded.WowzaSettings.AccessKey);
                // A provider that was not set comes back null.
                Assert.Null(loaded.FacebookSettings);
            }
            finally
            {
                controller.Save(saved ?? new Maevex2UserPersistedInfo());
            }
        }

        [Fact]
        public async Task Discovery_AtStart_FillsTheDeviceList_InTheSavedGroups()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 52", "st-rx-52", "127.0.0.72"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 53", "st-tx-53", "127.0.0.73"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 54", "st-tx-54", "127.0.0.74"));
            var settings = new ClientSettings();
            // Each known unit carries its last known URI, so discovery can reach it at start.
            settings.KnownUnits.Add(new KnownUnit(UnitURN.Extio3Rx, "st-rx-52", StandIn.UriOf("127.0.0.72").Primary, null, DeviceType.Receiver, "Desk 52") { LastKnownUnitUri = StandIn.UriOf("127.0.0.72") });
            settings.KnownUnits.Add(new KnownUnit(UnitURN.Extio3Tx, "st-tx-53", StandIn.UriOf("127.0.0.73").Primary, null, DeviceType.Transmitter, "Rack 53") { LastKnownUnitUri = StandIn.UriOf("127.0.0.73") });
            settings.KnownUnits.Add(new KnownUnit(UnitURN.Extio3Tx, "st-tx-54", StandIn.UriOf("127.0.0.74").Primary, null, DeviceType.Transmitter, "Rack 54") { LastKnownUnitUri = StandIn.UriOf("127.0.0.74") });
            // The excluded uuid must not get a tile, although its unit is running.
            settings.ExcludedUuids.Add("st-tx-54");
            // A saved group for the receiver only; the transmitter has none and must fall into the
            // new-unit group.
            settings.UIUnitPersistedInfo.Add(new UnitPersistedInfo("st-rx-52", "Room A", 0));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;

            // Options are set from an empty argument list before discovery starts.
            AppInit.SetOptionsFromCommandLineArgs(new string[0]);
            await AppInit.StartDiscoveryAsync(settings);
            var viewModel = MainWindow(settings, "2.1.0.7");

            var tiles = viewModel.Devices.Where(d => d.Uuid.StartsWith("st-")).ToDictionary(d => d.Uuid);
            // The excluded transmitter st-tx-54 is left out of the tiles.
            Assert.Equal(new[] { "st-rx-52", "st-tx-53" }, tiles.Keys.OrderBy(u => u));
            Assert.Equal("Room A", tiles["st-rx-52"].Group);
            Assert.Equal(DeviceTileViewModel.NewUnitGroupName, tiles["st-tx-53"].Group);
            // A unit with no saved group gets an entry in the persisted unit info.
            Assert.Contains(settings.UIUnitPersistedInfo, i => i.Uuid == "st-tx-53");
            Assert.True(await StandIn.WaitUntil(() => tiles["st-tx-53"].LastSnapshot?.Context != null));
            UnitAccess.Instance.SV2Credentials = null;
        }

        [Fact]
        public async Task TheOneUnitSelected_IsFollowedInTheDetailsPane_UntilTheSelectionChanges()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 62", "st-tx-62", "127.0.0.82"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            try
            {
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Tx, new UnitUri("http://127.0.0.82"), CancellationToken.None, true));
                // Waits for the statistics, which the details pane reads along with the friendly
                // name.
                Assert.True(await StandIn.WaitUntil(() => StandIn.Unit("st-tx-62")?.Context?.Statistics != null));
                var viewModel = MainWindow(new ClientSettings(), "2.1.0.7");
                var tile = viewModel.Devices.Single(d => d.Uuid == "st-tx-62");

                viewModel.SelectDevices(new[] { tile });

                var details = Assert.IsType<TxDetailsViewModel>(viewModel.CurrentDetailsViewModel);
                Assert.Equal("Rack 62", details.CommonDeviceProperties.FriendlyName);
                Assert.Equal(41.5, details.CommonDeviceProperties.MostExtremeTemperatureInCelcius);

                // An empty selection closes the details pane, and the page shown before no longer
                // shows the unit's name.
                viewModel.SelectDevices(new DeviceTileViewModel[0]);

                Assert.Null(viewModel.CurrentDetailsViewModel);
                Assert.Equal(string.Empty, details.CommonDeviceProperties.FriendlyName);
            }
            finally
            {
                UnitAccess.Instance.SV2Credentials = null;
            }
        }

        [Fact]
        public void ExportedConfiguration_SurvivesASaveAndLoad_AndASecondSaveTakesAFreeName()
        {
            // A unique temporary folder, removed in finally with all the files saved into it.
            var folder = Path.Combine(Path.GetTempPath(), "StartupTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var controller = new ExportedConfigurationController();
                var common = new CommonSettings { FriendlyName = "Rack 3", EthernetInterface = new EthernetInterface { Ipv4Address = "127.0.0.3" } };
                var configuration = new ExportedConfiguration(common, new TxSettings { GuestConstraint = GuestConnectionConstraint.NoGuests, AllowLocalConsole = true }, null) { Name = "Rack backup" };
                var path = Path.Combine(folder, "rack.cfg");

                // Save returns the path it wrote to. The second save finds rack.cfg taken and
                // writes "rack (2).cfg", with the number before the extension.
                Assert.Equal(path, controller.Save(configuration, path));
                Assert.Equal(Path.Combine(folder, "rack (2).cfg"), controller.Save(configuration, path));
                var loaded = controller.Load(path);

                Assert.Equal("Rack backup", loaded.Name);
                Assert.Equal(DeviceType.Transmitter, loaded.Type);
                Assert.Equal(GuestConnectionConstraint.NoGuests, loaded.SavedTxSettings.GuestConstraint);
                Assert.True(loaded.SavedTxSettings.AllowLocalConsole);
                // The friendly name and IPv4 address come back null after a save and load, while
                // the transmitter settings are kept.
                Assert.Null(loaded.SavedCommonSettings.FriendlyName);
                Assert.Null(loaded.SavedCommonSettings.EthernetInterface.Ipv4Address);
                // A loaded configuration records the path it was read from.
                Assert.Equal(path, loaded.FileName);

                // A configuration holding the other settings type, saved with the .fav extension.
                var encoder = new ExportedConfiguration { Name = "One encoder", SavedSettings = new QUALETRO.Types.Settings { FriendlyName = "Cam 5" } };
                var encoderPath = Path.Combine(folder, "cam.fav");
                Assert.Equal(encoderPath, controller.Save(encoder, encoderPath));
                // A file that does not exist is skipped, so the two paths give a single
                // configuration.
                Assert.Equal("One encoder", Assert.Single(controller.LoadFromSelectedFiles(new[] { encoderPath, Path.Combine(folder, "none.fav") })).Name);

                // Text that is not a configuration gives an object with no common settings, not an
                // exception.
                File.WriteAllText(path, "not a configuration");
                Assert.Null(controller.Load(path).SavedCommonSettings);

                // A file that cannot be written (here a folder) is not saved, and no exception escapes.
                Assert.Equal("", controller.Save(new ExportedConfiguration(common, new TxSettings(), null) { FileName = folder }, path));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
