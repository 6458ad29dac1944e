using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon.Util;
using AppCommon.ViewModels;
using DeviceStandIn;
using KVMClient;
using Maevex.Types;
using Xunit;

namespace Tests
{
    public class MaevexJobsTests
    {
        private static async Task<StandInUnits> StartMonitoredAsync(params StandInUnitSpec[] specs)
        {
            var units = StandIn.Start(specs);
            // The shared password stays in force for every later controller call until a test
            // changes it, as the last test does.
            UnitAccess.Instance.MaevexPassword = StandInUnit.DefaultMaevexPassword;
            foreach (var spec in specs)
            {
                var urn = spec.Kind == StandInUnitKind.MaevexEncoder ? UnitURN.MaevexEncoder : UnitURN.MaevexDecoder;
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(urn, new UnitUri("http://" + spec.Address), CancellationToken.None, true));
                // StandIn.Unit can return null before registration, so the ?. chain keeps the poll
                // false instead of throwing.
                Assert.True(await StandIn.WaitUntil(() => (StandIn.Unit(spec.Uuid)?.Context as ContextData)?.Info != null && StandIn.Unit(spec.Uuid).UserPrivileges?.CanDoBasicEdit == true));
            }
            return units;
        }

        /// <summary>
        /// Casts the unit's context to ContextData; every unit started here is expected to carry
        /// one.
        /// </summary>
        private static ContextData ContextOf(string uuid) => (ContextData)StandIn.Unit(uuid).Context;

        [Fact]
        public async Task MaevexPassword_IsSetOnDefaultUnitsAndChanged()
        {
            using var units = await StartMonitoredAsync(
                new StandInUnitSpec(StandInUnitKind.MaevexEncoder, "Cam M3", "mxenc-3", "127.0.0.43"),
                new StandInUnitSpec(StandInUnitKind.MaevexDecoder, "Wall M4", "mxdec-4", "127.0.0.44"));
            // Uuid names the unit that the single-unit password calls below act on.
            var vm = new CredentialsViewModel(UnitURN.QUALETRO, true, false, true) { IsFirstTime = true, Uuid = "mxenc-3" };

            Assert.True(await vm.IsUnitDefaultPasswordAsync("mxenc-3", CancellationToken.None));
            Assert.Equal(new[] { "mxdec-4", "mxenc-3" }, (await vm.GetMaevex1UnitsWithDefaultPasswordAsync(CancellationToken.None)).Select(u => u.Uuid).OrderBy(u => u));

            Assert.Equal(PasswordChangeResults.PasswordSucessfullyUpdated, await vm.UpdateMaevex1PasswordIfDefaultAsync("mxenc-3", "First-1", CancellationToken.None));
            Assert.False(await vm.IsUnitDefaultPasswordAsync("mxenc-3", CancellationToken.None));
            // Once mxenc-3 has its own password, only the decoder still uses the default.
            Assert.Equal(new[] { "mxdec-4" }, (await vm.GetMaevex1UnitsWithDefaultPasswordAsync(CancellationToken.None)).Select(u => u.Uuid));

            // This option covers units on the old password "First-1" as well as those still on the
            // default, so one task comes back per unit, two here; the tasks are the dictionary
            // keys.
            var tasks = vm.UpdatePasswordMaevex1Devices("First-1", "Second-2", PasswordOperationOption.UpdateIncludeUnitsWithDefaultPassword, CancellationToken.None);
            Assert.Equal(2, tasks.Count);
            Assert.All(await Task.WhenAll(tasks.Keys), r => Assert.True(r.IsSuccess, r.Details));
            Assert.Equal("Second-2", units["mxenc-3"].FindUser(StandInUnit.MaevexUserName).Password);
            Assert.Equal("Second-2", units["mxdec-4"].FindUser(StandInUnit.MaevexUserName).Password);

            // A wrong current password is refused with DeviceAccessDenied, and the password stays
            // Second-2, as the next call shows.
            Assert.Equal(PasswordChangeResults.DeviceAccessDenied, await vm.ChangeMaevex1PasswordAsync("wrong", "Third-3", CancellationToken.None));
            Assert.Equal(PasswordChangeResults.Success, await vm.ChangeMaevex1PasswordAsync("Second-2", "Third-3", CancellationToken.None));
            Assert.Equal("Third-3", units["mxenc-3"].FindUser(StandInUnit.MaevexUserName).Password);
        }

        [Fact]
        public async Task PasswordOnlyIfDefault_LeavesOtherUnitsAlone()
        {
            using var units = await StartMonitoredAsync(new StandInUnitSpec(StandInUnitKind.MaevexEncoder, "Cam M5", "mxenc-5", "127.0.0.45"));
            units["mxenc-5"].FindUser(StandInUnit.MaevexUserName).Password = "Own-5";
            var vm = new CredentialsViewModel(UnitURN.QUALETRO, true, false, true) { IsFirstTime = true, Uuid = "mxenc-5" };

            // With the default-only option and an empty old password, the single update fails and
            // the unit keeps "Own-5".
            var tasks = vm.UpdatePasswordMaevex1Devices(string.Empty, "New-5", PasswordOperationOption.UpdateUnitsWithDefaultPasswordOnly, CancellationToken.None);

            Assert.False((await Task.WhenAll(tasks.Keys)).Single().IsSuccess);
            Assert.Equal("Own-5", units["mxenc-5"].FindUser(StandInUnit.MaevexUserName).Password);
        }

        [Fact]
        public async Task EncoderSettings_AreAppliedAndReadBack_WithTheUnitClock()
        {
            using var units = await StartMonitoredAsync(new StandInUnitSpec(StandInUnitKind.MaevexEncoder, "Cam M1", "mxenc-1", "127.0.0.41"));
            var vm = new MaevexEncoderSettingsViewModel(new ObservableCollection<VideoParameters>());
            vm.ActivateViewModel(StandIn.Unit("mxenc-1"), null);
            vm.Synchronize();
            // The view model shows the bitrate 1000 times smaller than the stored TargetBitrate:
            // 6.5 is later stored as 6500.
            Assert.Equal(4.0, vm.EncodingTargetBitRate);

            vm.EncodingTargetBitRate = 6.5;
            vm.RtspStreamAddressPath = "cam1";
            // Disabling encoding reaches the unit as StreamAction.Stop.
            vm.EnableEncoding = false;
            vm.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.UserDefined;
            // A user-defined time one day ahead is applied to the unit, whose clock offset is then
            // checked within 23.9 to 24.1 hours to allow for elapsed time.
            vm.DateTimeViewModel.SpecificDateTime = DateTime.Now.AddDays(1);
            Assert.True(vm.IsDirty);

            var results = await vm.ApplyAsync();
            vm.DeactivateViewModel();

            Assert.True(results.IsCompleteSuccess(), results.ToString());
            Assert.InRange(units["mxenc-1"].ClockOffset.TotalHours, 23.9, 24.1);
            var settings = (EncoderSettingsData)ContextOf("mxenc-1").Settings;
            Assert.Equal(6500, settings.EncodingData.TargetBitrate);
            Assert.Equal("cam1", settings.RTSP.Path);
            Assert.Equal(StreamAction.Stop, settings.Action);

            // A fresh view model that reads the same values back shows they were stored on the
            // unit, and a plain Synchronize leaves it not dirty.
            var reloaded = new MaevexEncoderSettingsViewModel(new ObservableCollection<VideoParameters>());
            reloaded.ActivateViewModel(StandIn.Unit("mxenc-1"), null);
            reloaded.Synchronize();
            reloaded.DeactivateViewModel();
            Assert.Equal(6.5, reloaded.EncodingTargetBitRate);
            Assert.False(reloaded.EnableEncoding);
            Assert.False(reloaded.IsDirty);
        }

        [Fact]
        public async Task RecordingApply_SendsTheRecordingFieldsAndKeepsTheStream()
        {
            using var units = await StartMonitoredAsync(new StandInUnitSpec(StandInUnitKind.MaevexEncoder, "Cam M6", "mxenc-6", "127.0.0.46"));
            var vm = new MaevexEncoderSettingsViewModel(new ObservableCollection<VideoParameters>());
            vm.ActivateViewModel(StandIn.Unit("mxenc-6"), null);
            vm.Synchronize();

            vm.RecordingEnable = true;
            vm.RecordingNetworkPath = "//store/share";
            // This path edit must not be sent: after a recording apply the RTSP path is still
            // "stream".
            vm.RtspStreamAddressPath = "ignored";
            vm.NetworkRecordingUserName = "rec";
            vm.NetworkRecordingPassword = "secret";

            var results = await vm.ApplyAsync();
            vm.DeactivateViewModel();

            Assert.True(results.IsCompleteSuccess(), results.ToString());
            var settings = (EncoderSettingsData)ContextOf("mxenc-6").Settings;
            Assert.True(settings.Recording.Enable);
            Assert.Equal("//store/share", settings.Recording.Path);
            Assert.Equal("stream", settings.RTSP.Path);
            // Enabling recording moves the encoder's reported state to Recording.
            Assert.Equal(EncoderState.Recording, ((EncoderInfoData)ContextOf("mxenc-6").Info).State);
            // The share password box is emptied after apply.
            Assert.Equal(string.Empty, vm.NetworkRecordingPassword);
        }

        [Fact]
        public async Task DecoderSettings_AreAppliedAndTheFailsafeFileUploaded()
        {
            using var units = await StartMonitoredAsync(new StandInUnitSpec(StandInUnitKind.MaevexDecoder, "Wall M2", "mxdec-2", "127.0.0.42"));
            // A unique temp file keeps runs apart; the finally block deletes it whatever the
            // outcome.
            var file = Path.Combine(Path.GetTempPath(), "MaevexJobsTests-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
            try
            {
                var vm = new MaevexDecoderSettingsViewModel();
                vm.ActivateViewModel(StandIn.Unit("mxdec-2"), null);
                vm.Synchronize();
                Assert.False(vm.EnableDecoding);

                vm.StreamAddress = "rtsp://127.0.0.41:554/stream";
                vm.Latency = 250;
                vm.EnableDecoding = true;
                vm.FailSafeViewModel.Enable = true;
                // Enabling failsafe alone is not enough; CanApply stays false until the delay, the
                // file path and the file check flags are set.
                Assert.False(vm.FailSafeViewModel.CanApply);
                vm.FailSafeViewModel.Delay = 9;
                vm.FailSafeViewModel.UploadFilePath = file;
                vm.FailSafeViewModel.UploadFile = true;
                // The file check flags are set directly here, not by inspecting the file.
                vm.FailSafeViewModel.IsFileToUploadFound = true;
                vm.FailSafeViewModel.IsFileToUploadValid = true;
                vm.FailSafeViewModel.IsFileToUploadCompatible = true;
                Assert.True(vm.FailSafeViewModel.CanApply);

                var results = await vm.ApplyAsync();
                vm.DeactivateViewModel();

                Assert.True(results.IsCompleteSuccess(), results.ToString());
                Assert.Equal(2, results.Count);
                // UploadFile is cleared once the apply has run.
                Assert.False(vm.FailSafeViewModel.UploadFile);
                var context = ContextOf("mxdec-2");
                var settings = (DecoderSettingsData)context.Settings;
                Assert.Equal("rtsp://127.0.0.41:554/stream", settings.StreamDataByStreamId[DecodeStreamId.Stream0].StreamAddress);
                Assert.Equal(250, settings.StreamDataByStreamId[DecodeStreamId.Stream0].Latency);
                Assert.Equal(StreamAction.Start, settings.ActionByStreamId[DecodeStreamId.Stream0]);
                Assert.True(settings.EnableFailsafe);
                Assert.Equal(9, settings.FailsafeDelay);
                // The failsafe-file flag arrives through refreshed Info, so monitoring is started
                // and the flag is polled.
                await UnitAccess.Instance.StartMonitoringAsync();
                Assert.True(await StandIn.WaitUntil(() => ((DecoderInfoData)ContextOf("mxdec-2").Info).IsFailsafeFilePresent));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task ABadMulticastAddressOrAnEmptySharePath_BlocksApplyUntilMended()
        {
            using var units = await StartMonitoredAsync(new StandInUnitSpec(StandInUnitKind.MaevexEncoder, "Cam M8", "mxenc-8", "127.0.0.48"));
            var window = new WindowControl();
            var vm = new MaevexEncoderSettingsViewModel(new ObservableCollection<VideoParameters>());
            // Passing a WindowControl lets the test watch IsApplyEnabled through EnableApply.
            vm.ActivateViewModel(StandIn.Unit("mxenc-8"), window);
            vm.Synchronize();

            // A three-part address is rejected as InvalidFormat, and Apply is disabled until a
            // four-part one is entered.
            vm.MulticastIpAddress = "239.1.2";
            Assert.Equal(MaevexEncoderSettingsViewModel.InvalidProperty.MulticastAddress_InvalidFormat, vm.InvalidProperties);
            // The expected text falls back to "missing" when the resource string is null.
            Assert.Equal(AppCommon.Resource.InvalidProperty_MulticastAddress_InvalidFormat ?? "missing", AppCommon.StringProvider.LoadString(vm.InvalidProperties));
            Assert.True(vm.HasInvalidSettings);
            Assert.False(window.IsApplyEnabled);
            vm.MulticastIpAddress = "239.1.2.3";
            Assert.False(vm.HasInvalidSettings);
            Assert.True(window.IsApplyEnabled);

            vm.RecordingEnable = true;
            // A whitespace-only share path counts as empty once recording is enabled.
            vm.RecordingNetworkPath = " ";
            Assert.Equal(MaevexEncoderSettingsViewModel.InvalidProperty.RecordingPath_Empty, vm.InvalidProperties);
            Assert.Equal(AppCommon.Resource.InvalidProperty_RecordingPath_Empty ?? "missing", AppCommon.StringProvider.LoadString(vm.InvalidProperties));
            Assert.False(window.IsApplyEnabled);
            vm.RecordingNetworkPath = "//store/share";
            Assert.False(vm.HasInvalidSettings);
            Assert.True(window.IsApplyEnabled);
            vm.DeactivateViewModel();
        }

        [Fact]
        public async Task MultiEncoderApply_CopiesTheMarkedSectionAndKeepsEachUnitsNameAndAddress()
        {
            using var units = await StartMonitoredAsync(
                new StandInUnitSpec(StandInUnitKind.MaevexEncoder, "Cam M9", "mxenc-9", "127.0.0.49"),
                new StandInUnitSpec(StandInUnitKind.MaevexEncoder, "Cam M10", "mxenc-10", "127.0.0.50"));
            var vm = new MaevexMultiEncoderSettingsViewModel();
            vm.ActivateViewModel(new[] { StandIn.Unit("mxenc-9"), StandIn.Unit("mxenc-10") }, new WindowControl(), "mxenc-10");
            vm.SynchronizeAll();
            MultiUnitOperationResultEventArgs ended = null;
            // The handler is attached before apply so the end event cannot be missed; the event
            // keys each unit's result by its task.
            vm.MultiApplyEnds += (s, e) => ended = e;

            // Only the section marked for modification is copied; each unit's name and Ethernet1
            // address must stay its own, as the loop below checks.
            vm.ModifyEncoding = true;
            vm.EncodingTargetBitRate = 6.5;
            vm.ExecuteApplyOnUIThread();

            Assert.True(await StandIn.WaitUntil(() => ended != null));
            Assert.All(await Task.WhenAll(ended.CompletionInfoByTasks.Keys), r => Assert.True(r.IsSuccess, r.Details));
            vm.DeactivateViewModel();
            foreach (var (uuid, name, address) in new[] { ("mxenc-9", "Cam M9", "127.0.0.49"), ("mxenc-10", "Cam M10", "127.0.0.50") })
            {
                var settings = (EncoderSettingsData)ContextOf(uuid).Settings;
                Assert.Equal(6500, settings.EncodingData.TargetBitrate);
                Assert.Equal(name, settings.FriendlyName);
                Assert.Equal(address, settings.Network.Ethernet1.IPv4Address);
            }
        }

        [Fact]
        public async Task MainWindow_TwoDecodersSelected_ApplyThroughTheMultiPage_KeepsEachUnitsName()
        {
            using var units = await StartMonitoredAsync(
                new StandInUnitSpec(StandInUnitKind.MaevexDecoder, "Wall M18a", "mxdec-18a", "127.0.18.11"),
                new StandInUnitSpec(StandInUnitKind.MaevexDecoder, "Wall M18b", "mxdec-18b", "127.0.18.12"));
            var main = new MainWindowViewModel(new Sv2UsersManagementViewModel(null, "me"), new TxSettingsViewModel(false), new RxSettingsViewModel(false),
                new MultiExtio3SettingsViewModel(), new MultiExtio3SettingsViewModel(), new WhiteListViewModel(), null, "1.0");

            // Selecting two decoder tiles makes the main window show the multi-decoder page.
            main.SelectDevices(new[] { new DeviceTileViewModel(StandIn.Unit("mxdec-18a")), new DeviceTileViewModel(StandIn.Unit("mxdec-18b")) });

            var multi = Assert.IsType<MaevexMultiDecoderSettingsViewModel>(main.CurrentSettingsViewModel);
            MultiUnitOperationResultEventArgs ended = null;
            multi.MultiApplyEnds += (s, e) => ended = e;
            multi.ModifyDecoding = true;
            multi.Latency = 300;
            // Apply goes through the main window, which forwards it to the current multi page.
            main.ExecuteApplyOnUIThread();

            Assert.True(await StandIn.WaitUntil(() => ended != null));
            Assert.All(await Task.WhenAll(ended.CompletionInfoByTasks.Keys), r => Assert.True(r.IsSuccess, r.Details));
            // An empty selection moves the main window off the multi page.
            main.SelectDevices(new List<DeviceTileViewModel>());
            foreach (var (uuid, name) in new[] { ("mxdec-18a", "Wall M18a"), ("mxdec-18b", "Wall M18b") })
            {
                var settings = (DecoderSettingsData)ContextOf(uuid).Settings;
                Assert.Equal(300, settings.StreamDataByStreamId[DecodeStreamId.Stream0].Latency);
                Assert.Equal(name, settings.FriendlyName);
            }
        }

        /// <summary>
        /// Minimal window control: the events ignore subscribers, and EnableApply records its flag
        /// in IsApplyEnabled for the assertions.
        /// </summary>
        internal sealed class WindowControl : IMainWindowControl
        {
            public event EventHandler<AppAndDevice.EventArgs<string>> AddingNewDevice { add { } remove { } }
            public event EventHandler<AppAndDevice.EventArgs<string>> DeviceRemoved { add { } remove { } }
            public bool IsApplyEnabled { get; set; }
            public bool IsUndoChangesEnabled { get; set; }
            public bool IsCancelEnabled { get; set; }
            public SettingPageCategory CurrentlyDisplayedSettingPage { get; set; } = SettingPageCategory.SingleDevice;
            public void InvokeCancel() { }
            public void EnableApply(bool enable) => IsApplyEnabled = enable;
            public void EnableCancel(bool enable) => IsCancelEnabled = enable;
        }

        [Fact]
        public async Task MaevexController_RefusesWithoutOrWithAWrongPassword()
        {
            using var units = await StartMonitoredAsync(new StandInUnitSpec(StandInUnitKind.MaevexDecoder, "Wall M7", "mxdec-7", "127.0.0.47"));
            var controller = UnitAccess.Instance.MaevexController;
            var settings = (DecoderSettingsData)ContextOf("mxdec-7").Settings;
            var uri = StandIn.UriOf("127.0.0.47");

            // With no shared password the controller asks for authentication; with a wrong one it
            // reports invalid credentials for both settings and time.
            UnitAccess.Instance.MaevexPassword = null;
            Assert.Equal(ResultValue.AuthenticationNeeded, (await controller.SetSettingsAsync("mxdec-7", uri, settings)).Item1.Single().Value);

            UnitAccess.Instance.MaevexPassword = "wrong";
            // Item1 holds the per-call results, and exactly one is expected here.
            Assert.Equal(ResultValue.InvalidCredentials, (await controller.SetSettingsAsync("mxdec-7", uri, settings)).Item1.Single().Value);
            Assert.Equal(ResultValue.InvalidCredentials, (await controller.SetTimeAsync("mxdec-7", uri, new SystemTime(DateTime.Now))).Value);
        }
    }
}
