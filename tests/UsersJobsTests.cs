/*
 * Runs user, password, white-list and onboarding workflows end to end against units started with
 * StandIn.Start on loopback addresses and registered through the shared UnitAccess.Instance
 * monitor. Each test starts its units in a using declaration and sets
 * UnitAccess.Instance.SV2Credentials before adding units. It waits until each unit responds, then
 * drives view models and checks unit state under the unit's Sync lock. Because UnitAccess.Instance
 * is shared, every test sets the credentials it needs again instead of relying on an earlier test.
 * AddUnitsAsync, MainWindow and ColumnOf are shared helpers, and InMemorySecuredSettings keeps
 * saved secured settings in memory so a test can inspect them.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon;
using AppCommon.Util;
using AppCommon.ViewModels;
using DeviceStandIn;
using Extio3.Types;
using KVMClient;
using Xunit;

namespace Tests
{
    public class UsersJobsTests
    {
        /// <summary>
        /// Credentials the user-management and onboarding tests log in with; those tests then
        /// expect a unit user named admin that is an administrator.
        /// </summary>
        private static readonly Credentials Admin = new Credentials { UserName = "admin", Password = "Adm1n-secret" };

        /// <summary>
        /// Implements ISecuredSettingsController in memory. Save keeps a deep copy and Load hands
        /// out another deep copy, so edits to a loaded or saved object reach Saved only through the
        /// next Save.
        /// </summary>
        private sealed class InMemorySecuredSettings : ISecuredSettingsController
        {
            /// <summary>
            /// Null until the first Save; tests read it to see what the view model persisted.
            /// </summary>
            public SecuredSettings Saved { get; private set; }

            /// <summary>
            /// With nothing saved yet, Load returns a new empty SecuredSettings instead of null.
            /// </summary>
            public SecuredSettings Load() => Saved?.DeepClone() as SecuredSettings ?? new SecuredSettings();

            /// <summary>
            /// Always reports success, so a failed save is never part of these tests.
            /// </summary>
            public bool Save(SecuredSettings settings)
            {
                Saved = settings.DeepClone() as SecuredSettings;
                return true;
            }
        }

        /// <summary>
        /// Registers the units one after another. For each one it asserts that TryAddUnitAsync
        /// succeeds, then polls until StandIn.Unit(uuid) reports Responding, and a false from
        /// either assert fails the test. It returns one DeviceTileViewModel per tuple, in argument
        /// order.
        /// </summary>
        private static async Task<List<DeviceTileViewModel>> AddUnitsAsync(params (string urn, string address, string uuid)[] units)
        {
            foreach (var (urn, address, uuid) in units)
            {
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(urn, new UnitUri("http://" + address), CancellationToken.None, true));
                Assert.True(await StandIn.WaitUntil(() => StandIn.Unit(uuid)?.Responsiveness == UnitResponsiveness.Responding));
            }

            return units.Select(u => new DeviceTileViewModel(StandIn.Unit(u.uuid))).ToList();
        }

        /// <summary>
        /// Builds a main window view model from default sub view models. A missing users view model
        /// is replaced by a new one over empty in-memory settings, the groups argument is null, and
        /// settings is passed on as given, including null.
        /// </summary>
        private static MainWindowViewModel MainWindow(Sv2UsersManagementViewModel users = null, ClientSettings settings = null) =>
            new MainWindowViewModel(users ?? new Sv2UsersManagementViewModel(new InMemorySecuredSettings(), "me@example.test"),
                new TxSettingsViewModel(false), new RxSettingsViewModel(false), new MultiExtio3SettingsViewModel(), new MultiExtio3SettingsViewModel(),
                new WhiteListViewModel(), null, "1.0", settings);

        /// <summary>
        /// Returns the ParameterTable column whose unit view model has the given uuid. Columns that
        /// map to no unit drop out through the null-conditional, and First throws if no column
        /// matches.
        /// </summary>
        private static string ColumnOf(Sv2UsersManagementViewModel viewModel, string uuid) =>
            viewModel.ParameterTable.Columns.Cast<DataColumn>()
                .Select(c => c.ColumnName)
                .First(c => viewModel.GetUnitViewModelFromColumnName(c)?.CommonDeviceProperties.Uuid == uuid);

        /// <summary>
        /// A wrong current password must fail with the localized access-denied text. The
        /// multi-device overload with the StandIn default admin then pushes the new password, which
        /// is read back from the unit.
        /// </summary>
        [Fact]
        public async Task OwnPasswordIsPushedToUnits_AndAWrongCurrentPasswordIsRefused()
        {
            // The using declaration disposes the started units when the test returns, even after a
            // failed assert.
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 3", "tx-3", "127.0.0.3"));
            // Set before the unit is added, so the credentials are in place when the monitor first
            // connects.
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            await AddUnitsAsync((UnitURN.Extio3Tx, "127.0.0.3", "tx-3"));
            var viewModel = new CredentialsViewModel(UnitURN.Extio3Tx, true, true, false);

            var wrong = new Credentials { UserName = StandInUnit.DefaultAdminUserName, Password = "Wr0ng-pass" };
            // Single-device call with explicit current credentials; it must return a failed result
            // whose Details is the access-denied string.
            var refused = await viewModel.ChangePasswordOnDevicesAsync(StandIn.Unit("tx-3"), wrong, "N3w-secret", false, CancellationToken.None, true);
            Assert.False(refused.IsSuccess);
            Assert.Equal(StringProvider.LoadString("PasswordUpdateAccessDenied"), refused.Details);

            // This overload returns a dictionary keyed by tasks, one per targeted device. Awaiting
            // the keys gives one result per device, and here there is exactly one.
            var tasks = viewModel.ChangePasswordOnDevicesAsync(StandIn.DefaultAdmin, "N3w-secret", true, CancellationToken.None);
            var results = await Task.WhenAll(tasks.Keys);

            Assert.True(Assert.Single(results).IsSuccess);
            // Unit state is read under its Sync lock, as in every test that inspects the started
            // units.
            lock (units["tx-3"].Sync) Assert.Equal("N3w-secret", units["tx-3"].FindUser(StandInUnit.DefaultAdminUserName).Password);
        }

        /// <summary>
        /// Adds the user bobby to the transmitter column only and applies. The test checks that the
        /// user exists on that unit as a non-admin, is absent on the receiver and is saved to
        /// secured settings. It then gives the user a password.
        /// </summary>
        [Fact]
        public async Task UserIsAddedToAUnitAndApplied_ThenGivenAPassword()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 2", "rx-2", "127.0.0.2"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 3", "tx-3", "127.0.0.3"));
            UnitAccess.Instance.SV2Credentials = Admin;
            var devices = await AddUnitsAsync((UnitURN.Extio3Rx, "127.0.0.2", "rx-2"), (UnitURN.Extio3Tx, "127.0.0.3", "tx-3"));
            var settings = new InMemorySecuredSettings();
            var viewModel = new Sv2UsersManagementViewModel(settings, "me@example.test");

            // Monitoring starts before any table edit; afterwards every device must be managed and
            // the transmitter must hold admin as an administrator.
            await viewModel.StartMonitoringAsync(null, devices);

            Assert.True(viewModel.AreAllDevicesManaged());
            lock (units["tx-3"].Sync) Assert.True(units["tx-3"].FindUser("admin").IsAdmin);
            // A name containing a space is refused, while a plain name is accepted and added as a
            // table row.
            Assert.False(viewModel.AddUserToTable("bad name"));
            Assert.True(viewModel.AddUserToTable("bobby"));
            string column = ColumnOf(viewModel, "tx-3");
            Assert.True(viewModel.AddUserToSelection(column, "bobby"));
            // RebuildTable runs after the selection change and before Apply.
            viewModel.RebuildTable();

            List<string> summary = null;
            MultiUnitOperationResultEventArgs ends = null;
            // The summary handler records the listed changes and sets CancelPreApply to false so
            // Apply goes on. ChangeEnds supplies the per-unit tasks to await.
            viewModel.PreApplyRequested += (s, e) => { summary = e.Value.Changes; e.Value.CancelPreApply = false; };
            viewModel.ChangeEnds += (s, e) => ends = e;
            viewModel.Apply();
            // Only the transmitter received a change, so exactly one result is expected.
            var results = await Task.WhenAll(ends.CompletionInfoByTasks.Keys);

            Assert.Contains(summary, line => line.Contains("bobby"));
            Assert.True(Assert.Single(results).IsSuccess, Assert.Single(results).Details);
            lock (units["tx-3"].Sync) Assert.False(units["tx-3"].FindUser("bobby").IsAdmin);
            lock (units["rx-2"].Sync) Assert.Null(units["rx-2"].FindUser("bobby"));
            // Apply persisted the user list through the settings controller, and Saved shows it.
            Assert.Contains("bobby", settings.Saved.UserManagementUsers.Keys);
            Assert.True(viewModel.AtLeastOneUserSet());

            // The column is looked up again after Apply instead of reusing the earlier name, then
            // bobby's password is set on the transmitter.
            Assert.True((await viewModel.SetSelectionPasswordAsync(ColumnOf(viewModel, "tx-3"), "bobby", "B0b-secret")).IsSuccess);
            lock (units["tx-3"].Sync) Assert.Equal("B0b-secret", units["tx-3"].FindUser("bobby").Password);
        }
    
        /// <summary>
        /// Removing admin needs the second argument set to true, and doing so leaves the unit
        /// without an admin, which marks the settings invalid. The settings become valid again once
        /// carol is added and made admin. A cancelled summary then sends nothing to the unit.
        /// </summary>
        [Fact]
        public async Task UserRules_LastAdminAndLoggedInUserAreKept_AndACancelledSummarySendsNothing()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 83", "e2-tx-83", "127.0.0.3"));
            UnitAccess.Instance.SV2Credentials = Admin;
            var viewModel = new Sv2UsersManagementViewModel(new InMemorySecuredSettings(), "me@example.test");
            await viewModel.StartMonitoringAsync(null, await AddUnitsAsync((UnitURN.Extio3Tx, "127.0.0.3", "e2-tx-83")));
            string column = ColumnOf(viewModel, "e2-tx-83");

            // With the flag false the removal is refused; with true it goes through, but
            // HasInvalidSettings turns on.
            Assert.False(viewModel.RemoveUserToSelection(column, "admin", false));
            Assert.True(viewModel.RemoveUserToSelection(column, "admin", true));
            Assert.True(viewModel.HasInvalidSettings);

            Assert.True(viewModel.AddUserToSelection(column, "carol"));
            // Making carol an administrator restores a valid state.
            viewModel.GetUnitViewModelFromColumnName(column).FindUser("carol").IsAdmin = true;
            Assert.False(viewModel.HasInvalidSettings);

            bool ended = false;
            // Cancelling in PreApplyRequested stops Apply before ChangeEnds is raised. The edits
            // therefore stay pending (IsDirty), and the unit still lists only admin.
            viewModel.PreApplyRequested += (s, e) => e.Value.CancelPreApply = true;
            viewModel.ChangeEnds += (s, e) => ended = true;
            viewModel.Apply();

            Assert.False(ended);
            Assert.True(viewModel.IsDirty);
            lock (units["e2-tx-83"].Sync) Assert.Equal(new[] { "admin" }, units["e2-tx-83"].Users.Select(u => u.Name));
        }

        /// <summary>
        /// Onboarding starts with the admin password counted as set and possession not done. The
        /// DevicePossession update then takes over both units and switches the main window to the
        /// white-list page.
        /// </summary>
        [Fact]
        public async Task OnBoarding_TakesPossessionOfTheUnits()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 72", "e2-rx-72", "127.0.0.2"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 73", "e2-tx-73", "127.0.0.3"));
            UnitAccess.Instance.SV2Credentials = Admin;
            await AddUnitsAsync((UnitURN.Extio3Rx, "127.0.0.2", "e2-rx-72"), (UnitURN.Extio3Tx, "127.0.0.3", "e2-tx-73"));
            var main = MainWindow();
            var onBoarding = new OnBoardingViewModel();

            onBoarding.Activate(main);
            Assert.True(onBoarding.AdminPasswordSet);
            Assert.False(onBoarding.DevicePossessionCompleted);
            // Neither the white-list page nor the user-management page is offered before
            // possession.
            Assert.False(onBoarding.CanShowWhitelist || onBoarding.CanShowUserManagement);
            // Possession completes asynchronously after ProcessUpdate, so the completion flags are
            // polled instead of read at once.
            onBoarding.ProcessUpdate(this, new AppAndDevice.EventArgs<OnBoardingSettingsType>(OnBoardingSettingsType.DevicePossession));

            Assert.True(await StandIn.WaitUntil(() => onBoarding.DevicePossessionCompleted && onBoarding.CanShowWhitelist));
            Assert.True(onBoarding.CanShowUserManagement);
            Assert.Equal(SettingPageCategory.WhiteList, main.CurrentlyDisplayedSettingPage);
            Assert.True(onBoarding.AllDevicesManaged);
            Assert.False(onBoarding.UsersSet);
            lock (units["e2-tx-73"].Sync) Assert.True(units["e2-tx-73"].FindUser("admin").IsAdmin);
            // After possession the transmitter has admin as an administrator, while the receiver
            // has no user under the StandIn default admin name.
            lock (units["e2-rx-72"].Sync) Assert.Null(units["e2-rx-72"].FindUser(StandInUnit.DefaultAdminUserName));
            onBoarding.Deactivate();
        }

        /// <summary>
        /// Seeds each unit with the Admin user, a second user carol and a white-list entry naming
        /// the other unit, so onboarding finds the white list and users already in place. Once
        /// onboarding ends, the first-boot flag must be set and must survive a serializer round
        /// trip.
        /// </summary>
        [Fact]
        public async Task OnBoarding_WithItsFourStepsSeenDone_SetsTheFirstBootFlag_ReadAfterASaveAndLoad()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 76", "e2-rx-76", "127.0.0.2"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 77", "e2-tx-77", "127.0.0.3"));
            // Each unit is edited under its Sync lock before it is added, so the monitor reads the
            // seeded state.
            foreach (var unit in units.Units)
            {
                lock (unit.Sync)
                {
                    unit.Users.Clear();
                    unit.Users.Add(new StandInUser { Name = Admin.UserName, Password = Admin.Password, IsAdmin = true });
                    unit.Users.Add(new StandInUser { Name = "carol", Password = "Car0l-secret" });
                    // The receiver allows the transmitter and the transmitter allows the receiver,
                    // which gives one allowed pair.
                    unit.CommonSettings.AllowedUnits.Add(unit.IsReceiver ? "e2-tx-77" : "e2-rx-76");
                }
            }

            UnitAccess.Instance.SV2Credentials = Admin;
            await AddUnitsAsync((UnitURN.Extio3Rx, "127.0.0.2", "e2-rx-76"), (UnitURN.Extio3Tx, "127.0.0.3", "e2-tx-77"));
            // Both units must have a Context before the white list is activated.
            Assert.True(await StandIn.WaitUntil(() => new[] { "e2-rx-76", "e2-tx-77" }.All(u => StandIn.Unit(u)?.Context != null)));
            var settings = new ClientSettings();
            var main = MainWindow(settings: settings);
            main.ActivateWhiteListManagement(new List<string>(), true);
            var onBoarding = new OnBoardingViewModel();

            Assert.False(main.IsFirstBootConfigurationDone);
            onBoarding.Activate(main);
            Assert.True(onBoarding.WhiteListConnectionCompleted && !onBoarding.UsersSet);
            // The white-list page is left (its rows go) before the users are read.
            main.WhiteListManagementViewModel.Deactivate();
            // User monitoring starts only after the white-list page is left. The two Update calls
            // then refresh the flags: UsersSet turns on and WhiteListConnectionCompleted turns
            // off.
            await main.StartSV2UsersManagementMonitorAsync(false);
            onBoarding.UpdateWhiteList();
            onBoarding.UpdateAdminPasswordAndUsers();
            Assert.True(onBoarding.UsersSet && !onBoarding.WhiteListConnectionCompleted);
            onBoarding.Deactivate();

            // Onboarding's Deactivate has written the flag into the ClientSettings passed to the
            // main window.
            Assert.True(settings.IsFirstBootConfigurationDone);
            // The settings are written with ClientSettings.Serializer and read back into a new
            // main window, which must report the flag from the loaded copy.
            using var stream = new System.IO.MemoryStream();
            ClientSettings.Serializer.WriteObject(stream, settings);
            stream.Position = 0;
            Assert.True(MainWindow(settings: (ClientSettings)ClientSettings.Serializer.ReadObject(stream)).IsFirstBootConfigurationDone);
            main.StopSV2UserManagementMonitor(false);
        }

        /// <summary>
        /// Three of the four units are added first. The persisted groups put the receiver in Desks,
        /// and wl-tx-92 and the not-yet-added wl-tx-94 in Racks, while wl-tx-93 has no persisted
        /// group.
        /// </summary>
        [Fact]
        public async Task WhiteListGroupFilter_HidesTheUncheckedGroups_AndAUnitAddedLaterKeepsItsGroup()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 91", "wl-rx-91", "127.0.0.2"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 92", "wl-tx-92", "127.0.0.3"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 93", "wl-tx-93", "127.0.0.4"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 94", "wl-tx-94", "127.0.0.5"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            await AddUnitsAsync((UnitURN.Extio3Rx, "127.0.0.2", "wl-rx-91"), (UnitURN.Extio3Tx, "127.0.0.3", "wl-tx-92"), (UnitURN.Extio3Tx, "127.0.0.4", "wl-tx-93"));
            Assert.True(await StandIn.WaitUntil(() => new[] { "wl-rx-91", "wl-tx-92", "wl-tx-93" }.All(u => StandIn.Unit(u)?.Context != null)));
            var groups = new System.Collections.ObjectModel.ObservableCollection<UnitPersistedInfo>
            {
                new UnitPersistedInfo("wl-rx-91", "Desks", 0), new UnitPersistedInfo("wl-tx-92", "Racks", 1), new UnitPersistedInfo("wl-tx-94", "Racks", 2),
            };
            var main = new MainWindowViewModel(new Sv2UsersManagementViewModel(new InMemorySecuredSettings(), "me@example.test"), new TxSettingsViewModel(false),
                new RxSettingsViewModel(false), new MultiExtio3SettingsViewModel(), new MultiExtio3SettingsViewModel(), new WhiteListViewModel(), groups, "1.0");
            var whiteList = main.WhiteListManagementViewModel;
            // Skips the first DevicesTable column, which holds the row keys, and sorts the rest so
            // comparisons ignore column order.
            string[] Columns() => whiteList.DevicesTable.Columns.Cast<DataColumn>().Skip(1).Select(c => c.ColumnName).OrderBy(c => c).ToArray();

            main.ActivateWhiteListManagement(new List<string>(), true);
            // Only transmitters become columns, so the receiver does not appear here.
            Assert.Equal(new[] { "wl-tx-92", "wl-tx-93" }, Columns());
            // Adding wl-tx-94 while the page is active must add its column without reactivating
            // the page.
            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Tx, new UnitUri("http://127.0.0.5"), CancellationToken.None, true));
            Assert.True(await StandIn.WaitUntil(() => Columns().Contains("wl-tx-94")));

            // Unchecking the new-unit group hides wl-tx-93, the only transmitter without a
            // persisted group, while wl-tx-94 keeps its Racks group even though it was added
            // later.
            whiteList.UnitsFilter.GroupNameFilters.Single(f => f.Item1 == DeviceTileViewModel.NewUnitGroupName).Item2 = false;
            whiteList.ApplyFilters();
            Assert.Equal(new[] { "wl-tx-92", "wl-tx-94" }, Columns());

            // Hiding Racks and showing new units again leaves only wl-tx-93.
            whiteList.UnitsFilter.GroupNameFilters.Single(f => f.Item1 == "Racks").Item2 = false;
            whiteList.UnitsFilter.GroupNameFilters.Single(f => f.Item1 == DeviceTileViewModel.NewUnitGroupName).Item2 = true;
            whiteList.ApplyFilters();
            Assert.Equal(new[] { "wl-tx-93" }, Columns());
            whiteList.Deactivate();
        }

        /// <summary>
        /// Saves wrong credentials to the file at Garvevik1CredentialsFilePath and checks that
        /// LoadMaevexPassword reads them into MaevexPassword. The unit then rejects that password,
        /// and leaving the prompt unanswered keeps it. Supplying the right password lets an apply
        /// succeed.
        /// </summary>
        [Fact]
        public async Task OlderFamilyPassword_IsLoadedAtStart_ARefusedOneIsChangedOrLeft_AndANewOneRefreshesTheUnit()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.MaevexEncoder, "Cam 81", "mx-81", "127.0.0.81"));
            // FileLocations and UserPersistedInfo are reached by reflection; CreateInstance with
            // true allows a non-public constructor.
            var appWindows = typeof(AppWindows.AppInit).Assembly;
            var file = (string)appWindows.GetType("AppWindows.FileLocations").GetField("Garvevik1CredentialsFilePath").GetValue(null);
            // The current file bytes are kept so the finally block can restore them, or delete the
            // file if none existed.
            var saved = System.IO.File.Exists(file) ? System.IO.File.ReadAllBytes(file) : null;
            var persisted = System.Activator.CreateInstance(appWindows.GetType("AppWindows.UserPersistedInfo"), true);
            try
            {
                Assert.True((bool)persisted.GetType().GetMethod("Save").Invoke(persisted, new object[] { new Credentials { UserName = "admin", Password = "Wr0ng-81" } }));
                AppWindows.AppInit.LoadMaevexPassword();
                Assert.Equal("Wr0ng-81", UnitAccess.Instance.MaevexPassword);
            }
            finally
            {
                if (saved != null) System.IO.File.WriteAllBytes(file, saved); else System.IO.File.Delete(file);
            }

            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.MaevexEncoder, new UnitUri("http://127.0.0.81"), CancellationToken.None, true));
            // With the wrong password, the unit comes up with UserPrivileges.IsAuthorized false.
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit("mx-81")?.UserPrivileges?.IsAuthorized == false));
            var viewModel = new MaevexEncoderSettingsViewModel(new System.Collections.ObjectModel.ObservableCollection<Maevex.Types.VideoParameters>());
            viewModel.ActivateViewModel(StandIn.Unit("mx-81"), null);
            CredentialsViewModel asked = null;
            string typed = null;
            // Answers the credentials prompt at once: when typed is set it becomes the password,
            // then TaskCompletion is completed with true.
            viewModel.CredentialsRequested += (s, e) =>
            {
                asked = e.ViewModel;
                if (typed != null) UnitAccess.Instance.MaevexPassword = typed;
                asked.TaskCompletion.TrySetResult(true);
            };

            // typed is still null, so the password stays unchanged, the check returns false, and
            // the prompt is not marked as first time.
            Assert.False(await viewModel.EnsureCredentialsPresentAsync());
            Assert.False(asked.IsFirstTime);
            Assert.Equal("Wr0ng-81", UnitAccess.Instance.MaevexPassword);

            // Without a password the settings are read but edits refused; the apply right after
            // the password is given goes through.
            UnitAccess.Instance.MaevexPassword = null;
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit("mx-81")?.Context != null));
            // Reactivating after the password is cleared hands the view model the unit with its
            // Context, and Synchronize then loads the settings before the edit.
            viewModel.DeactivateViewModel();
            viewModel.ActivateViewModel(StandIn.Unit("mx-81"), null);
            viewModel.Synchronize();
            viewModel.EncodingTargetBitRate = 6.5;
            // This time the prompt supplies the StandIn default password, so the check passes and
            // the following ApplyAsync must complete fully.
            typed = StandInUnit.DefaultMaevexPassword;
            Assert.True(await viewModel.EnsureCredentialsPresentAsync());
            var results = await viewModel.ApplyAsync();
            viewModel.DeactivateViewModel();
            Assert.True(results.IsCompleteSuccess(), results.ToString());
        }

        /// <summary>
        /// The receiver gets two connected outputs. Allowing the transmitter in the white-list cell
        /// but unchecking the second video output must write allowed entries on both units and
        /// leave only output index 0 allowed in the receiver's connection settings.
        /// </summary>
        [Fact]
        public async Task WhiteListCellAllowsTheTransmitter_OnOneMonitorOnly()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 12", "e2-rx-12", "127.0.0.2"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 13", "e2-tx-13", "127.0.0.3"));
            lock (units["e2-rx-12"].Sync)
            {
                units["e2-rx-12"].CommonInformation.OutputsInformation = new[]
                {
                    new OutputInformation { PortIndex = 0, AVSupport = AVCombination.AudioVideo, Video = new VideoOutputInformation { IsConnected = true } },
                    new OutputInformation { PortIndex = 1, AVSupport = AVCombination.AudioVideo, Video = new VideoOutputInformation { IsConnected = true } },
                };
            }
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            await AddUnitsAsync((UnitURN.Extio3Rx, "127.0.0.2", "e2-rx-12"), (UnitURN.Extio3Tx, "127.0.0.3", "e2-tx-13"));
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit("e2-rx-12")?.Context != null && StandIn.Unit("e2-tx-13")?.Context != null));
            var main = MainWindow();
            var whiteList = main.WhiteListManagementViewModel;

            main.ActivateWhiteListManagement(new List<string>(), true);
            // Rows are keyed by receiver uuid in column 0 and columns are named by transmitter
            // uuid; the cell holds a WhiteListItemViewModel.
            var cell = whiteList.DevicesTable.Rows.Cast<DataRow>().First(r => (string)r[0] == "e2-rx-12")["e2-tx-13"] as WhiteListItemViewModel;
            Assert.Equal(WhiteListItemViewModel.AccessType.Forbidden, cell.Access);
            cell.Access = WhiteListItemViewModel.AccessType.Allowed;
            cell.MonitorManagementViewModel.VideoOutputs[1].AllowVideoOutput = false;
            // The access change and the output edit make the window's apply available.
            Assert.True(main.IsApplyEnabled);

            MultiUnitOperationResultEventArgs ends = null;
            // Only the first ChangeEnds is kept, even if the event fires more than once.
            whiteList.ChangeEnds += (s, e) => ends = ends ?? e;
            main.ExecuteApplyOnUIThread();
            Assert.True(ends.Exception == null, ends.Exception?.ToString());
            var results = await Task.WhenAll(ends.CompletionInfoByTasks.Keys);

            // One result per unit, because both the transmitter and the receiver are written.
            Assert.Equal(2, results.Length);
            Assert.All(results, r => Assert.True(r.IsSuccess, r.Details));
            lock (units["e2-tx-13"].Sync) Assert.Contains("e2-rx-12", units["e2-tx-13"].CommonSettings.AllowedUnits);
            lock (units["e2-rx-12"].Sync)
            {
                Assert.Contains("e2-tx-13", units["e2-rx-12"].CommonSettings.AllowedUnits);
                Assert.Equal(new[] { 0 }, units["e2-rx-12"].RxSettings.ConnectionSettingsByTransmitters["e2-tx-13"].AllowedOutputIndexes);
            }
            whiteList.Deactivate();
        }
    }
}
