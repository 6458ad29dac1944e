/*
 * Drives the SV2 encoder settings view models end to end against units that StandIn.Start serves
 * on loopback addresses. Each test opens a unit through the shared UnitAccess monitor, edits the
 * page, applies it, and then checks either the unit's stored state from EncoderHandlers.StateOf or
 * the settings that Reload reads back. OpenEncoder, UseContainer and Reload hold the shared steps.
 * UseContainer replaces the global Autofac container, so it must run before the pages resolve
 * their services. Each test uses its own uuid and address, and the assembly runs tests one at a
 * time because all of them share UnitAccess.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon;
using App.Common.Util;
using AppCommon.Util;
using AppCommon.ViewModels;
using Autofac;
using DeviceStandIn;
using KVMClient;
using QUALETRO.Types;
using Xunit;

namespace Tests
{
    public class Sv2EncoderJobsTests
    {
        /// <summary>Adds the encoder to the monitor and opens its settings page as the settings view does.</summary>
        private static async Task<Sv2EncoderSettingsViewModel> OpenEncoder(string uuid, string address)
        {
            // Resets the container to the folder-less configuration store on every open. A test
            // that needs a real folder has to call UseContainer again after OpenEncoder.
            UseContainer(null);
            // Each open restores the default admin credentials that ApplyAsync sends, so a test
            // that swaps them for wrong ones affects only itself.
            UnitAccess.Instance.SV2Credentials = StandIn.DefaultAdmin;
            // The unit is added to the monitor only when StandIn.Unit has none for this uuid, so
            // opening the same unit twice does not add it again.
            if (StandIn.Unit(uuid) == null)
            {
                Assert.True(await UnitAccess.Instance.Monitor.TryAddUnitAsync(UnitURN.Sv2Encoder, new UnitUri("http://" + address), CancellationToken.None, true));
            }
            // This refresh reads the unit's settings into the monitor. The assert after it stops
            // the test early if the unit did not end up with an EncoderContext.
            await UnitAccess.Instance.Monitor.RefreshAllAsync(CancellationToken.None);
            Assert.IsType<EncoderContext>(StandIn.Unit(uuid)?.Context);
            var viewModel = new Sv2EncoderSettingsViewModel();
            // ActivateViewModel binds the page to the unit, and Synchronize copies the unit's
            // current settings into it, so a freshly opened page starts clean.
            viewModel.ActivateViewModel(StandIn.Unit(uuid), null);
            viewModel.Synchronize();
            return viewModel;
        }

        /// <summary>The application's registrations that the encoder pages resolve.</summary>
        private static void UseContainer(string configurationsFolder)
        {
            // Each call builds a new container. NoPersistedInfo keeps user info in memory only.
            // FolderConfigurations stores configurations in the given folder, or in a fixed temp
            // subfolder when the folder is null.
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new NoPersistedInfo()).As<IUserPersistedInfoController>();
            builder.RegisterInstance(new FolderConfigurations(configurationsFolder ?? Path.Combine(Path.GetTempPath(), "Sv2EncoderJobsTests-none"))).As<ExportedConfigurationControllerBase>();
            // Assigning the global container replaces the registrations for every Resolve that
            // follows in the process, including those the open pages make later.
            AppCommon.IoCContainer.Container = builder.Build();
        }

        /// <summary>Reads the unit again, as the monitor does, and shows its settings on the page.</summary>
        private static async Task<EncoderContext> Reload(Sv2EncoderSettingsViewModel viewModel)
        {
            // Refreshing first puts the unit's applied settings into the monitor. Deactivating and
            // then activating again rebuilds the page from them, which is how tests see what the
            // unit actually kept rather than what the page sent.
            await UnitAccess.Instance.Monitor.RefreshAllAsync(CancellationToken.None);
            var context = Assert.IsType<EncoderContext>(StandIn.Unit(viewModel.Uuid).Context);
            viewModel.DeactivateViewModel();
            viewModel.ActivateViewModel(StandIn.Unit(viewModel.Uuid), null);
            viewModel.Synchronize();
            return context;
        }

        [Fact]
        public async Task Pipeline_ProcessorEncoderStreamerRecorder_AreAppliedReadBackAndRemoved()
        {
            // Disposing units at the end of the test stops the unit on 127.0.0.7.
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 1", "enc-1", "127.0.0.7"));
            var viewModel = await OpenEncoder("enc-1", "127.0.0.7");
            Assert.Single(viewModel.Pipeline.Captures);
            Assert.False(viewModel.IsDirty);

            // Builds processor, then encoder, then an extra RTSP streamer and a recorder.
            // AddEncoder(null) already gives the encoder a default RTMP streamer, which the checks
            // after reload rely on.
            var processor = viewModel.Pipeline.AddProcessor();
            var encoder = processor.AddEncoder(null);
            encoder.AddStreamer(StreamingProtocol.RTSP, new CustomStreamerTargetInfo(null));
            encoder.AddRecorder();
            // UpdateIsDirty recomputes the flag after pipeline edits made through these view
            // models.
            viewModel.UpdateIsDirty();
            Assert.True(viewModel.IsDirty);

            var result = await viewModel.ApplyAsync();

            Assert.True(result.IsSuccess, result.ToString());
            Assert.False(viewModel.IsDirty);
            // The unit kept one processor and one RTSP streamer. On the rebuilt page the single
            // encoder still has its default RTMP streamer and the one recorder.
            var modules = (await Reload(viewModel)).Settings.Pipeline.Modules;
            Assert.Single(modules.OfType<AVProcessor>());
            Assert.Single(modules.OfType<Streamer<RTSPSettings>>());
            var encoderBack = Assert.Single(Assert.Single(viewModel.Pipeline.Processors).Encoders);
            Assert.Contains(encoderBack.Streamers, s => s.Module is Streamer<RTMPSettings>);
            Assert.Single(encoderBack.Recorders);

            // Removing the processor and applying again must drop the processor and its encoders
            // while the video capture stays.
            viewModel.Pipeline.Processors[0].RemoveSelf();
            viewModel.UpdateIsDirty();
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            modules = (await Reload(viewModel)).Settings.Pipeline.Modules;
            Assert.Empty(modules.OfType<AVProcessor>());
            Assert.Empty(modules.OfType<Encoder>());
            Assert.Contains(modules, m => m is VideoCapture);
        }

        [Fact]
        public async Task DateTime_NtpServerAndZone_AreWrittenToTheEncodersTimeSettings_AndLoadedBack()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 10", "enc-10", "127.0.0.21"));
            var viewModel = await OpenEncoder("enc-10", "127.0.0.21");
            // Changing the date-time fields marks the page dirty without any call to
            // UpdateIsDirty, and an NTP address with a zone name is valid input.
            viewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.EnableNetworkTimeProtocolServer;
            viewModel.DateTimeViewModel.NtpServerAddress = "127.0.4.9";
            viewModel.DateTimeViewModel.TimeZone = "America/Toronto";
            Assert.True(viewModel.IsDirty);
            Assert.False(viewModel.HasInvalidSettings);

            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            // The unit's stored time settings are read before Reload, so the test sees exactly
            // what was sent.
            var time = EncoderHandlers.StateOf(units["enc-10"]).Settings.TimeSettings;
            Assert.Equal(("127.0.4.9", "America/Toronto"), (time.NTPServerAddress, time.TimeZone));
            await Reload(viewModel);
            // After reload, the EnableNetworkTimeProtocolServer choice shows up as IsNtpEnabled,
            // and the page is clean because it matches the unit.
            Assert.True(viewModel.DateTimeViewModel.IsNtpEnabled);
            Assert.Equal(("127.0.4.9", "America/Toronto"), (viewModel.DateTimeViewModel.NtpServerAddress, viewModel.DateTimeViewModel.TimeZone));
            Assert.False(viewModel.IsDirty);
        }

        [Fact]
        public async Task Streaming_UnicastTransportStreamIsCheckedThenApplied_AndHlsLadderGetsItsEncoders()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 2", "enc-2", "127.0.0.8"));
            var viewModel = await OpenEncoder("enc-2", "127.0.0.8");
            var encoder = viewModel.Pipeline.AddProcessor().AddEncoder(null);
            // The encoder's default RTMP streamer is given a push location on the loopback host.
            Assert.IsType<Sv2StreamerRTMPViewModel>(Assert.Single(encoder.Streamers)).PushLocation = "rtmp://127.0.0.9/live";
            var mpeg2 = Assert.IsType<Sv2StreamerMPEG2ViewModel>(encoder.AddStreamer(StreamingProtocol.UDP_MP2TS, new CustomStreamerTargetInfo(null)));
            mpeg2.IsSelected = true;
            mpeg2.RoutingScheme = RoutingScheme.Unicast;
            // A unicast MPEG-2 TS streamer whose address cannot be parsed as a host makes the
            // whole page invalid once UpdateIsDirty re-evaluates it.
            mpeg2.UnicastAddress = "not a host!";
            viewModel.UpdateIsDirty();
            Assert.True(viewModel.HasInvalidSettings);

            mpeg2.UnicastAddress = "127.0.0.9";
            var hls = Assert.IsType<Sv2StreamerHLSViewModel>(encoder.AddStreamer(StreamingProtocol.HLS, new CustomStreamerTargetInfo(null)));
            // The HLS streamer uses the automatic ladder with at most 3 rungs, and it is added in
            // the same edit that fixes the address.
            hls.UseAutoLadderConfiguration = true;
            hls.MaxEncodingLadders = 3;
            viewModel.UpdateIsDirty();
            Assert.False(viewModel.HasInvalidSettings);
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            var modules = (await Reload(viewModel)).Settings.Pipeline.Modules;
            Assert.Equal("127.0.0.9", Assert.Single(modules.OfType<Streamer<MPEG2TSSettings>>()).Settings.UnicastAddress);
            // Trace: with MaxEncodingLadders set to 3 the unit holds three HLS streamers. Ignoring
            // any encoder at a height of 1080 or more, the remaining encoder heights must be
            // exactly 540 and 720, so the ladder added encoders of its own.
            Assert.Equal(3, modules.OfType<Streamer<HLSSettings>>().Count());
            Assert.Equal(new[] { 540, 720 }, modules.OfType<Encoder>().Select(e => e.Settings.Video.FrameSize.Height).Where(h => h < 1080).OrderBy(h => h));
        }

        [Fact]
        public async Task Streaming_ServicePickedInTheAddEncoderList_GivesANamedRtmpStreamerWithItsKey_AppliedAndReadBack()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 12", "enc-12", "127.0.0.23"));
            var viewModel = await OpenEncoder("enc-12", "127.0.0.23");
            var processor = viewModel.Pipeline.AddProcessor();
            var persisted = AppCommon.IoCContainer.Container.Resolve<IUserPersistedInfoController>();
            // Each entry of AvailableEncoders is turned into a provider target. Entries that give
            // null are dropped, and exactly 8 must remain, each with a provider name.
            var services = processor.AvailableEncoders.Select(p => ContentDeliveryProviderTargetInfo.BuildProviderInfo(p, persisted)).Where(t => t != null).ToList();
            Assert.Equal(8, services.Count);
            Assert.All(services, t => Assert.False(string.IsNullOrEmpty(t.GetProviderName())));

            // Picking the CDN_Twitch target makes the encoder's only streamer a generic CDN
            // streamer named after its provider, and the encoder gets fast-encoding presets.
            var encoder = processor.AddEncoder(services.First(t => t.GetProvider() == CdnProviders.CDN_Twitch));
            var streamer = Assert.IsType<Sv2StreamerCdnGenericViewModel>(Assert.Single(encoder.Streamers));
            Assert.Equal("Twitch", streamer.CdnProviderName);
            Assert.NotEmpty(encoder.AvailableFastEncodingPresets);
            // The push location and path suffix hold the server and the stream key.
            streamer.PushLocation = "rtmp://127.0.0.9/app";
            streamer.PathSuffix = "live_key_1";
            viewModel.UpdateIsDirty();
            Assert.False(viewModel.HasInvalidSettings);
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            var rtmp = Assert.Single((await Reload(viewModel)).Settings.Pipeline.Modules.OfType<Streamer<RTMPSettings>>());
            // On the unit, the RTMP streamer carries the chosen provider, and the rebuilt page
            // shows the key again as PathSuffix.
            Assert.Equal(CdnProviders.CDN_Twitch, rtmp.Settings.CdnProvider);
            var reloaded = Assert.IsType<Sv2StreamerCdnGenericViewModel>(Assert.Single(viewModel.Pipeline.Processors.Single().Encoders.Single().Streamers));
            Assert.Equal("live_key_1", reloaded.PathSuffix);
        }

        [Fact]
        public async Task Streaming_SrtPassphrase_IsSentInTheStreamersSettings()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 14", "enc-14", "127.0.0.25"));
            var viewModel = await OpenEncoder("enc-14", "127.0.0.25");
            var encoder = viewModel.Pipeline.AddProcessor().AddEncoder(null);
            // The default streamer is removed, so the encoder holds only the SRT streamer added
            // next.
            Assert.Single(encoder.Streamers).RemoveSelf();
            var srt = Assert.IsType<Sv2StreamerSRTViewModel>(encoder.AddStreamer(StreamingProtocol.SRT, new CustomStreamerTargetInfo(null)));
            // A listener needs no address, a caller does; an encrypted stream needs a passphrase.
            srt.Latency = 120;
            // Trace: a listener with latency 120 is valid. A caller with no address is invalid. A
            // caller with an address and AES128 but no passphrase is still invalid, and adding the
            // passphrase makes it valid.
            srt.SrtConnectionMode = SrtConnectionMode.Listener;
            Assert.False(srt.HasInvalidSettings);
            srt.SrtConnectionMode = SrtConnectionMode.Caller;
            Assert.True(srt.HasInvalidSettings);
            (srt.UnicastAddress, srt.Encryption) = ("127.0.0.9", AES.AES128);
            Assert.True(srt.HasInvalidSettings);
            srt.Passphrase = "a passphrase";
            viewModel.UpdateIsDirty();
            Assert.False(viewModel.HasInvalidSettings);

            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            // The passphrase is read from the unit's stored state, so it must have been sent, not
            // just kept on the page.
            var sent = Assert.Single(EncoderHandlers.StateOf(units["enc-14"]).Settings.Pipeline.Modules.OfType<Streamer<SRTSettings>>());
            Assert.Equal("a passphrase", sent.Settings.Passphrase);
            Assert.False(viewModel.IsDirty);

            // Stored credentials spare an empty passphrase box, not the latency check.
            srt.Passphrase = string.Empty;
            // The StreamInformation names this streamer through StreamerModuleID and says
            // AreCredentialsSet, so the streamer learns that the unit already holds credentials.
            srt.UpdateInformation(new Information { StreamsInformation = new Dictionary<Guid, StreamInformation> { [Guid.NewGuid()] = new StreamInformation { StreamerModuleID = srt.Module.ModuleID, AreCredentialsSet = true } } }, DateTime.Now);
            Assert.False(srt.HasInvalidSettings);
            srt.Latency = 5;
            // Latency 5 fails the check even with credentials stored, where 120 passed.
            Assert.True(srt.HasInvalidSettings);
        }

        [Fact]
        public async Task Recording_NetworkFolderWithCredentialsAndSchedule_ReachTheUnit_AndTheFolderIsForgotten()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 3", "enc-3", "127.0.0.10"));
            var viewModel = await OpenEncoder("enc-3", "127.0.0.10");
            var encoder = viewModel.Pipeline.AddProcessor().AddEncoder(null);
            Assert.IsType<Sv2StreamerRTMPViewModel>(Assert.Single(encoder.Streamers)).PushLocation = "rtmp://127.0.0.9/live";
            var recorder = encoder.AddRecorder();
            var editor = viewModel.NetworkCredentialsListEditorViewModel;
            // Create mode gives the editor a new entry. Filling it and calling Update records a
            // network folder that needs a user name and password.
            editor.Activate(NetworkCredentialsEditorMode.Create);
            var folder = editor.CreatedNetworkCredentialsInfoList[0];
            folder.NetworkPath = @"\\127.0.0.9\recordings";
            folder.IsCredentialsNeeded = true;
            folder.UserName = "recorder";
            folder.Password = "secret";
            editor.Update();
            // The destination uses the same path as the credential entry, so the recorder and the
            // stored credentials refer to one share.
            recorder.CurrentRecordingDestination = viewModel.RecorderDestinationsViewModel.AddRecordingDestination(folder.NetworkPath, true);
            // The schedule starts tomorrow at 08:00 and stops one hour later.
            var start = DateTime.Today.AddDays(1).AddHours(8);
            recorder.IsRecordingScheduled = true;
            recorder.StartRecordingTime.DateTime = start;
            recorder.StopRecordingTime.DateTime = start.AddHours(1);
            viewModel.UpdateIsDirty();
            Assert.False(viewModel.HasInvalidSettings);

            Assert.True((await viewModel.ApplyAsync()).IsSuccess);

            var stored = EncoderHandlers.StateOf(units["enc-3"]);
            Assert.Equal("recorder", stored.NetworkCredentials["//127.0.0.9/recordings"].UserName);
            var recorderBack = Assert.Single((await Reload(viewModel)).Settings.Pipeline.Modules.OfType<Recorder>());
            Assert.Equal("//127.0.0.9/recordings", recorderBack.Settings.RecordingPath);
            Assert.True(recorderBack.Settings.IsRecordingScheduled);
            Assert.Equal(start, recorderBack.Settings.StartRecordingTime);

            // Removing the only folder from the editor makes the page dirty, and applying it
            // deletes the credentials from the unit.
            editor.Remove(Assert.Single(editor.NetworkCredentialsInfoList));
            viewModel.UpdateIsDirty();
            Assert.True(viewModel.IsDirty);
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);
            // stored was fetched before this apply, and the check reads its NetworkCredentials
            // again afterwards.
            Assert.Empty(stored.NetworkCredentials);
        }

        [Fact]
        public async Task Recording_DriveOfALocalRecorderIsListed_EjectedOnTheUnit_AndRescanned()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 13", "enc-13", "127.0.0.24"));
            var viewModel = await OpenEncoder("enc-13", "127.0.0.24");
            var encoder = viewModel.Pipeline.AddProcessor().AddEncoder(null);
            // A recorder on /media/usb0 is applied and the page reloaded, so the local pipeline's
            // recorder source is built from the unit.
            encoder.AddRecorder().CurrentRecordingDestination = viewModel.RecorderDestinationsViewModel.AddRecordingDestination("/media/usb0", true);
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);
            await Reload(viewModel);

            var pipeline = Assert.IsType<Sv2PipelineLocalViewModel>(viewModel.RecorderDestinationsViewModel.Pipeline);
            // The drive is listed under its mount path. TryEjectDriveAsync asks the unit, through
            // the shared SV2 controller, to eject it by uuid and uri.
            var drive = Assert.Single(pipeline.RecorderSource.Devices);
            Assert.Equal("/media/usb0", drive.FileSystemFolder.Path);
            Assert.True(await SV2Client.StorageProvider.Instance.TryEjectDriveAsync(UnitAccess.Instance.SV2Controller, drive.Uuid, drive.Uri));

            // Rescanning with the drive folder's Tag as the RecorderSource refreshes the device
            // list, which is empty after the eject.
            await Sv2EncoderViewModel.ScanAttachDevices(pipeline.RecorderSource, (RecorderSource)drive.FileSystemFolder.Tag, drive.FileSystemFolder.Path);
            Assert.Empty(pipeline.RecorderSource.Devices);
        }

        [Fact]
        public async Task LiveAudio_InputMuteAndGain_HeadphoneMuteAndVolume_AreSentAtOnce()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 4", "enc-4", "127.0.0.11"));
            var viewModel = await OpenEncoder("enc-4", "127.0.0.11");
            var input = Assert.Single(viewModel.Pipeline.AnalogAudioCaptures);
            var headphone = Assert.Single(viewModel.Pipeline.Headphones);
            // The wait below polls this same dynamic-settings object of the unit, so it sees later
            // writes to it.
            var live = EncoderHandlers.StateOf(units["enc-4"]).DynamicSettings;

            // These four settings are sent without ApplyAsync. WaitUntil polls until all four
            // values have reached the unit.
            input.Mute = true;
            input.Gain = 12;
            headphone.Mute = true;
            headphone.Volume = 30;

            Assert.True(await StandIn.WaitUntil(() => live.InputsSettings[0].Mute && live.InputsSettings[0].Gain == 12
                                                     && live.OutputsSettings[0].Mute && live.OutputsSettings[0].Volume == 30));
            // Live audio values do not count as unapplied edits, so the page stays clean.
            viewModel.UpdateIsDirty();
            Assert.False(viewModel.IsDirty);
        }

        [Fact]
        public async Task Configurations_CreateSelectApplyExportImportDelete()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 5", "enc-5", "127.0.0.12"));
            // A fresh temp folder for each run; the finally block deletes it even when an assert
            // fails.
            var folder = Path.Combine(Path.GetTempPath(), "Sv2EncoderJobsTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var viewModel = await OpenEncoder("enc-5", "127.0.0.12");
                // The container is replaced after OpenEncoder, because OpenEncoder itself resets
                // it to the folder-less store.
                UseContainer(folder);
                viewModel.Pipeline.AddProcessor().AddEncoder(null);
                var library = new Sv2AllExportedConfigurationViewModel(viewModel);
                // The current pipeline, with its new encoder, is saved as a user-defined
                // configuration named "One encoder".
                new Sv2ExportedConfigurationViewModel(viewModel.CreateConfigurationToExport(false), Sv2ExportedConfigurationViewModel.UserDefinedGroup, true, true, true,
                                                      Sv2ExportedConfigurationInvalidSettings.None, library.UserDefinedConfigurations) { Name = "One encoder" }.Save();
                // Synchronize puts the page back to the unit's settings and drops the added
                // encoder, which is why the page is clean again.
                viewModel.Synchronize();
                Assert.False(viewModel.IsDirty);

                library.Rebuild();
                var saved = Assert.Single(library.UserDefinedConfigurations);
                Assert.Equal("One encoder", saved.Name);
                // Rebuild reads the folder back. Selecting the saved configuration loads it into
                // the page and makes it dirty, and applying it leaves one encoder on the unit.
                library.Select(saved);
                Assert.True(viewModel.IsDirty);
                Assert.True((await viewModel.ApplyAsync()).IsSuccess);
                Assert.Single((await Reload(viewModel)).Settings.Pipeline.Modules.OfType<Encoder>());

                library.TargetPath = Path.Combine(folder, "exported", "one.cfg");
                Directory.CreateDirectory(Path.GetDirectoryName(library.TargetPath));
                // The export writes to TargetPath. Importing that file while "One encoder" exists
                // in the library renames the import to "One encoder(2)".
                Assert.True(library.ExportConfigurations(saved));
                var import = new Sv2ConfigurationImportViewModel(viewModel);
                Assert.Equal(ImportFilesResult.Successful, import.FillListFromSelectedFiles(new[] { library.TargetPath }));
                var imported = Assert.Single(import.ImportList);
                Assert.Equal("One encoder(2)", imported.ExportedConfiguration.Name);
                Assert.True(imported.IsCompatible);
                import.SaveImportedConfigurations(import.ImportList.ToList());

                library.Rebuild();
                Assert.Equal(2, library.UserDefinedConfigurations.Count);
                // The library now holds both configurations, and deleting the original leaves only
                // the import.
                library.Delete(library.UserDefinedConfigurations.First(c => c.Name == "One encoder"));
                Assert.Equal("One encoder(2)", Assert.Single(library.UserDefinedConfigurations).Name);

                // Each of several files holding one name gets a name of its own.
                var again = new Sv2ConfigurationImportViewModel(viewModel);
                Assert.Equal(ImportFilesResult.Successful, again.FillListFromSelectedFiles(new[] { library.TargetPath, library.TargetPath, library.TargetPath }));
                // Trace: the library holds "One encoder(2)" and three copies of the file are read.
                // The first keeps "One encoder", which is free again, and the next two skip the
                // taken (2) and get (3) and (4).
                Assert.Equal(new[] { "One encoder", "One encoder(3)", "One encoder(4)" }, again.ImportList.Select(i => i.ExportedConfiguration.Name));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task Configurations_ExportOfALibraryConfiguration_WritesTheChosenFile_AndLeavesTheLibraryFileAlone()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 11", "enc-11", "127.0.0.22"));
            var folder = Path.Combine(Path.GetTempPath(), "Sv2EncoderJobsTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "chosen"));
            try
            {
                var viewModel = await OpenEncoder("enc-11", "127.0.0.22");
                // Only the application's ExportedConfigurationController is registered here, in
                // place of FolderConfigurations and NoPersistedInfo.
                var controller = new AppWindows.ExportedConfigurationController();
                var builder = new ContainerBuilder();
                builder.RegisterInstance(controller).As<ExportedConfigurationControllerBase>();
                AppCommon.IoCContainer.Container = builder.Build();
                var configuration = viewModel.CreateConfigurationToExport(false);
                configuration.Name = "Library one";
                var libraryFile = controller.Save(configuration, Path.Combine(folder, "library.fav"));
                var libraryText = File.ReadAllText(libraryFile);
                var library = new Sv2AllExportedConfigurationViewModel(viewModel) { TargetPath = Path.Combine(folder, "chosen", "out.fav") };
                var loaded = new Sv2ExportedConfigurationViewModel(controller.Load(libraryFile), Sv2ExportedConfigurationViewModel.UserDefinedGroup, true, true, false,
                                                                   Sv2ExportedConfigurationInvalidSettings.None, library.UserDefinedConfigurations);
                // The library file's text is kept, and its write time is set to a fixed old date,
                // so any rewrite by the export would show in the text or in the year.
                File.SetLastWriteTimeUtc(libraryFile, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));

                Assert.True(library.ExportConfigurations(loaded));

                Assert.Equal("Library one", controller.Load(library.TargetPath).Name);
                // The export writes only the chosen file. The library file keeps its text and old
                // write time, and the loaded configuration still points at the library file.
                Assert.Equal(libraryText, File.ReadAllText(libraryFile));
                Assert.Equal(2020, File.GetLastWriteTimeUtc(libraryFile).Year);
                Assert.Equal(libraryFile, loaded.Configuration.FileName);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task LogsAuditsAndDebugString_ReachTheEncoder()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 6", "enc-6", "127.0.0.13"));
            var viewModel = await OpenEncoder("enc-6", "127.0.0.13");
            var folder = Path.Combine(Path.GetTempPath(), "Sv2EncoderJobsTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                viewModel.LogsFileDownloadViewModel.LocalPath = folder;
                Assert.True((await viewModel.LogsFileDownloadViewModel.StartDownloadAsync()).IsSuccess);
                viewModel.AuditsFileDownloadViewModel.LocalPath = folder;
                // Both downloads go into one fresh folder, the audits download with a package
                // password, and the folder must end up with two files.
                viewModel.AuditsFileDownloadViewModel.PackageFilePassword = "audit";
                var audits = await viewModel.AuditsFileDownloadViewModel.StartDownloadAsync();
                Assert.True(audits.IsSuccess, audits.ToString());
                Assert.Equal(2, Directory.GetFiles(folder).Length);
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            // Runs after the folder is deleted. The string is checked on the unit object in units,
            // which records the debug control string it receives.
            await viewModel.ConfigureDebugOptions("trace pipeline");

            Assert.Equal("trace pipeline", units["enc-6"].DebugControlString);
        }

        [Fact]
        public async Task MultiEncoder_MasterPipelineDhcpAndRs232ReachEveryUnit_EachKeepsItsName()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam A", "enc-a", "127.0.0.14"),
                new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam B", "enc-b", "127.0.0.15"));
            // Both units get the same RS-232 settings before they are opened.
            EncoderHandlers.StateOf(units["enc-a"]).Settings.Rs232 = new QUALETRO.Types.Decoder.SettingsDetails.Rs232Settings { BaudRate = 9600, DataBits = 8, StopBits = 1 };
            EncoderHandlers.StateOf(units["enc-b"]).Settings.Rs232 = new QUALETRO.Types.Decoder.SettingsDetails.Rs232Settings { BaudRate = 9600, DataBits = 8, StopBits = 1 };
            // OpenEncoder adds each unit to the monitor. The page view models it returns are not
            // used here.
            await OpenEncoder("enc-a", "127.0.0.14");
            await OpenEncoder("enc-b", "127.0.0.15");
            var multi = new Sv2MultiEncoderSettingsViewModel();
            // The units are passed with "enc-a" as the master uuid, and SynchronizeAll fills the
            // page from them, leaving it clean.
            multi.ActivateViewModel(new[] { StandIn.Unit("enc-a"), StandIn.Unit("enc-b") }, null, "enc-a");
            multi.SynchronizeAll();
            Assert.False(multi.IsMultiDirty);
            // The page is edited in three ways: a new encoder, 19200 baud with odd parity, and
            // DHCP on LAN 1. IsMultiDirty must report these edits.
            multi.Pipeline.AddProcessor().AddEncoder(null);
            (multi.Rs232SettingsViewModel.BaudRate, multi.Rs232SettingsViewModel.Parity) = (19200, QUALETRO.Types.Decoder.SettingsDetails.RS232ParityCheck.Odd);
            multi.UpdateIsDirty();
            multi.EnableIPv4DhcpOnLan1 = true;
            Assert.True(multi.IsMultiDirty);
            // The TaskCompletionSource turns the MultiApplyEnds event into something the test can
            // await, and TrySetResult ignores any second raise.
            var ends = new TaskCompletionSource<MultiUnitOperationResultEventArgs>();
            multi.MultiApplyEnds += (s, e) => ends.TrySetResult(e);

            multi.ExecuteApplyOnUIThread();

            // CompletionInfoByTasks holds one task per unit, and awaiting all of its keys gives
            // each unit's result.
            var tasks = (await ends.Task).CompletionInfoByTasks;
            Assert.Equal(2, tasks.Count);
            Assert.All(await Task.WhenAll(tasks.Keys), info => Assert.True(info.IsSuccess, info.Details));
            // Each unit receives the master's encoder, DHCP and RS-232 values but keeps its own
            // friendly name.
            foreach (var uuid in new[] { "enc-a", "enc-b" })
            {
                var settings = EncoderHandlers.StateOf(units[uuid]).Settings;
                Assert.Single(settings.Pipeline.Modules.OfType<Encoder>());
                Assert.Equal(IPv4Mode.Dhcp, settings.EthernetInterface1.IPv4Mode);
                Assert.Equal((19200, QUALETRO.Types.Decoder.SettingsDetails.RS232ParityCheck.Odd), (settings.Rs232.BaudRate, settings.Rs232.Parity));
                Assert.Equal(uuid == "enc-a" ? "Cam A" : "Cam B", settings.FriendlyName);
            }
        }

        [Fact]
        public async Task MultiEncoder_RecorderOnTheMastersOwnDrive_IsRemovedAndReported()
        {
            using var units = StandIn.Start(
                new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam C", "enc-c", "127.0.0.16"),
                new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam D", "enc-d", "127.0.0.17"));
            var master = await OpenEncoder("enc-c", "127.0.0.16");
            await OpenEncoder("enc-d", "127.0.0.17");
            var encoder = master.Pipeline.AddProcessor().AddEncoder(null);
            // On the master, one recorder writes to its local drive /media/usb0 and the other to a
            // network share with no stored credentials.
            encoder.AddRecorder().CurrentRecordingDestination = master.RecorderDestinationsViewModel.AddRecordingDestination("/media/usb0", true);
            encoder.AddRecorder().CurrentRecordingDestination = master.RecorderDestinationsViewModel.AddRecordingDestination("//127.0.0.9/share", true);
            Assert.True((await master.ApplyAsync()).IsSuccess);
            await UnitAccess.Instance.Monitor.RefreshAllAsync(CancellationToken.None);
            var multi = new Sv2MultiEncoderSettingsViewModel();
            multi.ActivateViewModel(new[] { StandIn.Unit("enc-c"), StandIn.Unit("enc-d") }, null, "enc-c");
            // The error event is raised during SynchronizeAll, so the handler must be attached
            // before that call.
            MultiUnitMasterRecordingSettingsErrorEventArgs error = null;
            multi.MultiUnitRecordingSettingsError += (s, e) => error = e;

            multi.SynchronizeAll();

            // Both flags are set. The recorder on the master's local drive is removed from the
            // multi page, and the share lacks credentials, so only the share recorder remains.
            Assert.True(error?.ExternalStorageRemovedFromMaster);
            Assert.True(error.RecordingDestinationMissingCredentials);
            var left = Assert.Single(multi.Pipeline.Processors[0].Encoders[0].Recorders);
            Assert.Equal("//127.0.0.9/share", ((Recorder)left.Module).Settings.RecordingPath);
        }

        [Fact]
        public async Task Apply_WithAWrongPassword_IsRefusedAndKeepsTheEdits()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 7", "enc-7", "127.0.0.18"));
            var viewModel = await OpenEncoder("enc-7", "127.0.0.18");
            viewModel.Pipeline.AddProcessor();
            viewModel.UpdateIsDirty();
            // The page holds an unapplied processor, and the admin user is given a wrong password.
            UnitAccess.Instance.SV2Credentials = new Credentials { UserName = StandInUnit.DefaultAdminUserName, Password = "wrong" };

            var result = await viewModel.ApplyAsync();

            // The refused apply keeps the edit on the page as dirty, and the unit gets no
            // processor.
            Assert.False(result.IsSuccess);
            Assert.True(viewModel.IsDirty);
            Assert.Empty(EncoderHandlers.StateOf(units["enc-7"]).Settings.Pipeline.Modules.OfType<AVProcessor>());
        }

        /// <summary>A Wowza streamer added to a new encoder, its server set to the stand-in and its keys filled, as on the page.</summary>
        private static async Task<(Sv2EncoderSettingsViewModel, Sv2StreamerWowzaViewModel)> OpenWowzaStreamer(string uuid, string address, WowzaStandIn wowza)
        {
            var viewModel = await OpenEncoder(uuid, address);
            var encoder = viewModel.Pipeline.AddProcessor().AddEncoder(null);
            // The default streamer is replaced by one built from the CdnProvider_WowzaVa8 target
            // as an RTMP streamer. Its server URL is the LiveStreamsUrl of the server passed in.
            Assert.Single(encoder.Streamers).RemoveSelf();
            var target = ContentDeliveryProviderTargetInfo.BuildProviderInfo(CdnProviders.CdnProvider_WowzaVa8, AppCommon.IoCContainer.Container.Resolve<IUserPersistedInfoController>());
            var streamer = Assert.IsType<Sv2StreamerWowzaViewModel>(encoder.AddStreamer(StreamingProtocol.RTMP, target));
            streamer.HostServerUrl = wowza.LiveStreamsUrl;
            // The two keys are 64 characters each. Together with a stream name, these values must
            // enable the create button.
            streamer.WscApiKey = new string('a', 64);
            streamer.WscAccessKey = new string('b', 64);
            streamer.LiveStreamName = "Town hall";
            Assert.True(streamer.EnableCreateLSButton);
            return (viewModel, streamer);
        }

        [Fact]
        public async Task Wowza_LiveStreamIsCreatedOnTheServerOfTheSettings_PushedToByTheEncoder_ThenDeleted()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 8", "enc-8", "127.0.0.19"));
            // Both Wowza tests use port 18091. This works because tests run one at a time and each
            // test disposes its server.
            using var wowza = WowzaStandIn.Start(18091);
            var (viewModel, streamer) = await OpenWowzaStreamer("enc-8", "127.0.0.19", wowza);

            // Creating posts to the server. The stream recorded there has the page's name, and its
            // primary server and stream name become the streamer's push location and path suffix.
            var created = await streamer.PostCreateLiveStreamAsync(new CancellationTokenSource());

            Assert.True(created.IsSuccess, created.ToString());
            var stream = Assert.Single(wowza.LiveStreams);
            Assert.Equal("Town hall", stream.Name);
            Assert.Equal((stream.PrimaryServer, stream.StreamName), (streamer.PushLocation, streamer.PathSuffix));
            viewModel.UpdateIsDirty();
            Assert.False(viewModel.HasInvalidSettings);
            // After apply and reload, the rebuilt page's streamer still pushes to that primary
            // server.
            Assert.True((await viewModel.ApplyAsync()).IsSuccess);
            await Reload(viewModel);
            var reloaded = viewModel.Pipeline.Processors.SelectMany(p => p.Encoders).SelectMany(e => e.Streamers).OfType<Sv2StreamerWowzaViewModel>();
            Assert.Equal(stream.PrimaryServer, Assert.Single(reloaded).PushLocation);

            // streamer is the instance from before Reload, and its delete removes the stream from
            // the server. It also clears PushLocation to empty and disables the delete button.
            var deleted = await streamer.PostDeleteLiveStreamAsync(new CancellationTokenSource());

            Assert.True(deleted.IsSuccess, deleted.ToString());
            Assert.Empty(wowza.LiveStreams);
            Assert.Equal(string.Empty, streamer.PushLocation);
            Assert.False(streamer.EnableDeleteLSButton);
        }

        [Fact]
        public async Task Wowza_StreamTheServerNoLongerHas_FailsTheDeleteAndNoNewStreamIsCreated()
        {
            using var units = StandIn.Start(new StandInUnitSpec(StandInUnitKind.Sv2Encoder, "Cam 9", "enc-9", "127.0.0.20"));
            Sv2StreamerWowzaViewModel streamer;
            // The server that created the stream is disposed, and a new one starts on the same
            // port with no streams. The streamer now refers to a stream that this server does not
            // have.
            using (var wowza = WowzaStandIn.Start(18091))
            {
                (_, streamer) = await OpenWowzaStreamer("enc-9", "127.0.0.20", wowza);
                Assert.True((await streamer.PostCreateLiveStreamAsync(new CancellationTokenSource())).IsSuccess);
            }
            var pushLocation = streamer.PushLocation;
            using var restarted = WowzaStandIn.Start(18091);

            // The delete fails. The create fails too and adds nothing, and the streamer keeps its
            // push location and its enabled delete button.
            Assert.False((await streamer.PostDeleteLiveStreamAsync(new CancellationTokenSource())).IsSuccess);
            Assert.False((await streamer.PostCreateLiveStreamAsync(new CancellationTokenSource())).IsSuccess);

            Assert.Empty(restarted.LiveStreams);
            Assert.Equal(pushLocation, streamer.PushLocation);
            Assert.True(streamer.EnableDeleteLSButton);
        }

        /// <summary>
        /// Keeps persisted info in memory only. Save(info) replaces what Load returns, and Save()
        /// and CanLoadPersistedData always report success.
        /// </summary>
        private sealed class NoPersistedInfo : IUserPersistedInfoController
        {
            private Maevex2UserPersistedInfo info = new Maevex2UserPersistedInfo();

            public UserPersistedInfo PersistedInfo { get; } = new UserPersistedInfo();

            public bool CanLoadPersistedData() => true;

            public bool Save() => true;

            public Maevex2UserPersistedInfo Load() => info;

            public bool Save(Maevex2UserPersistedInfo info)
            {
                this.info = info;
                return true;
            }
        }

        /// <summary>Keeps the configurations as data contract files in a folder of the test.</summary>
        private sealed class FolderConfigurations : ExportedConfigurationControllerBase
        {
            /// <summary>
            /// The given folder becomes the UserDefinedConfigurationPath that the base class
            /// reports.
            /// </summary>
            public FolderConfigurations(string folder) => UserDefinedConfigurationPath = folder;

            public override string UserDefinedConfigurationPath { get; }

            public override string Save(ExportedConfiguration configuration, string exportedFilePath)
            {
                // ConfigurationTypes from the base class is passed as the serializer's known
                // types, so it can write the configuration's contents.
                var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(ExportedConfiguration), ConfigurationTypes);
                // File.Create replaces any existing file at the path.
                using (var file = File.Create(exportedFilePath))
                {
                    serializer.WriteObject(file, configuration);
                }
                return exportedFilePath;
            }

            public override ExportedConfiguration Load(string filePath)
            {
                var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(ExportedConfiguration), ConfigurationTypes);
                try
                {
                    using (var file = File.OpenRead(filePath))
                    {
                        var configuration = (ExportedConfiguration)serializer.ReadObject(file);
                        // A loaded configuration records the file it came from.
                        configuration.FileName = filePath;
                        return configuration;
                    }
                }
                catch (Exception ex) when (ex is System.Runtime.Serialization.SerializationException || ex is System.Xml.XmlException)
                {
                    // A file that is not a readable configuration gives an empty
                    // ExportedConfiguration. Other failures, such as a missing file, still throw
                    // from File.OpenRead.
                    return new ExportedConfiguration();
                }
            }
        }
    }
}
