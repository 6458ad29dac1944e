using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon.ViewModels;
using DeviceStandIn;
using Extio3.Types;
using KVMClient;
using Xunit;

namespace Tests
{
    public class RxSourcesJobsTests
    {
        private const string Rx = "d2-rx";
        private const string Tx = "d2-tx";

        /// <summary>
        /// Starts one receiver and one transmitter on distinct loopback addresses that ActiveRx
        /// later hands to the monitor; the caller disposes the returned set.
        /// </summary>
        private static StandInUnits StartRxAndTx()
        {
            var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", Rx, "127.0.0.51"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", Tx, "127.0.0.52"));
            // Credentials are set after the units start and before any unit is added, so every
            // later request from the monitor carries them.
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            return units;
        }

        private static async Task<UnitSnapshot> Added(string urn, string address, string uuid)
        {
            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(urn, new UnitUri("http://" + address), CancellationToken.None, true));
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit(uuid)?.Context != null));
            if (started != UnitDistributionCenter.Instance)
            {
                // Started once per hub, as the program does: a second start would race its own reports.
                started = UnitDistributionCenter.Instance;
                started.StartDiscovery();
            }
            Assert.True(await StandIn.WaitUntil(() => UnitDistributionCenter.Instance.GetUnit(uuid) != null));
            return UnitDistributionCenter.Instance.GetUnit(uuid);
        }

        /// <summary>
        /// The distribution center instance discovery was last started on; a different Instance
        /// causes one more start.
        /// </summary>
        private static UnitDistributionCenter started;

        private static async Task<RxSettingsViewModel> ActiveRx()
        {
            // The transmitter is added first, so the distribution center already knows it when the
            // receiver's view model is activated.
            await Added(UnitURN.Extio3Tx, "127.0.0.52", Tx);
            var viewModel = new RxSettingsViewModel();
            viewModel.ActivateViewModel(await Added(UnitURN.Extio3Rx, "127.0.0.51", Rx), null);
            // Synchronize runs after activation and before any edit a test makes.
            viewModel.Synchronize();
            return viewModel;
        }

        [Fact]
        public async Task ReceiverIsConnectedToATransmitterAndDisconnected()
        {
            using var units = StartRxAndTx();
            var viewModel = await ActiveRx();

            var connected = await viewModel.ConnectAsync(Tx);

            Assert.True(connected.IsSuccess, connected.ToString());
            lock (units[Rx].Sync) Assert.Equal(Tx, units[Rx].RxInformation.ConnectionId);
            Assert.True(await StandIn.WaitUntil(() => viewModel.LatestSnapshot.Context.RxInformation.ConnectionId == Tx));
            // Connecting again to the transmitter already connected must still succeed.
            Assert.True((await viewModel.ConnectAsync(Tx)).IsSuccess);
            Assert.True((await viewModel.DisconnectAsync()).IsSuccess);
            lock (units[Rx].Sync) Assert.Null(units[Rx].RxInformation.ConnectionId);
        }
        [Fact]
        public async Task MonitorsAreReorderedAndAMonitorEdidIsRead()
        {
            using var units = StartRxAndTx();
            var viewModel = await ActiveRx();
            // New slot i gets ports[i], so slot 0 shows port 3 and slot 3 shows port 0.
            var ports = new[] { 3, 2, 1, 0 };

            viewModel.BeginMonitorsReordering();
            for (var i = 0; i < ports.Length; i++)
            {
                // Every slot is filled and each used port removed from the available list, so the
                // new order covers all four outputs.
                viewModel.NewOrderedOutputs[i].Update(ports[i], true);
                viewModel.RemoveAvailableOrderedOutputs(ports[i]);
            }
            viewModel.EndMonitorsReordering();
            var result = await viewModel.ApplyAsync();

            Assert.True(result.IsSuccess, result.ToString());
            // Each port index goes through FromPortIndex before comparison, so the stored order
            // must follow [3, 2, 1, 0] exactly.
            lock (units[Rx].Sync) Assert.Equal(ports.Select(p => p.FromPortIndex()), units[Rx].RxSettings.PhysicalMonitorsLayout.OrderedOutputs);
            Assert.True(viewModel.GetEdidFromPortIndex(2, out var edid));
            // Only the first nine bytes of the EDID read for port 2 are compared with a fixed
            // sequence.
            Assert.Equal(new byte[] { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0, 2 }, edid.Take(9));
        }

        [Fact]
        public async Task HeadphoneAndLineOutSourcesAreApplied()
        {
            using var units = StartRxAndTx();
            var viewModel = await ActiveRx();

            // Sources are picked from the view model's own list, so only values it offers are set;
            // the two changes must leave it dirty before applying.
            viewModel.HeadphoneAudioSource = viewModel.AvailableAudioOutputSources.First(a => a.AudioOutputSourceEnum == AudioOutputSource.LineInFromTx_Audio1);
            viewModel.LineoutAudioSource = viewModel.AvailableAudioOutputSources.First(a => a.AudioOutputSourceEnum == AudioOutputSource.AVStream_SingleConnection_Audio2);
            Assert.True(viewModel.IsDirty);
            var result = await viewModel.ApplyAsync();

            Assert.True(result.IsSuccess, result.ToString());
            lock (units[Rx].Sync)
            {
                Assert.Equal(AudioOutputSource.LineInFromTx_Audio1, units[Rx].RxSettings.HeadphoneAudioSource);
                Assert.Equal(AudioOutputSource.AVStream_SingleConnection_Audio2, units[Rx].RxSettings.LineoutAudioSource);
            }
        }
        [Fact]
        public async Task NewAggregationIsEditedAndApplied()
        {
            using var units = StartRxAndTx();
            // Both units list each other before activation; the test then waits until the editor's
            // transmitter sources hold exactly one entry.
            lock (units[Rx].Sync) units[Rx].CommonSettings.AllowedUnits.Add(Tx);
            lock (units[Tx].Sync) units[Tx].CommonSettings.AllowedUnits.Add(Rx);
            var viewModel = await ActiveRx();
            var aggregations = viewModel.AggregationsViewModel;
            Assert.True(await StandIn.WaitUntil(() => aggregations.Transmitters.Sources.Count == 1));

            // BeginEdit with null starts a configuration that has no stored counterpart;
            // UpdateEdit then EndEdit(true) commit it, and the editor must be dirty before the
            // apply.
            aggregations.BeginEdit(null);
            aggregations.EditingConfiguration.Name = "Wall";
            // As the editor's drop of the transmitter's thumbnail onto output 1 does (DragDropThumbnailPreview.DropHandler).
            aggregations.EditingConfiguration.ThumbnailInfo[0].Update(aggregations.Transmitters.Sources[0].ThumbnailInfo[0]);
            aggregations.UpdateEdit();
            aggregations.EndEdit(true);
            Assert.True(aggregations.IsDirty);
            var result = await viewModel.ApplyAsync();

            Assert.True(result.IsSuccess, result.ToString());
            lock (units[Rx].Sync)
            {
                var stored = Assert.Single(units[Rx].Aggregations);
                Assert.Equal("Wall", stored.Name);
                // Across all display outputs the stored mapping must hold exactly one stream, and
                // that stream must point at the transmitter.
                Assert.Equal(Tx, stored.ConnectionMapping.DisplayOutputLayoutById.Values.SelectMany(l => l.Streams).Single().Uuid);
            }
        }
        [Fact]
        public async Task AggregationIsAppliedToOtherReceiversAndLocalOnesAreMigrated()
        {
            // Receiver A holds one shared aggregation; receiver B holds one local aggregation
            // stored under the admin user.
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk A", "d2-rx-a", "127.0.0.53"),
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk B", "d2-rx-b", "127.0.0.54"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            lock (units["d2-rx-a"].Sync) units["d2-rx-a"].Aggregations.Add(new AggregationConfigDetails("Wall", Guid.NewGuid().ToString(), new ConnectionMapping()));
            lock (units["d2-rx-b"].Sync) units["d2-rx-b"].LocalAggregations["admin"] = new List<AggregationConfigDetails> { new AggregationConfigDetails("Local", Guid.NewGuid().ToString(), new ConnectionMapping()) };
            var a = new DeviceTileViewModel(await Added(UnitURN.Extio3Rx, "127.0.0.53", "d2-rx-a"));
            var b = new DeviceTileViewModel(await Added(UnitURN.Extio3Rx, "127.0.0.54", "d2-rx-b"));
            var viewModel = new MultiRxAggregationsViewModel();
            viewModel.ActivateViewModel(null, a.LastSnapshot, new ObservableCollection<DeviceTileViewModel> { a, b }, a, new RxSettingsViewModel(true),
                "IsMultiRXAggregationsDirty", "ModifyRXAggregationsSettings", new List<string>());
            // The load is handed to the dispatcher (InvokeAsync, which Mono lacks); the same call is made here.
            await viewModel.LoadAggregationsAsync(a.Uuid, await UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(a.Uuid, a.CommonDeviceProperties.Uri), null);
            // Local aggregations must be detected before anything is applied; the final wait
            // checks that migration clears this flag.
            Assert.True(await StandIn.WaitUntil(() => viewModel.LocalAggregationsExist));

            // A's single aggregation and B's tile are selected, then dirty and invalid states are
            // recomputed explicitly before checking them.
            viewModel.AggregationsCollection.Single().IsSelected = true;
            b.IsSelected = true;
            viewModel.UpdateDirtyAndInvalidStates();
            Assert.True(viewModel.IsDirty && !viewModel.HasInvalidSettings);
            // Apply runs before migration, which is why B ends with the applied "Wall" first and
            // the migrated "Local" after it.
            var applied = await viewModel.ApplyInternalAsync(b.Uuid, b.CommonDeviceProperties.Uri, CancellationToken.None);
            var migrated = await viewModel.MigrateLocalConfigurationsAsync();

            Assert.True(applied.IsSuccess, applied.ToString());
            Assert.True(migrated.IsSuccess, migrated.ToString());
            lock (units["d2-rx-b"].Sync) Assert.Equal(new[] { "Wall", "Local" }, units["d2-rx-b"].Aggregations.Select(c => c.Name));
            Assert.True(await StandIn.WaitUntil(() => !viewModel.LocalAggregationsExist));
        }
        [Fact]
        public async Task TransmitterAndSystemHotKeysAreApplied()
        {
            using var units = StartRxAndTx();
            lock (units[Rx].Sync) units[Rx].CommonSettings.AllowedUnits.Add(Tx);
            var viewModel = await ActiveRx();
            var hotKeys = viewModel.HotKeysViewModel;
            var toTx = new KeyCombination(Key.F5, new[] { Key.LEFT_CONTROL });
            var osd = new KeyCombination(Key.F12, new[] { Key.LEFT_CONTROL, Key.LEFT_ALT });

            // The receiver lists the transmitter in AllowedUnits, and exactly one transmitter hot
            // key is expected for it.
            Assert.Single(hotKeys.ConnectionSourceInvokes.OfType<TransmitterHotKeyViewModel>()).KeyboardShortcut = toTx;
            hotKeys.OSDInvoke.InvokeKeyCombination = osd;
            Assert.False(hotKeys.HasInvalidSettings);
            var result = await viewModel.ApplyAsync();

            Assert.True(result.IsSuccess, result.ToString());
            lock (units[Rx].Sync)
            {
                Assert.Equal(toTx, units[Rx].RxSettings.HotKeys.TransmitterInvokesByUuid[Tx]);
                Assert.Equal(osd, units[Rx].RxSettings.HotKeys.OSDInvoke);
            }
        }
        [Fact]
        public async Task ReceiverAndUnknownUnitDetailsAreShown()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", Rx, "127.0.0.51"),
                new StandInUnitSpec(StandInUnitKind.MaevexDecoder, "Wall", "d2-mx", "127.0.0.55"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            lock (units[Rx].Sync) units[Rx].RxInformation.USBDevices.Add(new USBDeviceInfo { GeneratedID = "usb-mouse-1", Class = USBDeviceClass.USB_HID, ProductName = "Mouse" });
            var details = new RxDetailsViewModel();
            var unknown = new GarvevikUnknownDetailsViewModel();

            details.StartMonitoring(await Added(UnitURN.Extio3Rx, "127.0.0.51", Rx));
            // The unknown-unit view model returns a flag from StartMonitoring, which must be true
            // for a decoder snapshot.
            Assert.True(unknown.StartMonitoring(await Added(UnitURN.MaevexDecoder, "127.0.0.55", "d2-mx")));

            Assert.Equal("Desk", details.CommonDeviceProperties.FriendlyName);
            Assert.Equal(4, details.OutputsInformation.Count);
            Assert.Equal((2, 1), (details.UsbHidCount, details.UsbNonHidCount));
            Assert.Equal(("Wall", "127.0.0.55"), (unknown.FriendlyName, unknown.IPAddress));
            details.StopMonitoring();
            unknown.StopMonitoring();
            // Stopping monitoring resets the shown name and UUID to empty strings.
            Assert.Equal((string.Empty, string.Empty), (details.CommonDeviceProperties.FriendlyName, unknown.Uuid));
        }
        [Fact]
        public async Task TwoReceiversWithoutUsbFocusKeys_AggregationSelectionMakesTheSelectionDirty()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk A", "h19-rx-24a", "127.0.19.4"),
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk B", "h19-rx-24b", "127.0.19.5"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            // Only receiver A has a stored aggregation, so the listing loaded below has a single
            // entry.
            lock (units["h19-rx-24a"].Sync) units["h19-rx-24a"].Aggregations.Add(new AggregationConfigDetails("Wall", Guid.NewGuid().ToString(), new ConnectionMapping()));
            var a = new DeviceTileViewModel(await Added(UnitURN.Extio3Rx, "127.0.19.4", "h19-rx-24a"));
            var b = new DeviceTileViewModel(await Added(UnitURN.Extio3Rx, "127.0.19.5", "h19-rx-24b"));
            var multi = new MultiExtio3SettingsViewModel();
            multi.ActivateViewModel(new ObservableCollection<DeviceTileViewModel> { a, b }, null, a.Uuid, Extio3.Types.DeviceType.Receiver, new List<string>());
            multi.SynchronizeAll();
            var aggregations = multi.MultiRxAggregationsViewModel;
            // The load is handed to the dispatcher (InvokeAsync, which Mono lacks); the same call is made here.
            await aggregations.LoadAggregationsAsync(a.Uuid, await UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(a.Uuid, a.CommonDeviceProperties.Uri), null);

            // The modify flag is switched on before the selections; the aggregation states and
            // then the multi view's dirty state are recomputed in that order before the checks.
            multi.ActiveViewModel.ModifyRXAggregationsSettings = true;
            aggregations.AggregationsCollection.Single().IsSelected = true;
            b.IsSelected = true;
            aggregations.UpdateDirtyAndInvalidStates();
            multi.UpdateIsDirty();

            Assert.True(multi.ActiveViewModel.IsMultiRXAggregationsDirty);
            Assert.True(multi.IsMultiDirty);
        }

        [Fact]
        public async Task MultiRx_SameMappingIsListedOnce_AndSameNamesAreToldApartByReceiver()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk A", "d2-rx-a", "127.0.0.53"),
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk B", "d2-rx-b", "127.0.0.54"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            // A and B each get a "Wall"-style mapping with a MUTE headphone source, and B adds a
            // second "Wall" with a Disabled source, so two mappings are equal and two names clash.
            ConnectionMapping Mapping(AudioOutputSource headphone) => new ConnectionMapping { HeadphoneAudioSource = headphone };
            lock (units["d2-rx-a"].Sync) units["d2-rx-a"].Aggregations.Add(new AggregationConfigDetails("Wall", "agg-a", Mapping(AudioOutputSource.MUTE)));
            lock (units["d2-rx-b"].Sync)
            {
                units["d2-rx-b"].Aggregations.Add(new AggregationConfigDetails("Wall copy", "agg-b1", Mapping(AudioOutputSource.MUTE)));
                units["d2-rx-b"].Aggregations.Add(new AggregationConfigDetails("Wall", "agg-b2", Mapping(AudioOutputSource.Disabled)));
            }
            var viewModel = new MultiRxAggregationsViewModel();
            // Both receivers load into the same view model, A first and then B.
            foreach (var (uuid, address) in new[] { ("d2-rx-a", "127.0.0.53"), ("d2-rx-b", "127.0.0.54") })
            {
                var snapshot = await Added(UnitURN.Extio3Rx, address, uuid);
                await viewModel.LoadAggregationsAsync(uuid, await UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(uuid, snapshot.UnitUri), null);
            }

            // The equal MUTE mappings from A and B merge into one entry whose names become
            // AlternateNames, while the two different mappings named "Wall" get their receiver's
            // friendly name appended.
            Assert.Equal(new[] { "Wall (from Desk A)", "Wall (from Desk B)" }, viewModel.AggregationsCollection.Select(a => a.Name));
            Assert.Equal(new[] { "Wall", "Wall copy" }, viewModel.AggregationsCollection[0].AlternateNames);
        }
        [Fact]
        public async Task HotKeys_AKeyUsedTwiceIsInvalid()
        {
            using var units = StartRxAndTx();
            lock (units[Rx].Sync) units[Rx].CommonSettings.AllowedUnits.Add(Tx);
            var hotKeys = (await ActiveRx()).HotKeysViewModel;
            var key = new KeyCombination(Key.F5, new[] { Key.LEFT_CONTROL });

            // The OSD key alone is valid; giving the transmitter hot key an equal but separately
            // built combination must flag a duplicate, so combinations are compared by value.
            hotKeys.OSDInvoke.InvokeKeyCombination = key;
            Assert.False(hotKeys.HasInvalidSettings);
            hotKeys.ConnectionSourceInvokes.Single().KeyboardShortcut = new KeyCombination(Key.F5, new[] { Key.LEFT_CONTROL });

            Assert.True(hotKeys.HasInvalidSettings);
            Assert.Equal(HotKeyViewModelBase.InvalidProperty.KeyCombinationDuplicated, hotKeys.ConnectionSourceInvokes.Single().InvalidProperties);
        }
    }
}
