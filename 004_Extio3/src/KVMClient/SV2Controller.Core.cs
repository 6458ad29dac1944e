using System;
using System.Threading;
using System.Threading.Tasks;
using KVMClient.Internal;
using ServiceStack;

namespace KVMClient
{
    /// <summary>
    /// Core of the SV2Controller: the credentials requests are made with, the units monitor that
    /// is told about the contexts Units return, and the sending of request DTOs to a Unit.
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region Constants

        /// <summary>Message of a WebResponseEmpty result; {0} is the Unit's UUID, {1} its host.</summary>
        private const string RequestMessageWebResponseEmptyFormat = "Unit {0} at {1} returned an empty response.";

        /// <summary>Message of an AuthenticationFailed result; {0} is the Unit's UUID, {1} its host.</summary>
        private const string RequestMessageAuthenticationFailedFormat = "Unit {0} at {1} refused the credentials.";

        /// <summary>Message of an AuthenticationPermissionDenied result; {0} is the Unit's UUID, {1} its host.</summary>
        private const string RequestMessageAuthenticationPermissionDeniedFormat = "Unit {0} at {1} denied the user permission for the request.";

        /// <summary>Message of a WebServiceCallFailed result; {0} is the Unit's UUID, {1} its host.</summary>
        private const string RequestMessageWebServiceCallFailedFormat = "The request to unit {0} at {1} failed.";

        /// <summary>
        /// Error message (WebServiceException.ErrorMessage) or HTTP status description with which
        /// a Unit rejects a 401/403 request because the user name or password is wrong: the LDAP
        /// result code for invalid credentials. Any other 401/403 means the user lacks permission.
        /// </summary>
        private const string InvalidCredentialLdapCode = "49";

        #endregion Constants

        #region Private Fields

        /// <summary>
        /// Told about every context a Unit returns, so that the Unit's snapshot stays current.
        /// </summary>
        private readonly UnitsMonitor unitsMonitor;

        private Credentials credentials;

        #endregion Private Fields

        #region Internal Constructors

        /// <summary>
        /// Creates a controller reporting Unit changes to <paramref name="unitsMonitor"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException">If <paramref name="unitsMonitor"/> is null.</exception>
        internal SV2Controller(UnitsMonitor unitsMonitor)
        {
            this.unitsMonitor = unitsMonitor ?? throw new ArgumentNullException(nameof(unitsMonitor));
        }

        #endregion Internal Constructors

        #region Events

        /// <summary>
        /// Raised when a Unit has rejected the credentials as wrong, so that the application can
        /// ask the user to log in again.
        /// </summary>
        public event EventHandler ValidateCredentialsRequested;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets the credentials requests are made with; null for none. Requests read it
        /// once when they start.
        /// </summary>
        internal Credentials Credentials
        {
            get => Volatile.Read(ref credentials);
            set => Volatile.Write(ref credentials, value);
        }

        #endregion Properties

        #region Private Methods

        /// <summary>
        /// Sends <paramref name="request"/> to the Unit at <paramref name="uri"/> (its primary URI)
        /// with the HTTP method <paramref name="method"/>, authenticated with
        /// <paramref name="credentials"/> (null sends no credentials). Clients are cached per
        /// endpoint and user name. Web failures are thrown as WebServiceException or WebException;
        /// null is returned when the Unit answered without a body or the wait was cancelled while
        /// the request was in flight. <paramref name="timeout"/> (null for the default) limits the
        /// request.
        /// </summary>
        private Task<TResponse> SendRequestAsync<TResponse>(IReturn<TResponse> request, string method, UnitUri uri, Credentials credentials, CancellationToken cancelToken, TimeSpan? timeout = null)
        {
            if (uri?.Primary == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // The user name is set first: the password setter looks the cached client up by it.
            var client = new RestWebServiceClientServiceJson(uri.Primary, null)
            {
                UserName = credentials?.UserName,
                Password = credentials?.Password
            };

            return client.SendRequestAsync(method, request, cancelToken, timeout);
        }

        #endregion Private Methods
    }
}
