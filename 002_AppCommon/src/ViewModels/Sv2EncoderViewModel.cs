/*
 * Builds the editing view model for one encoder and the streamer and recorder view models for the
 * modules it feeds. Each child is paired with the module of the same ModuleID in the reference
 * encoder, if there is one, and both are matched against that reference to tell whether anything
 * changed. Once the constructor has filled the two child collections, every change to them
 * refreshes the unused protocols, the connection dirtiness and the sibling flags. A frame size
 * edit recomputes the H.264 level before the validity check, because that check rejects
 * Level_Invalid. The processor's frame rate feeds the level calculation, and the processor's frame
 * size goes to the HLS streamers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Autofac;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model for one encoder of a processor, with the streamers and recorders it feeds. It
    /// adds and removes those modules in the pipeline, offers the protocols not used yet, and works
    /// out from the processor's frame the H.264 level the encoding needs.
    /// </summary>
    public class Sv2EncoderViewModel : Sv2ModuleViewModelBase
    {
        /// <summary>
        /// The protocols an encoder can stream with, at most one streamer each.
        /// </summary>
        private static readonly StreamingProtocol[] OfferedProtocols =
        {
            StreamingProtocol.RTMP,
            StreamingProtocol.RTSP,
            StreamingProtocol.SRT,
            StreamingProtocol.UDP_MP2TS,
            StreamingProtocol.Rtp,
            StreamingProtocol.HLS,
        };

        /// <summary>
        /// H.264 levels with the largest frame (in 16x16 macroblocks) and macroblock rate each one
        /// allows, lowest first.
        /// </summary>
        private static readonly (LevelH264 Level, int MaxFrameMacroblocks, int MaxMacroblocksPerSecond)[] H264Levels =
        {
            (LevelH264.Level_1, 99, 1485),
            (LevelH264.Level_1B, 99, 1485),
            (LevelH264.Level_1_1, 396, 3000),
            (LevelH264.Level_1_2, 396, 6000),
            (LevelH264.Level_1_3, 396, 11880),
            (LevelH264.Level_2, 396, 11880),
            (LevelH264.Level_2_1, 792, 19800),
            (LevelH264.Level_2_2, 1620, 20250),
            (LevelH264.Level_3, 1620, 40500),
            (LevelH264.Level_3_1, 3600, 108000),
            (LevelH264.Level_3_2, 5120, 216000),
            (LevelH264.Level_4, 8192, 245760),
            (LevelH264.Level_4_1, 8192, 245760),
            (LevelH264.Level_4_2, 8704, 522240),
            (LevelH264.Level_5, 22080, 589824),
            (LevelH264.Level_5_1, 36864, 983040),
            (LevelH264.Level_5_2, 36864, 2073600),
        };

        /// <summary>
        /// The live module being edited; its Settings and Outs are compared against ReferenceModule
        /// to decide dirtiness.
        /// </summary>
        private readonly Encoder encoderModule;
        /// <summary>
        /// Passed unchanged to every streamer view model this class creates.
        /// </summary>
        private readonly string unitAddress;
        private readonly List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces;
        private readonly Sv2RecorderDestinationsViewModel recordingDestinationsViewModel;
        private readonly ContentDeliveryProviderTargetInfo providerTargetInfo;
        /// <summary>
        /// Filled only through AddStreamerViewModel, so every entry has a RemovedSelf handler
        /// attached.
        /// </summary>
        private readonly ObservableCollection<Sv2StreamerBaseViewModel> streamers = new ObservableCollection<Sv2StreamerBaseViewModel>();
        private readonly ObservableCollection<Sv2RecorderViewModel> recorders = new ObservableCollection<Sv2RecorderViewModel>();
        /// <summary>
        /// Rebuilt from scratch by UpdateUnusedProtocols, so its order always follows
        /// OfferedProtocols.
        /// </summary>
        private readonly ObservableCollection<StreamingProtocol> unusedProtocols = new ObservableCollection<StreamingProtocol>();
        /// <summary>
        /// The input fields stay zero until a processor with a frame size is found; zero turns off
        /// the warning check and makes the level calculation treat the frame rate as 1.
        /// </summary>
        private int inputWidth;
        private int inputHeight;
        private double inputFrameRate;
        /// <summary>
        /// Stays Level_Invalid until the constructor's UpdateH264Level runs, so the validity check
        /// must not run before it.
        /// </summary>
        private LevelH264 requiredH264Level = LevelH264.Level_Invalid;
        private bool hasWarnings;

        /// <summary>
        /// referenceEncoderModule is null for an encoder the unit does not have yet; every child
        /// then gets a null reference, and the connection and settings checks report dirty.
        /// </summary>
        public Sv2EncoderViewModel(Encoder encoderModule,
                                   Encoder referenceEncoderModule,
                                   Pipeline pipeline,
                                   string unitAddress,
                                   List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
                                   Sv2RecorderDestinationsViewModel recordingDestinationsViewModel,
                                   DateTime currentDeviceTime,
                                   ContentDeliveryProviderTargetInfo providerTargetInfo)
            : base(encoderModule, referenceEncoderModule, pipeline, currentDeviceTime)
        {
            this.encoderModule = encoderModule;
            this.unitAddress = unitAddress;
            this.availableStreamingNetworkInterfaces = availableStreamingNetworkInterfaces;
            this.recordingDestinationsViewModel = recordingDestinationsViewModel;
            this.providerTargetInfo = providerTargetInfo;

            FrameSize = new SizeViewModel(encoderModule.Settings.Video.FrameSize);
            // The level is updated first because UpdateHasInvalidSettings reads RequiredH264Level.
            FrameSize.PropertyChanged += (s, e) =>
            {
                UpdateH264Level();
                UpdateAreSettingsDirty();
                UpdateHasInvalidSettings();
            };

            // Runs before the children are created, because HLS view models receive InputWidth and
            // InputHeight when they are built and UpdateH264Level needs InputFrameRate.
            UpdateEffectiveInputData();

            // Enumerates a copy of Outs, so a change to the module's outputs during the loop does
            // not break the enumeration.
            foreach (IModule outModule in encoderModule.Outs.ToList())
            {
                // Null when there is no reference encoder or when this output is not in the
                // reference, which marks the child as new.
                IModule referenceOut = referenceEncoderModule?.Outs?.FirstOrDefault(m => m.ModuleID == outModule.ModuleID);

                if (outModule is Recorder recorder)
                {
                    AddRecorderViewModel(new Sv2RecorderViewModel(recorder, referenceOut as Recorder, pipeline, recordingDestinationsViewModel, currentDeviceTime));
                }
                else
                {
                    // Null for an HLS ladder level owned by another encoder and for module types
                    // without a view model; such outputs get no child.
                    Sv2StreamerBaseViewModel streamer = CreateStreamerViewModel(outModule, referenceOut, providerTargetInfo);
                    if (streamer != null)
                    {
                        AddStreamerViewModel(streamer);
                    }
                }
            }

            // Subscribed only after the initial fill, so adding the existing children does not
            // trigger the handler; the calls below do the same work once.
            streamers.CollectionChanged += Children_CollectionChangedHandler;
            recorders.CollectionChanged += Children_CollectionChangedHandler;

            // UpdateH264Level must come before UpdateHasInvalidSettings, which treats
            // Level_Invalid as an error.
            UpdateUnusedProtocols();
            UpdateH264Level();
            UpdateAreConnectionsDirty();
            UpdateAreSettingsDirty();
            UpdateHasInvalidSettings();
        }

        /// <summary>
        /// These four limits are what UpdateHasInvalidSettings enforces: a width of 1920 (120 × 16)
        /// passes, while 1000 fails because 1000 % 16 is 8.
        /// </summary>
        public double MinFrameSize
        {
            get { return 64; }
        }

        public double MaxFrameSize
        {
            get { return 4096; }
        }

        public double FrameWidthIncrement
        {
            get { return 16; }
        }

        public double FrameHeightIncrement
        {
            get { return 2; }
        }

        /// <summary>
        /// The size the encoder outputs; it may differ from the processor frame (scaling).
        /// </summary>
        public SizeViewModel FrameSize { get; private set; }

        public ObservableCollection<Sv2StreamerBaseViewModel> Streamers
        {
            get { return streamers; }
        }

        public ObservableCollection<Sv2RecorderViewModel> Recorders
        {
            get { return recorders; }
        }

        /// <summary>
        /// The protocols for which no streamer exists yet; the view offers these when adding one.
        /// </summary>
        public ObservableCollection<StreamingProtocol> UnusedProtocols
        {
            get { return unusedProtocols; }
        }

        /// <summary>
        /// The encoding presets of the streaming service this encoder was set up for.
        /// </summary>
        public List<AVFastEncodingPresets> AvailableFastEncodingPresets
        {
            // Returns a new empty list on every call when no provider target was given.
            get { return providerTargetInfo?.GetEncodingPresetsList() ?? new List<AVFastEncodingPresets>(); }
        }

        public AVFastEncodingPresets FastEncodingPreset
        {
            get { return encoderModule.Settings.FastEncodingPreset; }
            set
            {
                // Assigning the current preset does nothing, so no notification and no
                // recomputation of the dirty flags take place.
                if (encoderModule.Settings.FastEncodingPreset != value)
                {
                    encoderModule.Settings.FastEncodingPreset = value;
                    SignalPropertyChanged(nameof(FastEncodingPreset));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// The frame the processor feeds this encoder with.
        /// </summary>
        public int InputWidth
        {
            get { return inputWidth; }
            private set
            {
                if (inputWidth != value)
                {
                    inputWidth = value;
                    SignalPropertyChanged(nameof(InputWidth));
                }
            }
        }

        public int InputHeight
        {
            get { return inputHeight; }
            private set
            {
                if (inputHeight != value)
                {
                    inputHeight = value;
                    SignalPropertyChanged(nameof(InputHeight));
                }
            }
        }

        public double InputFrameRate
        {
            get { return inputFrameRate; }
            private set
            {
                if (inputFrameRate != value)
                {
                    inputFrameRate = value;
                    SignalPropertyChanged(nameof(InputFrameRate));
                }
            }
        }

        /// <summary>
        /// The lowest H.264 level that allows the encoded frame size at the input frame rate;
        /// Level_Invalid when even the highest level does not.
        /// </summary>
        public LevelH264 RequiredH264Level
        {
            get { return requiredH264Level; }
            private set
            {
                if (requiredH264Level != value)
                {
                    requiredH264Level = value;
                    SignalPropertyChanged(nameof(RequiredH264Level));
                }
            }
        }

        public bool HasWarnings
        {
            get { return hasWarnings; }
            private set
            {
                if (hasWarnings != value)
                {
                    hasWarnings = value;
                    SignalPropertyChanged(nameof(HasWarnings));
                }
            }
        }

        /// <summary>
        /// Adds a streamer of the protocol to the pipeline, fed by this encoder. An RTMP streamer
        /// set up for a streaming service gets that service's view model.
        /// </summary>
        public Sv2StreamerBaseViewModel AddStreamer(StreamingProtocol protocol, ContentDeliveryProviderTargetInfo streamerTarget)
        {
            IModule streamerModule;
            // Any protocol not matched below, RTMP included, gets an RTMP streamer.
            if (protocol == StreamingProtocol.HLS)
            {
                streamerModule = new Streamer<HLSSettings>();
            }
            else if (protocol == StreamingProtocol.SRT)
            {
                streamerModule = new Streamer<SRTSettings>();
            }
            else if (protocol == StreamingProtocol.UDP_MP2TS)
            {
                streamerModule = new Streamer<MPEG2TSSettings>();
            }
            else if (protocol == StreamingProtocol.RTSP)
            {
                streamerModule = new Streamer<RTSPSettings>();
            }
            else if (protocol == StreamingProtocol.Rtp)
            {
                streamerModule = new Streamer<RTPSettings>();
            }
            else
            {
                var rtmpStreamer = new Streamer<RTMPSettings>();
                // The provider comes from the chosen target, or CDN_Unknown when none is given;
                // CreateStreamerViewModel later rebuilds a target from this value when the module
                // is loaded again.
                rtmpStreamer.Settings.CdnProvider = streamerTarget?.GetProvider() ?? CdnProviders.CDN_Unknown;
                streamerModule = rtmpStreamer;
            }

            // The module is added and connected before its view model is added, because adding the
            // view model fires the collection handler, which reads encoderModule.Outs to decide
            // connection dirtiness.
            Pipeline.Modules.Add(streamerModule);
            Pipeline.Connect(encoderModule, streamerModule);

            // A new module has no counterpart on the unit, so the reference is null.
            Sv2StreamerBaseViewModel streamerViewModel = CreateStreamerViewModel(streamerModule, null, streamerTarget);
            // The name is set before the view model joins the collection, so the view shows it
            // filled in.
            streamerViewModel.FriendlyName = streamerViewModel.GetDefaultFriendlyName();
            AddStreamerViewModel(streamerViewModel);
            return streamerViewModel;
        }

        public Sv2RecorderViewModel AddRecorder()
        {
            // Follows the same order as AddStreamer: the module enters the pipeline and is
            // connected before its view model triggers the collection handler.
            var recorder = new Recorder();
            Pipeline.Modules.Add(recorder);
            Pipeline.Connect(encoderModule, recorder);

            var recorderViewModel = new Sv2RecorderViewModel(recorder, null, Pipeline, recordingDestinationsViewModel, CurrentDeviceTime);
            AddRecorderViewModel(recorderViewModel);
            return recorderViewModel;
        }

        /// <summary>
        /// Children are removed from copies of the collections, because their RemovedSelf handlers
        /// remove them from the live ones.
        /// </summary>
        public override void RemoveSelf()
        {
            foreach (Sv2StreamerBaseViewModel streamer in streamers.ToArray())
            {
                streamer.RemoveSelf();
            }

            foreach (Sv2RecorderViewModel recorder in recorders.ToArray())
            {
                recorder.RemoveSelf();
            }

            // Unsubscribed only after the loops, so each removal above still refreshes the unused
            // protocols and connection dirtiness.
            streamers.CollectionChanged -= Children_CollectionChangedHandler;
            recorders.CollectionChanged -= Children_CollectionChangedHandler;

            base.RemoveSelf();
        }

        public override void UpdateInformation(IPipelineInformation info, DateTime currentDeviceTime)
        {
            // The encoder's own state is updated before its children's.
            base.UpdateInformation(info, currentDeviceTime);

            foreach (Sv2StreamerBaseViewModel streamer in streamers)
            {
                streamer.UpdateInformation(info, currentDeviceTime);
            }

            foreach (Sv2RecorderViewModel recorder in recorders)
            {
                recorder.UpdateInformation(info, currentDeviceTime);
            }
        }

        /// <summary>
        /// Reads the frame the processor now feeds, and passes its size on to the HLS streamers,
        /// whose ladder levels depend on it.
        /// </summary>
        public void UpdateEffectiveInputData()
        {
            // If the input is not an AVProcessor or has no frame size, the earlier input values
            // are kept, which is zero at construction.
            var processor = encoderModule.In as AVProcessor;
            if (processor?.Settings?.FrameSize != null)
            {
                InputWidth = processor.Settings.FrameSize.Width;
                InputHeight = processor.Settings.FrameSize.Height;
                InputFrameRate = processor.Settings.FrameRate.AsDouble();
            }

            // The HLS streamers are updated even when nothing changed, with the kept values when
            // no processor was found.
            foreach (Sv2StreamerHLSViewModel hls in streamers.OfType<Sv2StreamerHLSViewModel>())
            {
                hls.UpdateVideoInputData(InputWidth, InputHeight);
            }
        }

        /// <summary>
        /// Picks the lowest level whose frame and macroblock-rate limits hold the encoded size at
        /// the input frame rate. For example 1920x1080 at 30 fps (8160 macroblocks, 244800 per
        /// second) needs level 4.
        /// </summary>
        public void UpdateH264Level()
        {
            // Each dimension is rounded up to whole 16-pixel macroblocks: 1080 gives (1080 + 15) /
            // 16 = 68, so 1080 rows need 68 macroblock rows.
            int widthInMacroblocks = (FrameSize.Width + 15) / 16;
            int heightInMacroblocks = (FrameSize.Height + 15) / 16;
            int frameMacroblocks = widthInMacroblocks * heightInMacroblocks;
            // An unknown or zero frame rate counts as 1 fps, so only the frame size limit has an
            // effect. For example, 1280x720 at 60 fps gives 80 × 45 = 3600 macroblocks and 216000
            // per second. Level 3.1 allows that frame but only 108000 per second, so Level_3_2 is
            // chosen.
            double macroblocksPerSecond = frameMacroblocks * (InputFrameRate > 0 ? InputFrameRate : 1);

            LevelH264 level = LevelH264.Level_Invalid;
            // The table is ordered lowest first, so the first match is the lowest level. Level_1B
            // has the same limits as Level_1, which comes before it, so Level_1B is never the
            // result.
            foreach (var entry in H264Levels)
            {
                if (frameMacroblocks <= entry.MaxFrameMacroblocks && macroblocksPerSecond <= entry.MaxMacroblocksPerSecond)
                {
                    level = entry.Level;
                    break;
                }
            }

            RequiredH264Level = level;
        }

        public override void RefreshHasInvalidSettings()
        {
            // The encoder's own flag is refreshed first, then each streamer's; recorders are not
            // refreshed here.
            UpdateHasInvalidSettings();

            foreach (Sv2StreamerBaseViewModel streamer in streamers)
            {
                streamer.RefreshHasInvalidSettings();
            }
        }

        /// <summary>
        /// Warns when the encoded frame is larger than the frame the processor feeds, which only
        /// scales the picture up.
        /// </summary>
        public void RefreshHasWarningProperties()
        {
            // Any zero input dimension turns the warning off, since no processor frame is known.
            // For example, 1920x1080 encoded from a 1280x720 input warns.
            HasWarnings = InputWidth > 0 && InputHeight > 0
                          && (FrameSize.Width > InputWidth || FrameSize.Height > InputHeight);
        }

        protected override void UpdateHasInvalidSettings()
        {
            // Reads the encoder settings directly, not the FrameSize view model, and guards
            // against a null size.
            Size frameSize = encoderModule.Settings.Video.FrameSize;
            // The height only needs to be even: 1080 passes, 1081 fails. A valid size can still be
            // rejected when no level can carry it at the input frame rate.
            bool invalid = frameSize == null
                           || frameSize.Width < MinFrameSize || frameSize.Width > MaxFrameSize || frameSize.Width % FrameWidthIncrement != 0
                           || frameSize.Height < MinFrameSize || frameSize.Height > MaxFrameSize || frameSize.Height % FrameHeightIncrement != 0
                           || RequiredH264Level == LevelH264.Level_Invalid;

            HasLocalInvalidSettings = invalid;
        }

        protected override void UpdateAreSettingsDirty()
        {
            // An encoder with no reference is always dirty; otherwise the result depends on how
            // the Settings type's != operator compares the two settings objects.
            AreLocalSettingsDirty = ReferenceModule == null || encoderModule.Settings != ((Encoder)ReferenceModule).Settings;
        }

        /// <summary>
        /// Connections are dirty when streamers or recorders were added or removed since the last
        /// read from the unit.
        /// </summary>
        protected override void UpdateAreConnectionsDirty()
        {
            if (ReferenceModule == null)
            {
                AreConnectionsDirty = true;
                return;
            }

            // Sets ignore order and duplicates. Adding and then removing a streamer leaves
            // connections clean, but replacing a streamer with a new one of the same protocol
            // makes them dirty, because the new module has a new ModuleID.
            var current = new HashSet<Guid>(encoderModule.Outs.Select(m => m.ModuleID));
            var reference = new HashSet<Guid>(((Encoder)ReferenceModule).Outs.Select(m => m.ModuleID));
            AreConnectionsDirty = !current.SetEquals(reference);
        }

        private Sv2StreamerBaseViewModel CreateStreamerViewModel(IModule streamerModule, IModule referenceModule, ContentDeliveryProviderTargetInfo target)
        {
            // An HLS module whose MasterEncoderModuleID is empty, or equal to this encoder's ID,
            // is treated as owned by this encoder.
            if (streamerModule is Streamer<HLSSettings> hls)
            {
                // An HLS ladder level fed by this encoder belongs to the master's view model.
                if (hls.Settings.MasterEncoderModuleID != Guid.Empty && hls.Settings.MasterEncoderModuleID != encoderModule.ModuleID)
                {
                    return null;
                }

                return new Sv2StreamerHLSViewModel(hls, referenceModule as Streamer<HLSSettings>, Pipeline, unitAddress,
                                                   availableStreamingNetworkInterfaces, CurrentDeviceTime, InputWidth, InputHeight);
            }

            if (streamerModule is Streamer<SRTSettings> srt)
            {
                return new Sv2StreamerSRTViewModel(srt, referenceModule as Streamer<SRTSettings>, Pipeline, unitAddress,
                                                   availableStreamingNetworkInterfaces, CurrentDeviceTime);
            }

            if (streamerModule is Streamer<MPEG2TSSettings> mpeg2)
            {
                return new Sv2StreamerMPEG2ViewModel(mpeg2, referenceModule as Streamer<MPEG2TSSettings>, Pipeline, unitAddress,
                                                     availableStreamingNetworkInterfaces, CurrentDeviceTime);
            }

            if (streamerModule is Streamer<RTSPSettings> rtsp)
            {
                return new Sv2StreamerRTSPViewModel(rtsp, referenceModule as Streamer<RTSPSettings>, Pipeline, unitAddress,
                                                    availableStreamingNetworkInterfaces, CurrentDeviceTime);
            }

            if (streamerModule is Streamer<RTPSettings> rtp)
            {
                return new Sv2StreamerRTPViewModel(rtp, referenceModule as Streamer<RTPSettings>, Pipeline, unitAddress,
                                                   availableStreamingNetworkInterfaces, CurrentDeviceTime);
            }

            if (streamerModule is Streamer<RTMPSettings> rtmp)
            {
                // When loading existing outputs no target is passed, so one is rebuilt from the
                // saved CdnProvider using the IUserPersistedInfoController resolved from the
                // container.
                ContentDeliveryProviderTargetInfo rtmpTarget = target
                    ?? ContentDeliveryProviderTargetInfo.BuildProviderInfo(rtmp.Settings.CdnProvider, IoCContainer.Container.Resolve<IUserPersistedInfoController>());

                // The checks run from most specific to most general. A null target or a
                // CustomStreamerTargetInfo falls through to the plain RTMP view model.
                if (rtmpTarget is ContentDeliveryWowzaCloudTargetInfo)
                {
                    return new Sv2StreamerWowzaViewModel(rtmp, referenceModule as Streamer<RTMPSettings>, Pipeline, unitAddress,
                                                         availableStreamingNetworkInterfaces, CurrentDeviceTime, rtmpTarget);
                }

                if (rtmpTarget != null && !(rtmpTarget is CustomStreamerTargetInfo))
                {
                    return new Sv2StreamerCdnGenericViewModel(rtmp, referenceModule as Streamer<RTMPSettings>, Pipeline, unitAddress,
                                                              availableStreamingNetworkInterfaces, CurrentDeviceTime, rtmpTarget);
                }

                return new Sv2StreamerRTMPViewModel(rtmp, referenceModule as Streamer<RTMPSettings>, Pipeline, unitAddress,
                                                    availableStreamingNetworkInterfaces, CurrentDeviceTime);
            }

            // Reached only for module types none of the checks above match; the constructor then
            // gives that output no child.
            return null;
        }

        private void AddStreamerViewModel(Sv2StreamerBaseViewModel streamer)
        {
            // The handler is attached before the view model is added, so a child can remove itself
            // from the moment it is listed; each handler detaches itself when it runs.
            streamer.RemovedSelf += Streamer_RemovedSelfHandler;
            streamers.Add(streamer);
        }

        private void AddRecorderViewModel(Sv2RecorderViewModel recorder)
        {
            recorder.RemovedSelf += Recorder_RemovedSelfHandler;
            recorders.Add(recorder);
        }

        private void Streamer_RemovedSelfHandler(object sender, ModuleViewEventArgs e)
        {
            // Detaching first means a second RemovedSelf from the same child is not handled again.
            // Removing the child fires the collection handler, which refreshes the protocols and
            // dirty flags.
            e.ModuleViewModel.RemovedSelf -= Streamer_RemovedSelfHandler;
            streamers.Remove(e.ModuleViewModel as Sv2StreamerBaseViewModel);
        }

        private void Recorder_RemovedSelfHandler(object sender, ModuleViewEventArgs e)
        {
            e.ModuleViewModel.RemovedSelf -= Recorder_RemovedSelfHandler;
            recorders.Remove(e.ModuleViewModel as Sv2RecorderViewModel);
        }

        private void Children_CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateUnusedProtocols();
            UpdateAreConnectionsDirty();
            // Both collections are refreshed after every change to either one, with each
            // collection's own count.
            Sv2ModuleViewModelBase.UpdateModuleHasSiblings(streamers, streamers.Count);
            Sv2ModuleViewModelBase.UpdateModuleHasSiblings(recorders, recorders.Count);
        }

        private void UpdateUnusedProtocols()
        {
            // Rebuilt in full each time: with RTMP and SRT streamers present, the list becomes
            // RTSP, UDP_MP2TS, Rtp, HLS.
            unusedProtocols.Clear();
            foreach (StreamingProtocol protocol in OfferedProtocols)
            {
                if (!streamers.Any(s => s.Protocol == protocol))
                {
                    unusedProtocols.Add(protocol);
                }
            }
        }

        /// <summary>
        /// Lists again the storage devices of <paramref name="recorderSource"/> (the pipeline's)
        /// and of <paramref name="ejectedDeviceSource"/> (the source of a device just ejected),
        /// either of which may be null; <paramref name="ejectedPath"/>, the drive that the unit
        /// ejected (null when the eject failed), is no longer listed.
        /// </summary>
        public static System.Threading.Tasks.Task ScanAttachDevices(RecorderSource recorderSource, RecorderSource ejectedDeviceSource, string ejectedPath = null)
        {
            // The ejecting source is rescanned first with the ejected path. The pipeline's source
            // is skipped when it is that same object, so it is not scanned twice.
            ejectedDeviceSource?.Rescan(ejectedPath);
            if (recorderSource != null && recorderSource != ejectedDeviceSource)
            {
                recorderSource.Rescan();
            }

            // All work is done synchronously before returning, so the task is already complete.
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
