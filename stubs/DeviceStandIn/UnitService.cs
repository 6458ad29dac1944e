// Stands in for the real units' web service: what each request DTO does to a unit and what it
// answers. Requests with a handler of their own act on the unit model; any other settings-style
// request (PUT/POST with a payload) is stored by path and read back by a GET of the same path.
// Every response that has a Result gets Success (or the failure) and every one that has a
// Context gets the unit's context.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security;
using Extio3.Types;
using Extio3.WebServiceModel;

namespace DeviceStandIn
{
    /// <summary>One request as the handlers see it.</summary>
    public sealed class ServiceRequest
    {
        internal ServiceRequest(StandInUnit unit, string verb, string path, RouteMatch match, object dto, StandInUser user)
        {
            Unit = unit;
            Verb = verb;
            Path = path;
            Match = match;
            Dto = dto;
            User = user;
        }

        public StandInUnit Unit { get; }
        public string Verb { get; }
        public string Path { get; }
        public RouteMatch Match { get; }
        public object Dto { get; }

        /// <summary>The authenticated user, or null for an anonymous request.</summary>
        public StandInUser User { get; }

        public Type ResponseType => Match.Route.ResponseType;
    }

    /// <summary>Dispatches a unit's requests to their handlers.</summary>
    public sealed class UnitService
    {
        /// <summary>Path of the UPnP description document that the SSDP LOCATION names.</summary>
        public const string DescriptionPath = "/description.xml";

        private readonly RouteTable routes;
        private readonly Dictionary<Type, Func<ServiceRequest, object>> handlers = new Dictionary<Type, Func<ServiceRequest, object>>();
        private readonly Dictionary<string, Func<ServiceRequest, object>> handlersByName = new Dictionary<string, Func<ServiceRequest, object>>(StringComparer.Ordinal);

        /// <summary>GET routes that answer only a logged-in user.</summary>
        private readonly HashSet<Type> getNeedsUser = new HashSet<Type> { typeof(RetrieveUsers), typeof(GetFileListRequest), typeof(RetrieveLocalAggregationsRequest) };

        /// <summary>Changes that any logged-in user may make; every other change needs an admin.</summary>
        private readonly HashSet<Type> userMayChange = new HashSet<Type>
        {
            typeof(ConnectionRequest), typeof(ModifyConnectionRequest), typeof(CreateConnectionToTx), typeof(DeleteConnectionToTx),
            typeof(ModifyConnectionToTx), typeof(CreateAdvancedConnectionToTxRequest), typeof(RemoteLoginRequest), typeof(RxKeepAliveRequest),
            typeof(UpdateUserPasswordRequest), typeof(CreateFirstAdminUserRequest),
        };

        public UnitService(RouteTable routes)
        {
            this.routes = routes;
            RegisterContextHandlers();
            RegisterSettingsHandlers();
            RegisterConnectionHandlers();
            RegisterUserHandlers();
            RegisterAggregationHandlers();
            RegisterLogAndSyslogHandlers();
            RegisterOtherHandlers();
            EncoderDecoderHandlers.Register(this);
        }

        /// <summary>Adds or replaces the handler of a request DTO type.</summary>
        public void On<TRequest>(Func<ServiceRequest, TRequest, object> handler) =>
            handlers[typeof(TRequest)] = r => handler(r, (TRequest)r.Dto);

        /// <summary>Adds or replaces the handler of the request DTO type of this (full or simple) name, for DTOs this project is not compiled against.</summary>
        public void On(string requestTypeName, Func<ServiceRequest, object> handler) => handlersByName[requestTypeName] = handler;

        /// <summary>Matches, authenticates, binds and handles one request; returns the response DTO as JSON or throws <see cref="ServiceError"/>.</summary>
        public string Dispatch(StandInUnit unit, string verb, string path, IEnumerable<KeyValuePair<string, string>> query, string body, StandInUser user)
        {
            var match = routes.Match(verb, path, out var pathAllowed);
            if (match == null)
            {
                throw pathAllowed
                    ? new ServiceError(405, "Method Not Allowed", "MethodNotAllowed", $"{verb} is not allowed on {path}.")
                    : new ServiceError(404, "Not Found", "NotFound", $"No route {path}.");
            }

            var type = match.Route.RequestType;
            if (user == null && (verb != "GET" || getNeedsUser.Contains(type)))
            {
                throw ServiceError.Unauthorized();
            }
            if (verb != "GET" && !user.IsAdmin && !userMayChange.Contains(type))
            {
                throw ServiceError.Forbidden($"{user.Name} is not an administrator of {unit.Uuid}.");
            }

            object dto;
            try
            {
                dto = RouteTable.Bind(match, body, query);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is System.Runtime.Serialization.SerializationException)
            {
                throw new ServiceError(400, "Bad Request", "SerializationException", ex.Message);
            }

            var request = new ServiceRequest(unit, verb, path, match, dto, user);
            lock (unit.Sync)
            {
                var refusal = KindRefusal(request);
                var response = refusal != null ? Fail(request, ResultValue.NotSupported, refusal)
                    : handlers.TryGetValue(type, out var handler) ? handler(request)
                    : handlersByName.TryGetValue(type.FullName, out handler) || handlersByName.TryGetValue(type.Name, out handler) ? handler(request)
                    : Generic(request);
                Complete(request, response);
                // Serialized here, under the unit's lock, so that no later change shows in it.
                return Json.Serialize(response);
            }
        }

        /// <summary>
        /// Why the unit's kind cannot take this route (receiver routes on another kind,
        /// transmitter routes on another kind), or null.
        /// </summary>
        private static string KindRefusal(ServiceRequest r)
        {
            var path = r.Match.Route.Path.ToLowerInvariant();
            var receiverOnly = path.StartsWith("/api/rx/") || path.StartsWith("/api/operation/rx/") || path.StartsWith("/api/context/settings/rx") || path.StartsWith("/api/context/info/rx") || path.StartsWith("/api/context/statistics/rx") || path == "/api/keepalive";
            var transmitterOnly = path.StartsWith("/api/tx/") || path.StartsWith("/api/fixed_edid_settings") || path.StartsWith("/api/thumbnails") || path.StartsWith("/api/context/settings/tx") || path.StartsWith("/api/context/info/tx") || path.StartsWith("/api/context/statistics/tx");
            if (receiverOnly && !r.Unit.IsReceiver)
            {
                return $"{r.Unit.Kind} {r.Unit.Uuid} is not a receiver: {r.Verb} {r.Match.Route.Path} is not supported.";
            }
            if (transmitterOnly && !r.Unit.IsTransmitter)
            {
                return $"{r.Unit.Kind} {r.Unit.Uuid} is not a transmitter: {r.Verb} {r.Match.Route.Path} is not supported.";
            }
            return null;
        }

        #region Responses

        /// <summary>A new response of the request's response type.</summary>
        public static object NewResponse(ServiceRequest r)
        {
            return Activator.CreateInstance(r.ResponseType ?? typeof(ResultResponse));
        }

        /// <summary>A Result (or AggregateResult) of the given type.</summary>
        public static Result MakeResult(Type resultType, ResultValue value, string source = null, string details = null) =>
            typeof(AggregateResult).IsAssignableFrom(resultType) ? new AggregateResult(value, source, details) : new Result(value, source, details);

        /// <summary>
        /// The failure answer the client expects: the response with a failed Result; a response
        /// type without a Result is answered 400 with the value as error code.
        /// </summary>
        public static object Fail(ServiceRequest r, ResultValue value, string details)
        {
            var source = r.Match.Route.RequestType.Name;
            var type = r.ResponseType ?? typeof(ResultResponse);
            if (typeof(Result).IsAssignableFrom(type))
            {
                return MakeResult(type, value, source, details);
            }

            var response = Activator.CreateInstance(type);
            var resultProperty = ResultProperty(type);
            if (resultProperty == null)
            {
                throw new ServiceError(400, "Bad Request", value.ToString(), details);
            }
            resultProperty.SetValue(response, MakeResult(resultProperty.PropertyType, value, source, details), null);
            return response;
        }

        private static PropertyInfo ResultProperty(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.CanWrite && (p.PropertyType == typeof(Result) || p.PropertyType == typeof(AggregateResult)));

        /// <summary>Fills a Result that is still null with Success and a Context that is still null with the unit's context.</summary>
        private static void Complete(ServiceRequest r, object response)
        {
            if (response == null || response is Result)
            {
                return;
            }
            foreach (var property in response.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || !property.CanRead || property.GetIndexParameters().Length > 0 || property.GetValue(response, null) != null)
                {
                    continue;
                }
                if (property.PropertyType == typeof(Result) || property.PropertyType == typeof(AggregateResult))
                {
                    property.SetValue(response, MakeResult(property.PropertyType, ResultValue.Success, r.Match.Route.RequestType.Name), null);
                }
                else if (property.PropertyType == typeof(Context))
                {
                    property.SetValue(response, r.Unit.BuildContext(), null);
                }
            }
        }

        /// <summary>
        /// A request without a handler of its own: a change (PUT/POST/PATCH) is stored by path,
        /// DELETE forgets it, and a GET answers what was stored for its path, copying the members
        /// of the same name (and assignable type) into the response.
        /// </summary>
        private static object Generic(ServiceRequest r)
        {
            var key = r.Path.TrimEnd('/').ToLowerInvariant();
            var response = NewResponse(r);
            switch (r.Verb)
            {
                case "GET":
                    if (r.Unit.StoredRequests.TryGetValue(key, out var stored))
                    {
                        CopyMembers(stored, response);
                    }
                    break;
                case "DELETE":
                    r.Unit.StoredRequests.Remove(key);
                    r.Unit.SettingsChanged();
                    break;
                default:
                    r.Unit.StoredRequests[key] = r.Dto;
                    ApplyContextParts(r.Unit, r.Dto);
                    r.Unit.SettingsChanged();
                    break;
            }
            return response;
        }

        /// <summary>Copies the readable members of <paramref name="from"/> into the writable members of the same name and assignable type of <paramref name="to"/>.</summary>
        public static void CopyMembers(object from, object to)
        {
            if (from == null || to == null)
            {
                return;
            }
            var sources = from.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();
            foreach (var target in to.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var source = sources.FirstOrDefault(p => p.Name == target.Name && target.PropertyType.IsAssignableFrom(p.PropertyType));
                if (source != null)
                {
                    target.SetValue(to, source.GetValue(from, null), null);
                }
            }
        }

        /// <summary>Settings parts of a request (members typed CommonSettings, RxSettings, TxSettings) become the unit's.</summary>
        private static void ApplyContextParts(StandInUnit unit, object dto)
        {
            foreach (var property in dto.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                switch (property.GetValue(dto, null))
                {
                    case CommonSettings common:
                        unit.CommonSettings = common;
                        unit.CommonSettingsChanged();
                        break;
                    case RxSettings rx when unit.IsReceiver:
                        unit.RxSettings = rx;
                        break;
                    case TxSettings tx when unit.IsTransmitter:
                        unit.TxSettings = tx;
                        break;
                }
            }
        }

        #endregion Responses

        #region Context

        private void RegisterContextHandlers()
        {
            On<RetrieveContext>((r, q) => new RetrieveContextResponse { Context = r.Unit.BuildContext() });
            On<RetrieveCommonSettings>((r, q) => new RetrieveCommonSettingsResponse { CommonSettings = r.Unit.CommonSettings });
            On<RetrieveCommonInfo>((r, q) => new RetrieveCommonInfoResponse { CommonInformation = r.Unit.CommonInformation });
            On<RetrieveReceiverSettings>((r, q) => new RetrieveReceiverSettingsResponse { RxSettings = r.Unit.RxSettings });
            On<RetrieveReceiverInfo>((r, q) => new RetrieveReceiverInfoResponse { RxInformation = Detected(r.Unit) });
            On<RetrieveTransmitterSettings>((r, q) => new RetrieveTransmitterSettingsResponse { TxSettings = r.Unit.TxSettings });
            On<RetrieveTransmitterInfo>((r, q) => new RetrieveTransmitterInfoResponse { TxInformation = r.Unit.TxInformation });
            On<RetrieveStatistics>((r, q) => new RetrieveStatisticsResponse { Statistics = new[] { r.Unit.BuildStatistics() } });
            On<RetrieveSettings>((r, q) => new RetrieveSettingsResponse { CommonSettings = r.Unit.CommonSettings, RxSettings = r.Unit.RxSettings, TxSettings = r.Unit.TxSettings });
            On<RetrieveInfo>((r, q) => new RetrieveInfoResponse { CommonInformation = r.Unit.CommonInformation, RxInformation = Detected(r.Unit), TxInformation = r.Unit.TxInformation });
            On<RetrieveCommonStatistics>((r, q) => new RetrieveCommonStatisticsResponse { CommonStatistics = r.Unit.BuildStatistics().CommonStatistics });
            On<RetrieveReceiverStatistics>((r, q) => new RetrieveReceiverStatisticsResponse { RxStatistics = new RxStatistics() });
            On<RetrieveTransmitterStatistics>((r, q) => new RetrieveTransmitterStatisticsResponse { TxStatistics = new TxStatistics() });
            On<RetrieveConnectionDetails>((r, q) => new RetrieveConnectionDetailsResponse { ConnectionDetails = ConnectionDetailsOf(r.Unit) });
            On<RetrieveAutomaticLoginUserRequest>((r, q) => new RetrieveAutomaticLoginUserResponse { UserName = r.Unit.AutomaticLoginUserName });
            On<RetrieveFixedEdidSettingsRequest>((r, q) => new RetrieveFixedEdidSettingsResponse { EdidsByDisplayPortIndex = r.Unit.FixedEdids });
            On<RetrieveLocalConsoleInputSelectionRequest>((r, q) => new LocalConsoleInputSelectionResponse { LocalConsoleInputSource = r.Unit.LocalConsoleInputSource });
        }

        /// <summary>The receiver's information with the transmitters it can see: those served alongside it.</summary>
        internal static RxInformation Detected(StandInUnit unit)
        {
            if (unit.RxInformation != null)
            {
                unit.RxInformation.TransmittersDetected = new HashSet<string>(unit.Owner.Units.Where(u => u.IsTransmitter).Select(u => u.Uuid));
            }
            return unit.RxInformation;
        }

        private static ConnectionDetails[] ConnectionDetailsOf(StandInUnit unit)
        {
            var rx = unit.RxInformation;
            if (rx == null || string.IsNullOrEmpty(rx.ConnectionId))
            {
                return new ConnectionDetails[0];
            }
            var aggregation = unit.Aggregations.FirstOrDefault(a => a.Id == rx.ConnectionId);
            return new[]
            {
                new ConnectionDetails
                {
                    ConnectionId = rx.ConnectionId,
                    ConnectionName = rx.ConnectionName,
                    TransmitterUuids = new HashSet<string>(rx.ConnectedTransmitterUuid != null ? new[] { rx.ConnectedTransmitterUuid } : new string[0]),
                },
            };
        }

        #endregion Context

        #region Settings

        private void RegisterSettingsHandlers()
        {
            On<UpdateCommonSettings>((r, q) =>
            {
                if (q.CommonSettings == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, "No CommonSettings given.");
                }
                r.Unit.CommonSettings = q.CommonSettings;
                r.Unit.CommonSettingsChanged();
                return new UpdateCommonSettingsResponse();
            });
            On<UpdateFriendlyName>((r, q) =>
            {
                if (q.FriendlyName == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, "No FriendlyName given.");
                }
                r.Unit.CommonSettings.FriendlyName = q.FriendlyName;
                r.Unit.CommonSettingsChanged();
                return new UpdateFriendlyNameResponse();
            });
            On<UpdateReceiverSettings>((r, q) =>
            {
                if (q.RxSettings == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, "No RxSettings given.");
                }
                r.Unit.RxSettings = q.RxSettings;
                r.Unit.SettingsChanged();
                return new UpdateReceiverSettingsResponse();
            });
            On<UpdateTransmitterSettings>((r, q) =>
            {
                if (q.TxSettings == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, "No TxSettings given.");
                }
                r.Unit.TxSettings = q.TxSettings;
                r.Unit.SettingsChanged();
                return new UpdateTransmitterSettingsResponse();
            });
            On<UpdateSettings>((r, q) =>
            {
                var results = new List<Result>();
                if (q.CommonSettings != null)
                {
                    r.Unit.CommonSettings = q.CommonSettings;
                    r.Unit.CommonSettingsChanged();
                    results.Add(new Result(ResultValue.Success, "CommonSettings"));
                }
                if (q.RxSettings != null)
                {
                    results.Add(r.Unit.IsReceiver ? new Result(ResultValue.Success, "RxSettings") : new Result(ResultValue.NotSupported, "RxSettings", "Not a receiver."));
                    if (r.Unit.IsReceiver)
                    {
                        r.Unit.RxSettings = q.RxSettings;
                    }
                }
                if (q.TxSettings != null)
                {
                    results.Add(r.Unit.IsTransmitter ? new Result(ResultValue.Success, "TxSettings") : new Result(ResultValue.NotSupported, "TxSettings", "Not a transmitter."));
                    if (r.Unit.IsTransmitter)
                    {
                        r.Unit.TxSettings = q.TxSettings;
                    }
                }
                if (results.Count == 0)
                {
                    results.Add(new Result(ResultValue.NoSettingsChange, "UpdateSettings"));
                }
                r.Unit.SettingsChanged();
                return new UpdateSettingsResponse { Result = new AggregateResult(results) };
            });
            On<UpdateFixedEdidSettingsRequest>((r, q) =>
            {
                if (q.EdidByDisplayPortIndex == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, "No EDIDs given.");
                }
                foreach (var pair in q.EdidByDisplayPortIndex)
                {
                    r.Unit.FixedEdids[pair.Key] = pair.Value;
                }
                r.Unit.EdidsChanged();
                return new UpdateFixedEdidSettingsResponse();
            });
            On<UpdateLocalConsoleInputSelectionRequest>((r, q) =>
            {
                r.Unit.LocalConsoleInputSource = q.LocalConsoleInputSource;
                r.Unit.SettingsChanged();
                return new LocalConsoleInputSelectionResponse { LocalConsoleInputSource = q.LocalConsoleInputSource };
            });
            On<UpdateAutomaticLoginUserRequest>((r, q) =>
            {
                if (!string.IsNullOrEmpty(q.UserName) && r.Unit.FindUser(q.UserName) == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, $"No user {q.UserName}.");
                }
                r.Unit.AutomaticLoginUserName = string.IsNullOrEmpty(q.UserName) ? null : r.Unit.FindUser(q.UserName).Name;
                r.Unit.SettingsChanged();
                return new UpdateAutomaticLoginUserResponse { UserName = r.Unit.AutomaticLoginUserName };
            });
        }

        #endregion Settings

        #region Connections

        private void RegisterConnectionHandlers()
        {
            On<ConnectionRequest>((r, q) => r.Verb == "DELETE" ? Disconnect(r, q.ConnectionId) : Connect(r, q.ConnectionId));
            On<ModifyConnectionRequest>((r, q) => Connect(r, q.ConnectionId));
            On<CreateConnectionToTx>((r, q) => Connect(r, q.SerialNumber));
            On<ModifyConnectionToTx>((r, q) => Connect(r, q.SerialNumber));
            On<DeleteConnectionToTx>((r, q) => Disconnect(r, q.SerialNumber));
            On<CreateAdvancedConnectionToTxRequest>((r, q) =>
            {
                if (q.ConnectionMapping == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, "No connection mapping given.");
                }
                DropConnection(r.Unit);
                var rx = r.Unit.RxInformation;
                rx.ConnectionId = "advanced-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                rx.ConnectionName = "Advanced connection";
                rx.AppliedConnectionMapping = q.ConnectionMapping;
                r.Unit.InfoChanged();
                return new CreateConnectionToTxResponse();
            });
            On<EnableBoardIdentificationModeRequest>((r, q) => SetIdentification(r, true));
            On<DisableBoardIdentificationModeRequest>((r, q) => SetIdentification(r, false));
        }

        private static object SetIdentification(ServiceRequest r, bool enabled)
        {
            r.Unit.CommonInformation.IsIdentificationModeEnabled = enabled;
            r.Unit.CommonInfoChanged();
            return new ResultResponse();
        }

        /// <summary>
        /// Connects the receiver to an aggregation of its own (by id) or to a transmitter served
        /// alongside it (by uuid), which the receiver's allowed units permit when it has a list.
        /// </summary>
        private static object Connect(ServiceRequest r, string connectionId)
        {
            var unit = r.Unit;
            if (string.IsNullOrWhiteSpace(connectionId))
            {
                return Fail(r, ResultValue.CONNUUIDINVALIDARGUMENT, "No connection id given.");
            }

            var aggregation = unit.Aggregations.FirstOrDefault(a => string.Equals(a.Id, connectionId, StringComparison.OrdinalIgnoreCase));
            var transmitter = aggregation == null ? unit.Owner.Find(connectionId) : null;
            if (aggregation == null && (transmitter == null || !transmitter.IsTransmitter))
            {
                return Fail(r, ResultValue.CONNUUIDINVALIDARGUMENT, $"No transmitter or aggregation {connectionId} is known to {unit.Uuid}.");
            }
            var allowed = unit.CommonSettings.AllowedUnits;
            if (transmitter != null && allowed != null && allowed.Count > 0 && !allowed.Contains(transmitter.Uuid))
            {
                return Fail(r, ResultValue.AccessDenied, $"{transmitter.Uuid} is not among the allowed units of {unit.Uuid}.");
            }

            DropConnection(unit);
            var rx = unit.RxInformation;
            rx.ConnectionId = aggregation?.Id ?? transmitter.Uuid;
            rx.ConnectionName = aggregation?.Name ?? transmitter.CommonSettings.FriendlyName;
            rx.ConnectedTransmitterUuid = transmitter?.Uuid;
            rx.AppliedConnectionMapping = aggregation?.ConnectionMapping;
            if (transmitter != null)
            {
                lock (transmitter.Sync)
                {
                    transmitter.TxInformation.ConnectedReceiverUuid = unit.Uuid;
                    transmitter.TxInformation.ConnectedUsername = r.User?.Name;
                    transmitter.InfoChanged();
                }
            }
            unit.InfoChanged();
            return NewResponse(r);
        }

        private static object Disconnect(ServiceRequest r, string connectionId)
        {
            var rx = r.Unit.RxInformation;
            if (!string.IsNullOrEmpty(connectionId) && !string.Equals(connectionId, rx.ConnectionId, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(connectionId, rx.ConnectedTransmitterUuid, StringComparison.OrdinalIgnoreCase))
            {
                return Fail(r, ResultValue.CONNUUIDINVALIDARGUMENT, $"{r.Unit.Uuid} is not connected to {connectionId}.");
            }
            DropConnection(r.Unit);
            r.Unit.InfoChanged();
            return NewResponse(r);
        }

        private static void DropConnection(StandInUnit unit)
        {
            var rx = unit.RxInformation;
            var transmitter = rx.ConnectedTransmitterUuid != null ? unit.Owner.Find(rx.ConnectedTransmitterUuid) : null;
            if (transmitter != null && transmitter != unit)
            {
                lock (transmitter.Sync)
                {
                    if (transmitter.TxInformation?.ConnectedReceiverUuid == unit.Uuid)
                    {
                        transmitter.TxInformation.ConnectedReceiverUuid = null;
                        transmitter.TxInformation.ConnectedUsername = null;
                        transmitter.InfoChanged();
                    }
                }
            }
            rx.ConnectionId = null;
            rx.ConnectionName = null;
            rx.ConnectedTransmitterUuid = null;
            rx.AppliedConnectionMapping = null;
        }

        #endregion Connections

        #region Users

        private void RegisterUserHandlers()
        {
            On<CreateFirstAdminUserRequest>((r, q) =>
            {
                if (!r.User.IsDefaultAdmin)
                {
                    throw ServiceError.Forbidden("Only the default administrator creates the first administrator.");
                }
                if (string.IsNullOrWhiteSpace(q.UserName) || string.IsNullOrEmpty(q.Password))
                {
                    return new AggregateResult(ResultValue.INVALIDARGUMENT, "CreateFirstAdminUserRequest", "A user name and a password are needed.");
                }
                // The first real administrator replaces the default one, which can no longer log in.
                r.Unit.Users.RemoveAll(u => u.IsDefaultAdmin || string.Equals(u.Name, q.UserName, StringComparison.OrdinalIgnoreCase));
                r.Unit.Users.Add(new StandInUser { Name = q.UserName, Password = q.Password, IsAdmin = true });
                return new AggregateResult(ResultValue.Success, "CreateFirstAdminUserRequest");
            });
            On<RetrieveUsers>((r, q) => new RetrieveUsersResponse { Users = r.Unit.Users.Select(ToUser).ToList() });
            On<UpdateUsersRequest>((r, q) =>
            {
                if (q.Users == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, "No user list given.");
                }
                var results = new List<Result>();
                var updated = new List<StandInUser>();
                foreach (var edition in q.Users.Where(u => u != null && !string.IsNullOrWhiteSpace(u.Name)))
                {
                    var existing = r.Unit.FindUser(edition.Name);
                    // A new user sent without a password cannot log in until one is set for it.
                    var password = !string.IsNullOrEmpty(edition.Password) ? edition.Password : existing?.Password;
                    updated.Add(new StandInUser { Name = existing?.Name ?? edition.Name, Password = password, IsAdmin = edition.IsAdmin || (existing?.IsDefaultAdmin ?? false), IsDefaultAdmin = existing?.IsDefaultAdmin ?? false });
                    results.Add(new Result(ResultValue.Success, edition.Name));
                }
                if (!updated.Any(u => u.IsAdmin))
                {
                    return new UpdateUsersResponse { Users = r.Unit.Users.Select(ToUser).ToList(), Result = new AggregateResult(ResultValue.PreConditionFailed, "UpdateUsersRequest", "The unit must keep an administrator.") };
                }
                r.Unit.Users.Clear();
                r.Unit.Users.AddRange(updated);
                return new UpdateUsersResponse { Users = r.Unit.Users.Select(ToUser).ToList(), Result = new AggregateResult(results) };
            });
            On<UserRequest>((r, q) =>
            {
                var name = !string.IsNullOrWhiteSpace(q.Name) ? q.Name : r.Match.Variables.TryGetValue("UserName", out var fromPath) ? fromPath : null;
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrEmpty(q.Password))
                {
                    return new Result(ResultValue.INVALIDARGUMENT, "UserRequest", "A user name and a password are needed.");
                }
                var existing = r.Unit.FindUser(name);
                if (existing != null)
                {
                    return new Result(ResultValue.INVALIDARGUMENT, "UserRequest", $"User {name} exists already.");
                }
                r.Unit.Users.Add(new StandInUser { Name = name, Password = q.Password, IsAdmin = q.IsAdmin });
                return new Result(ResultValue.Success, "UserRequest");
            });
            On<UpdateUserPasswordRequest>((r, q) =>
            {
                var user = r.Unit.FindUser(q.UserName);
                if (user == null)
                {
                    return new Result(ResultValue.INVALIDARGUMENT, "UpdateUserPasswordRequest", $"No user {q.UserName}.");
                }
                if (user != r.User && !r.User.IsAdmin)
                {
                    throw ServiceError.Forbidden($"{r.User.Name} may change only its own password.");
                }
                if (string.IsNullOrEmpty(q.Password))
                {
                    return new Result(ResultValue.INVALIDARGUMENT, "UpdateUserPasswordRequest", "The new password is empty.");
                }
                user.Password = q.Password;
                return new Result(ResultValue.Success, "UpdateUserPasswordRequest");
            });
            On<RetrieveUserAccessRequest>((r, q) => new RetrieveUserAccessResponse
            {
                IsAuthorized = r.User != null,
                IsAdmin = r.User?.IsAdmin ?? false,
                IsDefaultAdmin = r.User?.IsDefaultAdmin ?? false,
                ExactUserName = r.User?.Name,
            });
            On<RemoteLoginRequest>((r, q) =>
            {
                r.Unit.IsRemoteUserLoggedIn = r.Verb != "DELETE";
                r.Unit.RxInformation.IsUserLoggedIn = r.Unit.IsRemoteUserLoggedIn;
                r.Unit.InfoChanged();
                return new RemoteLoginResponse();
            });
            On<RxKeepAliveRequest>((r, q) => new RxKeepAliveResponse
            {
                ActionRequested = r.Unit.RxInformation.ConnectedTransmitterUuid == null ? KeepAliveAction.Disconnect : KeepAliveAction.None,
            });
            On<ModifyDeviceSecretRequest>((r, q) =>
            {
                if (r.Verb == "DELETE")
                {
                    if (!r.Unit.DeviceSecrets.Remove(q.DeviceSecretType))
                    {
                        return Fail(r, ResultValue.INVALIDSTATE, $"No {q.DeviceSecretType} secret is set.");
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(q.Secret))
                    {
                        return Fail(r, ResultValue.INVALIDARGUMENT, "The secret is empty.");
                    }
                    r.Unit.DeviceSecrets[q.DeviceSecretType] = q.Secret;
                }
                if (r.Unit.TxSettings != null)
                {
                    r.Unit.TxSettings.IsStreamEncrypted = r.Unit.DeviceSecrets.Count > 0;
                    r.Unit.SettingsChanged();
                }
                return new ResultResponse();
            });
        }

        private static User ToUser(StandInUser user) => new User { Name = user.Name, IsAdmin = user.IsAdmin, IsDefaultAdmin = user.IsDefaultAdmin };

        #endregion Users

        #region Aggregations, languages, layouts, thumbnails

        private void RegisterAggregationHandlers()
        {
            On<AggregationListingRequest>((r, q) => new AggregationListingResponse
            {
                SummarizedList = r.Unit.Aggregations.Select(a => new KeyValuePair<string, string>(a.Id, a.Name)).ToList(),
                CompleteDetailsList = q.AggregationContentType == AggregationContentsRequestType.Detailed ? r.Unit.Aggregations.ToList() : null,
            });
            On<AggregationRequest>((r, q) =>
            {
                var aggregation = r.Unit.Aggregations.FirstOrDefault(a => a.Id == q.AggregationId);
                if (aggregation == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, $"No aggregation {q.AggregationId}.");
                }
                if (r.Verb == "DELETE")
                {
                    r.Unit.Aggregations.Remove(aggregation);
                    r.Unit.AggregationsChanged();
                }
                return new AggregationResponse { AggregationDetails = aggregation };
            });
            On<AddAggregationRequest>((r, q) => PutAggregation(r, q.AggregationId, q.Name, q.Mapping, false));
            On<UpdateAggregationRequest>((r, q) => PutAggregation(r, q.AggregationId, q.Name, q.Mapping, true));
            On<ReplaceAllAggregationsRequest>((r, q) =>
            {
                r.Unit.Aggregations.Clear();
                r.Unit.Aggregations.AddRange((q.AggregationsList ?? new List<AggregationConfigDetails>()).Where(a => a != null));
                r.Unit.AggregationsChanged();
                return new ResultResponse();
            });
            On<DeleteAllAggregationsRequest>((r, q) =>
            {
                r.Unit.Aggregations.Clear();
                r.Unit.AggregationsChanged();
                return new ResultResponse();
            });
            On<DeleteAllLocalAggregationsRequest>((r, q) =>
            {
                r.Unit.LocalAggregations.Clear();
                r.Unit.AggregationsChanged();
                return new ResultResponse();
            });
            On<MigrateAggregationsRequest>((r, q) =>
            {
                foreach (var aggregation in r.Unit.LocalAggregations.Values.SelectMany(list => list))
                {
                    if (string.IsNullOrEmpty(aggregation.Id) || r.Unit.Aggregations.Any(a => a.Id == aggregation.Id))
                    {
                        aggregation.Id = Guid.NewGuid().ToString();
                    }
                    r.Unit.Aggregations.Add(aggregation);
                }
                r.Unit.LocalAggregations.Clear();
                r.Unit.AggregationsChanged();
                return new ResultResponse();
            });
            On<RetrieveLocalAggregationsRequest>((r, q) => new RetrieveLocalAggregationsResponse { LocalAggregationsPerUser = r.Unit.LocalAggregations });
            On<RetrieveAllLanguagesAndKeyboardsRequest>((r, q) => new RetrieveAllLanguagesAndKeyboardsResponse { AvailableLanguages = r.Unit.Languages, AvailableKeyboardLayouts = r.Unit.Keyboards });
            On<RetrieveAllDisplayOutputLayoutRegionsRequest>((r, q) => new RetrieveAllDisplayOutputLayoutRegionsResponse { AllDisplayOutputLayoutRegions = r.Unit.Layouts });
            On<RetrieveDisplayOutputLayoutRegionsRequest>((r, q) =>
            {
                var layout = r.Unit.Layouts.FirstOrDefault(l => l.Id == q.LayoutId);
                return layout == null ? Fail(r, ResultValue.INVALIDARGUMENT, $"No layout {q.LayoutId}.") : new RetrieveDisplayOutputLayoutRegionsResponse { DisplayOutputLayoutRegions = layout };
            });
            On<RetrieveThumbnailRequest>((r, q) =>
            {
                if (!r.Unit.TxInformation.ThumbnailRevisionByInput.TryGetValue(q.PortIndex, out var revision))
                {
                    throw new ServiceError(404, "Not Found", "NotFound", $"No input {q.PortIndex}.");
                }
                return new RetrieveThumbnailResponse { Thumbnail = Thumbnail(revision) };
            });
            On<RetrieveAllThumbnailsRequest>((r, q) => new RetrieveAllThumbnailsResponse
            {
                ThumbnailsByPortIndex = r.Unit.TxInformation.ThumbnailRevisionByInput.ToDictionary(p => p.Key, p => Thumbnail(p.Value)),
            });
        }

        private static object PutAggregation(ServiceRequest r, string id, string name, ConnectionMapping mapping, bool mustExist)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return Fail(r, ResultValue.INVALIDARGUMENT, "No aggregation id given.");
            }
            var existing = r.Unit.Aggregations.FirstOrDefault(a => a.Id == id);
            if (mustExist && existing == null)
            {
                return Fail(r, ResultValue.INVALIDARGUMENT, $"No aggregation {id}.");
            }
            if (!mustExist && existing != null)
            {
                return Fail(r, ResultValue.INVALIDARGUMENT, $"Aggregation {id} exists already.");
            }
            if (existing == null)
            {
                r.Unit.Aggregations.Add(new AggregationConfigDetails(name, id, mapping));
            }
            else
            {
                existing.Name = name;
                existing.ConnectionMapping = mapping;
            }
            r.Unit.AggregationsChanged();
            return new ResultResponse();
        }

        /// <summary>A 1x1 grey PNG as a transmitter input's preview.</summary>
        private static ImageFileContent Thumbnail(ulong revision) => new ImageFileContent
        {
            MediaType = "image/png",
            Revision = revision,
            Content = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNoAAAAggCBd81ytgAAAABJRU5ErkJggg=="),
        };

        #endregion Aggregations, languages, layouts, thumbnails

        #region Logs and syslog

        private void RegisterLogAndSyslogHandlers()
        {
            On<CreateLogPackageRequest>((r, q) =>
            {
                var type = q.PackageType == LogFileType.None ? LogFileType.Private | LogFileType.Public | LogFileType.Audit : q.PackageType;
                var response = new CreateLogPackageResponse();
                Directory.CreateDirectory(r.Unit.LogPackagesFolder);
                foreach (LogFileType kind in new[] { LogFileType.Private, LogFileType.Public, LogFileType.Audit })
                {
                    if ((type & kind) == 0)
                    {
                        continue;
                    }
                    var name = $"{kind.ToString().ToLowerInvariant()}_{r.Unit.Uuid}_{DateTime.UtcNow:yyyyMMddHHmmssfff}.zip";
                    var path = Path.Combine(r.Unit.LogPackagesFolder, name);
                    using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                    {
                        foreach (var logName in StandInUnit.LogFileNames(kind))
                        {
                            var logPath = Path.Combine(r.Unit.LogFilesFolder, logName);
                            if (File.Exists(logPath))
                            {
                                zip.CreateEntryFromFile(logPath, logName);
                            }
                        }
                    }
                    r.Unit.PackagePasswords[name] = q.PackagePassword ?? string.Empty;
                    response.PackagesDetails.Add(new PackageDetails
                    {
                        PackageType = kind,
                        FileName = "files/" + StandInUnit.LogPackagesSubPath + "/" + name,
                        FileSize = new FileInfo(path).Length,
                    });
                }
                return response;
            });
            On<DeleteLogFilesRequest>((r, q) =>
            {
                foreach (var folder in new[] { r.Unit.LogFilesFolder, r.Unit.LogPackagesFolder })
                {
                    if (Directory.Exists(folder))
                    {
                        foreach (var file in Directory.GetFiles(folder))
                        {
                            File.Delete(file);
                        }
                    }
                }
                r.Unit.PackagePasswords.Clear();
                return new ResultResponse();
            });
            On<GetFileListRequest>((r, q) =>
            {
                var files = r.Unit.ListFiles(q.SubPath ?? string.Empty);
                if (files == null)
                {
                    throw new ServiceError(404, "Not Found", "NotFound", $"No folder {q.SubPath}.");
                }
                return new GetFileListResponse { SubPath = q.SubPath, Files = files };
            });

            On<LocalSyslogConfigurationRequest>((r, q) => SetLocalSyslog(r, new[] { q.Configuration }, new ResultResponse()));
            On<LocalSyslogConfigurationsRequest>((r, q) => SetLocalSyslog(r, q.Configurations, new AggregateResultResponse()));
            On<RemoteSyslogConfigurationRequest>((r, q) => SetRemoteSyslog(r, new[] { q.Configuration }, new ResultResponse()));
            On<RemoteSyslogConfigurationsRequest>((r, q) => SetRemoteSyslog(r, q.Configurations, new AggregateResultResponse()));
            On<GetLocalSyslogConfigurationRequest>((r, q) => r.Unit.LocalSyslog.TryGetValue(q.Process, out var c) ? c : throw new ServiceError(404, "Not Found", "NotFound", $"No process {q.Process}."));
            On<GetRemoteSyslogConfigurationRequest>((r, q) => r.Unit.RemoteSyslog.TryGetValue(q.Process, out var c) ? c : throw new ServiceError(404, "Not Found", "NotFound", $"No process {q.Process}."));
            On<GetAllLocalSyslogConfigurationsRequest>((r, q) => new GetAllLocalSyslogConfigurationsResponse { Configurations = r.Unit.LocalSyslog.Values.ToList() });
            On<GetAllRemoteSyslogConfigurationsRequest>((r, q) => new GetAllRemoteSyslogConfigurationsResponse { Configurations = r.Unit.RemoteSyslog.Values.ToList() });
            On<GetSyslogServerSettingsRequest>((r, q) => new GetSyslogServerSettingsResponse { Settings = r.Unit.CommonSettings.SyslogServerSettings });
            On<SetSyslogServerSettingsRequest>((r, q) =>
            {
                if (q.Settings == null)
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, "No syslog server settings given.");
                }
                r.Unit.CommonSettings.SyslogServerSettings = q.Settings;
                r.Unit.CommonSettingsChanged();
                return new SetSyslogServerSettingsResponse();
            });
        }

        private static object SetLocalSyslog(ServiceRequest r, IEnumerable<LocalSyslogConfiguration> configurations, object response)
        {
            var list = (configurations ?? Enumerable.Empty<LocalSyslogConfiguration>()).Where(c => c != null).ToList();
            if (list.Count == 0 || list.Any(c => c.Process == DeviceProcess.Unknown))
            {
                return Fail(r, ResultValue.INVALIDARGUMENT, "A configuration of a known process is needed.");
            }
            list.ForEach(c => r.Unit.LocalSyslog[c.Process] = c);
            return response;
        }

        private static object SetRemoteSyslog(ServiceRequest r, IEnumerable<RemoteSyslogConfiguration> configurations, object response)
        {
            var list = (configurations ?? Enumerable.Empty<RemoteSyslogConfiguration>()).Where(c => c != null).ToList();
            if (list.Count == 0 || list.Any(c => c.Process == DeviceProcess.Unknown))
            {
                return Fail(r, ResultValue.INVALIDARGUMENT, "A configuration of a known process is needed.");
            }
            list.ForEach(c => r.Unit.RemoteSyslog[c.Process] = c);
            return response;
        }

        #endregion Logs and syslog

        #region Time, WAN, siblings, diagnostics, management

        private void RegisterOtherHandlers()
        {
            On<TimeRequest>((r, q) =>
            {
                DateTime time;
                try
                {
                    time = q.Time?.ToDateTime() ?? throw new ArgumentOutOfRangeException(nameof(q.Time));
                }
                catch (ArgumentOutOfRangeException)
                {
                    return Fail(r, ResultValue.InvalidValue, $"Not a valid time: {q.Time}.");
                }
                r.Unit.ClockOffset = time - DateTime.UtcNow;
                return new ResultResponse();
            });
            On<WanModeRequest>((r, q) =>
            {
                r.Unit.IsWanModeEnabled = q.EnableWanMode;
                r.Unit.CommonInformation.OperationalMode = q.EnableWanMode ? OperationalMode.SingleWan : OperationalMode.Receiver;
                r.Unit.CommonInfoChanged();
                return new AggregateResultResponse { AggregateResult = new AggregateResult(ResultValue.Success, "WanModeRequest") };
            });
            On<UpdateSiblingsRequest>((r, q) =>
            {
                if (!r.Unit.Siblings.TryGetValue(q.SiblingsType, out var siblings))
                {
                    r.Unit.Siblings[q.SiblingsType] = siblings = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }
                if (r.Verb == "DELETE")
                {
                    siblings.ExceptWith(q.Siblings ?? new HashSet<string>());
                }
                else
                {
                    siblings.UnionWith(q.Siblings ?? new HashSet<string>());
                }
                return new ResultResponse();
            });
            On<NetworkBandwidthTestRequest>((r, q) =>
            {
                if (r.Verb == "DELETE")
                {
                    r.Unit.IsBandwidthTestRunning = false;
                    r.Unit.CommonInformation.TemporaryOperationalMode = TemporaryOperationalMode.None;
                    r.Unit.CommonInfoChanged();
                    return new ResultResponse();
                }
                if (!q.IsServer && string.IsNullOrWhiteSpace(q.ServerAddress))
                {
                    return Fail(r, ResultValue.INVALIDARGUMENT, "A client needs the server's address.");
                }
                // A real unit's bandwidth test sends traffic over the network and measures it;
                // here nothing is sent. A server run only records its settings and never a
                // measure, so the result request answers only after a client run has set the time
                // stamp, and fails with INVALIDSTATE otherwise.
                r.Unit.IsBandwidthTestRunning = true;
                r.Unit.BandwidthTestIsServer = q.IsServer;
                r.Unit.BandwidthTestServerAddress = q.ServerAddress;
                r.Unit.BandwidthTestMaximum = q.MaximumBandwidth;
                r.Unit.CommonInformation.TemporaryOperationalMode = TemporaryOperationalMode.NetworkBandwidthTest;
                if (!q.IsServer)
                {
                    // Loopback: the measure is immediate, the whole bandwidth asked for (or 1000 Mb/s).
                    r.Unit.BandwidthTestTimeStamp = DateTime.UtcNow;
                    r.Unit.BandwidthTestPing = 1;
                    r.Unit.BandwidthTestMeasured = q.MaximumBandwidth > 0 ? q.MaximumBandwidth : 1000;
                }
                r.Unit.CommonInfoChanged();
                return new ResultResponse();
            });
            On<NetworkBandwidthTestResultRequest>((r, q) =>
            {
                if (r.Unit.BandwidthTestTimeStamp == default(DateTime))
                {
                    return Fail(r, ResultValue.INVALIDSTATE, "No bandwidth test has been run.");
                }
                return new NetworkBandwidthTestResultResponse
                {
                    TimeStamp = r.Unit.BandwidthTestTimeStamp,
                    MeasuredPing = r.Unit.BandwidthTestPing,
                    MaximumMeasuredBandwidth = r.Unit.BandwidthTestMeasured,
                };
            });
            On<ConfigureDebugControlRequest>((r, q) =>
            {
                r.Unit.DebugControlString = q.ControlString;
                return new ConfigureDebugControlResponse();
            });
            On<RebootRequest>((r, q) =>
            {
                // Nothing restarts here, unlike a real unit, which reboots on this request. The
                // handler only counts the request, sets a new boot mark and clears the pending
                // flag, then answers at once, so the unit keeps its settings, connections and
                // logged-in state.
                r.Unit.RebootCount++;
                r.Unit.General.BootMark = StandInUnit.NewMark();
                r.Unit.General.IsRebootPending = false;
                return new ResultResponse();
            });
        }

        #endregion Time, WAN, siblings, diagnostics, management

        /// <summary>The UPnP description document of a unit, at the SSDP LOCATION.</summary>
        public string DescriptionXml(StandInUnit unit)
        {
            string name;
            lock (unit.Sync)
            {
                name = unit.CommonSettings.FriendlyName;
            }
            return "<?xml version=\"1.0\"?>\n<root xmlns=\"urn:schemas-upnp-org:device-1-0\">\n"
                + "<specVersion><major>1</major><minor>0</minor></specVersion>\n<device>\n"
                + $"<deviceType>{SecurityElement.Escape(unit.Urn)}</deviceType>\n"
                + $"<friendlyName>{SecurityElement.Escape(name)}</friendlyName>\n"
                + "<manufacturer>Device stand-in</manufacturer>\n"
                + $"<modelName>{unit.Kind}</modelName>\n"
                + $"<serialNumber>{SecurityElement.Escape(unit.Uuid)}</serialNumber>\n"
                + $"<UDN>uuid:{SecurityElement.Escape(unit.Uuid)}</UDN>\n"
                + $"<presentationURL>{unit.BaseUri}</presentationURL>\n"
                + "</device>\n</root>\n";
        }
    }
}
