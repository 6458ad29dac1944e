using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Extio3.Types;
using Extio3.WebServiceModel;
using KVMClient.Internal;
using ServiceStack;

namespace KVMClient
{
    /// <summary>
    /// Class for controlling SV2 decoders: each public request checks its arguments and the
    /// credentials, sends its request DTO to the Unit and returns the Unit's Result.
    /// </summary>
    public sealed partial class SV2DecController
    {
        #region Constants

        /// <summary>Message of a WebResponseEmpty result; {0} is the Unit's UUID, {1} its host.</summary>
        private const string RequestMessageWebResponseEmptyFormat = "Unit {0} at {1} returned an empty response.";

        /// <summary>
        /// Error message or HTTP status description with which a Unit rejects a 401/403 request
        /// because the user name or password is wrong (see SV2Controller).
        /// </summary>
        private const string InvalidCredentialLdapCode = "49";

        #endregion Constants

        #region Private Fields

        private static readonly ILogger2 Log = LoggerManager.GetLogger2();

        private readonly UnitsMonitor unitsMonitor;

        private Credentials credentials;

        #endregion Private Fields

        #region Internal Constructors

        /// <summary>
        /// Creates a controller without credentials, which tells <paramref name="unitsMonitor"/>
        /// of the contexts the decoders return.
        /// </summary>
        internal SV2DecController(UnitsMonitor unitsMonitor)
        {
            this.unitsMonitor = unitsMonitor ?? throw new ArgumentNullException(nameof(unitsMonitor));
        }

        #endregion Internal Constructors

        #region Events

        /// <summary>
        /// Raised when a Unit has rejected the credentials as wrong.
        /// </summary>
        public event EventHandler ValidateCredentialsRequested;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets a value indicating whether credentials (a user name) are set.
        /// </summary>
        public bool AreCredentialsSet => !string.IsNullOrEmpty(Credentials?.UserName);

        /// <summary>
        /// Gets or sets the credentials requests are made with; null for none.
        /// </summary>
        internal Credentials Credentials
        {
            get => Volatile.Read(ref credentials);
            set => Volatile.Write(ref credentials, value);
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Sends a debug control string (JSON) to the decoder <paramref name="uuid"/> at
        /// <paramref name="uri"/>.
        /// </summary>
        /// <returns>The Unit's result; AuthenticationFailed when no credentials are set.</returns>
        public Task<Result> ConfigureDebugOptionsAsync(string uuid, UnitUri uri, string options, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri);
            return invalid != null ? Task.FromResult(invalid) : ConfigureDebugOptionsNoValidationAsync(uuid, uri, options, cancelToken);
        }

        #endregion Public Methods

        #region Private Methods

        private async Task<Result> ConfigureDebugOptionsNoValidationAsync(string uuid, UnitUri uri, string options, CancellationToken cancelToken)
        {
            Credentials authenticationData = Credentials;
            var request = new ConfigureDebugControlRequest { ControlString = options };
            try
            {
                var response = await SendRequestAsync(request, "POST", uri, authenticationData, cancelToken).ConfigureAwait(false);
                return response?.Result ?? new Result(ResultValue.WebResponseEmpty, nameof(ConfigureDebugOptionsNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex, nameof(ConfigureDebugOptionsNoValidationAsync));
            }
        }

        /// <summary>
        /// Returns the failure Result of a request that cannot be sent (blank UUID, no URI, no
        /// credentials), or null when it can.
        /// </summary>
        private Result ValidateRequest(string uuid, UnitUri uri, [CallerMemberName] string callSite = "")
        {
            if (string.IsNullOrWhiteSpace(uuid) || uri?.Primary == null)
            {
                Log.Error($"{callSite}: uuid or uri missing; unable to proceed with requested operation");
                return new Result(ResultValue.InvalidValue, callSite);
            }

            if (!AreCredentialsSet)
            {
                return new Result(ResultValue.AuthenticationFailed, callSite);
            }

            return null;
        }

        /// <summary>
        /// Sends <paramref name="request"/> to the Unit's primary URI (see SV2Controller).
        /// </summary>
        private Task<TResponse> SendRequestAsync<TResponse>(IReturn<TResponse> request, string method, UnitUri uri, Credentials credentials, CancellationToken cancelToken, TimeSpan? timeout = null)
        {
            var client = new RestWebServiceClientServiceJson(uri.Primary, null)
            {
                UserName = credentials?.UserName,
                Password = credentials?.Password
            };

            return client.SendRequestAsync(method, request, cancelToken, timeout);
        }

        /// <summary>
        /// Maps a web failure to a Result, as SV2Controller does.
        /// </summary>
        private Result WebExceptionsHandler(Exception ex, [CallerMemberName] string callSite = "")
        {
            int status = (ex as WebServiceException)?.StatusCode ?? (int?)((ex as WebException)?.Response as HttpWebResponse)?.StatusCode ?? 0;
            if (status == (int)HttpStatusCode.Unauthorized || status == (int)HttpStatusCode.Forbidden)
            {
                var message = (ex as WebServiceException)?.ErrorMessage ?? ((ex as WebException)?.Response as HttpWebResponse)?.StatusDescription;
                if (message == InvalidCredentialLdapCode)
                {
                    ValidateCredentialsRequested?.Invoke(this, EventArgs.Empty);
                    return new Result(ResultValue.AuthenticationFailed, callSite);
                }

                return new Result(ResultValue.AuthenticationPermissionDenied, callSite);
            }

            return new Result(ResultValue.WebServiceCallFailed, callSite);
        }

        #endregion Private Methods
    }
}
