// Stands in for the real units' web server: one System.Net.HttpListener per unit on
// http://127.0.0.x:port/, Basic authentication against the unit's own users, the DTO routes
// (dispatched to UnitService), the public files (/files/...) and a UPnP description document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>An error answer: HTTP status, status description and the ResponseStatus of the body.</summary>
    public sealed class ServiceError : Exception
    {
        public ServiceError(int statusCode, string statusDescription, string errorCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
            StatusDescription = statusDescription;
            ErrorCode = errorCode;
        }

        public int StatusCode { get; }
        public string StatusDescription { get; }
        public string ErrorCode { get; }

        /// <summary>Wrong user name or password: 401 whose description and message are the LDAP code 49, as the client checks.</summary>
        public static ServiceError InvalidCredentials() => new ServiceError(401, "49", "49", "49");

        /// <summary>No credentials sent where they are needed.</summary>
        public static ServiceError Unauthorized() => new ServiceError(401, "Unauthorized", "Unauthorized", "Authentication is required.");

        /// <summary>A known user without the right to do this.</summary>
        public static ServiceError Forbidden(string message) => new ServiceError(403, "Forbidden", "Forbidden", message);
    }

    /// <summary>Serves one unit's web service until disposed.</summary>
    internal sealed class WebServiceHost : ListenerHost
    {
        private readonly StandInUnit unit;
        private readonly UnitService service;

        public WebServiceHost(StandInUnit unit, UnitService service)
        {
            this.unit = unit;
            this.service = service;
            Start(unit.BaseUri.ToString(), "Stand-in web service " + unit.Address);
        }

        protected override void Handle(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                var verb = request.HttpMethod.ToUpperInvariant();
                var path = request.Url.AbsolutePath;
                string body;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                try
                {
                    var user = Authenticate(request.Headers["Authorization"]);

                    if (verb == "GET" && path.StartsWith("/files/", StringComparison.OrdinalIgnoreCase))
                    {
                        ServeFile(context, path.Substring("/files/".Length), user);
                        return;
                    }
                    if (verb == "GET" && string.Equals(path, UnitService.DescriptionPath, StringComparison.OrdinalIgnoreCase))
                    {
                        Write(context.Response, 200, "OK", "text/xml", Encoding.UTF8.GetBytes(service.DescriptionXml(unit)));
                        return;
                    }

                    var response = service.Dispatch(unit, verb, path, ParseQuery(request.Url.Query), body, user);
                    Write(context.Response, 200, "OK", "application/json", Encoding.UTF8.GetBytes(response));
                }
                catch (ServiceError error)
                {
                    if (error.StatusCode == 401)
                    {
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"" + unit.Uuid + "\"");
                    }
                    var status = new ServiceStack.ResponseStatus { ErrorCode = error.ErrorCode, Message = error.Message };
                    var json = Json.Serialize(new ErrorBody { ResponseStatus = status });
                    Write(context.Response, error.StatusCode, error.StatusDescription, "application/json", Encoding.UTF8.GetBytes(json));
                }
            }
            catch (Exception ex) when (!(ex is HttpListenerException) && !(ex is ObjectDisposedException))
            {
                try
                {
                    var json = Json.Serialize(new ErrorBody { ResponseStatus = new ServiceStack.ResponseStatus { ErrorCode = ex.GetType().Name, Message = ex.Message } });
                    Write(context.Response, 500, "Internal Server Error", "application/json", Encoding.UTF8.GetBytes(json));
                }
                catch (Exception)
                {
                }
                Console.Error.WriteLine($"[{unit.Address}] {context.Request.HttpMethod} {context.Request.Url}: {ex}");
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        /// <summary>
        /// The user of a Basic Authorization header; null without one; a wrong name or password
        /// is refused with 401 "49".
        /// </summary>
        private StandInUser Authenticate(string authorization)
        {
            if (string.IsNullOrWhiteSpace(authorization))
            {
                return null;
            }

            const string Scheme = "Basic ";
            if (!authorization.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
            {
                throw ServiceError.InvalidCredentials();
            }

            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(Scheme.Length).Trim()));
            }
            catch (FormatException)
            {
                throw ServiceError.InvalidCredentials();
            }

            var colon = pair.IndexOf(':');
            var name = colon < 0 ? pair : pair.Substring(0, colon);
            var password = colon < 0 ? string.Empty : pair.Substring(colon + 1);
            lock (unit.Sync)
            {
                return unit.Authenticate(name, password) ?? throw ServiceError.InvalidCredentials();
            }
        }

        /// <summary>A file under the unit's public files (e.g. a log package), for a logged-in user; a "Range: bytes=a-b" header is honoured.</summary>
        private void ServeFile(HttpListenerContext context, string relativePath, StandInUser user)
        {
            if (user == null)
            {
                throw ServiceError.Unauthorized();
            }

            byte[] content;
            lock (unit.Sync)
            {
                var full = unit.ResolvePublicPath(Uri.UnescapeDataString(relativePath));
                if (full == null || !File.Exists(full))
                {
                    throw new ServiceError(404, "Not Found", "NotFound", "No file " + relativePath);
                }
                content = File.ReadAllBytes(full);
            }

            var range = context.Request.Headers["Range"];
            if (!string.IsNullOrEmpty(range) && range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
            {
                var bounds = range.Substring(6).Split('-');
                if (bounds.Length == 2 && long.TryParse(bounds[0], out var from) && from < content.Length)
                {
                    var to = long.TryParse(bounds[1], out var last) ? Math.Min(last, content.Length - 1) : content.Length - 1;
                    var part = new byte[to - from + 1];
                    Array.Copy(content, from, part, 0, part.Length);
                    context.Response.AddHeader("Content-Range", string.Format(CultureInfo.InvariantCulture, "bytes {0}-{1}/{2}", from, to, content.Length));
                    Write(context.Response, 206, "Partial Content", "application/octet-stream", part);
                    return;
                }
            }

            Write(context.Response, 200, "OK", "application/octet-stream", content);
        }

        private static void Write(HttpListenerResponse response, int status, string description, string contentType, byte[] content)
        {
            response.StatusCode = status;
            response.StatusDescription = description;
            response.ContentType = contentType;
            // Mono's chunked encoding is not read well by the client: always a Content-Length.
            response.SendChunked = false;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
            response.OutputStream.Close();
            response.Close();
        }

        private static List<KeyValuePair<string, string>> ParseQuery(string query)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (var part in (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = part.IndexOf('=');
                var name = equals < 0 ? part : part.Substring(0, equals);
                var value = equals < 0 ? string.Empty : part.Substring(equals + 1);
                pairs.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(name), Uri.UnescapeDataString(value)));
            }
            return pairs;
        }

        /// <summary>The body of an error answer.</summary>
        [System.Runtime.Serialization.DataContract]
        internal sealed class ErrorBody
        {
            [System.Runtime.Serialization.DataMember]
            public ServiceStack.ResponseStatus ResponseStatus { get; set; }
        }
    }
}
