namespace AppCommon.ViewModels.Utils
{
    using System;
    using System.Linq;
    using QUALETRO.Types;
    using QUALETRO.Types.Decoder;

    /// <summary>
    /// Edits a decoder pipeline: creates modules from their settings, connects and disconnects
    /// them, and cleans the pipeline up (Prune removes what is no longer connected, Validate
    /// checks the remaining connections). A null pipeline is replaced by an empty one.
    /// </summary>
    public class PipelineBuilder
    {
        private Pipeline pipeline;

        public PipelineBuilder(Pipeline pipeline)
        {
            this.pipeline = pipeline ?? new Pipeline();
        }

        public Pipeline Pipeline
        {
            get { return pipeline; }
            set { pipeline = value ?? new Pipeline(); }
        }

        /// <summary>
        /// Creates the module that the settings describe (or the stream module that reads a stream
        /// item) and adds it to the pipeline, unconnected.
        /// </summary>
        public IModule Create<T>(T settings)
        {
            IModule module;
            switch (settings)
            {
                case ISv2DecStreamItemViewModel streamItem:
                    module = CreateStream(streamItem);
                    break;
                case VideoPanelSettings videoPanelSettings:
                    module = new VideoPanel { Settings = videoPanelSettings };
                    break;
                case VideoLayoutSettings videoLayoutSettings:
                    module = new VideoLayout { Settings = videoLayoutSettings };
                    break;
                case LocalVideoOutSettings localVideoOutSettings:
                    module = new LocalVideoOut { Settings = localVideoOutSettings };
                    break;
                case LocalAudioOutSettings localAudioOutSettings:
                    module = new LocalAudioOut { Settings = localAudioOutSettings };
                    break;
                case DecoderSettings decoderSettings:
                    module = new Decoder { Settings = decoderSettings };
                    break;
                default:
                    throw new ArgumentException("No module is built from " + (settings?.GetType().Name ?? "null"), nameof(settings));
            }

            pipeline.Modules.Add(module);
            return module;
        }

        /// <summary>
        /// A stream found on the network is received with the receiver of its protocol; a media
        /// file is read from the internal memory or from a USB drive.
        /// </summary>
        private static IModule CreateStream(ISv2DecStreamItemViewModel streamItem)
        {
            switch (streamItem.StreamType)
            {
                case Sv2DecodingViewModel.AStreamType.AStreamTypeNet_Srt:
                    return new NetReceiver<NetReceiverSettingsSRT> { Settings = NetReceiverSettings<NetReceiverSettingsSRT>(streamItem) };
                case Sv2DecodingViewModel.AStreamType.AStreamTypeNet_Rtsp:
                    return new NetReceiver<NetReceiverSettingsRTSP> { Settings = NetReceiverSettings<NetReceiverSettingsRTSP>(streamItem) };
                case Sv2DecodingViewModel.AStreamType.AStreamTypeNet_RtpUdp:
                    return new NetReceiver<NetReceiverSettingsRTP> { Settings = NetReceiverSettings<NetReceiverSettingsRTP>(streamItem) };
                case Sv2DecodingViewModel.AStreamType.AStreamTypeNet_Mp2Ts:
                    return new NetReceiver<NetReceiverSettingsMP2TS> { Settings = NetReceiverSettings<NetReceiverSettingsMP2TS>(streamItem) };
                case Sv2DecodingViewModel.AStreamType.AStreamTypeUsb:
                    return new FileReader<FileSettingsUSB>
                    {
                        Settings = new FileSettingsUSB { FriendlyName = streamItem.FriendlyName, FilePath = Uri.UnescapeDataString(streamItem.Uri.AbsolutePath), NoLoop = false }
                    };
                default:
                    return new FileReader<FileSettingsLocalStorage>
                    {
                        Settings = new FileSettingsLocalStorage { FriendlyName = streamItem.FriendlyName, FilePath = Uri.UnescapeDataString(streamItem.Uri.AbsolutePath), NoLoop = false }
                    };
            }
        }

        /// <summary>
        /// The receiver settings of a network stream item: its name and address and, for a stream
        /// entered by hand, how it is routed, the encoder it comes from and its SRT options.
        /// </summary>
        private static T NetReceiverSettings<T>(ISv2DecStreamItemViewModel streamItem) where T : NetReceiverSettingsBase, new()
        {
            var settings = new T { FriendlyName = streamItem.FriendlyName, Uri = streamItem.Uri };
            if (streamItem is Sv2DecNetReceiverStreamItemViewModel netItem)
            {
                settings.RoutingScheme = netItem.RoutingScheme;
                settings.EncoderUri = netItem.EncoderUri;
                if (settings is NetReceiverSettingsSRT srt)
                {
                    srt.SrtMode = netItem.SrtMode;
                    srt.Latency = netItem.Latency;
                    srt.Passphrase = netItem.Passphrase;
                    srt.EncryptionKeyLength = netItem.EncryptionKeyLength;
                }
            }

            return settings;
        }

        public void Connect(IModule from, IModule to)
        {
            if (from != null && to != null)
            {
                pipeline.Connect(from, to);
            }
        }

        public void Disconnect(IModule from, IModule to)
        {
            if (from != null && to != null)
            {
                pipeline.Disconnect(from, to);
            }
        }

        public void DisconnectAndRemove(IModule module)
        {
            if (module != null)
            {
                pipeline.DisconnectAndRemove(module);
            }
        }

        public IModule FirstOrDefault(Func<IModule, bool> predicate)
        {
            return pipeline.Modules.FirstOrDefault(predicate);
        }

        public void Prune()
        {
            pipeline.Prune();
        }

        public void Validate()
        {
            pipeline.Validate();
        }
    }
}
