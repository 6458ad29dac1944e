// Stands in for the real units' unicast SSDP answer: a unit listens on UDP port 11900 of its own
// address and answers an M-SEARCH for its URN (or ssdp:all, upnp:rootdevice, uuid:<its uuid>)
// with ST, USN (uuid:<uuid>::<urn>) and LOCATION (its web service's description document).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    internal sealed class SsdpResponder : IDisposable
    {
        private readonly StandInUnit unit;
        private readonly UdpClient socket;
        private readonly Thread thread;
        private volatile bool stopping;

        public SsdpResponder(StandInUnit unit, int port)
        {
            this.unit = unit;
            socket = new UdpClient(new IPEndPoint(unit.Address, port));
            thread = new Thread(Run) { IsBackground = true, Name = "Stand-in SSDP " + unit.Address };
            thread.Start();
        }

        /// <summary>How many searches the unit answered.</summary>
        public int Answered { get; private set; }

        public void Dispose()
        {
            stopping = true;
            socket.Close();
            thread.Join(TimeSpan.FromSeconds(2));
        }

        private void Run()
        {
            while (!stopping)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var datagram = socket.Receive(ref from);
                    var answer = Answer(datagram);
                    if (answer != null)
                    {
                        // The answer goes out at once, with no random wait of up to the search's
                        // MX seconds, which UPnP asks of a device.
                        socket.Send(answer, answer.Length, from);
                        Answered++;
                    }
                }
                catch (SocketException) when (!stopping)
                {
                    // e.g. a port unreachable report of an earlier answer; keep listening.
                }
                catch (Exception) when (stopping)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        /// <summary>The answer to a datagram, or null when it is not an M-SEARCH for this unit.</summary>
        internal byte[] Answer(byte[] datagram)
        {
            var lines = Encoding.UTF8.GetString(datagram).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (lines.Length == 0 || !lines[0].StartsWith("M-SEARCH ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in lines)
            {
                var colon = line.IndexOf(':');
                if (colon > 0 && !headers.ContainsKey(line.Substring(0, colon).Trim()))
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            if (!headers.TryGetValue("MAN", out var man) || man.Trim('"') != "ssdp:discover" || !headers.TryGetValue("ST", out var st))
            {
                return null;
            }

            string answeredAs;
            // An ssdp:all search gets a single answer with the URN as ST, whereas a UPnP device
            // sends one answer for upnp:rootdevice, one for its uuid and one for its type.
            if (string.Equals(st, unit.Urn, StringComparison.OrdinalIgnoreCase) || st == "ssdp:all")
            {
                answeredAs = unit.Urn;
            }
            else if (st == "upnp:rootdevice" || string.Equals(st, "uuid:" + unit.Uuid, StringComparison.OrdinalIgnoreCase))
            {
                answeredAs = st;
            }
            else
            {
                return null;
            }

            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 200 OK\r\n");
            sb.Append("CACHE-CONTROL: max-age=1800\r\n");
            sb.Append("DATE: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("EXT:\r\n");
            sb.Append("LOCATION: ").Append(new Uri(unit.BaseUri, UnitService.DescriptionPath)).Append("\r\n");
            sb.Append("SERVER: DeviceStandIn/1.0 UPnP/1.1\r\n");
            sb.Append("ST: ").Append(answeredAs).Append("\r\n");
            sb.Append("USN: uuid:").Append(unit.Uuid).Append("::").Append(unit.Urn).Append("\r\n");
            sb.Append("\r\n");
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    }
}
