/*
 * Checks the JSON REST client against a one-shot HTTP listener on the loopback address. Each test
 * starts the listener, sends one request through the client, then awaits what the listener
 * recorded. The success test compares the method, path, body and Basic credentials with what the
 * client was given, and checks the parsed result. The error test checks that a 401 answer surfaces
 * as a ServiceStack WebServiceException carrying the status and message from the body.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Extio3.WebServiceModel;
using KVMClient.Internal;
using Xunit;

namespace Tests
{
    public class RestWebServiceClientTests
    {
        /// <summary>Answers one request on 127.0.0.1 with the given status and body, and returns what it saw.</summary>
        private static (string baseUri, Task<(string method, string path, string body, string auth)> seen) ServeOnce(int status, string answer)
        {
            // A free port is found by binding a TcpListener to port 0 and reading the port the
            // system chose; it is released before HttpListener claims the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The worker answers exactly one request; the finally closes the listener whether or
            // not writing the answer succeeds, and the returned tuple is available only after the
            // response is sent.
            var seen = Task.Run(() =>
            {
                try
                {
                    var context = listener.GetContext();
                    string body;
                    // The body is read in full before any response is written, so the recorded
                    // body is everything the client sent.
                    using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
                    var result = (context.Request.HttpMethod, context.Request.RawUrl, body, context.Request.Headers["Authorization"]);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    // The length is set before writing, so the response goes out with a fixed
                    // length instead of chunked.
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                    return result;
                }
                finally
                {
                    listener.Close();
                }
            });
            // The base URI has no trailing slash; the client appends the route, which the first
            // test expects to be /api/context/settings/common/friendly_name.
            return ($"http://127.0.0.1:{port}", seen);
        }

        [Fact]
        public async Task Request_ReachesTheUnitWithRouteMethodBodyAndCredentials_AndTheAnswerIsParsed()
        {
            var (baseUri, seen) = ServeOnce(200, "{\"Result\":{\"Value\":\"Success\"}}");
            var client = new RestWebServiceClientServiceJson(new Uri(baseUri), null) { UserName = "admin", Password = "secret" };

            var response = await client.SendRequestAsync("PUT", new UpdateFriendlyName { FriendlyName = "Desk 7" }, CancellationToken.None, TimeSpan.FromSeconds(10));
            // Awaiting seen after the response means the listener has answered and closed before
            // any assertion runs.
            var request = await seen;

            Assert.Equal("PUT", request.method);
            Assert.Equal("/api/context/settings/common/friendly_name", request.path);
            Assert.Contains("\"FriendlyName\":\"Desk 7\"", request.body);
            // Basic credentials are base64 of "user:password" in UTF-8, here "admin:secret".
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret")), request.auth);
            Assert.Equal(Extio3.Types.ResultValue.Success, response.Result.Value);
        }

        [Fact]
        public async Task ErrorStatus_IsRethrownAsWebServiceException()
        {
            var (baseUri, seen) = ServeOnce(401, "{\"ResponseStatus\":{\"ErrorCode\":\"49\",\"Message\":\"49\"}}");
            var client = new RestWebServiceClientServiceJson(new Uri(baseUri), null) { UserName = "admin", Password = "wrong" };

            var error = await Assert.ThrowsAsync<ServiceStack.WebServiceException>(() =>
                client.SendRequestAsync("PUT", new UpdateFriendlyName { FriendlyName = "x" }, CancellationToken.None, TimeSpan.FromSeconds(10)));
            // The listener task is awaited so it is closed before the test ends.
            await seen;

            Assert.Equal(401, error.StatusCode);
            Assert.Equal("49", error.ErrorMessage);
        }
    }
}
