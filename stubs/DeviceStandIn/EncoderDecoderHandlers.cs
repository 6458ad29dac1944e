// Stands in for the encoder and decoder units' own web-service requests: the decoder's and the
// Maevex units' contexts (GET /api/context answered with the context type of the unit's kind),
// the decoder and Maevex settings (kept in memory and read back in the context), the decoder's
// local storage (files written and read in parts, kept on disk in the unit's folder), the
// encoder's immediate audio and drive requests, and the Maevex units' clock and fail-safe file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Extio3.Types;
using Extio3.WebServiceModel;

namespace DeviceStandIn
{
    /// <summary>The encoder and decoder handlers of a <see cref="UnitService"/>.</summary>
    internal static class EncoderDecoderHandlers
    {
        /// <summary>What an encoder or decoder unit keeps besides the common unit model.</summary>
        private sealed class EncoderDecoderState
        {
            public QUALETRO.Types.Settings DecoderSettings { get; set; }
            public Maevex.Types.SettingsData MaevexSettings { get; set; }
            public object MaevexInfo { get; set; }
            public Maevex.Types.DeviceSettingsExtraData MaevexExtraData { get; set; }
            public MemoryStream FailsafeFile { get; set; }
            public string FailsafeFileName { get; set; }
            public Dictionary<string, KVMClient.Credentials> StreamCredentials { get; set; }
            public Dictionary<string, object> AudioRequests { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public int EjectCount { get; set; }
        }

        private static readonly ConditionalWeakTable<StandInUnit, EncoderDecoderState> States = new ConditionalWeakTable<StandInUnit, EncoderDecoderState>();

        /// <summary>Adds the handlers to <paramref name="service"/>.</summary>
        public static void Register(UnitService service)
        {
            service.On<RetrieveContext>((r, q) => ContextResponse(r.Unit));
            service.On<RetrieveDecoderContext>((r, q) => ContextResponse(r.Unit));
            service.On<RetrieveMaevexContext>((r, q) => ContextResponse(r.Unit));
            service.On<RetrieveEncoderContext>((r, q) => ContextResponse(r.Unit));
            EncoderHandlers.Register(service);

            service.On<UpdateDecoderSettingsRequest>((r, q) =>
            {
                if (r.Unit.Kind != StandInUnitKind.Sv2Decoder)
                {
                    return UnitService.Fail(r, ResultValue.NotSupported, $"{r.Unit.Kind} {r.Unit.Uuid} is not an SV2 decoder.");
                }
                if (q.Settings == null)
                {
                    return UnitService.Fail(r, ResultValue.INVALIDARGUMENT, "No Settings given.");
                }
                var state = StateOf(r.Unit);
                state.DecoderSettings = q.Settings;
                if (q.StreamCredentials != null)
                {
                    state.StreamCredentials = q.StreamCredentials;
                }
                r.Unit.SettingsChanged();
                return new UpdateDecoderSettingsResponse { Result = new Result(ResultValue.Success, nameof(UpdateDecoderSettingsRequest)), Context = DecoderContext(r.Unit) };
            });
            service.On<UpdateMaevexDecoderSettingsRequest>((r, q) => UpdateMaevexSettings(r, StandInUnitKind.MaevexDecoder, q.Settings, q.ExtraData));
            service.On<UpdateMaevexEncoderSettingsRequest>((r, q) => UpdateMaevexSettings(r, StandInUnitKind.MaevexEncoder, q.Settings, q.ExtraData));
            service.On<UpdateMaevexTimeRequest>((r, q) =>
            {
                if (q.Time == null)
                {
                    return MaevexResult(Maevex.Types.ResultValue.InvalidInput, "No Time given.");
                }
                r.Unit.ClockOffset = q.Time.DateTime.ToUniversalTime() - DateTime.UtcNow;
                return MaevexResult(Maevex.Types.ResultValue.Success, null);
            });
            service.On<UploadMaevexFailsafeFilePartRequest>((r, q) =>
            {
                if (r.Unit.Kind != StandInUnitKind.MaevexDecoder)
                {
                    throw new ServiceError(400, "Bad Request", "NotSupported", $"{r.Unit.Kind} {r.Unit.Uuid} is not a Maevex decoder.");
                }
                var state = StateOf(r.Unit);
                if (q.Offset == 0)
                {
                    state.FailsafeFile = new MemoryStream();
                }
                var data = q.Data ?? new byte[0];
                if (state.FailsafeFile == null || q.Offset != state.FailsafeFile.Length || q.Offset + data.Length > q.TotalSize)
                {
                    return MaevexResult(Maevex.Types.ResultValue.InvalidInput, $"A part at {q.Offset} does not follow the file's {state.FailsafeFile?.Length ?? 0} bytes.");
                }
                state.FailsafeFile.Write(data, 0, data.Length);
                if (state.FailsafeFile.Length == q.TotalSize)
                {
                    state.FailsafeFileName = q.FileName;
                    ((Maevex.Types.DecoderInfoData)MaevexInfoOf(r.Unit)).IsFailsafeFilePresent = true;
                    r.Unit.SettingsChanged();
                }
                return MaevexResult(Maevex.Types.ResultValue.Success, null);
            });

            service.On<UploadLocalFilePartRequest>((r, q) =>
            {
                var path = LocalStoragePath(r.Unit, q.FilePath);
                if (path == null || r.Unit.Kind != StandInUnitKind.Sv2Decoder)
                {
                    return UnitService.Fail(r, ResultValue.INVALIDARGUMENT, $"'{q.FilePath}' is not a path of the local storage of {r.Unit.Uuid}.");
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var file = new FileStream(path, q.Offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
                {
                    if (q.Offset != file.Length)
                    {
                        return UnitService.Fail(r, ResultValue.INVALIDARGUMENT, $"A part at {q.Offset} does not follow the {file.Length} bytes of {q.FilePath}.");
                    }
                    file.Seek(q.Offset, SeekOrigin.Begin);
                    var data = q.Data ?? new byte[0];
                    file.Write(data, 0, data.Length);
                    return new LocalFilePartResponse { TotalSize = file.Length };
                }
            });
            service.On<DownloadLocalFilePartRequest>((r, q) =>
            {
                var path = LocalStoragePath(r.Unit, q.FilePath);
                if (path == null || !File.Exists(path))
                {
                    return UnitService.Fail(r, ResultValue.InvalidValue, $"No file '{q.FilePath}' in the local storage of {r.Unit.Uuid}.");
                }
                using (var file = File.OpenRead(path))
                {
                    var offset = Math.Max(0, Math.Min(q.Offset, file.Length));
                    var data = new byte[(int)Math.Max(0, Math.Min(q.Length, file.Length - offset))];
                    file.Seek(offset, SeekOrigin.Begin);
                    var read = 0;
                    while (read < data.Length)
                    {
                        var n = file.Read(data, read, data.Length - read);
                        if (n == 0)
                        {
                            break;
                        }
                        read += n;
                    }
                    return new LocalFilePartResponse { TotalSize = file.Length, Data = data };
                }
            });

            service.On<UpdateAudioInputMuteRequest>((r, q) => StoreAudioRequest(r, q));
            service.On<UpdateAudioInputGainRequest>((r, q) => StoreAudioRequest(r, q));
            service.On<UpdateAudioOutputMuteRequest>((r, q) => StoreAudioRequest(r, q));
            service.On<UpdateAudioOutputVolumeRequest>((r, q) => StoreAudioRequest(r, q));
            service.On<EjectDriveRequest>((r, q) =>
            {
                if (r.Unit.Kind != StandInUnitKind.Sv2Encoder)
                {
                    return UnitService.Fail(r, ResultValue.NotSupported, $"{r.Unit.Kind} {r.Unit.Uuid} is not an SV2 encoder.");
                }
                // The eject is only counted here and changes no drive state, whereas a unit's
                // eject request acts on the drive itself.
                StateOf(r.Unit).EjectCount++;
                return new ResultResponse();
            });
        }

        private static EncoderDecoderState StateOf(StandInUnit unit) => States.GetValue(unit, u => new EncoderDecoderState());

        /// <summary>The context response of the unit's kind.</summary>
        private static object ContextResponse(StandInUnit unit)
        {
            switch (unit.Kind)
            {
                case StandInUnitKind.Sv2Decoder:
                    return new RetrieveDecoderContextResponse { Context = DecoderContext(unit) };
                case StandInUnitKind.Sv2Encoder:
                    return new RetrieveEncoderContextResponse { Context = EncoderHandlers.EncoderContext(unit) };
                case StandInUnitKind.MaevexEncoder:
                case StandInUnitKind.MaevexDecoder:
                    return new RetrieveMaevexContextResponse { Context = MaevexContext(unit) };
                default:
                    return new RetrieveContextResponse { Context = unit.BuildContext() };
            }
        }

        /// <summary>A decoder's context: the common part, its settings and the marks of its sections.</summary>
        private static QUALETRO.Types.Decoder.Context DecoderContext(StandInUnit unit)
        {
            var context = new QUALETRO.Types.Decoder.Context();
            CopyCommonPart(unit, context);
            var state = StateOf(unit);
            context.Settings = state.DecoderSettings ?? (state.DecoderSettings = DecoderDefaults.Settings(unit));
            context.Info = DecoderDefaults.Info(unit, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(unit.FilesFolder), "local_storage")));
            context.Statistics = DecoderDefaults.Statistics(context.Settings, context.Info);
            context.MarkMap = new Dictionary<string, ulong>
            {
                { "General.BootKey", (ulong)unit.General.BootMark },
                { "General.CommonInfoMark", (ulong)unit.General.CommonInfoMark },
                { "General.InfoMark", (ulong)unit.General.InfoMark },
                { "General.SettingsMark", (ulong)unit.General.SettingsMark },
                { "General.StatisticsMark", (ulong)unit.General.StatisticsMark },
            };
            return context;
        }

        /// <summary>A Maevex unit's context: the common part, its information and the settings last applied.</summary>
        private static Maevex.Types.ContextData MaevexContext(StandInUnit unit)
        {
            var context = new Maevex.Types.ContextData();
            CopyCommonPart(unit, context);
            var state = StateOf(unit);
            state.MaevexSettings = state.MaevexSettings ?? MaevexDefaultSettings(unit);
            context.Settings = state.MaevexSettings;
            context.Info = MaevexInfoOf(unit);
            return context;
        }

        /// <summary>The settings a Maevex unit comes with.</summary>
        private static Maevex.Types.SettingsData MaevexDefaultSettings(StandInUnit unit)
        {
            Maevex.Types.SettingsData settings;
            if (unit.Kind == StandInUnitKind.MaevexEncoder)
            {
                settings = new Maevex.Types.EncoderSettingsData
                {
                    Action = Maevex.Types.StreamAction.Start,
                    CaptureData = new Maevex.Types.CaptureData { AudioIn = new Maevex.Types.AudioInData { Port = Maevex.Types.AudioInPort.Hdmi }, NoSignalDelay = 5 },
                    EncodingData = new Maevex.Types.EncodingData
                    {
                        FrameSize = new Maevex.Types.Size { Width = 1280, Height = 720 },
                        TargetBitrate = 4000,
                        Preset = Maevex.Types.EncodingPreset.Balanced,
                        RateControl = new Maevex.Types.RateControlData { AllowFrameSkipping = true, QPMinI = 10, QPMaxI = 40, QPMinP = 10, QPMaxP = 40, QPMinB = 10, QPMaxB = 40 },
                        Gop = new Maevex.Types.GopData { IFrameInterval = 30, PFrameInterval = 1 },
                    },
                    Recording = new Maevex.Types.RecordingData { BaseName = "rec", MaxFileDuration = 3600, DelayedDuration = 600 },
                    RTSP = new Maevex.Types.RtspData { Path = "stream", Port = 554 },
                    Multicast = new Maevex.Types.MulticastData { MulticastTimeToLive = 16 },
                    EncoderVideoOut = new Maevex.Types.EncoderVideoOutData { HdmiSignalPath = Maevex.Types.HdmiSignalPath.PassThrough },
                };
            }
            else
            {
                settings = new Maevex.Types.DecoderSettingsData
                {
                    StreamDataByStreamId = new Dictionary<Maevex.Types.DecodeStreamId, Maevex.Types.DecodeStreamData>
                    {
                        { Maevex.Types.DecodeStreamId.Stream0, new Maevex.Types.DecodeStreamData { StreamAddress = string.Empty, StreamingProtocol = Maevex.Types.StreamingProtocol.Rtsp, Latency = 100, MaxLateness = 500, Viewport = new Maevex.Types.Viewport { Right = 1920, Bottom = 1080 } } },
                    },
                    ActionByStreamId = new Dictionary<Maevex.Types.DecodeStreamId, Maevex.Types.StreamAction> { { Maevex.Types.DecodeStreamId.Stream0, Maevex.Types.StreamAction.Stop } },
                    FailsafeDelay = 5,
                };
            }
            settings.FriendlyName = unit.Spec.FriendlyName;
            settings.Network = new Maevex.Types.NetworkSettingsData
            {
                Ethernet1 = new Maevex.Types.EthernetSettingsData { IPv4Address = unit.Address.ToString(), IPv4NetMask = "255.0.0.0", IPv4Gateway = unit.Address.ToString() },
                Ethernet2 = new Maevex.Types.EthernetSettingsData { UseDhcp = true },
            };
            settings.RS232Settings = new Maevex.Types.RS232SettingsData();
            settings.LocalOutput = new Maevex.Types.LocalOutputData { Enable = true, Hdmi = true, PassThrough = unit.Kind == StandInUnitKind.MaevexEncoder };
            settings.HdmiDisplay = new Maevex.Types.HdmiDisplayData { Enable = true };
            return settings;
        }

        /// <summary>
        /// A Maevex unit's information, its state following the settings last applied: an encoder
        /// records, monitors or is ready; a decoder's stream is started or stopped.
        /// </summary>
        private static object MaevexInfoOf(StandInUnit unit)
        {
            var state = StateOf(unit);
            if (unit.Kind == StandInUnitKind.MaevexEncoder)
            {
                var info = state.MaevexInfo as Maevex.Types.EncoderInfoData ?? new Maevex.Types.EncoderInfoData { HdmiInVideoPresent = true, HdmiInVideoMode = new Maevex.Types.VideoMode { FrameSize = new Maevex.Types.Size { Width = 1920, Height = 1080 } } };
                var settings = state.MaevexSettings as Maevex.Types.EncoderSettingsData;
                info.State = settings?.Action != Maevex.Types.StreamAction.Start ? Maevex.Types.EncoderState.Ready
                    : settings.Recording?.Enable == true ? Maevex.Types.EncoderState.Recording : Maevex.Types.EncoderState.Monitoring;
                state.MaevexInfo = info;
            }
            else
            {
                var info = state.MaevexInfo as Maevex.Types.DecoderInfoData ?? new Maevex.Types.DecoderInfoData
                {
                    InfoByStreamId = new Dictionary<Maevex.Types.DecodeStreamId, Maevex.Types.DecodeStreamInfoPair>
                    {
                        { Maevex.Types.DecodeStreamId.Stream0, new Maevex.Types.DecodeStreamInfoPair { State = new Maevex.Types.DecodeStreamState(), Information = new Maevex.Types.DecodeStreamInformation { FrameSize = new Maevex.Types.Size() } } },
                    },
                };
                var settings = state.MaevexSettings as Maevex.Types.DecoderSettingsData;
                var started = settings?.ActionByStreamId != null && settings.ActionByStreamId.TryGetValue(Maevex.Types.DecodeStreamId.Stream0, out var action) && action == Maevex.Types.StreamAction.Start;
                // Only Stopped or Started is reported here, and the choice rests on the Stream0
                // action alone. The stream never passes through Starting, Connecting or Stalled,
                // and once started it shows a fixed 1920x1080 at 60 whatever the stream address.
                info.State = started ? Maevex.Types.DecoderState.Started : Maevex.Types.DecoderState.Stopped;
                var stream = info.InfoByStreamId[Maevex.Types.DecodeStreamId.Stream0];
                stream.State.State = info.State;
                stream.Information.FrameSize = started ? new Maevex.Types.Size { Width = 1920, Height = 1080 } : new Maevex.Types.Size();
                stream.Information.FrameRate = started ? 60 : 0;
                state.MaevexInfo = info;
            }
            return state.MaevexInfo;
        }

        private static MaevexResultResponse MaevexResult(Maevex.Types.ResultValue value, string details) =>
            new MaevexResultResponse { Result = new Maevex.Types.Result(value, Maevex.Types.ResultSource.Maevex, details) };

        private static void CopyCommonPart(StandInUnit unit, Context context)
        {
            context.General = unit.General;
            context.CommonInformation = unit.CommonInformation;
            context.CommonSettings = unit.CommonSettings;
        }

        private static object UpdateMaevexSettings(ServiceRequest r, StandInUnitKind kind, Maevex.Types.SettingsData settings, Maevex.Types.DeviceSettingsExtraData extraData)
        {
            if (r.Unit.Kind != kind)
            {
                throw new ServiceError(400, "Bad Request", "NotSupported", $"{r.Unit.Kind} {r.Unit.Uuid} is not a {kind}.");
            }
            if (settings == null)
            {
                throw new ServiceError(400, "Bad Request", "InvalidInput", "No Settings given.");
            }
            var state = StateOf(r.Unit);
            state.MaevexSettings = settings;
            state.MaevexExtraData = extraData;
            r.Unit.SettingsChanged();
            return new UpdateMaevexSettingsResponse
            {
                Results = new Maevex.Types.ResultCollection(new Maevex.Types.Result(Maevex.Types.ResultValue.Success, Maevex.Types.ResultSource.Maevex)),
                Context = MaevexContext(r.Unit),
            };
        }

        private static object StoreAudioRequest(ServiceRequest r, object request)
        {
            if (r.Unit.Kind != StandInUnitKind.Sv2Encoder)
            {
                return UnitService.Fail(r, ResultValue.NotSupported, $"{r.Unit.Kind} {r.Unit.Uuid} is not an SV2 encoder.");
            }
            StateOf(r.Unit).AudioRequests[r.Path.TrimEnd('/')] = request;
            EncoderHandlers.TakeAudioRequest(r.Unit, request);
            r.Unit.SettingsChanged();
            return new ResultResponse();
        }

        /// <summary>The full path of a local storage file of the unit, or null for a path that leaves the storage.</summary>
        private static string LocalStoragePath(StandInUnit unit, string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }
            var root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(unit.FilesFolder), "local_storage"));
            var full = Path.GetFullPath(Path.Combine(root, filePath.Replace('\\', '/').TrimStart('/')));
            return full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
        }
    }
}
