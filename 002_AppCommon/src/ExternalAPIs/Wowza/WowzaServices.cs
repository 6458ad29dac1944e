using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppAndDevice;
using Newtonsoft.Json;
using QUALETRO.Types;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;

namespace AppCommon.ExternalAPIs.Wowza
{
    /// <summary>
    /// Calls the live stream REST API of a Wowza streaming cloud server. The address of the live
    /// streams endpoint comes from the user's streaming settings (it is never fixed here); the
    /// API key and access key are sent as the "wsc-api-key" and "wsc-access-key" headers. When a
    /// proxy address is given, requests go through it, authenticated with the proxy credentials
    /// when a user name is given.
    /// </summary>
    public sealed class WowzaServices : IDisposable
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>How long one request may take.</summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private readonly string liveStreamsUrl;
        private readonly IWebProxy proxy;
        private string apiKey;
        private string accessKey;
        private bool disposed;

        /// <summary>
        /// Prepares calls to the live streams endpoint <paramref name="hostServerUrl"/>.
        /// </summary>
        /// <param name="useProxy">Whether requests go through the proxy <paramref name="proxyAddress"/>.</param>
        /// <param name="proxyAddress">Proxy address, such as "http://proxy:8080"; ignored unless <paramref name="useProxy"/>.</param>
        /// <param name="proxyUserName">Proxy user; empty for a proxy without authentication.</param>
        /// <param name="proxyPassword">Proxy password.</param>
        /// <param name="hostServerUrl">URL of the live streams endpoint, from the streaming settings.</param>
        /// <exception cref="ArgumentException">If <paramref name="hostServerUrl"/> is not an absolute http(s) URL.</exception>
        public WowzaServices(bool useProxy, string proxyAddress, string proxyUserName, string proxyPassword, string hostServerUrl)
        {
            if (!Uri.TryCreate(hostServerUrl?.Trim(), UriKind.Absolute, out var endpoint) ||
                (endpoint.Scheme != Uri.UriSchemeHttp && endpoint.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("The Wowza server address must be an absolute http or https URL.", nameof(hostServerUrl));
            }

            liveStreamsUrl = endpoint.AbsoluteUri.TrimEnd('/');

            if (useProxy && !string.IsNullOrWhiteSpace(proxyAddress))
            {
                var webProxy = new WebProxy(proxyAddress.Trim());
                if (!string.IsNullOrWhiteSpace(proxyUserName))
                {
                    webProxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword ?? string.Empty);
                }

                proxy = webProxy;
            }
        }

        /// <summary>
        /// Sets the keys sent with every request.
        /// </summary>
        public void SetKeys(string apiKey, string accessKey)
        {
            this.apiKey = apiKey ?? string.Empty;
            this.accessKey = accessKey ?? string.Empty;
        }

        /// <summary>
        /// Creates a live stream (POST to the live streams endpoint).
        /// </summary>
        /// <returns>
        /// The created stream, with <see cref="WowzaCreateLiveStreamResponse.result"/> OK; on a
        /// failure an empty stream with the failure in <see cref="WowzaCreateLiveStreamResponse.result"/>.
        /// </returns>
        public async Task<WowzaCreateLiveStreamResponse> CreateLiveStreamAsync(WowzaCreateLiveStreamRequest request, CancellationTokenSource cancellationTokenSource)
        {
            var body = JsonConvert.SerializeObject(request);
            var answer = await SendAsync("POST", liveStreamsUrl, body, cancellationTokenSource?.Token ?? CancellationToken.None).ConfigureAwait(false);
            if (!answer.Item1.IsSuccess)
            {
                return new WowzaCreateLiveStreamResponse { result = answer.Item1 };
            }

            try
            {
                var response = JsonConvert.DeserializeObject<WowzaCreateLiveStreamResponse>(answer.Item2) ?? new WowzaCreateLiveStreamResponse();
                if (response.live_stream == null)
                {
                    response.live_stream = new WowzaCreateLiveDataResponse();
                }

                if (response.live_stream.source_connection_information == null)
                {
                    response.live_stream.source_connection_information = new Source_connection_information();
                }

                response.result = new Result(ResultValue.Success, nameof(CreateLiveStreamAsync));
                return response;
            }
            catch (JsonException ex)
            {
                Log.Warn(ex, "The Wowza server answered the creation of a live stream with unreadable data.");
                return new WowzaCreateLiveStreamResponse { result = new Result(ResultValue.Exception, nameof(CreateLiveStreamAsync), ex.Message) };
            }
        }

        /// <summary>
        /// Deletes the live stream <paramref name="liveStreamId"/> (DELETE on the live streams
        /// endpoint followed by the id).
        /// </summary>
        public async Task<Result> DeleteLiveStreamAsync(string liveStreamId, CancellationTokenSource cancellationTokenSource)
        {
            if (string.IsNullOrWhiteSpace(liveStreamId))
            {
                return new Result(ResultValue.Success, nameof(DeleteLiveStreamAsync));
            }

            var url = liveStreamsUrl + "/" + Uri.EscapeDataString(liveStreamId.Trim());
            var answer = await SendAsync("DELETE", url, null, cancellationTokenSource?.Token ?? CancellationToken.None).ConfigureAwait(false);
            return answer.Item1;
        }

        public void Dispose()
        {
            disposed = true;
        }

        /// <summary>
        /// Sends one request and reads the answer's text.
        /// </summary>
        /// <returns>The outcome and, when it succeeded, the answer's body.</returns>
        private async Task<Tuple<Result, string>> SendAsync(string method, string url, string jsonBody, CancellationToken cancelToken)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(WowzaServices));
            }

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/json";
            request.Timeout = (int)RequestTimeout.TotalMilliseconds;
            request.Headers["wsc-api-key"] = apiKey ?? string.Empty;
            request.Headers["wsc-access-key"] = accessKey ?? string.Empty;
            if (proxy != null)
            {
                request.Proxy = proxy;
            }

            using (cancelToken.Register(() => request.Abort()))
            {
                try
                {
                    if (jsonBody != null)
                    {
                        var bytes = Encoding.UTF8.GetBytes(jsonBody);
                        request.ContentType = "application/json";
                        request.ContentLength = bytes.Length;
                        using (var stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                        {
                            await stream.WriteAsync(bytes, 0, bytes.Length, cancelToken).ConfigureAwait(false);
                        }
                    }

                    using (var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
                    using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null, Encoding.UTF8))
                    {
                        var text = await reader.ReadToEndAsync().ConfigureAwait(false);
                        return Tuple.Create(new Result(ResultValue.Success, method + " " + url), text);
                    }
                }
                catch (WebException ex) when (cancelToken.IsCancellationRequested)
                {
                    return Tuple.Create(new Result(ResultValue.Exception, method + " " + url, "Cancelled: " + ex.Message), (string)null);
                }
                catch (WebException ex)
                {
                    var detail = ex.Message;
                    if (ex.Response is HttpWebResponse errorResponse)
                    {
                        using (errorResponse)
                        using (var reader = new StreamReader(errorResponse.GetResponseStream() ?? Stream.Null, Encoding.UTF8))
                        {
                            detail = $"{(int)errorResponse.StatusCode} {errorResponse.StatusDescription}: {reader.ReadToEnd()}";
                        }
                    }

                    Log.Warn($"Wowza request {method} {url} failed: {detail}");
                    var value = ex.Status == WebExceptionStatus.ProxyNameResolutionFailure ? ResultValue.ERR_PROXY : ResultValue.Exception;
                    return Tuple.Create(new Result(value, method + " " + url, detail), (string)null);
                }
            }
        }
    }
}
