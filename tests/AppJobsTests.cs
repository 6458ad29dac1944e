/*
 * Drives the bandwidth-test, discovery and filter view models and the ClientSettings serializer
 * against DeviceStandIn units on loopback addresses. Units that must answer are started with
 * StandIn.Start and registered through the shared UnitAccess monitor, while units that must stay
 * unreachable or only feed filters are built from snapshots without any contact. The shared
 * UnitAccess.Instance carries credentials and known units across these steps. Settings tests write
 * to a memory stream and read back through the same serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
using Accessibility = AppCommon.Util.Accessibility;
using DeviceType = Extio3.Types.DeviceType;

namespace Tests
{
    public class AppJobsTests
    {
        /// <summary>
        /// Builds a snapshot directly, so a tile can exist for a unit that is not running; the URN
        /// follows the device type, and isPresent false marks the unit the accessibility filters
        /// treat as lost.
        /// </summary>
        private static UnitSnapshot Snapshot(string uuid, string name, string address, DeviceType type, bool isPresent = true, Context context = null) =>
            new UnitSnapshot(type == DeviceType.Transmitter ? UnitURN.Extio3Tx : UnitURN.Extio3Rx, uuid, isPresent, StandIn.UriOf(address),
                UnitResponsiveness.Responding, null, type, context, null, null, name, default(DetailedDeviceType), null, null);

        /// <summary>
        /// Asserts that the monitor accepted the unit at its http address before building the tile
        /// from the StandIn.Unit lookup by uuid.
        /// </summary>
        private static async Task<DeviceTileViewModel> AddedTile(string urn, string address, string uuid)
        {
            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(urn, new UnitUri("http://" + address), CancellationToken.None, true));
            return new DeviceTileViewModel(StandIn.Unit(uuid));
        }

        /// <summary>
        /// Subscribes to completion before StartTest so the event cannot be missed; each side is
        /// selected from the single transmitter and single receiver the view model sorts out of the
        /// two tiles.
        /// </summary>
        private static async Task<NetworkBandwidthTestViewModel> RunBandwidthTest(DeviceTileViewModel tx, DeviceTileViewModel rx)
        {
            var viewModel = new NetworkBandwidthTestViewModel(new[] { tx, rx });
            var completed = new TaskCompletionSource<NetworkBandwidthTestEventArgs>();
            viewModel.NetworkBandwidthTestCompleted += (sender, e) => completed.TrySetResult(e);
            viewModel.SelectedTx = Assert.Single(viewModel.Transmitters);
            viewModel.SelectedRx = Assert.Single(viewModel.Receivers);

            viewModel.StartTest();

            // StartTest clears the transmitter selection at once, before the test finishes.
            Assert.Null(viewModel.SelectedTx);
            // WhenAny returns the completion task only if the event fired within 30 seconds;
            // otherwise the delay wins and the assert fails instead of hanging.
            Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal(rx.Uuid, completed.Task.Result.ReceiverUuid);
            Assert.False(viewModel.IsTestInProgress);
            // Neither tile may still be flagged as testing after completion, even when the test
            // gave no result.
            Assert.False(tx.NetworkBandwidthTestInProgress || rx.NetworkBandwidthTestInProgress);
            return viewModel;
        }

        [Fact]
        public async Task BandwidthTest_ReceiverMeasuresAgainstTransmitter_ThenBothAreStopped()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 2", "rx-2", "127.0.0.2"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 3", "tx-3", "127.0.0.3"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            var tx = await AddedTile(UnitURN.Extio3Tx, "127.0.0.3", "tx-3");
            var rx = await AddedTile(UnitURN.Extio3Rx, "127.0.0.2", "rx-2");

            var viewModel = await RunBandwidthTest(tx, rx);

            Assert.NotNull(viewModel.LastResult);
            Assert.Equal((int)MaxNetworkBandwidth.Bandwidth_400Mbps, viewModel.LastResult.MaximumMeasuredBandwidth);
            lock (units["rx-2"].Sync)
            {
                Assert.Equal("127.0.0.3", units["rx-2"].BandwidthTestServerAddress);
                Assert.False(units["rx-2"].BandwidthTestIsServer);
                Assert.False(units["rx-2"].IsBandwidthTestRunning);
            }
            lock (units["tx-3"].Sync)
            {
                Assert.True(units["tx-3"].BandwidthTestIsServer);
                Assert.False(units["tx-3"].IsBandwidthTestRunning);
            }
        }

        [Fact]
        public async Task BandwidthTest_WhenTheReceiverCannotBeReached_StopsTheTransmitterAndGivesNoResult()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 3", "tx-3", "127.0.0.3"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            var tx = await AddedTile(UnitURN.Extio3Tx, "127.0.0.3", "tx-3");
            var absentRx = new DeviceTileViewModel(Snapshot("rx-9", "Gone", "127.0.0.9", DeviceType.Receiver));

            var viewModel = await RunBandwidthTest(tx, absentRx);

            // There is no result, yet the transmitter's test was still stopped.
            Assert.Null(viewModel.LastResult);
            lock (units["tx-3"].Sync) Assert.False(units["tx-3"].IsBandwidthTestRunning);
        }

        [Fact]
        public async Task DiscreteAddresses_AreContactedAndEachGetsItsOutcome()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 2", "rx-2", "127.0.0.2"));
            var viewModel = new UnitDiscoveryViewModel();
            viewModel.DiscreteIPAddressList.Add("127.0.0.2");
            viewModel.DiscreteIPAddressList.Add("127.0.0.9");

            // The search returns a dictionary with one task per address as key; each value carries
            // a task name, which the outcomes are keyed by.
            var searches = viewModel.SearchDiscreteIPAddressList(TimeSpan.FromSeconds(10), CancellationToken.None);
            await Task.WhenAll(searches.Keys);
            var outcomes = searches.ToDictionary(s => s.Value.TaskName, s => s.Key.Result);

            Assert.True(outcomes["127.0.0.2"].IsSuccess);
            Assert.Equal(string.Format(StringProvider.LoadString(UnitDiscoveryResult.FoundUnit), "rx-2"), outcomes["127.0.0.2"].Details);
            Assert.False(outcomes["127.0.0.9"].IsSuccess);
            Assert.Equal(StringProvider.LoadString(UnitDiscoveryResult.NoUnitFound), outcomes["127.0.0.9"].Details);
            // A successful contact also records the unit's friendly name.
            Assert.Equal("Desk 2", StandIn.Unit("rx-2").LastKnownFriendlyName);

            viewModel.DiscreteIPAddressList.Remove("127.0.0.9");
            // With one address left a single search runs, and the unit found before is now
            // reported as already added.
            var again = viewModel.SearchDiscreteIPAddressList(TimeSpan.FromSeconds(10), CancellationToken.None).Single().Key;
            Assert.Equal(string.Format(StringProvider.LoadString(UnitDiscoveryResult.FoundUnitAlreadyAdded), "rx-2"), (await again).Details);
        }

        [Fact]
        public void DiscoveryInputs_AreValidatedAsTyped()
        {
            var viewModel = new UnitDiscoveryViewModel { RangeFirstIPAddress = "10.0.0.1", RangeLastIPAddress = "200.0.0.1" };
            Assert.True(viewModel.IsSubnetMaskValid);
            Assert.True(viewModel.IsIPRangeOrderValid);

            // Equal first and last addresses fail the order check, so the range must be strictly
            // increasing.
            viewModel.RangeLastIPAddress = "10.0.0.1";
            Assert.False(viewModel.IsIPRangeOrderValid);

            viewModel.SubnetMask = "255.0.255.0";
            Assert.True(viewModel.IsSubnetMaskAddressValid);
            Assert.False(viewModel.IsSubnetMaskValid);
            viewModel.SubnetMask = "255.255.255.255";
            Assert.False(viewModel.IsSubnetMaskValid);

            // Surrounding spaces are accepted, and the IPv6 address passes only the combined
            // IPv4-or-IPv6 check.
            viewModel.DiscreteIPAddress = " fe80::1 ";
            Assert.False(viewModel.IsDiscreteIPv4Valid);
            Assert.True(viewModel.IsDiscreteIPv4OrIPv6Valid);
        }

        [Fact]
        public void UnitsFilter_CombinesGroupTextAndStateCriteria()
        {
            // Only rx-2 gets a context naming a connection, which makes it the connected unit for
            // the connection-state filter.
            var connected = new Context { RxInformation = new RxInformation { ConnectionId = "tx-3" } };
            var devices = new GroupSortedObservableCollection<DeviceTileViewModel>
            {
                new DeviceTileViewModel(Snapshot("rx-2", "Desk 2", "127.0.0.2", DeviceType.Receiver, true, connected), "Room A"),
                new DeviceTileViewModel(Snapshot("tx-3", "Rack 3", "127.0.0.3", DeviceType.Transmitter), "Room A"),
                new DeviceTileViewModel(Snapshot("tx-4", "Rack 4", "127.0.0.4", DeviceType.Transmitter, false), "Room B"),
            };
            var filter = new UnitsFilter(devices);
            string[] Shown() => filter.FilteredDevices.Select(d => d.Uuid).OrderBy(u => u).ToArray();

            // Toggling one group on limits the view to that group.
            filter.ToggleGroupNameFilter("Room A");
            Assert.Equal(new[] { "rx-2", "tx-3" }, Shown());

            // With both groups on, the text filter ignores case (RACK finds Rack 3 and Rack 4) and
            // also matches addresses.
            filter.ToggleGroupNameFilter("Room B");
            filter.ProvideStringToFilter("RACK");
            Assert.Equal(new[] { "tx-3", "tx-4" }, Shown());
            filter.ProvideStringToFilter("127.0.0.4");
            Assert.Equal(new[] { "tx-4" }, Shown());

            filter.ProvideStringToFilter(string.Empty);
            // The Lost toggle leaves only tx-4, the one snapshot built with isPresent false.
            filter.ToggleAccessibilityFilter(Accessibility.Lost);
            Assert.Equal(new[] { "tx-4" }, Shown());
            // Adding the connection-state toggle brings rx-2 back, so state toggles add units to
            // the view instead of narrowing it.
            filter.ToggleConnectionStateFilter();
            Assert.Equal(new[] { "rx-2", "tx-4" }, Shown());
        }

        [Fact]
        public void DeviceFilter_HidesTheChosenStatesAndMatchesTheName()
        {
            var present = new DeviceTileViewModel(Snapshot("rx-2", "Desk 2", "127.0.0.2", DeviceType.Receiver));
            var lost = new DeviceTileViewModel(Snapshot("tx-4", "Rack 4", "127.0.0.4", DeviceType.Transmitter, false));
            // Name matching ignores case, so desk matches Desk 2.
            var filter = new DeviceFilter { NameFilter = "desk" };

            Assert.True(filter.IsItemVisibleThroughFilter(present));
            Assert.False(filter.IsItemVisibleThroughFilter(lost));

            // A blank name filter matches every name; here the Lost criterion hides the absent
            // unit, where UnitsFilter's Lost toggle showed only it.
            filter.NameFilter = " ";
            filter.AddAccessibilityFilter(Accessibility.Lost);
            Assert.True(filter.IsAccessibilityFilterActive);
            Assert.True(filter.IsItemVisibleThroughFilter(present));
            Assert.False(filter.IsItemVisibleThroughFilter(lost));

            // Adding every accessibility state makes the filter inactive, yet the present unit is
            // hidden too.
            filter.AddAllAccessibilityFilter();
            Assert.False(filter.IsAccessibilityFilterActive);
            Assert.False(filter.IsItemVisibleThroughFilter(present));
        }

        [Fact]
        public void ClientSettings_SurviveASaveAndLoad_AndCountLaterChanges()
        {
            // Only non-default values are set, so a field that fails to round-trip reads back as
            // its default.
            var settings = new ClientSettings { LeftWindowPosition = 40, LastWindowWidth = 900, RefuseSelfSignedCertificates = true, IsFirstBootConfigurationDone = true };
            var known = new KnownUnit(UnitURN.Extio3Rx, "rx-2", StandIn.UriOf("127.0.0.2").Primary, null, DeviceType.Receiver, "Desk 2") { LastKnownUnitUri = StandIn.UriOf("127.0.0.2") };
            settings.KnownUnits.Add(known);
            settings.ExcludedUuids.Add("tx-9");
            settings.ExcludedIpAddresses.Add("127.0.0.9");
            // The range text is stored and restored verbatim.
            settings.ExcludedIpAddressRanges.Add("127.0.0.10-127.0.0.20/24");
            settings.UIUnitPersistedInfo.Add(new UnitPersistedInfo("rx-2", "Room A", 0));
            settings.UIGroupOrder.Add("Room A");
            settings.UIGroupExpandedState["Room A"] = true;

            ClientSettings loaded;
            using (var stream = new MemoryStream())
            {
                // The stream is rewound so the same serializer can read back what it wrote.
                ClientSettings.Serializer.WriteObject(stream, settings);
                stream.Position = 0;
                loaded = (ClientSettings)ClientSettings.Serializer.ReadObject(stream);
            }

            Assert.Equal(40, loaded.LeftWindowPosition);
            Assert.Equal(900, loaded.LastWindowWidth);
            Assert.True(loaded.RefuseSelfSignedCertificates && loaded.IsFirstBootConfigurationDone);
            Assert.Equal("rx-2", Assert.Single(loaded.KnownUnits).Uuid);
            Assert.Equal(StandIn.UriOf("127.0.0.2"), loaded.KnownUnits[0].LastKnownUnitUri);
            Assert.Equal(new[] { "tx-9" }, loaded.ExcludedUuids);
            Assert.Equal(new[] { "127.0.0.9" }, loaded.ExcludedIpAddresses);
            Assert.Equal(new[] { "127.0.0.10-127.0.0.20/24" }, loaded.ExcludedIpAddressRanges);
            Assert.Equal("Room A", Assert.Single(loaded.UIUnitPersistedInfo).Group);
            Assert.True(loaded.UIGroupExpandedState["Room A"]);

            // Adding to an excluded list raises the counter, but assigning LastWindowWidth its
            // current value of 900 does not, so the counter grows by exactly one.
            var counter = loaded.ChangesCounter;
            loaded.ExcludedUuids.Add("tx-8");
            loaded.LastWindowWidth = 900;
            Assert.Equal(counter + 1, loaded.ChangesCounter);
        }

        [Fact]
        public void WhiteListTableFormat_IsKeptAcrossASaveAndLoadOfTheClientSettings()
        {
            var settings = new ClientSettings();
            // The view model writes the table format into the settings it was given, and a fresh
            // view model over the loaded settings reads it back.
            new WhiteListViewModel(settings).TableFormat = WhiteListViewModel.WhiteListTableFormat.ReceiverColumns;

            ClientSettings loaded;
            using (var stream = new MemoryStream())
            {
                ClientSettings.Serializer.WriteObject(stream, settings);
                stream.Position = 0;
                loaded = (ClientSettings)ClientSettings.Serializer.ReadObject(stream);
            }

            Assert.Equal(WhiteListViewModel.WhiteListTableFormat.ReceiverColumns, new WhiteListViewModel(loaded).TableFormat);
        }
    }
}
