using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon.Util;
using AppCommon.ViewModels;
using DeviceStandIn;
using Extio3.Types;
using KVMClient;
using Xunit;

namespace Tests
{
    public class Extio3SettingsJobsTests
    {
        private static async Task<UnitSnapshot> AddedUnit(string urn, string address, string uuid)
        {
            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(urn, new UnitUri("http://" + address), CancellationToken.None, true));
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit(uuid)?.Context != null));
            UnitDistributionCenter.Instance.StartDiscovery();
            return UnitDistributionCenter.Instance.GetUnit(uuid);
        }

        private static async Task<(StandInUnits units, TxSettingsViewModel viewModel)> StartTx(string uuid, string address)
        {
            var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Transmitter, "Rack", uuid, address));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            var viewModel = new TxSettingsViewModel(false);
            viewModel.ActivateViewModel(await AddedUnit(UnitURN.Extio3Tx, address, uuid), null);
            viewModel.Synchronize();
            return (units, viewModel);
        }

        [Fact]
        public async Task Job13_UnitIsRenamed()
        {
            var (units, viewModel) = await StartTx("d1-tx-13", "127.0.0.31");
            using (units)
            {
                viewModel.CommonDeviceProperties.FriendlyName = "Rack renamed";
                Assert.True(viewModel.IsDirty);

                var result = await viewModel.ApplyAsync();

                Assert.True(result.IsSuccess, result.ToString());
                lock (units["d1-tx-13"].Sync) Assert.Equal("Rack renamed", units["d1-tx-13"].CommonSettings.FriendlyName);
            }
        }
    }
}
