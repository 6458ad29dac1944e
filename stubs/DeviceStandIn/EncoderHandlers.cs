// Stands in for the SV2 encoder's own settings requests: its context (information, settings and
// the live audio settings that the immediate audio requests set, read with GET /api/context) and
// PUT /api/encoder/settings, whose settings are kept in memory and read back in the context, with
// the credentials of the network folders its recorders write to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;
using Extio3.WebServiceModel;
using QUALETRO.Types;

namespace DeviceStandIn
{
    /// <summary>The SV2 encoder handlers of a <see cref="UnitService"/>.</summary>
    public static class EncoderHandlers
    {
        /// <summary>What an SV2 encoder keeps besides the common unit model.</summary>
        public sealed class EncoderState
        {
            public Settings Settings { get; set; }
            public Dictionary<string, NetworkFolderCredentials> NetworkCredentials { get; } = new Dictionary<string, NetworkFolderCredentials>(StringComparer.OrdinalIgnoreCase);

            /// <summary>The live audio settings: set by the immediate audio requests.</summary>
            public DynamicSettings DynamicSettings { get; } = new DynamicSettings
            {
                InputsSettings = new List<AudioPortSettings> { new AudioPortSettings { PortIndex = 0, Gain = 0 } },
                OutputsSettings = new List<AudioPortSettings> { new AudioPortSettings { PortIndex = 0, Volume = 50 } },
            };
        }

        private static readonly ConditionalWeakTable<StandInUnit, EncoderState> States = new ConditionalWeakTable<StandInUnit, EncoderState>();

        /// <summary>Adds the handlers to <paramref name="service"/>.</summary>
        internal static void Register(UnitService service)
        {
            service.On<UpdateEncoderSettingsRequest>((r, q) =>
            {
                if (r.Unit.Kind != StandInUnitKind.Sv2Encoder)
                {
                    return UnitService.Fail(r, ResultValue.NotSupported, $"{r.Unit.Kind} {r.Unit.Uuid} is not an SV2 encoder.");
                }
                if (q.Settings?.Pipeline == null)
                {
                    return UnitService.Fail(r, ResultValue.INVALIDARGUMENT, "No Settings with a Pipeline given.");
                }
                var state = StateOf(r.Unit);
                state.Settings = q.Settings;
                foreach (var credentials in q.NetworkCredentials ?? new List<NetworkFolderCredentials>())
                {
                    if (string.IsNullOrWhiteSpace(credentials?.NetworkPath))
                    {
                        continue;
                    }
                    if (credentials.Remove)
                    {
                        state.NetworkCredentials.Remove(credentials.NetworkPath);
                    }
                    else
                    {
                        state.NetworkCredentials[credentials.NetworkPath] = credentials;
                    }
                }
                if (!string.IsNullOrWhiteSpace(q.Settings.FriendlyName))
                {
                    r.Unit.CommonSettings.FriendlyName = q.Settings.FriendlyName;
                }
                r.Unit.SettingsChanged();
                return new UpdateEncoderSettingsResponse { Result = new Result(ResultValue.Success, nameof(UpdateEncoderSettingsRequest)), Context = EncoderContext(r.Unit) };
            });
        }

        public static EncoderState StateOf(StandInUnit unit) => States.GetValue(unit, u => new EncoderState { Settings = DefaultSettings(u) });

        /// <summary>An encoder's context: the common part, its information, settings and live audio settings.</summary>
        public static EncoderContext EncoderContext(StandInUnit unit)
        {
            return new EncoderContext
            {
                General = unit.General,
                CommonInformation = unit.CommonInformation,
                CommonSettings = unit.CommonSettings,
                Info = Information(),
                Settings = StateOf(unit).Settings,
                DynamicSettings = StateOf(unit).DynamicSettings,
            };
        }

        /// <summary>Keeps an immediate audio request of an encoder in its live audio settings.</summary>
        internal static void TakeAudioRequest(StandInUnit unit, object request)
        {
            var settings = StateOf(unit).DynamicSettings;
            switch (request)
            {
                case UpdateAudioInputMuteRequest q:
                    Port(settings.InputsSettings, q.PortIndex).Mute = q.Mute;
                    break;
                case UpdateAudioInputGainRequest q:
                    Port(settings.InputsSettings, q.PortIndex).Gain = q.Gain;
                    break;
                case UpdateAudioOutputMuteRequest q:
                    Port(settings.OutputsSettings, q.PortIndex).Mute = q.Mute;
                    break;
                case UpdateAudioOutputVolumeRequest q:
                    Port(settings.OutputsSettings, q.PortIndex).Volume = q.Volume;
                    break;
            }
        }

        private static AudioPortSettings Port(List<AudioPortSettings> ports, int portIndex)
        {
            var port = ports.FirstOrDefault(p => p.PortIndex == portIndex);
            if (port == null)
            {
                port = new AudioPortSettings { PortIndex = portIndex };
                ports.Add(port);
            }
            return port;
        }

        /// <summary>The settings of a new encoder: its name and a pipeline of its fixed inputs and output only.</summary>
        private static Settings DefaultSettings(StandInUnit unit)
        {
            var pipeline = new Pipeline();
            pipeline.Modules.Add(new VideoCapture { PortIndex = 0, Settings = { PixelFormat = PixelFormat.YCbCr420_8 } });
            pipeline.Modules.Add(new AudioCapture { PortIndex = 0 });
            pipeline.Modules.Add(new AnalogAudioCapture { PortIndex = 0 });
            pipeline.Modules.Add(new AnalogAudioOutput { PortIndex = 0 });
            return new Settings
            {
                FriendlyName = unit.CommonSettings?.FriendlyName,
                Pipeline = pipeline,
                EthernetInterface1 = new EthernetInterface { IpConfig = IpConfig.StaticIpv4, IPv4Mode = IPv4Mode.Static, Ipv4Address = unit.Address.ToString(), Ipv4NetMask = "255.0.0.0" },
                ConnectorIdentifiers = new ConnectorIdentifiers { InputHDMI1 = "HDMI 1", AnalogAudioInput1 = "Line in" },
                TimeSettings = new TimeSettings(),
            };
        }

        /// <summary>One HDMI input with a 1080p60 signal and stereo audio, one line input and one headphone output.</summary>
        private static Information Information()
        {
            var mode = new VideoMode { FrameSize = new Size { Width = 1920, Height = 1080 }, FrameRate = new FrameRate { Numerator = 60, Denominator = 1 } };
            return new Information
            {
                Components = UnitComponents.Network1 | UnitComponents.Network2 | UnitComponents.AV | UnitComponents.HDCP,
                InputCount = 1,
                InputsInformation = new[]
                {
                    new InputInformation
                    {
                        PortIndex = 0, IsVideoSignalPresent = true, VideoParameters = new VideoParameters { Mode = mode },
                        IsAudioSignalPresent = true, IsAudioSignalCompatible = true,
                        AudioParameters = new AudioParameters { SamplingRate = 48000, SampleSize = 16, IsPCM = true, ChannelCount = 2 },
                        MinGain = -20, MaxGain = 20, MinGainInDb = -20, MaxGainInDb = 20,
                    },
                },
                OutputsInformation = new[]
                {
                    new OutputInformation { PortIndex = 0, IsVolumeAdjustable = true, MinVolume = 0, MaxVolume = 100, MinVolumeInDb = -60, MaxVolumeInDb = 0 },
                },
                RecordersInformation = new Dictionary<Guid, RecorderInformation>(),
                StreamsInformation = new Dictionary<Guid, StreamInformation>(),
            };
        }
    }
}
