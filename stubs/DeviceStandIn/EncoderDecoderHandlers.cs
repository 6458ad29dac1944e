// Stands in for the encoder and decoder units' own web-service requests: the decoder's and the
// Maevex units' contexts (GET /api/context answered with the context type of the unit's kind),
// the decoder and Maevex settings (kept in memory and read back in the context), the decoder's
// local storage (files written and read in parts, kept on disk in the unit's folder) and the
// encoder's immediate audio and drive requests.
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
            public QUALETRO.Types.Settings DecoderSettings { get; set; } = new QUALETRO.Types.Settings();
            public object MaevexSettings { get; set; }
            public Maevex.Types.DeviceSettingsExtraData MaevexExtraData { get; set; }
            public List<QUALETRO.Types.NetworkCredentialsInfo> StreamCredentials { get; set; }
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
            context.Settings = StateOf(unit).DecoderSettings;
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

        /// <summary>A Maevex unit's context: the common part and the settings last applied.</summary>
        private static Maevex.Types.ContextData MaevexContext(StandInUnit unit)
        {
            var context = new Maevex.Types.ContextData();
            CopyCommonPart(unit, context);
            var settings = StateOf(unit).MaevexSettings;
            var property = typeof(Maevex.Types.ContextData).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(p => p.Name == "Settings" && p.CanWrite);
            if (settings != null && property != null && property.PropertyType.IsInstanceOfType(settings))
            {
                property.SetValue(context, settings, null);
            }
            return context;
        }

        private static void CopyCommonPart(StandInUnit unit, Context context)
        {
            context.General = unit.General;
            context.CommonInformation = unit.CommonInformation;
            context.CommonSettings = unit.CommonSettings;
        }

        private static object UpdateMaevexSettings(ServiceRequest r, StandInUnitKind kind, object settings, Maevex.Types.DeviceSettingsExtraData extraData)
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
