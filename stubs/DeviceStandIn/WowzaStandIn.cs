// Stands in for the Wowza streaming cloud server that the encoder settings' Wowza streamer calls
// (AppCommon.ExternalAPIs.Wowza.WowzaServices): on http://127.0.0.1:port/ it creates a live stream
// (POST on the live streams path, a {"live_stream": {...}} body) and deletes one (DELETE on the
// path followed by the id), both with the "wsc-api-key" and "wsc-access-key" headers; the live
// streams are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using ServiceStack.Text;

namespace DeviceStandIn
{
    /// <summary>A live stream the stand-in Wowza server holds.</summary>
    public sealed class WowzaLiveStream
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string BroadcastLocation { get; set; }
        public string PrimaryServer { get; set; }
        public string StreamName { get; set; }
    }

    /// <summary>The stand-in Wowza server, until disposed. <c>using (var wowza = WowzaStandIn.Start(18091)) { ... wowza.LiveStreamsUrl ... }</c></summary>
    public sealed class WowzaStandIn : ListenerHost
    {
        public const string LiveStreamsPath = "/api/v1.5/live_streams";

        private readonly Dictionary<string, WowzaLiveStream> liveStreams = new Dictionary<string, WowzaLiveStream>();

        private WowzaStandIn(int port)
        {
            LiveStreamsUrl = $"http://127.0.0.1:{port}{LiveStreamsPath}";
            Start($"http://127.0.0.1:{port}/", "Stand-in Wowza server");
        }

        /// <summary>The URL of the live streams endpoint, the client's Wowza server setting.</summary>
        public string LiveStreamsUrl { get; }

        public IReadOnlyList<WowzaLiveStream> LiveStreams
        {
            get
            {
                lock (liveStreams)
                {
                    return liveStreams.Values.ToList();
                }
            }
        }

        public static WowzaStandIn Start(int port) => new WowzaStandIn(port);

        protected override void Handle(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var path = request.Url.AbsolutePath.TrimEnd('/');
                // Any non-empty values of the two key headers are accepted here, whereas Wowza
                // Streaming Cloud checks the keys against an account and refuses unknown ones with
                // 401.
                if (string.IsNullOrEmpty(request.Headers["wsc-api-key"]) || string.IsNullOrEmpty(request.Headers["wsc-access-key"]))
                {
                    Write(context.Response, 401, "Unauthorized", new ErrorBody { Message = "The wsc-api-key and wsc-access-key headers are required." });
                }
                else if (request.HttpMethod == "POST" && path == LiveStreamsPath)
                {
                    Write(context.Response, 201, "Created", Create(body));
                }
                else if (request.HttpMethod == "DELETE" && path.StartsWith(LiveStreamsPath + "/", StringComparison.Ordinal))
                {
                    var id = Uri.UnescapeDataString(path.Substring(LiveStreamsPath.Length + 1));
                    bool removed;
                    lock (liveStreams)
                    {
                        removed = liveStreams.Remove(id);
                    }
                    if (removed)
                    {
                        Write(context.Response, 204, "No Content", null);
                    }
                    else
                    {
                        Write(context.Response, 404, "Not Found", new ErrorBody { Message = $"No live stream {id}." });
                    }
                }
                else
                {
                    // Only creating and deleting a live stream are served, so listing, fetching,
                    // starting or stopping a live stream gets 404 here, whereas the real API
                    // offers those routes.
                    Write(context.Response, 404, "Not Found", new ErrorBody { Message = $"No route {request.HttpMethod} {path}." });
                }
            }
            catch (Exception ex) when (!(ex is HttpListenerException) && !(ex is ObjectDisposedException))
            {
                try
                {
                    Write(context.Response, 400, "Bad Request", new ErrorBody { Message = ex.Message });
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private LiveStreamBody Create(string body)
        {
            // The fields are not validated here: a body without a name, encoder or aspect ratio
            // still creates a live stream, whereas the real API refuses a create that lacks its
            // required fields.
            var data = JsonSerializer.DeserializeFromString<LiveStreamBody>(body)?.LiveStream ?? throw new InvalidDataException("No live_stream in the request.");
            var id = Guid.NewGuid().ToString("N").Substring(0, 8);
            var stream = new WowzaLiveStream
            {
                Id = id,
                Name = data.Name,
                BroadcastLocation = data.BroadcastLocation,
                PrimaryServer = "rtmp://127.0.0.1:1935/app-" + id,
                StreamName = "stream-" + id,
            };
            lock (liveStreams)
            {
                liveStreams[id] = stream;
            }

            data.Id = id;
            data.SourceConnectionInformation = new ConnectionInformation
            {
                PrimaryServer = stream.PrimaryServer,
                HostPort = 1935,
                StreamName = stream.StreamName,
                DisableAuthentication = data.DisableAuthentication,
                UserName = data.UserName,
                Password = data.Password,
            };
            return new LiveStreamBody { LiveStream = data };
        }

        private static void Write(HttpListenerResponse response, int status, string description, object body)
        {
            var content = body == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(body, body.GetType()));
            response.StatusCode = status;
            response.StatusDescription = description;
            response.ContentType = "application/json";
            response.SendChunked = false;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
            response.OutputStream.Close();
            response.Close();
        }

        [DataContract]
        private sealed class LiveStreamBody
        {
            [DataMember(Name = "live_stream")]
            public LiveStreamData LiveStream { get; set; }
        }

        [DataContract]
        private sealed class LiveStreamData
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "broadcast_location")]
            public string BroadcastLocation { get; set; }

            [DataMember(Name = "aspect_ratio_width")]
            public int AspectRatioWidth { get; set; }

            [DataMember(Name = "aspect_ratio_height")]
            public int AspectRatioHeight { get; set; }

            [DataMember(Name = "recording")]
            public bool Recording { get; set; }

            [DataMember(Name = "disable_authentication")]
            public bool DisableAuthentication { get; set; }

            [DataMember(Name = "username")]
            public string UserName { get; set; }

            [DataMember(Name = "password")]
            public string Password { get; set; }

            [DataMember(Name = "source_connection_information")]
            public ConnectionInformation SourceConnectionInformation { get; set; }
        }

        [DataContract]
        private sealed class ConnectionInformation
        {
            [DataMember(Name = "primary_server")]
            public string PrimaryServer { get; set; }

            [DataMember(Name = "host_port")]
            public int HostPort { get; set; }

            [DataMember(Name = "stream_name")]
            public string StreamName { get; set; }

            [DataMember(Name = "disable_authentication")]
            public bool DisableAuthentication { get; set; }

            [DataMember(Name = "username")]
            public string UserName { get; set; }

            [DataMember(Name = "password")]
            public string Password { get; set; }
        }

        [DataContract]
        private sealed class ErrorBody
        {
            [DataMember(Name = "message")]
            public string Message { get; set; }
        }
    }
}
