using System;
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
    public class D1ScratchTests
    {
        [Fact]
        public async Task Usb()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Receiver, "Desk", "d1-rx-99", "127.0.0.49"));
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Extio3Rx, new UnitUri("http://127.0.0.49"), CancellationToken.None, true));
            Assert.True(await StandIn.WaitUntil(() => StandIn.Unit("d1-rx-99")?.Context != null));
            UnitDistributionCenter.Instance.StartDiscovery();
            var vm = new RxSettingsViewModel(false);
            vm.ActivateViewModel(UnitDistributionCenter.Instance.GetUnit("d1-rx-99"), null);
            Assert.True(await StandIn.WaitUntil(() => vm.MonitoringStarted));
            vm.Synchronize();
            var s0 = $"dirty0={vm.IsDirty} int={vm.IsInternalUpdateInProgress} ";
            vm.ManualTransmittersDiscoveryViewModel.DiscreteIPAddressList.Add("127.0.0.99");
            var s1 = $"md={vm.ManualTransmittersDiscoveryViewModel.IsDirty} rxmd={vm.IsManualTransmittersDiscoveryDirty} dirty={vm.IsDirty} int={vm.IsInternalUpdateInProgress} reboot={vm.LatestSnapshot.Context.General.IsRebootPending}";
            vm.UpdateIsDirty();
            Assert.True(false, s0 + s1 + $" after: dirty={vm.IsDirty} usb={vm.UsbSettingsViewModel.IsDirty} hid={vm.UsbSettingsViewModel.UsbHIDDevices.Count}");
        }
    }
}
