using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient.Internal
{
    /// <summary>
    /// Base of the clients that send web-service request DTOs to one Unit endpoint: holds the
    /// endpoint, credentials and proxy, and supplies exception handling, DNS resolution of the
    /// endpoint and the server certificate check. Derived classes do the sending.
    /// </summary>
    internal abstract class RestWebServiceClientBase
    {
        private static readonly ILogger2 Log = LoggerManager.GetLogger2();

        private string password;
        private IWebProxy proxy;

        /// <summary>
        /// Initializes a new instance for the endpoint <paramref name="uri"/>.
        /// </summary>
        /// <param name="uri">The base URI of the Unit's web service, e.g. "https://10.0.0.5/".</param>
        /// <param name="proxy">The proxy to send through, or null for the default.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="uri"/> is null.</exception>
        protected RestWebServiceClientBase(Uri uri, IWebProxy proxy)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            UriString = uri.ToString();
            this.proxy = proxy ?? DefaultProxy;
        }

        #region Certificate options

        /// <summary>
        /// Gets or sets a value indicating whether server certificates that do not chain to a
        /// trusted root (e.g. the Units' self-signed certificates) are refused. Applies to every
        /// client; read on every certificate check.
        /// </summary>
        internal static bool RefuseSelfSignedCertificates { get; set; }

        /// <summary>
        /// Gets or sets a text identifying self-signed certificates that are still accepted when
        /// <see cref="RefuseSelfSignedCertificates"/> is set: a certificate is accepted if its SHA-1
        /// thumbprint equals it (case and spaces ignored) or its issuer contains it. Empty means
        /// none.
        /// </summary>
        internal static string AlternateCertificateValidationString { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the proxy of the clients created without one; null for the system proxy
        /// (an empty WebProxy sends directly).
        /// </summary>
        internal static IWebProxy DefaultProxy { get; set; }

        #endregion Certificate options

        /// <summary>
        /// Gets the endpoint as given (not resolved), e.g. "https://unit.local/".
        /// </summary>
        public string UriString { get; }

        /// <summary>
        /// Gets or sets the user name with which to perform service client calls; null for none.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password with which to perform service client calls.
        /// </summary>
        public virtual string Password
        {
            get => password;
            set => password = value;
        }

        /// <summary>
        /// Gets or sets the proxy that service client calls are sent through; null for the default.
        /// </summary>
        public virtual IWebProxy Proxy
        {
            get => proxy;
            set => proxy = value;
        }

        /// <summary>
        /// Gets the logger of the derived client.
        /// </summary>
        protected abstract ILogger2 Logger { get; }

        /// <summary>
        /// Sends <paramref name="requestDto"/> with the HTTP method <paramref name="method"/> and
        /// returns the Unit's response. Web failures (WebServiceException, WebException) and
        /// cancellation are thrown; the result is default (null) when the call was abandoned
        /// because of cancellation while in flight or the client was disposed meanwhile.
        /// </summary>
        /// <param name="method">GET, PUT, POST, DELETE or PATCH (case ignored).</param>
        /// <param name="requestDto">The request DTO; its route gives the path.</param>
        /// <param name="cancellationToken">Stops waiting for the response.</param>
        /// <param name="timeout">The request timeout, or null for the default.</param>
        public Task<TResponse> SendRequestAsync<TResponse>(string method, ServiceStack.IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout = null)
        {
            if (string.IsNullOrWhiteSpace(method))
            {
                throw new ArgumentNullException(nameof(method));
            }

            if (requestDto == null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            return SendAsync(method.Trim().ToUpperInvariant(), requestDto, cancellationToken, timeout);
        }

        /// <summary>
        /// Downloads the file at <paramref name="relativePath"/> under the endpoint into
        /// <paramref name="destination"/>, authenticated (Basic) with the client's credentials and
        /// checked with the client's certificate rules. Each read waits at most
        /// <paramref name="chunkTimeout"/> (null for the default). HTTP failures are thrown as
        /// WebException.
        /// </summary>
        /// <param name="relativePath">The path of the file, relative to the endpoint.</param>
        /// <param name="destination">Where the file's bytes are written.</param>
        /// <param name="bytesRead">Told the number of bytes read after each chunk; may be null.</param>
        /// <param name="cancellationToken">Stops the download (OperationCanceledException).</param>
        /// <param name="chunkTimeout">How long each read may take.</param>
        public async Task DownloadFileAsync(string relativePath, System.IO.Stream destination, Action<long> bytesRead, CancellationToken cancellationToken, TimeSpan? chunkTimeout = null)
        {
            var address = new Uri(new Uri(await ResolveAddressFromDnsAsync(UriString).ConfigureAwait(false)), (relativePath ?? string.Empty).TrimStart('/'));
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = "GET";
            if (Proxy != null)
            {
                request.Proxy = Proxy;
            }

            if (!string.IsNullOrEmpty(UserName))
            {
                var token = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UserName + ":" + (Password ?? string.Empty)));
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + token;
            }

            request.ServerCertificateValidationCallback = ValidateRemoteCertificate;
            if (chunkTimeout.HasValue && chunkTimeout.Value > TimeSpan.Zero)
            {
                request.Timeout = (int)Math.Min(int.MaxValue, chunkTimeout.Value.TotalMilliseconds);
                request.ReadWriteTimeout = request.Timeout;
            }

            using (cancellationToken.Register(() => request.Abort()))
            using (var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
            using (var source = response.GetResponseStream())
            {
                var buffer = new byte[81920];
                long total = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    await destination.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                    total += read;
                    bytesRead?.Invoke(total);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Sends the request and waits for the response.
        /// </summary>
        protected abstract TResponse Send<TResponse>(string method, ServiceStack.IReturn<TResponse> requestDto, TimeSpan? timeout);

        /// <summary>
        /// Sends the request; the returned task completes with the response.
        /// </summary>
        protected abstract Task<TResponse> SendAsync<TResponse>(string method, ServiceStack.IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout);

        /// <summary>
        /// Logs an exception thrown while sending and decides whether it reaches the caller.
        /// </summary>
        /// <param name="method">The HTTP method of the failed call.</param>
        /// <param name="ex">The exception.</param>
        /// <returns>
        /// True to rethrow: web failures (so the controller turns them into a Result),
        /// cancellation and unexpected exceptions. False to return default instead: the client
        /// was disposed during the call.
        /// </returns>
        protected virtual bool HandleWebServiceException(string method, Exception ex)
        {
            var exception = Unwrap(ex);

            switch (exception)
            {
                case ServiceStack.WebServiceException webServiceException:
                    Logger.Debug($"{method} {UriString} failed with status {webServiceException.StatusCode}: {webServiceException.ErrorMessage}");
                    return true;

                case WebException webException:
                    Logger.Debug($"{method} {UriString} failed: {webException.Status}", webException);
                    return true;

                case OperationCanceledException _:
                    Logger.Debug($"{method} {UriString} cancelled");
                    return true;

                case ObjectDisposedException _:
                    Logger.Debug($"{method} {UriString} ended because the client was disposed");
                    return false;

                default:
                    Logger.Error($"{method} {UriString} failed unexpectedly", exception);
                    return true;
            }
        }

        /// <summary>
        /// Observes a call that the caller stopped waiting for, so that its failure is logged and
        /// not left unobserved.
        /// </summary>
        protected async Task AwaitAndCatchException(string method, Task task)
        {
            if (task == null)
            {
                return;
            }

            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Debug($"Abandoned {method} {UriString} ended with {Unwrap(ex).GetType().Name}", ex);
            }
        }

        /// <summary>
        /// Accepts the server certificate of a Unit. A certificate without errors is accepted.
        /// A name mismatch alone is accepted, since requests go to the resolved address rather
        /// than the name in the certificate. Otherwise (untrusted chain, e.g. self-signed) the
        /// certificate is accepted unless <see cref="RefuseSelfSignedCertificates"/> is set, in
        /// which case only a certificate matching <see cref="AlternateCertificateValidationString"/>
        /// is.
        /// </summary>
        protected bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if ((sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None)
            {
                return true;
            }

            if (!RefuseSelfSignedCertificates)
            {
                return true;
            }

            if (certificate != null && (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == 0)
            {
                var alternate = AlternateCertificateValidationString;
                if (!string.IsNullOrWhiteSpace(alternate))
                {
                    var thumbprint = certificate.GetCertHashString() ?? string.Empty;
                    var alternateNoSpaces = new string(alternate.Where(c => !char.IsWhiteSpace(c)).ToArray());
                    if (string.Equals(thumbprint, alternateNoSpaces, StringComparison.OrdinalIgnoreCase) ||
                        (certificate.Issuer ?? string.Empty).IndexOf(alternate.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }

            Logger.Warn($"Refused the server certificate of {UriString}: {sslPolicyErrors}");
            return false;
        }

        /// <summary>
        /// Gets <paramref name="uri"/> with its host replaced by the host's address (IPv4
        /// preferred). A URI whose host is already an address is returned unchanged; so is one
        /// whose host cannot be resolved, so that the request itself reports the failure.
        /// </summary>
        /// <param name="uri">An absolute URI, e.g. "https://unit.local/".</param>
        /// <returns>The URI text, e.g. "https://10.0.0.5/".</returns>
        public static string ResolveAddressFromDns(string uri)
        {
            if (!TryGetHostToResolve(uri, out Uri parsed))
            {
                return uri;
            }

            try
            {
                return WithAddress(parsed, Dns.GetHostAddresses(parsed.DnsSafeHost)) ?? uri;
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                Log.Warn($"Could not resolve {parsed.DnsSafeHost}: {ex.Message}");
                return uri;
            }
        }

        /// <summary>
        /// Asynchronous form of <see cref="ResolveAddressFromDns(string)"/>.
        /// </summary>
        public static async Task<string> ResolveAddressFromDnsAsync(string uri)
        {
            if (!TryGetHostToResolve(uri, out Uri parsed))
            {
                return uri;
            }

            try
            {
                var addresses = await Dns.GetHostAddressesAsync(parsed.DnsSafeHost).ConfigureAwait(false);
                return WithAddress(parsed, addresses) ?? uri;
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                Log.Warn($"Could not resolve {parsed.DnsSafeHost}: {ex.Message}");
                return uri;
            }
        }

        private static bool TryGetHostToResolve(string uri, out Uri parsed)
        {
            parsed = null;
            return !string.IsNullOrWhiteSpace(uri) &&
                Uri.TryCreate(uri, UriKind.Absolute, out parsed) &&
                parsed.HostNameType != UriHostNameType.IPv4 &&
                parsed.HostNameType != UriHostNameType.IPv6 &&
                !string.IsNullOrEmpty(parsed.DnsSafeHost);
        }

        private static string WithAddress(Uri uri, IPAddress[] addresses)
        {
            var address = addresses?.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ??
                addresses?.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6);
            if (address == null)
            {
                return null;
            }

            return new UriBuilder(uri) { Host = address.ToString() }.Uri.ToString();
        }

        private static Exception Unwrap(Exception ex)
        {
            while (ex is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
            {
                ex = aggregate.InnerException;
            }

            return ex;
        }
    }
}
