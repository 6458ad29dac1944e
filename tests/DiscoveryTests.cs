/*
 * Exercises unit discovery through the shared UnitAccess singleton, against units from
 * StandIn.Start that each test disposes through its using declaration. The tests cover monitoring
 * a known unit, scanning an address range that includes an excluded address, adding a unit by
 * address, and the add-units view model's discrete and range searches. Results are read back in
 * two ways: through StandIn.Unit, which yields null for a unit the program never registered, and
 * through a progress sink that records reports inline.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using AppCommon;
using AppCommon.ViewModels;
using DeviceStandIn;
using Extio3.Types;
using KVMClient;
using Xunit;

namespace Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public async Task KnownUnits_AreMonitoredWithTheirTypeAndFriendlyName()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 1", "rx-known", "127.0.0.2"));
            // The known unit carries a stale friendly name, so the last assertion passes only if
            // monitoring replaces it with the name the unit reports.
            var known = new KnownUnit(UnitURN.Extio3Rx, "rx-known", StandIn.UriOf("127.0.0.2").Primary, null, DeviceType.Receiver, "old name");
            known.LastKnownUnitUri = StandIn.UriOf("127.0.0.2");

            await UnitAccess.Instance.Monitor.AddKnownUnitsAsync(new[] { known });
            await UnitAccess.Instance.StartMonitoringAsync();

            // The context arrives some time after StartMonitoringAsync returns, so the test waits
            // for it instead of asserting at once.
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit("rx-known")?.Context != null));
            Assert.Equal(DeviceType.Receiver, StandIn.Unit("rx-known").DeviceType);
            Assert.Equal("Desk 1", StandIn.Unit("rx-known").LastKnownFriendlyName);
        }

        [Fact]
        public async Task RangeScan_FindsTheUnitsThere_AndSkipsAnExcludedAddress()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 3", "tx-3", "127.0.0.3"),
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 4", "rx-4", "127.0.0.4"));
            // The exclusion is set before the scan. The range covers both units, so the exclusion
            // is what makes the count one rather than two.
            await UnitAccess.Instance.Monitor.Exclusion.ExcludeIpAddressesAsync(new[] { "127.0.0.4" });
            // The text gives a first address, a last address and a 24-bit mask, which is four
            // addresses with units at two of them; TryParse must accept it.
            Assert.True(IPV4AddressRange.TryParse("127.0.0.2-127.0.0.5/24", out var range));
            var found = new List<UnitDiscoveryEntry>();

            // Found entries arrive through the progress sink, and the returned count must agree
            // with them: two units answer, minus the excluded one, leaves one.
            var count = await UnitAccess.Instance.ScanAddressRangeAsync(range, CancellationToken.None, TimeSpan.FromSeconds(3), 4,
                new SynchronousProgress<UnitDiscoveryEntry>(found.Add), null);

            Assert.Equal(1, count);
            Assert.Equal("tx-3", Assert.Single(found).Uuid);
            Assert.Equal(DeviceType.Transmitter, StandIn.Unit("tx-3").DeviceType);
            Assert.Null(StandIn.Unit("rx-4"));
        }

        [Fact]
        public async Task TryAddUnit_WhereNothingAnswers_AddsNothing()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk 2", "rx-2", "127.0.0.2"));

            // Nothing answers at this address, so the add fails and Units stays empty; the second
            // call, to a running unit, then succeeds and brings in the unit's friendly name.
            Assert.False(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Rx, new UnitUri("http://127.0.0.9"), CancellationToken.None, true));
            Assert.Empty(UnitAccess.Instance.Monitor.Units);

            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Rx, new UnitUri("http://127.0.0.2"), CancellationToken.None, true));
            Assert.Equal("Desk 2", StandIn.Unit("rx-2").LastKnownFriendlyName);
        }

        [Fact]
        public async Task AddUnitsWindow_ContactsAnEncoderByAddress_AndScansTheRangeOfItsFields()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 61", "enc-61", "127.0.0.61"),
                new StandInUnitSpec(StandInUnitKind.MaevexDecoder, "Wall 63", "mxdec-63", "127.0.0.63"));
            var viewModel = new UnitDiscoveryViewModel();
            viewModel.DiscreteIPAddressList.Add("127.0.0.61");

            // The returned map has one task per listed address as its keys; with one address there
            // is exactly one result.
            var contact = Assert.Single(await Task.WhenAll(viewModel.SearchDiscreteIPAddressList(TimeSpan.FromSeconds(10), CancellationToken.None).Keys));

            Assert.True(contact.IsSuccess, contact.Details);
            Assert.Equal(UnitURN.Sv2Encoder, StandIn.Unit("enc-61").Urn);

            viewModel.RangeFirstIPAddress = "127.0.0.62";
            viewModel.RangeLastIPAddress = "127.0.0.64";
            Assert.True(viewModel.IsRangeFirstIPAddressValid && viewModel.IsRangeLastIPAddressValid && viewModel.IsSubnetMaskValid && viewModel.IsIPRangeOrderValid);
            // SearchIPAddressRange returns its progress object at once, so the test waits on its
            // element count. Of the three addresses only the middle one answers, and its entry is
            // named by that address.
            var progress = viewModel.SearchIPAddressRange(4, TimeSpan.FromSeconds(3), CancellationToken.None);

            Assert.True(await StandIn.WaitUntil(() => progress.ElementInfoListCount == 1));
            Assert.Equal("127.0.0.63", progress.ElementInfoList.Single().TaskName);
            Assert.Equal(UnitURN.MaevexDecoder, StandIn.Unit("mxdec-63").Urn);
        }

        [Fact]
        public async Task AddUnitsWindow_ReportsNoUnitFound_ForAnExcludedAddress()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack 65", "tx-65", "127.0.0.65"));
            await UnitAccess.Instance.Monitor.Exclusion.ExcludeIpAddressesAsync(new[] { "127.0.0.65" });
            var viewModel = new UnitDiscoveryViewModel();
            viewModel.DiscreteIPAddressList.Add("127.0.0.65");

            // The excluded address gets a failed result whose details equal the loaded NoUnitFound
            // text, and the unit is never registered.
            var contact = Assert.Single(await Task.WhenAll(viewModel.SearchDiscreteIPAddressList(TimeSpan.FromSeconds(3), CancellationToken.None).Keys));

            Assert.False(contact.IsSuccess);
            Assert.Equal(StringProvider.LoadString(UnitDiscoveryResult.NoUnitFound), contact.Details);
            Assert.Null(StandIn.Unit("tx-65"));
        }

        /// <summary>
        /// Calls the handler on the reporting thread, unlike System.Progress&lt;T&gt;, which posts
        /// through the captured SynchronizationContext, so found is complete when the scan returns.
        /// The lock keeps List.Add from running on two threads at once if reports arrive
        /// concurrently.
        /// </summary>
        private sealed class SynchronousProgress<T> : IProgress<T>
        {
            private readonly Action<T> report;
            public SynchronousProgress(Action<T> report) { this.report = report; }
            public void Report(T value) { lock (this) report(value); }
        }
    }
}
