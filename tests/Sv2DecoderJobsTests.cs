/*
 * Drives the decoder settings pages against running decoder units. Each test starts units, opens a
 * page with OpenDecoder, edits layouts, streams, stored files, network, emergency or other
 * settings, applies them, then checks by opening the page again or by reading the unit's Context.
 * OpenDecoder replaces the container with one holding only an empty layout loader, sets admin
 * credentials, adds the unit once, refreshes the monitor and activates a new page, so a page
 * opened after an apply shows what the unit now holds. The multi-decoder tests use a minimal
 * window control that only stores flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using AppCommon.Util;
using AppCommon.ViewModels.Source;
using AppCommon.ViewModels;
using AppCommon.ViewModels.Decoder;
using DeviceStandIn;
using KVMClient;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.Extensions;
using QUALETRO.Types.Decoder.PipelineSettings;
using Xunit;

namespace Tests
{
    public class Sv2DecoderJobsTests
    {
        /// <summary>Adds the decoder to the monitor and opens its settings as the settings view does.</summary>
        private static async Task<Sv2DecoderSettingsViewModel> OpenDecoder(string uuid, string address)
        {
            // The container is rebuilt on every open and holds only the layout loader, so pages
            // see no user-defined layouts.
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new NoUserLayouts()).As<CustomLayoutLoaderBase>();
            AppCommon.IoCContainer.Container = builder.Build();
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            // The unit is added only when the monitor does not hold it yet, so opening again does
            // not add it twice.
            if (StandIn.Unit(uuid) == null)
            {
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Sv2Decoder, new UnitUri("http://" + address), CancellationToken.None, true));
            }
            // The refresh makes the snapshot hold what the unit has after the last apply.
            await UnitAccess.Instance.Monitor.RefreshAllAsync(CancellationToken.None);
            Assert.IsType<Context>(StandIn.Unit(uuid)?.Context);
            var viewModel = new Sv2DecoderSettingsViewModel();
            // The page is activated on the snapshot and then synchronized; the tests read it only
            // after both.
            viewModel.ActivateViewModel(StandIn.Unit(uuid));
            viewModel.Synchronize();
            return viewModel;
        }

        /// <summary>
        /// Runs a view model call that ends by queueing a preview request with
        /// Dispatcher.InvokeAsync, which Mono's WindowsBase does not implement (it throws
        /// NotImplementedException, whose frame the JIT may inline away); what the call did before
        /// that stands, and the tests check it.
        /// </summary>
        private static void UpToThePreviewRequest(Action call)
        {
            // Only NotImplementedException is caught, so any other failure of the call still fails
            // the test.
            try
            {
                call();
            }
            catch (NotImplementedException)
            {
            }
        }

        [Fact]
        public async Task Layout_PanelsStreamOutputAndAudio_AreAppliedAndReadBack()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 1", "dec-1", "127.0.0.5"));
            var viewModel = await OpenDecoder("dec-1", "127.0.0.5");
            // A new decoder has a single 1x1 layout, and the page starts clean.
            var layout = Assert.Single(viewModel.Sv2DecodingViewModel.Layouts);
            Assert.Equal(LayoutPanelType.Layout_1P_1x1, layout.LayoutPanelType);
            Assert.False(viewModel.IsDirty);

            // Changing to 2x2 gives four panels, so Panels[1] exists for the stream set next.
            layout.ModifyVideoPanels(LayoutPanelType.Layout_4P_2x2);
            var camera = new Sv2DecStreamItemViewModel(Sv2DecodingViewModel.AStreamType.AStreamTypeNet_Rtsp, new Uri("rtsp://127.0.0.9/live"), "Camera");
            UpToThePreviewRequest(() => layout.Panels[1].UpdateStream(camera));
            // The audio source is set without the wrapper, because this call reaches no preview
            // request here.
            layout.AudioSourceViewModel.UpdateStream(camera);
            // The panel's settings page loads from the panel, and only the saved brightness of 20
            // goes back into it.
            var panelSettings = new StreamVideoSettingsViewModel();
            panelSettings.LoadFrom(layout.Panels[1]);
            panelSettings.Brightness = 20;
            panelSettings.SaveTo(layout.Panels[1]);
            // Enables a fixed latency of 120 and forces the second pixel format in the list, then
            // saves to the layout.
            var outputSettings = new OutputVideoSettingsViewModel();
            outputSettings.LoadFrom(layout);
            outputSettings.IsFixedLatencyEnabled = true;
            outputSettings.FixedLatency = 120;
            outputSettings.IsForcePixelFormatChecked = true;
            outputSettings.ForcedVideoOutMode.PixelFormat = outputSettings.PixelFormats[1];
            outputSettings.SaveTo(layout);
            layout.Outputs[0].IsAudioMuted = true;
            Assert.True(viewModel.IsDirty);

            var result = await viewModel.ApplyAsync();

            Assert.True(result.IsSuccess, result.ToString());
            // The page is opened again from a refreshed snapshot, so these checks read the unit's
            // state and not the edited page.
            var reopened = await OpenDecoder("dec-1", "127.0.0.5");
            var applied = Assert.Single(reopened.Sv2DecodingViewModel.Layouts);
            Assert.Equal(LayoutPanelType.Layout_4P_2x2, applied.LayoutPanelType);
            Assert.Equal(new Uri("rtsp://127.0.0.9/live"), applied.Panels[1].StreamItem?.PrettyUri);
            Assert.Equal(20, applied.Panels[1].ProcAmps.Brightness);
            Assert.Equal(new Uri("rtsp://127.0.0.9/live"), applied.AudioSourceViewModel.StreamItem?.PrettyUri);
            Assert.True(applied.Outputs[0].IsAudioMuted);
            var reloadedOutput = new OutputVideoSettingsViewModel();
            reloadedOutput.LoadFrom(applied);
            Assert.True(reloadedOutput.IsFixedLatencyEnabled);
            // The latency is read back as an unsigned value, hence 120u.
            Assert.Equal(120u, reloadedOutput.FixedLatency);
            Assert.True(reloadedOutput.IsForcePixelFormatChecked);
            Assert.Equal(outputSettings.PixelFormats[1], reloadedOutput.ForcedVideoOutMode.PixelFormat);
            // A page opened after the apply matches the unit, so it is clean.
            Assert.False(reopened.IsDirty);
        }
    

        [Fact]
        public async Task CustomSrtStream_OnAPanel_KeepsItsCallerOptions()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 2", "dec-2", "127.0.0.6"));
            var viewModel = await OpenDecoder("dec-2", "127.0.0.6");
            var layout = viewModel.Sv2DecodingViewModel.Layouts[0];
            var custom = new Sv2DecCustomStreamItemViewModel { FriendlyName = "Stage", StreamingProtocol = StreamingProtocol.SRT, SrtMode = SrtConnectionMode.Caller, EncoderAddress = "127.0.0.9", BasePort = 9000, Latency = 250 };

            UpToThePreviewRequest(() => layout.Panels[0].UpdateStream(custom.StreamItem));
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            var reopened = await OpenDecoder("dec-2", "127.0.0.6");
            var stream = Assert.IsType<Sv2DecNetReceiverStreamItemViewModel>(reopened.Sv2DecodingViewModel.Layouts[0].Panels[0].StreamItem);
            Assert.Equal(("Stage", StreamingProtocol.SRT, SrtConnectionMode.Caller, 250), (stream.FriendlyName, stream.StreamingProtocol, stream.SrtMode, stream.Latency));
            Assert.Equal(new Uri("srt://localhost:9000"), stream.Uri);
            Assert.Equal("127.0.0.9", stream.EncoderUri.Host);
        }

        [Fact]
        public async Task CustomRtspStream_OnAPanel_KeepsTheTypedUri()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 18", "dec-18", "127.0.18.1"));
            var viewModel = await OpenDecoder("dec-18", "127.0.18.1");
            // An RTSP stream given by its full URI, port and path included.
            var custom = new Sv2DecCustomStreamItemViewModel { FriendlyName = "Door", StreamingProtocol = StreamingProtocol.RTSP, Uri = new Uri("rtsp://127.0.5.21:554/door") };

            UpToThePreviewRequest(() => viewModel.Sv2DecodingViewModel.Layouts[0].Panels[0].UpdateStream(custom.StreamItem));
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            var reopened = await OpenDecoder("dec-18", "127.0.18.1");
            var stream = Assert.IsType<Sv2DecNetReceiverStreamItemViewModel>(reopened.Sv2DecodingViewModel.Layouts[0].Panels[0].StreamItem);
            Assert.Equal(("Door", StreamingProtocol.RTSP), (stream.FriendlyName, stream.StreamingProtocol));
            // The URI comes back exactly as typed.
            Assert.Equal(new Uri("rtsp://127.0.5.21:554/door"), stream.Uri);
        }

        [Fact]
        public async Task LocalMediaFile_UploadedAndShownOnAPanel_AndChosenAsFailsafe()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 3", "dec-3", "127.0.0.7"));
            var viewModel = await OpenDecoder("dec-3", "127.0.0.7");
            var local = Path.Combine(Path.GetTempPath(), "Sv2DecoderJobsTests-" + Guid.NewGuid().ToString("N") + ".ts");
            // 3000 zero bytes, uploaded to media/clip.ts on the unit.
            File.WriteAllBytes(local, new byte[3000]);
            try
            {
                var upload = await viewModel.Sv2DecLocalStorageViewModel.UploadViewModel.StartUploadAsync(new List<SV2DecController.FileUploadInfo> { new SV2DecController.FileUploadInfo(local, "media/clip.ts") }, 1000);
                Assert.True(upload.IsSuccess, upload.ToString());
            }
            finally
            {
                // The local file is deleted whether or not the upload succeeded.
                File.Delete(local);
            }
            // Opened again so that the file list comes from a snapshot refreshed after the upload.
            viewModel = await OpenDecoder("dec-3", "127.0.0.7");
            var file = Assert.Single(viewModel.Sv2DecLocalStorageViewModel.Files);
            Assert.Equal((new Uri("file:///media/clip.ts"), 3000L), (file.Uri, file.FileSize));

            UpToThePreviewRequest(() => viewModel.Sv2DecodingViewModel.Layouts[0].Panels[0].UpdateStream(new Sv2DecStreamItemViewModel(StandIn.Unit("dec-3"), file)));
            // The failsafe is picked from the internal storage list, which holds only the uploaded
            // file.
            viewModel.Sv2DecOtherSettingsViewModel.FailsafeFile = Assert.Single(viewModel.Sv2DecOtherSettingsViewModel.FilesInternalStorage);
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            // Checked on the unit's pipeline: one local-storage file reader on /media/clip.ts, and
            // the failsafe URI in the global settings.
            var pipeline = ((Context)StandIn.Unit("dec-3").Context).Settings.Pipeline;
            var reader = Assert.Single(pipeline.Modules.OfType<FileReader<FileSettingsLocalStorage>>());
            Assert.Equal("/media/clip.ts", reader.Settings.FilePath);
            Assert.Equal(file.Uri, pipeline.Modules.OfType<GlobalSettingsModule>().Single().Settings.Failsafe?.Uri);
            var reopened = await OpenDecoder("dec-3", "127.0.0.7");
            Assert.Equal(file.Uri, reopened.Sv2DecodingViewModel.Layouts[0].Panels[0].StreamItem?.PrettyUri);
            Assert.Equal(file.Uri, reopened.Sv2DecOtherSettingsViewModel.FailsafeFile.Uri);
            // With the failsafe file present on the unit, the page reports no missing failsafe.
            Assert.False(reopened.IsFailsafeMissing);
        }

        [Fact]
        public async Task VolumeAlone_MarksThePageDirty_AndAnUploadedFileIsListedOnTheNextUpdate()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 25", "dec-25", "127.0.25.1"));
            var viewModel = await OpenDecoder("dec-25", "127.0.25.1");
            // An audio source is applied and the page is opened again, so the volume edit below is
            // the only change on the page.
            viewModel.Sv2DecodingViewModel.Layouts[0].AudioSourceViewModel.UpdateStream(new Sv2DecStreamItemViewModel(Sv2DecodingViewModel.AStreamType.AStreamTypeNet_Rtsp, new Uri("rtsp://127.0.0.9/live"), "Camera"));
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);
            viewModel = await OpenDecoder("dec-25", "127.0.25.1");

            // Changing only the volume is enough to mark the page dirty.
            viewModel.Sv2DecodingViewModel.Layouts[0].Outputs[0].AudioVolumeLevel = 80;
            Assert.True(viewModel.IsDirty);
            var local = Path.Combine(Path.GetTempPath(), "Sv2DecoderJobsTests-" + Guid.NewGuid().ToString("N") + ".ts");
            File.WriteAllBytes(local, new byte[10]);
            try
            {
                Assert.True((await viewModel.Sv2DecLocalStorageViewModel.UploadViewModel.StartUploadAsync(new List<SV2DecController.FileUploadInfo> { new SV2DecController.FileUploadInfo(local, "media/new.ts") }, 1000)).IsSuccess);
            }
            finally
            {
                File.Delete(local);
            }
            // The refresh lets the snapshot list the uploaded file.
            await UnitAccess.Instance.Monitor.RefreshAllAsync(CancellationToken.None);
            // The update is handed to the dispatcher (InvokeAsync, which Mono lacks); the same call is made here.
            viewModel.Sv2DecLocalStorageViewModel.UpdateUnitSnapshot(StandIn.Unit("dec-25"));

            // The file is listed after the update, and the unapplied volume of 80 (unsigned, hence
            // 80u) is kept.
            Assert.Single(viewModel.Sv2DecLocalStorageViewModel.Files);
            Assert.Equal(80u, viewModel.Sv2DecodingViewModel.Layouts[0].Outputs[0].AudioVolumeLevel);
        }

        [Fact]
        public async Task BackgroundColor_IsAppliedReadBack_AndLeavesThePageClean()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 30", "dec-30", "127.0.30.1"));
            var viewModel = await OpenDecoder("dec-30", "127.0.30.1");
            // Opaque colour with alpha 255, red 200, green 10 and blue 20.
            viewModel.Sv2DecOtherSettingsViewModel.BackgroundColor = new Extio3.Types.ArgbPixel { Alpha = 255, Red = 200, Green = 10, Blue = 20 };
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);
            await UnitAccess.Instance.Monitor.RefreshAllAsync(CancellationToken.None);

            var settings = ((Context)StandIn.Unit("dec-30").Context).Settings;
            // The colour reads back as hex ARGB: 255, 200, 10 and 20 give FF, C8, 0A and 14.
            Assert.Equal("#FFC80A14", settings.Pipeline.Settings().Settings.BackgroundColor?.ToString());
            // Compared with the unit's refreshed settings, the page's pipeline settings are not
            // dirty.
            Assert.False(viewModel.Sv2DecOtherSettingsViewModel.IsPipelineSettingsDirty(settings));
        }

        [Fact]
        public async Task NetworkEmergencyWakeOnLanAndHostname_AreApplied()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 4", "dec-4", "127.0.0.8"));
            var viewModel = await OpenDecoder("dec-4", "127.0.0.8");

            viewModel.Sv2DecNetworkSettingsViewModel.EthernetInterface1.Ipv4Gateway = "127.0.0.1";
            viewModel.Sv2DecEmergencyNotificationsViewModel.Enable = true;
            viewModel.Sv2DecEmergencyNotificationsViewModel.Message = "Leave the building";
            viewModel.Sv2DecOtherSettingsViewModel.EnableWakeOnLan = true;
            // With the friendly name requested as hostname, "Wall 4" is reported as an error and
            // "Wall-4", which has a hyphen in place of the space, clears it.
            viewModel.Sv2DecOtherSettingsViewModel.RequestFriendlyNameAsHostname = true;
            Assert.True(viewModel.FriendlyNameEditHasError);
            viewModel.FriendlyName = "Wall-4";
            Assert.True(viewModel.IsDirty && !viewModel.HasInvalidSettings);
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            var settings = ((Context)StandIn.Unit("dec-4").Context).Settings;
            // The address is unchanged and only the gateway takes the new value.
            Assert.Equal(("127.0.0.8", "127.0.0.1"), (settings.EthernetInterface.Ipv4Address, settings.EthernetInterface.Ipv4Gateway));
            Assert.True(settings.EnableWakeOnLan && settings.RequestFriendlyNameAsHostname);
            Assert.Equal("Wall-4", settings.FriendlyName);
            var reopened = await OpenDecoder("dec-4", "127.0.0.8");
            Assert.True(reopened.Sv2DecEmergencyNotificationsViewModel.Enable);
            Assert.Equal("Leave the building", reopened.Sv2DecEmergencyNotificationsViewModel.Message);
            // The page opened after the apply is clean, so every edited value was stored on the
            // unit.
            Assert.False(reopened.IsDirty);
        }

        [Fact]
        public async Task Logs_AreDownloadedToTheChosenFolder_AndDebugStringIsSent()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 5", "dec-5", "127.0.0.9"));
            var other = (await OpenDecoder("dec-5", "127.0.0.9")).Sv2DecOtherSettingsViewModel;
            var folder = Path.Combine(Path.GetTempPath(), "Sv2DecoderJobsTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The download goes to the folder set as LocalPath, and StartDownloadAsync takes
                // no arguments.
                other.LogsFileDownloadViewModel.LocalPath = folder;
                var result = await other.LogsFileDownloadViewModel.StartDownloadAsync();

                Assert.True(result.IsSuccess, result.ToString());
                Assert.NotEmpty(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
                // Progress<T> reports on the thread pool here (on the UI thread in the program), so it may land after the await.
                Assert.True(await StandIn.WaitUntil(() => other.LogsFileDownloadViewModel.FileTransferProgress == 100));
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            // The debug string reaches the unit unchanged.
            await other.ConfigureDebugOptions("{\"trace\":true}");
            Assert.Equal("{\"trace\":true}", units["dec-5"].DebugControlString);
        }
    

        [Fact]
        public async Task MultiUnit_EmergencyMessage_IsAppliedToEachDecoderThatDiffers()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 6", "dec-6", "127.0.0.10"),
                new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 7", "dec-7", "127.0.0.11"));
            // dec-7 is given the message first, so in the multi-unit apply only dec-6 differs.
            await OpenDecoder("dec-6", "127.0.0.10");
            var seven = await OpenDecoder("dec-7", "127.0.0.11");
            seven.Sv2DecEmergencyNotificationsViewModel.Enable = true;
            seven.Sv2DecEmergencyNotificationsViewModel.Message = "Fire drill";
            Assert.True((await seven.ApplyAsync()).IsSuccess);
            await UnitAccess.Instance.Monitor.RefreshAllAsync(CancellationToken.None);
            var viewModel = new Sv2DecoderMultiSettingsViewModel();
            MultiUnitOperationResultEventArgs ended = null;
            viewModel.ApplyEnds += (sender, e) => ended = e;
            viewModel.ActivateViewModel(new[] { new DeviceTileViewModel(StandIn.Unit("dec-6")), new DeviceTileViewModel(StandIn.Unit("dec-7")) }, new WindowControl(), "dec-6");

            // The emergency settings are made modifiable before they are edited, as in both
            // multi-decoder tests.
            viewModel.IsENSSettingsModifiable = true;
            viewModel.Sv2DecEmergencyNotificationsViewModel.Enable = true;
            viewModel.Sv2DecEmergencyNotificationsViewModel.Message = "Fire drill";
            Assert.True(viewModel.IsDirty);
            // ApplyEnds has been raised by the time this call returns, since its arguments are
            // read right after.
            viewModel.ExecuteApplyOnUIThread();

            // One task only, for dec-6, because dec-7 already had the same message.
            var task = Assert.Single(ended.CompletionInfoByTasks).Key;
            Assert.True((await task).IsSuccess);
            await UnitAccess.Instance.Monitor.RefreshAllAsync(CancellationToken.None);
            var reopened = await OpenDecoder("dec-6", "127.0.0.10");
            Assert.True(reopened.Sv2DecEmergencyNotificationsViewModel.Enable);
            Assert.Equal("Fire drill", reopened.Sv2DecEmergencyNotificationsViewModel.Message);
        }

        [Fact]
        public async Task MainWindow_TwoDecodersSelected_ShowTheMultiDecoderPage_ThatAppliesAndIsClosed()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 18a", "dec-18a", "127.0.18.2"),
                new StandInUnitSpec(StandInUnitKind.Sv2Decoder, "Wall 18b", "dec-18b", "127.0.18.3"));
            await OpenDecoder("dec-18a", "127.0.18.2");
            await OpenDecoder("dec-18b", "127.0.18.3");
            var main = new MainWindowViewModel(new Sv2UsersManagementViewModel(null, "me"), new TxSettingsViewModel(false), new RxSettingsViewModel(false),
                new MultiExtio3SettingsViewModel(), new MultiExtio3SettingsViewModel(), new WhiteListViewModel(), null, "1.0");

            // Tiles are built straight from the snapshots and passed to the window as a selection
            // of two decoders.
            main.SelectDevices(new[] { new DeviceTileViewModel(StandIn.Unit("dec-18a")), new DeviceTileViewModel(StandIn.Unit("dec-18b")) });

            var multi = Assert.IsType<Sv2DecoderMultiSettingsViewModel>(main.CurrentSettingsViewModel);
            Assert.Equal(SettingPageCategory.MultipleDevice, main.CurrentlyDisplayedSettingPage);
            MultiUnitOperationResultEventArgs ended = null;
            multi.ApplyEnds += (sender, e) => ended = e;
            multi.IsENSSettingsModifiable = true;
            multi.Sv2DecEmergencyNotificationsViewModel.Enable = true;
            multi.Sv2DecEmergencyNotificationsViewModel.Message = "Evacuate";
            Assert.True(main.IsApplyEnabled);
            main.ExecuteApplyOnUIThread();

            // Both decoders differ from the new message, so there is one task for each.
            Assert.Equal(2, ended.CompletionInfoByTasks.Count);
            Assert.All(await Task.WhenAll(ended.CompletionInfoByTasks.Keys), r => Assert.True(r.IsSuccess, r.Details));
            // An empty selection closes the multi-decoder page and removes its tiles.
            main.SelectDevices(new List<DeviceTileViewModel>());
            Assert.Null(main.CurrentSettingsViewModel);
            Assert.Empty(multi.DeviceTiles);
            await UnitAccess.Instance.Monitor.RefreshAllAsync(CancellationToken.None);
            // A refresh and a new page show the message stored on the second decoder.
            Assert.Equal("Evacuate", (await OpenDecoder("dec-18b", "127.0.18.3")).Sv2DecEmergencyNotificationsViewModel.Message);
        }

        /// <summary>The application's loader of user-defined layouts, with none defined.</summary>
        private sealed class NoUserLayouts : CustomLayoutLoaderBase
        {
            public override IEnumerable<UserLayout> UserDefinedLayouts => Enumerable.Empty<UserLayout>();

            /// <summary>
            /// Nothing to reload, so Refresh does nothing.
            /// </summary>
            public override void Refresh(bool force)
            {
            }
        }

        private sealed class WindowControl : IMainWindowControl
        {
            /// <summary>
            /// The accessors drop the handlers, so these events are never raised.
            /// </summary>
            public event EventHandler<AppAndDevice.EventArgs<string>> AddingNewDevice { add { } remove { } }
            public event EventHandler<AppAndDevice.EventArgs<string>> DeviceRemoved { add { } remove { } }
            public bool IsApplyEnabled { get; set; }
            public bool IsUndoChangesEnabled { get; set; }
            public bool IsCancelEnabled { get; set; }
            public SettingPageCategory CurrentlyDisplayedSettingPage { get; set; }
            public void InvokeCancel() { }
            /// <summary>
            /// Only stores the flag; the window's apply state can be read from IsApplyEnabled.
            /// </summary>
            public void EnableApply(bool enable) => IsApplyEnabled = enable;
            public void EnableCancel(bool enable) => IsCancelEnabled = enable;
        }
    }
}
