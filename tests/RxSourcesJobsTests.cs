using System;
using System.Collections.Generic;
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

        private static StandInUnits StartRxAndTx()
        {
            var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", Rx, "127.0.0.51"),
                new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", Tx, "127.0.0.52"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            return units;
        }

        private static async Task<UnitSnapshot> Added(string urn, string address, string uuid)
        {
            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(urn, new UnitUri("http://" + address), CancellationToken.None, true));
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit(uuid)?.Context != null));
            UnitDistributionCenter.Instance.StartDiscovery();
            return UnitDistributionCenter.Instance.GetUnit(uuid);
        }

        private static async Task<RxSettingsViewModel> ActiveRx()
        {
            await Added(UnitURN.Extio3Tx, "127.0.0.52", Tx);
            var viewModel = new RxSettingsViewModel();
            viewModel.ActivateViewModel(await Added(UnitURN.Extio3Rx, "127.0.0.51", Rx), null);
            viewModel.Synchronize();
            return viewModel;
        }

        [Fact]
        public async Task Job21_ReceiverIsConnectedToATransmitterAndDisconnected()
        {
            using var units = StartRxAndTx();
            var viewModel = await ActiveRx();

            var connected = await viewModel.ConnectAsync(Tx);

            Assert.True(connected.IsSuccess, connected.ToString());
            lock (units[Rx].Sync) Assert.Equal(Tx, units[Rx].RxInformation.ConnectionId);
            Assert.True(await StandIn.WaitUntil(() => viewModel.LatestSnapshot.Context.RxInformation.ConnectionId == Tx));
            Assert.True((await viewModel.ConnectAsync(Tx)).IsSuccess);
            Assert.True((await viewModel.DisconnectAsync()).IsSuccess);
            lock (units[Rx].Sync) Assert.Null(units[Rx].RxInformation.ConnectionId);
        }
        [Fact]
        public async Task Job22_MonitorsAreReorderedAndAMonitorEdidIsRead()
        {
            using var units = StartRxAndTx();
            var viewModel = await ActiveRx();
            var ports = new[] { 3, 2, 1, 0 };

            viewModel.BeginMonitorsReordering();
            for (var i = 0; i < ports.Length; i++)
            {
                viewModel.NewOrderedOutputs[i].Update(ports[i], true);
                viewModel.RemoveAvailableOrderedOutputs(ports[i]);
            }
            viewModel.EndMonitorsReordering();
            var result = await viewModel.ApplyAsync();

            Assert.True(result.IsSuccess, result.ToString());
            lock (units[Rx].Sync) Assert.Equal(ports.Select(p => p.FromPortIndex()), units[Rx].RxSettings.PhysicalMonitorsLayout.OrderedOutputs);
            Assert.True(viewModel.GetEdidFromPortIndex(2, out var edid));
            Assert.Equal(new byte[] { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0, 2 }, edid.Take(9));
        }

        [Fact]
        public async Task Job26_HeadphoneAndLineOutSourcesAreApplied()
        {
            using var units = StartRxAndTx();
            var viewModel = await ActiveRx();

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
            Assert.Equal(AudioOutputSource.LineInFromTx_Audio1, viewModel.HeadphoneAudioSource.AudioOutputSourceEnum);
        }
    }
}
