/*
 * Drives the Extio3 transmitter and receiver settings view models end to end. Each test starts
 * units, adds them through UnitAccess, waits until UnitDistributionCenter holds their snapshot,
 * binds a view model to it, edits properties, applies, and then reads the unit's settings under
 * its Sync lock. The helpers fix the order: add the unit and wait for a context, start discovery
 * once per hub, activate the view model, synchronize, and assert IsDirty before applying. Further
 * tests cover export and import of chosen setting groups, a user-defined configuration library,
 * EDID editing, device secrets, user privileges, validation that blocks Apply, and prompts when a
 * unit changes while it is being edited.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon.Util;
using Autofac;
using AppCommon.ViewModels;
using DeviceStandIn;
using Extio3.Types;
using KVMClient;
using Xunit;
using DeviceType = Extio3.Types.DeviceType;

namespace Tests
{
    public class Extio3SettingsJobsTests
    {
        /// <summary>
        /// Adds the unit by URN and address, waits until the unit has a context, then waits until
        /// the hub hands out its snapshot. View models are activated from that snapshot, so
        /// returning earlier could leave them with nothing to bind to.
        /// </summary>
        private static async Task<UnitSnapshot> AddedUnit(string urn, string address, string uuid)
        {
            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(urn, new UnitUri("http://" + address), CancellationToken.None, true));
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit(uuid)?.Context != null));
            // started begins as null, so the first call always starts discovery; later calls start
            // it again only when Instance is a different object.
            if (started != UnitDistributionCenter.Instance)
            {
                // Started once per hub, as the program does: a second start would race its own reports.
                started = UnitDistributionCenter.Instance;
                started.StartDiscovery();
            }
            // GetUnit can return null until discovery has reported the unit, so the test waits
            // before the call that returns it.
            Assert.True(await StandIn.WaitUntil(() => UnitDistributionCenter.Instance.GetUnit(uuid) != null));
            return UnitDistributionCenter.Instance.GetUnit(uuid);
        }

        /// <summary>
        /// Static, so it lasts across the tests of this class; it holds the hub on which
        /// StartDiscovery last ran.
        /// </summary>
        private static UnitDistributionCenter started;

        private static StandInUnits Start(params StandInUnitSpec[] specs)
        {
            // Credentials return to the default admin on every start, so a test that needs another
            // user must set its own after Start, as the non-admin test does.
            var units = StandIn.Start(specs);
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            return units;
        }

        private static async Task<TxSettingsViewModel> TxViewModel(string uuid, string address)
        {
            // The view model is activated on the hub's snapshot with no window, and Synchronize
            // then fills the edit fields from that snapshot.
            var viewModel = new TxSettingsViewModel(false);
            viewModel.ActivateViewModel(await AddedUnit(UnitURN.Extio3Tx, address, uuid), null);
            viewModel.Synchronize();
            return viewModel;
        }

        private static async Task<RxSettingsViewModel> RxViewModel(string uuid, string address)
        {
            var viewModel = new RxSettingsViewModel(false);
            viewModel.ActivateViewModel(await AddedUnit(UnitURN.Extio3Rx, address, uuid), null);
            // Synchronize runs only after the connection sources have finished loading and a
            // further fixed 200 ms pause.
            Assert.True(await StandIn.WaitUntil(() => !viewModel.LoadingConnectionSourcesInProgress));
            await Task.Delay(200);
            viewModel.Synchronize();
            return viewModel;
        }

        private static async Task ApplyAsync(Extio3SettingsViewModelBase viewModel)
        {
            // Asserting IsDirty first makes a test fail here when its edits did not register,
            // instead of passing on an apply that had nothing to send.
            Assert.True(viewModel.IsDirty);
            var result = await viewModel.ApplyAsync();
            Assert.True(result.IsSuccess, result.ToString());
        }

        /// <summary>A base EDID block: the header, a manufacturer ID, a monitor name and a right checksum.</summary>
        private static byte[] Edid(string monitorName)
        {
            var edid = new byte[EdidInformation.EdidBlockLength];
            new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x4C, 0x2D }.CopyTo(edid, 0);
            edid[57] = 0xFC;
            // The name ends with a newline, and every byte not written stays zero.
            System.Text.Encoding.ASCII.GetBytes(monitorName + "\n").CopyTo(edid, 59);
            // The last byte makes the first 128 bytes sum to a multiple of 256. For example, if
            // the others sum to 1000, then 1000 % 256 is 232 and this byte is 24, giving 1024.
            // When the sum is already a multiple, 256 - 0 casts to a byte of 0.
            edid[127] = (byte)(256 - edid.Take(127).Sum(b => b) % 256);
            return edid;
        }

        [Fact]
        public async Task UnitIsRenamed()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-13", "127.0.0.31"));
            var viewModel = await TxViewModel("d1-tx-13", "127.0.0.31");

            viewModel.CommonDeviceProperties.FriendlyName = "Rack renamed";
            await ApplyAsync(viewModel);

            // Unit state is read under its Sync lock here and in every test below, so the check
            // does not race the unit's own updates.
            lock (units["d1-tx-13"].Sync) Assert.Equal("Rack renamed", units["d1-tx-13"].CommonSettings.FriendlyName);
        }

        [Fact]
        public async Task InterfaceMtuIsApplied_AndOnlyAReceiverChangesMode()
        {
            using var units = Start(
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-14", "127.0.0.32"),
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", "d1-rx-14", "127.0.0.33"));
            var tx = await TxViewModel("d1-tx-14", "127.0.0.32");

            // Monitoring starts after the view model is bound, so the hub receives the updates the
            // unit sends after the network apply.
            await UnitAccess.Instance.StartMonitoringAsync();
            Assert.False(tx.NetworkViewModel.EnableEapTls);
            // MTU, EAP-TLS and the EAPOL version change together in one apply.
            tx.NetworkViewModel.EthernetInterface1ControlViewModel.MTU = 1400;
            tx.NetworkViewModel.EnableEapTls = true;
            tx.NetworkViewModel.EapolVersion = EapolVersion.EAPOLv1;
            await ApplyAsync(tx);

            // A unit update seen during a network apply ends the wait before the answer: the unit may still be applying.
            Assert.True(await StandIn.WaitUntil(() => { lock (units["d1-tx-14"].Sync) return units["d1-tx-14"].CommonSettings.EapolVersion == EapolVersion.EAPOLv1; }));
            lock (units["d1-tx-14"].Sync)
            {
                Assert.Equal(1400, units["d1-tx-14"].CommonSettings.FirstEthernetInterface.MTU);
                Assert.True(units["d1-tx-14"].CommonSettings.EnableEapTls);
                Assert.Equal(EapolVersion.EAPOLv1, units["d1-tx-14"].CommonSettings.EapolVersion);
            }
            // The hub's snapshot must show the new EAPOL version before the network view model is
            // reset and refilled from it, which checks that the applied values read back from the
            // unit.
            Assert.True(await StandIn.WaitUntil(() => UnitDistributionCenter.Instance.GetUnit("d1-tx-14").Context.CommonSettings.EapolVersion == EapolVersion.EAPOLv1));
            tx.NetworkViewModel.Reset();
            tx.NetworkViewModel.Synchronize(UnitDistributionCenter.Instance.GetUnit("d1-tx-14"));
            Assert.True(tx.NetworkViewModel.EnableEapTls);
            Assert.Equal(EapolVersion.EAPOLv1, tx.NetworkViewModel.EapolVersion);
            // A transmitter's operational mode cannot be changed, so the call returns
            // NotSupported.
            Assert.Equal(ResultValue.NotSupported, (await tx.ChangeOperationalModeAsync()).Value);

            // A fresh receiver reports Receiver mode: the single-unit change switches it to WAN, as the multi-unit one does.
            var rx = await RxViewModel("d1-rx-14", "127.0.0.33");
            Assert.False(rx.NetworkViewModel.IsWanModeEnabled);
            Assert.True((await rx.ChangeOperationalModeAsync()).IsSuccess);
            lock (units["d1-rx-14"].Sync) Assert.True(units["d1-rx-14"].IsWanModeEnabled);
            // Each check refills the network view model from the hub's latest snapshot, so the
            // wait ends once that snapshot shows WAN mode.
            Assert.True(await StandIn.WaitUntil(() => { rx.NetworkViewModel.Synchronize(UnitDistributionCenter.Instance.GetUnit("d1-rx-14")); return rx.NetworkViewModel.IsWanModeEnabled; }));

            // The unit is switched to the other WAN mode and signals the change. The wait lets the
            // view model's LatestSnapshot catch up, and the mode change must also succeed from
            // that state.
            lock (units["d1-rx-14"].Sync) { units["d1-rx-14"].CommonInformation.OperationalMode = OperationalMode.WAN_Side_Receives_LAN_Side_Transmits; units["d1-rx-14"].CommonInfoChanged(); }
            Assert.True(await StandIn.WaitUntil(() => rx.LatestSnapshot.Context.CommonInformation.OperationalMode == OperationalMode.WAN_Side_Receives_LAN_Side_Transmits));
            Assert.True((await rx.ChangeOperationalModeAsync()).IsSuccess);
        }

        [Fact]
        public async Task OtherSettingsAreApplied()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-15", "127.0.0.34"));
            var viewModel = await TxViewModel("d1-tx-15", "127.0.0.34");

            // Audit logging starts off, so enabling it is a real change for the apply to send.
            Assert.False(viewModel.EnableAuditLogs);
            viewModel.AllowForceReboot = true;
            viewModel.DisableAudio = true;
            viewModel.AllowLocalConsole = true;
            viewModel.EnableAuditLogs = true;
            viewModel.AuditLogMinLevel = SyslogSeverity.Warning;
            await ApplyAsync(viewModel);

            lock (units["d1-tx-15"].Sync)
            {
                Assert.True(units["d1-tx-15"].CommonSettings.AllowForceReboot);
                Assert.True(units["d1-tx-15"].CommonSettings.DisableAudio);
                Assert.True(units["d1-tx-15"].TxSettings.AllowLocalConsole);
                Assert.True(units["d1-tx-15"].CommonSettings.EnableAuditLogs);
                Assert.Equal(SyslogSeverity.Warning, units["d1-tx-15"].CommonSettings.AuditLogMinLevel);
            }
            // Once the view model's snapshot shows the new level, the two nullable fields are
            // cleared, and Synchronize must refill them from that snapshot.
            Assert.True(await StandIn.WaitUntil(() => viewModel.LatestSnapshot.Context.CommonSettings.AuditLogMinLevel == SyslogSeverity.Warning));
            viewModel.EnableAuditLogs = null;
            viewModel.AuditLogMinLevel = null;
            viewModel.Synchronize();
            Assert.True(viewModel.EnableAuditLogs);
            Assert.Equal(SyslogSeverity.Warning, viewModel.AuditLogMinLevel);
        }

        [Fact]
        public async Task LedBlinksAndStops()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-16", "127.0.0.35"));
            var viewModel = await TxViewModel("d1-tx-16", "127.0.0.35");

            Assert.True((await viewModel.EnableIdentifyBoardLed()).IsSuccess);
            lock (units["d1-tx-16"].Sync) Assert.True(units["d1-tx-16"].CommonInformation.IsIdentificationModeEnabled);
            Assert.True((await viewModel.DisableIdentifyBoardLed()).IsSuccess);
            lock (units["d1-tx-16"].Sync) Assert.False(units["d1-tx-16"].CommonInformation.IsIdentificationModeEnabled);
        }

        [Fact]
        public async Task ExportedSettingsAreImportedForTheChosenGroupsOnly()
        {
            using var units = Start(
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack A", "d1-tx-17a", "127.0.0.36"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack B", "d1-tx-17b", "127.0.0.37"));
            // The settings are set on the source unit before its view model exists, so the export
            // reads them from the unit.
            lock (units["d1-tx-17a"].Sync)
            {
                units["d1-tx-17a"].TxSettings.GuestConstraint = GuestConnectionConstraint.NoGuests;
                units["d1-tx-17a"].TxSettings.AllowLocalConsole = true;
                units["d1-tx-17a"].TxSettings.NetworkCongestionControl = NetworkCongestionControlLevel.High;
            }
            // The export must carry the source unit's congestion level.
            var exported = (await TxViewModel("d1-tx-17a", "127.0.0.36")).CreateConfigurationToExport(false);
            Assert.Equal(NetworkCongestionControlLevel.High, exported.SavedTxSettings.NetworkCongestionControl);
            var target = await TxViewModel("d1-tx-17b", "127.0.0.37");
            var selection = new SettingsSelectionViewModel(DeviceType.Transmitter);
            selection.DisableAll();
            // Connection and Monitors are both asked for, but the next assertion expects only
            // Connection to remain for a transmitter selection.
            selection.SelectedSettings = SettingsSelection.Connection | SettingsSelection.Monitors;

            Assert.Equal(SettingsSelection.Connection, selection.SelectedSettings);
            target.SelectConfiguration(exported, selection.SelectedSettings);
            await ApplyAsync(target);

            lock (units["d1-tx-17b"].Sync)
            {
                Assert.Equal(GuestConnectionConstraint.NoGuests, units["d1-tx-17b"].TxSettings.GuestConstraint);
                // Local console is outside the chosen group, so the target keeps its own false
                // value while it takes the guest constraint from Connection.
                Assert.False(units["d1-tx-17b"].TxSettings.AllowLocalConsole);
            }

            // A configuration of a unit with one interface sets that interface's IP configuration.
            exported.SavedCommonSettings.FirstEthernetInterface.IpConfiguration = IpConfiguration.IPv4Only;
            // With the second interface cleared, this becomes a one-interface configuration.
            // Selecting only Network then sets interface 1's IP configuration in the view model,
            // with no apply.
            exported.SavedCommonSettings.SecondEthernetInterface = null;
            target.SelectConfiguration(exported, SettingsSelection.Network);
            Assert.Equal(IpConfiguration.IPv4Only, target.NetworkViewModel.EthernetInterface1ControlViewModel.IpConfiguration);
        }

        /// <summary>The program's library of user-defined configurations, in a folder of the test.</summary>
        private sealed class FolderLibrary : AppWindows.ExportedConfigurationController
        {
            /// <summary>
            /// A new folder name per instance; the test deletes the folder in its finally.
            /// </summary>
            public override string UserDefinedConfigurationPath { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Configurations-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public async Task ConfigurationCreatedFromAUnit_IsSelectedAndAppliedToAnother()
        {
            using var units = Start(
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack C", "h23-tx-17c", "127.0.23.1"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack D", "h23-tx-17d", "127.0.23.2"));
            lock (units["h23-tx-17c"].Sync)
            {
                units["h23-tx-17c"].TxSettings.GuestConstraint = GuestConnectionConstraint.NoGuests;
                units["h23-tx-17c"].CommonSettings.TimeSettings = new TimeSettings { IsNTPEnabled = true, NTPServerAddress = "127.0.0.1", TimeZone = "Europe/Paris" };
            }
            var folder = new FolderLibrary();
            // The current container is kept and replaced by one that serves FolderLibrary as
            // ExportedConfigurationControllerBase, so saving and listing configurations use the
            // test folder. The finally puts the kept container back so later tests get it.
            var previous = AppCommon.IoCContainer.Container;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folder).As<AppCommon.ExportedConfigurationControllerBase>();
            AppCommon.IoCContainer.Container = builder.Build();
            try
            {
                // As the Create button's window does: the unit's current settings, named and saved.
                var source = await TxViewModel("h23-tx-17c", "127.0.23.1");
                // The configuration is saved under a name so the library below can find it by that
                // name.
                new ExportedConfigurationViewModel(source.CreateConfigurationToExport(false), ExportedConfigurationViewModel.UserDefinedGroup, true) { Name = "Racks" }.Save();
                // As the Select button's window does: the saved one chosen for the other unit.
                var target = await TxViewModel("h23-tx-17d", "127.0.23.2");
                // IncludeTime is set so the saved time settings are applied as well; the NTP and
                // time zone assertion depends on it.
                var library = new AllExportedConfigurationViewModel(target) { IncludeTime = true };
                // Assert.Single with a predicate fails if the name matches none or several saved
                // configurations.
                library.Select(Assert.Single(library.UserDefinedConfigurations, c => c.Name == "Racks"));
                await ApplyAsync(target);

                lock (units["h23-tx-17d"].Sync)
                {
                    Assert.Equal(GuestConnectionConstraint.NoGuests, units["h23-tx-17d"].TxSettings.GuestConstraint);
                    Assert.Equal((true, "127.0.0.1", "Europe/Paris"), (units["h23-tx-17d"].CommonSettings.TimeSettings.IsNTPEnabled, units["h23-tx-17d"].CommonSettings.TimeSettings.NTPServerAddress, units["h23-tx-17d"].CommonSettings.TimeSettings.TimeZone));
                }
            }
            finally
            {
                AppCommon.IoCContainer.Container = previous;
                System.IO.Directory.Delete(folder.UserDefinedConfigurationPath, true);
            }
        }

        [Fact]
        public async Task ReceiverExportCarriesHotKeysAndSerialPort_AndIsImported()
        {
            using var units = Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk A", "h19-rx-17a", "127.0.19.1"),
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk B", "h19-rx-17b", "127.0.19.2"));
            lock (units["h19-rx-17a"].Sync)
            {
                // The serial port, a hot key and the source filter are set on the source unit, but
                // only the serial-port and keyboard-shortcut groups are selected for import below.
                units["h19-rx-17a"].RxSettings.Rs232.IsEnabled = true;
                units["h19-rx-17a"].RxSettings.Rs232.BaudRate = 19200;
                units["h19-rx-17a"].RxSettings.HotKeys.OSDInvoke = new KeyCombination(Key.F9, new[] { Key.LEFT_CONTROL });
                units["h19-rx-17a"].RxSettings.FilterSourcesList = FilterSourcesList.FilterConnectedSources;
            }
            var exported = (await RxViewModel("h19-rx-17a", "127.0.19.1")).CreateConfigurationToExport(false);
            var target = await RxViewModel("h19-rx-17b", "127.0.19.2");

            // Both values must be in the export. The filter is checked only here, since its group
            // is not imported.
            Assert.Equal(19200, exported.SavedRxSettings.Rs232.BaudRate);
            Assert.Equal(FilterSourcesList.FilterConnectedSources, exported.SavedRxSettings.FilterSourcesList);
            var selection = new SettingsSelectionViewModel(DeviceType.Receiver);
            selection.DisableAll();
            // As SettingsSelectionWindow's check boxes do, one group at a time.
            selection.Groups.Where(g => g.Setting == SettingsSelection.RS232 || g.Setting == SettingsSelection.KeyboardShortcuts).ToList().ForEach(g => g.IsSelected = true);
            target.SelectConfiguration(exported, selection.SelectedSettings);
            await ApplyAsync(target);

            lock (units["h19-rx-17b"].Sync)
            {
                Assert.Equal(19200, units["h19-rx-17b"].RxSettings.Rs232.BaudRate);
                // The expected combination is a new instance, so this comparison depends on
                // KeyCombination's equality rather than on reference equality.
                Assert.Equal(new KeyCombination(Key.F9, new[] { Key.LEFT_CONTROL }), units["h19-rx-17b"].RxSettings.HotKeys.OSDInvoke);
            }
        }

        [Fact]
        public async Task StreamingIsApplied_AndTheKeyIsSetAndRemoved()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-18", "127.0.0.38"));
            var viewModel = await TxViewModel("d1-tx-18", "127.0.0.38");

            // Encoding quality and routing scheme are applied together in one apply.
            viewModel.StreamingSettingsViewModel.EncodingQuality = EncodingQualityLevel.High;
            viewModel.StreamingSettingsViewModel.RoutingScheme = RoutingScheme.Multicast;
            await ApplyAsync(viewModel);
            lock (units["d1-tx-18"].Sync)
            {
                Assert.Equal(EncodingQualityLevel.High, units["d1-tx-18"].TxSettings.EncodingQuality);
                Assert.Equal(RoutingScheme.Multicast, units["d1-tx-18"].TxSettings.RoutingScheme);
            }

            // The key's validity is checked through DeviceSecretViewModel before it is sent.
            // Setting and removing the secret go straight to the unit, with no apply.
            var key = new DeviceSecretViewModel(DeviceSecretType.ExtioPrimary) { Secret = "Str3am-key!" };
            Assert.Equal(DeviceSecretValididy.NoError, key.SecretValidity);
            Assert.True((await viewModel.SetDeviceSecretAsync(DeviceSecretType.ExtioPrimary, key.Secret, CancellationToken.None)).IsSuccess);
            lock (units["d1-tx-18"].Sync) Assert.Equal("Str3am-key!", units["d1-tx-18"].DeviceSecrets[DeviceSecretType.ExtioPrimary]);
            Assert.True((await viewModel.RemoveDeviceSecretAsync(DeviceSecretType.ExtioPrimary, CancellationToken.None)).IsSuccess);
            lock (units["d1-tx-18"].Sync) Assert.False(units["d1-tx-18"].DeviceSecrets.ContainsKey(DeviceSecretType.ExtioPrimary));
        }

        [Fact]
        public async Task ConnectionConstraintsAreApplied()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-19", "127.0.0.39"));
            var viewModel = await TxViewModel("d1-tx-19", "127.0.0.39");

            // The view model's GuestConstraint and ShowConnectedUserName end up as the unit's
            // GuestConstraint and ShowConnectedUser.
            viewModel.GuestConstraint = GuestConnectionConstraint.AnyContinuous;
            viewModel.ShowConnectedUserName = false;
            await ApplyAsync(viewModel);

            lock (units["d1-tx-19"].Sync)
            {
                Assert.Equal(GuestConnectionConstraint.AnyContinuous, units["d1-tx-19"].TxSettings.GuestConstraint);
                Assert.False(units["d1-tx-19"].TxSettings.ShowConnectedUser);
            }
        }

        [Fact]
        public async Task ImportedEdidIsFixedOnTheSelectedInput()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-20", "127.0.0.40"));
            var viewModel = await TxViewModel("d1-tx-20", "127.0.0.40");
            var edidViewModel = viewModel.EdidManagementViewModel;
            // EDID items load after activation, so the test waits for the single item before
            // selecting its input.
            Assert.True(await StandIn.WaitUntil(() => edidViewModel.Items.Single().IsLoaded));

            edidViewModel.Items.Single().Inputs.Single().IsSelected = true;
            edidViewModel.UpdateSelectedInputsWithImportedEdid("wall.bin", Edid("Wall"));
            // The name shown for the selected port comes from the imported block that Edid builds.
            Assert.Equal("SAM Wall", edidViewModel.SelectedPortsByUnit.Single().Item2.EdidName);
            await ApplyAsync(viewModel);

            lock (units["d1-tx-20"].Sync)
            {
                // After the apply, the first input holds the same bytes as a fixed EDID, and the
                // EDID view model is clean.
                Assert.True(units["d1-tx-20"].FixedEdids[0].IsFixed);
                Assert.Equal(Edid("Wall"), units["d1-tx-20"].FixedEdids[0].Information.Edid);
            }
            Assert.False(edidViewModel.IsDirty);
        }

        [Fact]
        public async Task EdidChangedOnTheUnitWhileEdited_IsTakenOnlyWhenTheUserAccepts()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-20b", "127.0.0.41"));
            var viewModel = await TxViewModel("d1-tx-20b", "127.0.0.41");
            // Monitoring is needed so that the EDID change made on the unit reaches the program.
            await UnitAccess.Instance.StartMonitoringAsync();
            var edidViewModel = viewModel.EdidManagementViewModel;
            Assert.True(await StandIn.WaitUntil(() => edidViewModel.Items.Single().IsLoaded));
            var input = edidViewModel.Items.Single().Inputs.Single();
            input.IsSelected = true;
            // An empty EDID on the selected input makes the view model dirty, so the change made
            // on the unit below conflicts with a local edit.
            edidViewModel.UpdateSelectedInputsWithEmptyEdid();
            var asked = new List<string>();
            // The handler records the affected devices and accepts the change.
            // ImportExternalChangesRequested is static, so the handler is removed in finally to
            // keep it out of other tests.
            EventHandler<ImportExternalChangesEventArgs> accept = (s, e) => { asked.AddRange(e.AffectedDevices); e.AcceptChanges = true; };
            EdidManagementViewModel.ImportExternalChangesRequested += accept;
            try
            {
                lock (units["d1-tx-20b"].Sync)
                {
                    units["d1-tx-20b"].FixedEdids[0] = new EdidSettings { IsFixed = true, Information = new EdidInformation { Edid = Edid("Other") } };
                    units["d1-tx-20b"].EdidsChanged();
                }

                Assert.True(await StandIn.WaitUntil(() => asked.Count > 0 && !edidViewModel.IsDirty));
            }
            finally
            {
                EdidManagementViewModel.ImportExternalChangesRequested -= accept;
            }

            // Affected devices are listed by friendly name. After acceptance, the input's
            // uncommitted settings hold the unit's new block.
            Assert.Equal(new[] { "Rack" }, asked);
            Assert.Equal(Edid("Other"), input.UncommittedEdidSettings.Information.Edid);
        }

        [Fact]
        public async Task EdidEditRules_InvalidBlocks_FixedOrCachedModes_AndBackToCurrent()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-20c", "127.0.0.50"));
            var viewModel = await TxViewModel("d1-tx-20c", "127.0.0.50");
            var edidViewModel = viewModel.EdidManagementViewModel;
            Assert.True(await StandIn.WaitUntil(() => edidViewModel.Items.Single().IsLoaded));
            var input = edidViewModel.Items.Single().Inputs.Single();
            // The unit's item is selected rather than its input, and the updates below still
            // change that input.
            edidViewModel.Items.Single().IsSelected = true;

            // A 100-byte block is invalid, which makes both the EDID view model and the whole
            // settings view model invalid.
            edidViewModel.UpdateSelectedInputsWithImportedEdid("short.bin", new byte[100]);
            Assert.False(edidViewModel.IsValid);
            Assert.True(viewModel.HasInvalidSettings);

            // Taking the current EDID as a manual fixed one replaces the invalid edit: the input
            // becomes fixed, dirty and valid.
            edidViewModel.UpdateSelectedInputsWithCurrentEdid(updateManualFixedEdids: true, updateCachedEdids: false);
            Assert.True(input.IsFixed && input.IsDirty && edidViewModel.IsValid);

            // Taking it as a cached EDID returns the input to the unit's state, so the input and
            // the whole view model are clean again.
            edidViewModel.UpdateSelectedInputsWithCurrentEdid(updateManualFixedEdids: false, updateCachedEdids: true);
            Assert.False(input.IsFixed || input.IsDirty || viewModel.IsDirty);
        }

        [Fact]
        public async Task ApplyByAUserWhoIsNotAdmin_IsRefusedWithoutReachingTheUnit()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-na", "127.0.0.51"));
            // The non-admin user is added under the unit's lock before the view model exists. The
            // credentials are switched to that user after Start has set the admin.
            lock (units["d1-tx-na"].Sync) units["d1-tx-na"].Users.Add(new StandInUser { Name = "operator", Password = "0perator-pass", IsAdmin = false });
            UnitAccess.Instance.SV2Credentials = new Credentials { UserName = "operator", Password = "0perator-pass" };
            var viewModel = await TxViewModel("d1-tx-na", "127.0.0.51");

            viewModel.CommonDeviceProperties.FriendlyName = "Renamed";
            // ApplyAsync is called directly rather than through the helper, because the helper
            // asserts success.
            var result = await viewModel.ApplyAsync();

            Assert.Equal(ResultValue.Insufficient_User_Privileges, result.Value);
            lock (units["d1-tx-na"].Sync) Assert.Equal("Rack", units["d1-tx-na"].CommonSettings.FriendlyName);
        }

        [Fact]
        public async Task OnlyTheAllowedHidDeviceIsWhiteListed()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", "d1-rx-25", "127.0.0.42"));
            var viewModel = await RxViewModel("d1-rx-25", "127.0.0.42");
            var usb = viewModel.UsbSettingsViewModel;

            // With allow-all off, only the marked HID device goes on the unit's white list, and
            // non-HID devices stay permitted.
            usb.AllowAllHIDDevices = false;
            usb.UsbHIDDevices.Single(d => d.GeneratedID == "usb-kbd-1").IsAllowed = true;
            await ApplyAsync(viewModel);

            lock (units["d1-rx-25"].Sync)
            {
                Assert.False(units["d1-rx-25"].RxSettings.PermitAllUsbHidDevices);
                Assert.True(units["d1-rx-25"].RxSettings.PermitAllUsbNonHidDevices);
                Assert.Equal("usb-kbd-1", units["d1-rx-25"].RxSettings.UsbDevicesWhiteList.Single().GeneratedID);
            }
        }

        [Fact]
        public async Task OsdSettingsAreApplied()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", "d1-rx-27", "127.0.0.43"));
            var viewModel = await RxViewModel("d1-rx-27", "127.0.0.43");
            // Languages and keyboards are fetched from the unit, so the chosen entries are ones
            // the unit offers.
            var (languages, keyboards) = await UnitAccess.Instance.SV2Controller.GetAvailableLanguagesAndKeyboardsAsync("d1-rx-27", viewModel.CommonDeviceProperties.Uri);

            // OSDControl.Disabled is expected to set both RemoteTransmitterSelectionOnly and
            // MinimizeOSDDetails on the unit.
            viewModel.OSDControl = OSDControl.Disabled;
            viewModel.EnableAutoLogOutWhenIdle = true;
            viewModel.DefaultOSDLanguage = languages.Single(l => l.Code == "fr-CA");
            viewModel.DefaultOSDKeyboardLayout = keyboards.Single(k => k.Code == "ca-fr");
            await ApplyAsync(viewModel);

            lock (units["d1-rx-27"].Sync)
            {
                var settings = units["d1-rx-27"].RxSettings;
                Assert.True(settings.RemoteTransmitterSelectionOnly && settings.MinimizeOSDDetails);
                Assert.True(settings.EnableAutoLogOutWhenIdle);
                Assert.Equal("fr-CA", settings.DefaultOSDLanguage.Code);
                Assert.Equal("ca-fr", settings.DefaultOSDKeyboard.Code);
            }
            Assert.False(viewModel.OsdDisplaySelectionViewModel.IsDirty);
        }

        [Fact]
        public async Task ManualDiscoveryAddressesAreApplied()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", "d1-rx-29", "127.0.0.44"));
            var viewModel = await RxViewModel("d1-rx-29", "127.0.0.44");
            var discovery = viewModel.ManualTransmittersDiscoveryViewModel;

            // One address and one network are added, and the unit stores each in its own list.
            discovery.DiscreteIPAddressList.Add("127.0.0.99");
            discovery.IPNetworksList.Add(new IPV4Network("127.0.1.0", 24));
            await ApplyAsync(viewModel);

            lock (units["d1-rx-29"].Sync)
            {
                Assert.Equal(new[] { "127.0.0.99" }, units["d1-rx-29"].RxSettings.IPV4AddressesToScan);
                Assert.Single(units["d1-rx-29"].RxSettings.IPV4NetworksToScan);
            }
        }

        [Fact]
        public async Task SubnetTypedAsAnAddressAndMaskIsStoredAsItsNetwork()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", "h19-rx-29", "127.0.19.3"));
            // The unit's network list is emptied first, so Single below sees only the added
            // network.
            lock (units["h19-rx-29"].Sync) units["h19-rx-29"].RxSettings.IPV4NetworksToScan = new HashSet<IPV4Network>();
            var viewModel = await RxViewModel("h19-rx-29", "127.0.19.3");
            var discovery = viewModel.ManualTransmittersDiscoveryViewModel;

            discovery.IPAddress = "127.0.3.77";
            discovery.SubnetMaskBits = 24;
            // As ManualTransmittersDiscoveryView's Add button does.
            discovery.IPNetworksList.Add(new IPV4Network(discovery.SubnetIPAddress, discovery.SubnetMaskBits));
            await ApplyAsync(viewModel);

            lock (units["h19-rx-29"].Sync)
            {
                var network = units["h19-rx-29"].RxSettings.IPV4NetworksToScan.Single();
                // The host part of the typed address is dropped: with a 24-bit mask, the first
                // three octets remain and the last becomes zero.
                Assert.Equal(("127.0.3.0", 24), (network.Address, network.MaskBits));
            }
        }

        [Fact]
        public async Task ChosenTimeAndTimeZoneAreSent()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-30", "127.0.0.45"));
            var viewModel = await TxViewModel("d1-tx-30", "127.0.0.45");

            // UserDefined sends the given date and time; the test checks the year of the unit's
            // clock and its time zone.
            viewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.UserDefined;
            viewModel.DateTimeViewModel.SpecificDateTime = new DateTime(2031, 5, 6, 7, 8, 9);
            viewModel.DateTimeViewModel.TimeZone = "Europe/Paris";
            await ApplyAsync(viewModel);

            lock (units["d1-tx-30"].Sync)
            {
                Assert.Equal(2031, units["d1-tx-30"].Now.Year);
                Assert.Equal("Europe/Paris", units["d1-tx-30"].CommonSettings.TimeSettings.TimeZone);
            }
        }

        [Fact]
        public async Task SerialPortSettingsAreApplied()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", "d1-rx-31", "127.0.0.46"));
            var viewModel = await RxViewModel("d1-rx-31", "127.0.0.46");

            viewModel.Rs232ViewModel.IsEnabled = true;
            viewModel.Rs232ViewModel.BaudRate = 115200;
            viewModel.Rs232ViewModel.Parity = RS232ParityCheck.Odd;
            viewModel.Rs232ViewModel.FlowControl = FlowControl.RtsCts;
            await ApplyAsync(viewModel);

            lock (units["d1-rx-31"].Sync)
            {
                var rs232 = units["d1-rx-31"].RxSettings.Rs232;
                Assert.True(rs232.IsEnabled);
                Assert.Equal(115200, rs232.BaudRate);
                Assert.Equal(RS232ParityCheck.Odd, rs232.Parity);
                Assert.Equal(FlowControl.RtsCts, rs232.FlowControl);
            }
            // Once the hub reports the new flow control, the serial-port view model is reset and
            // refilled from the snapshot to check that the value reads back.
            Assert.True(await StandIn.WaitUntil(() => UnitDistributionCenter.Instance.GetUnit("d1-rx-31").Context.RxSettings.Rs232.FlowControl == FlowControl.RtsCts));
            viewModel.Rs232ViewModel.Reset();
            viewModel.Rs232ViewModel.Synchronize(UnitDistributionCenter.Instance.GetUnit("d1-rx-31"));
            Assert.Equal(FlowControl.RtsCts, viewModel.Rs232ViewModel.FlowControl);
        }

        [Fact]
        public async Task AppliedSettingsAreShownAfterTheApply_AndTheViewIsClean()
        {
            using var units = Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", "d1-rx-49", "127.0.0.49"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-49", "127.0.0.29"));
            var rx = await RxViewModel("d1-rx-49", "127.0.0.49");
            var tx = await TxViewModel("d1-tx-49", "127.0.0.29");

            // Each setting is inverted, so the apply changes it whatever the unit started with.
            // After both applies, each view model must show the applied value and be clean.
            rx.MaximizeMonitorCompatibility = !rx.MaximizeMonitorCompatibility;
            var applied = rx.MaximizeMonitorCompatibility;
            await ApplyAsync(rx);
            tx.AllowForceReboot = !tx.AllowForceReboot;
            var appliedTx = tx.AllowForceReboot;
            await ApplyAsync(tx);

            Assert.Equal(applied, rx.MaximizeMonitorCompatibility);
            Assert.False(rx.IsDirty);
            Assert.Equal(appliedTx, tx.AllowForceReboot);
            Assert.False(tx.IsDirty);
        }

        [Fact]
        public async Task DebugStringIsSentToOneUnit_AndToEveryUnitOfAMultiSelection()
        {
            using var units = Start(
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack A", "d1-tx-33a", "127.0.0.47"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack B", "d1-tx-33b", "127.0.0.48"));
            var single = await TxViewModel("d1-tx-33a", "127.0.0.47");

            // The string goes to one unit directly, with no apply.
            await single.ConfigureDebugOptions("{\"trace\":1}");
            lock (units["d1-tx-33a"].Sync) Assert.Equal("{\"trace\":1}", units["d1-tx-33a"].DebugControlString);

            // The first tile uses the snapshot the hub already holds; the second unit is added
            // only here.
            var tiles = new ObservableCollection<DeviceTileViewModel>
            {
                new DeviceTileViewModel(UnitDistributionCenter.Instance.GetUnit("d1-tx-33a")),
                new DeviceTileViewModel(await AddedUnit(UnitURN.Extio3Tx, "127.0.0.48", "d1-tx-33b")),
            };
            var multi = new MultiExtio3SettingsViewModel();
            // d1-tx-33b is made the active unit, and both tiles are in Units after SynchronizeAll.
            multi.ActivateViewModel(tiles, null, "d1-tx-33b", DeviceType.Transmitter, new List<string>());
            multi.SynchronizeAll();
            Assert.Equal(2, multi.Units.Count);
            Assert.Equal("d1-tx-33b", multi.ActiveViewModel.CommonDeviceProperties.Uuid);

            // The returned map pairs each unit's task with its info. Every task must succeed, and
            // the task names are the units' friendly names.
            var tasks = multi.GetConfigureDebugOptionsTasks(multi.Units, "{\"trace\":2}");
            Assert.All(await Task.WhenAll(tasks.Keys), info => Assert.True(info.IsSuccess, info.Details));
            Assert.Equal(new[] { "Rack A", "Rack B" }, tasks.Values.Select(v => v.TaskName).OrderBy(n => n));
            lock (units["d1-tx-33a"].Sync) Assert.Equal("{\"trace\":2}", units["d1-tx-33a"].DebugControlString);
            lock (units["d1-tx-33b"].Sync) Assert.Equal("{\"trace\":2}", units["d1-tx-33b"].DebugControlString);
        }

        [Fact]
        public async Task AnEmptyOrMalformedStaticAddress_BlocksApplyUntilMended()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-bad", "127.0.0.62"));
            // The window's IsApplyEnabled shows whether the view model currently offers Apply.
            var window = new MaevexJobsTests.WindowControl();
            var viewModel = new TxSettingsViewModel(false);
            viewModel.ActivateViewModel(await AddedUnit(UnitURN.Extio3Tx, "127.0.0.62", "d1-tx-bad"), window);
            viewModel.Synchronize();
            var nic = viewModel.NetworkViewModel.EthernetInterface1ControlViewModel;

            nic.IPv4UseDhcp = false;
            nic.Ipv4NetMask = "255.255.255.0";
            // With DHCP off, an empty address makes Network_HasInvalidSettings the only invalid
            // property and disables Apply. Three octets stay invalid, and a full four-octet
            // address makes the settings valid.
            nic.Ipv4Address = string.Empty;
            Assert.Equal(InvalidProperty.Network_HasInvalidSettings, viewModel.InvalidProperties);
            Assert.False(window.IsApplyEnabled);
            nic.Ipv4Address = "10.1.2";
            Assert.True(viewModel.HasInvalidSettings);
            Assert.False(window.IsApplyEnabled);

            nic.Ipv4Address = "10.1.2.3";
            Assert.False(viewModel.HasInvalidSettings);
            Assert.True(window.IsApplyEnabled);
            viewModel.DeactivateViewModel();
        }

        [Fact]
        public async Task UnitChangedElsewhereWhileEdited_IsPromptedThenDiscardedOrImported()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", "d1-rx-ext", "127.0.0.61"));
            var viewModel = await RxViewModel("d1-rx-ext", "127.0.0.61");
            await UnitAccess.Instance.StartMonitoringAsync();
            var prompts = 0;
            // prompts counts PromptExternalSettingsChanged events, one for each change made on the
            // unit while the local name is being edited.
            viewModel.PromptExternalSettingsChanged += (s, e) => prompts++;
            viewModel.CommonDeviceProperties.FriendlyName = "Local";
            Action<string> renameOnTheUnit = name =>
            {
                lock (units["d1-rx-ext"].Sync)
                {
                    units["d1-rx-ext"].CommonSettings.FriendlyName = name;
                    units["d1-rx-ext"].CommonSettingsChanged();
                }
            };

            renameOnTheUnit("Remote");
            Assert.True(await StandIn.WaitUntil(() => prompts == 1));
            // Declining keeps the local name and the dirty state, and the next change on the unit
            // prompts again.
            viewModel.UpdateExternalChanges(false);
            Assert.Equal("Local", viewModel.CommonDeviceProperties.FriendlyName);
            Assert.True(viewModel.IsDirty);

            renameOnTheUnit("Remote 2");
            Assert.True(await StandIn.WaitUntil(() => prompts == 2));
            // Accepting takes the unit's latest name and leaves nothing to apply.
            viewModel.UpdateExternalChanges(true);
            Assert.Equal("Remote 2", viewModel.CommonDeviceProperties.FriendlyName);
            Assert.False(viewModel.IsDirty);
        }

        [Fact]
        public async Task TxUnitChangedElsewhereWhileEdited_IsPromptedThenImported()
        {
            using var units = Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", "d1-tx-ext", "127.0.27.1"));
            var viewModel = await TxViewModel("d1-tx-ext", "127.0.27.1");
            await UnitAccess.Instance.StartMonitoringAsync();
            var prompts = 0;
            viewModel.PromptExternalSettingsChanged += (s, e) => prompts++;
            viewModel.CommonDeviceProperties.FriendlyName = "Local";
            lock (units["d1-tx-ext"].Sync)
            {
                units["d1-tx-ext"].CommonSettings.FriendlyName = "Remote";
                units["d1-tx-ext"].CommonSettingsChanged();
            }

            Assert.True(await StandIn.WaitUntil(() => prompts == 1));
            // On a transmitter too, accepting takes the unit's name and clears the dirty state.
            viewModel.UpdateExternalChanges(true);
            Assert.Equal("Remote", viewModel.CommonDeviceProperties.FriendlyName);
            Assert.False(viewModel.IsDirty);
        }
    }
}
