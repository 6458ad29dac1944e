// Stands in for an SV2 decoder's own state: the settings it comes with (network, clock, RS-232 and
// a pipeline of one layout showing one panel on its HDMI output), and the information and
// statistics it reports (its static description, its output, and the media files of its local
// storage as discovered streams, the fixed latency of its outputs and whether its failsafe file
// is there).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUALETRO.Types;
using ArgbPixel = Extio3.Types.ArgbPixel;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.ContextDetails;
using QUALETRO.Types.Decoder.PipelineSettings;
using QUALETRO.Types.Decoder.SettingsDetails;

namespace DeviceStandIn
{
    /// <summary>The settings, information and statistics of a stand-in SV2 decoder.</summary>
    internal static class DecoderDefaults
    {
        /// <summary>The settings a decoder comes with.</summary>
        public static Settings Settings(StandInUnit unit)
        {
            var pipeline = new Pipeline();
            var global = new GlobalSettingsModule { Settings = new GlobalSettings { BackgroundColor = new ArgbPixel(), EmergencyNotification = new EmergencyNotificationSettings { Message = string.Empty } } };
            var layout = new VideoLayout { Settings = new VideoLayoutSettings { MatchSourceResolutionWhenPossible = true } };
            var output = new LocalVideoOut { Settings = new LocalVideoOutSettings { Enable = true, OutputIndex = 0, OrigLayoutRect = RectangleDouble.Default } };
            var panel = new VideoPanel { Settings = new VideoPanelSettings { LayoutRect = new RectangleDouble { Right = 1, Bottom = 1 }, ProcAmps = new ProcAmps() } };
            pipeline.Modules.Add(global);
            pipeline.Connect(layout, output);
            pipeline.Connect(panel, layout);

            return new Settings
            {
                FriendlyName = unit.Spec.FriendlyName,
                Pipeline = pipeline,
                EthernetInterface = new EthernetInterface { IpConfig = IpConfig.StaticIpv4, IPv4Mode = IPv4Mode.Static, Ipv4Address = unit.Address.ToString(), Ipv4NetMask = "255.0.0.0", Ipv4Gateway = unit.Address.ToString() },
                TimeSettings = new TimeSettings { TimeZone = "UTC" },
                Rs232 = new Rs232Settings { BaudRate = 115200, DataBits = 8, StopBits = 1 },
                PowerRecoveryPolicy = PowerRecoveryPolicy.LastState,
                EnableHDCP = true,
            };
        }

        /// <summary>
        /// What a decoder reports of itself: its components, its one HDMI output and the media files
        /// of its local storage (<paramref name="localStorage"/>) as discovered streams.
        /// </summary>
        public static DecoderInformation Info(StandInUnit unit, string localStorage)
        {
            var files = Directory.Exists(localStorage)
                ? Directory.GetFiles(localStorage, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToList()
                : new List<string>();
            var hd = new VideoMode { FrameSize = new QUALETRO.Types.Size { Width = 1920, Height = 1080 }, FrameRate = new FrameRate { Numerator = 60, Denominator = 1 } };
            return new DecoderInformation
            {
                StaticInformation = new StaticInformation { ProductName = "SV2 Decoder", Components = UnitComponents.Network1 | UnitComponents.RS232 | UnitComponents.AV | UnitComponents.Ethernet | UnitComponents.HDCP },
                VersionsInformation = new InformationVersions { ImageVersion = "1.0.0" },
                PipelineInformation = new PipelineInformation
                {
                    OutputsInformation = new[]
                    {
                        new QUALETRO.Types.Decoder.ContextDetails.OutputInformation { PortIndex = 0, DeviceLabel = "HDMI 1", AVSupport = AVCombination.DigitalVideoAndAudio, AVPresence = AVCombination.DigitalVideoAndAudio, IsHDCPCapable = true, VideoMode = hd, SupportedVideoParameters = new[] { new VideoParameters { Mode = hd } } },
                    },
                },
                StreamsInformation = new StreamsInformation
                {
                    ActiveStreamInformationList = new ActiveStreamInformation[0],
                    DiscoveredStreamInformationList = files.Select(f =>
                    {
                        var uri = new Uri("file://" + Uri.EscapeUriString("/" + f.Substring(localStorage.Length).Replace('\\', '/').TrimStart('/')));
                        return new DiscoveredStreamInformation { FriendlyName = Path.GetFileNameWithoutExtension(f), Uri = uri, PrettyUri = uri, FileSize = new FileInfo(f).Length };
                    }).ToArray(),
                },
                GenericInformation = new GenericInformation { MaximumTemperature = 85 },
            };
        }

        /// <summary>A decoder's statistics: the failsafe is missing when it names no file of the local storage.</summary>
        public static Statistics Statistics(Settings settings, DecoderInformation info)
        {
            var failsafe = settings?.Pipeline?.Modules.OfType<GlobalSettingsModule>().FirstOrDefault()?.Settings?.Failsafe;
            return new Statistics
            {
                UtcTime = DateTimeOffset.UtcNow,
                FixedLatencyStatuses = (settings?.Pipeline?.Modules.OfType<LocalVideoOut>() ?? Enumerable.Empty<LocalVideoOut>())
                    .Where(o => o.Settings?.LatencyMode == LatencyMode.Fixed)
                    .ToDictionary(o => (uint)o.Settings.OutputIndex, o => new FixedLatencyStatus
                    {
                        StatusType = o.Settings.FixedLatency >= FixedLatencySettings.FixedLatencyMinValue && o.Settings.FixedLatency <= FixedLatencySettings.FixedLatencyMaxValue
                            ? FixedLatencyStatus.Type.Ok : FixedLatencyStatus.Type.Unsupported,
                        FixedLatencyUsec = o.Settings.FixedLatency * 1000,
                        MinLatencyUsec = FixedLatencySettings.FixedLatencyMinValue * 1000,
                        MaxLatencyUsec = FixedLatencySettings.FixedLatencyMaxValue * 1000,
                    }),
                IsFailsafeMissing = failsafe != null && !info.StreamsInformation.DiscoveredStreamInformationList.Any(s => s.Uri == failsafe.Uri),
            };
        }
    }
}
