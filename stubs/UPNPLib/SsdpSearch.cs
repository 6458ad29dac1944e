// Stand-in for UPNPLib (Windows' COM UPnP API): the work behind one asynchronous search of
// UPnPDeviceFinder. It sends SSDP M-SEARCH requests to the multicast group (239.255.255.250:1900
// for IPv4, [FF02::C]:1900 for IPv6) on every network interface, reads the answers and the
// NOTIFY announcements, fetches each new device's description document (LOCATION) over HTTP,
// and reports the device to the callback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace UPNPLib
{
    /// <summary>
    /// One running search. The initial search sends M-SEARCH twice and waits MX + 1 seconds (and
    /// for the description documents being read), then reports SearchComplete. Afterwards it keeps
    /// going until cancelled: M-SEARCH again every minute, ssdp:alive / ssdp:byebye announcements
    /// (when port 1900 can be shared), and devices that are not heard from within their max-age
    /// reported as removed.
    /// </summary>
    internal sealed class SsdpSearch
    {
        private const int SsdpPort = 1900;
        private const int MaxWaitSeconds = 3;
        private const int DefaultMaxAgeSeconds = 1800;
        private static readonly IPAddress MulticastIPv4 = IPAddress.Parse("239.255.255.250");
        private static readonly IPAddress MulticastIPv6 = IPAddress.Parse("ff02::c");
        private static readonly TimeSpan SecondSearchDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan DescriptionTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);

        private readonly int searchId;
        private readonly string searchTarget;
        private readonly IUPnPDeviceFinderCallback callback;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        // Held while a callback runs; Cancel takes it, so no callback runs after Cancel returns.
        private readonly object callbackLock = new object();

        // The devices heard of, by the uuid of their USN.
        private readonly Dictionary<string, KnownDevice> devices = new Dictionary<string, KnownDevice>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Task> pendingDescriptions = new List<Task>();

        private int started;

        internal SsdpSearch(int searchId, string searchTarget, IUPnPDeviceFinderCallback callback)
        {
            this.searchId = searchId;
            this.searchTarget = searchTarget;
            this.callback = callback;
        }

        /// <summary>Starts the search on its own background thread.</summary>
        internal void Start(bool useIPv4, bool useIPv6)
        {
            if (Interlocked.Exchange(ref started, 1) != 0)
            {
                throw new InvalidOperationException("The search has been started already.");
            }

            var thread = new Thread(() => Run(useIPv4, useIPv6))
            {
                IsBackground = true,
                Name = "UPnP search " + searchTarget,
            };
            thread.Start();
        }

        /// <summary>Stops the search; returns once no callback of it is running.</summary>
        internal void Cancel()
        {
            cancellation.Cancel();
            lock (callbackLock)
            {
                // Waits for a callback that is running now.
            }
        }

        /// <summary>
        /// Each search opens its own UDP sockets and sends M-SEARCH from this process, whereas
        /// Windows' UPnPDeviceFinder leaves discovery to the system's SSDP Discovery service, which
        /// listens for all callers. Because of this, the NOTIFY announcements only reach this
        /// search when port 1900 can be bound with ReuseAddress. When it cannot, devices are found
        /// only through the answers to the repeated M-SEARCH.
        /// </summary>
        private void Run(bool useIPv4, bool useIPv6)
        {
            var token = cancellation.Token;
            var searchSockets = new List<SearchSocket>();
            var listenSockets = new List<Socket>();
            try
            {
                if (useIPv4)
                {
                    searchSockets.AddRange(OpenIPv4SearchSockets());
                    AddIfOpened(listenSockets, OpenIPv4Listener());
                }

                if (useIPv6)
                {
                    searchSockets.AddRange(OpenIPv6SearchSockets());
                    AddIfOpened(listenSockets, OpenIPv6Listener());
                }

                var startTime = DateTime.UtcNow;
                var initialSearchEnd = startTime.AddSeconds(MaxWaitSeconds + 1);
                var nextSearch = startTime;
                bool secondSearchSent = false;
                bool complete = false;
                var buffer = new byte[8192];

                while (!token.IsCancellationRequested)
                {
                    var now = DateTime.UtcNow;
                    if (now >= nextSearch)
                    {
                        SendSearch(searchSockets);
                        if (!secondSearchSent)
                        {
                            // A second copy, as UDP may lose the first.
                            secondSearchSent = true;
                            nextSearch = now + SecondSearchDelay;
                        }
                        else
                        {
                            nextSearch = complete ? now + RefreshInterval : DateTime.MaxValue;
                        }
                    }

                    if (!complete && now >= initialSearchEnd)
                    {
                        WaitForDescriptions(token);
                        complete = true;
                        nextSearch = DateTime.UtcNow + RefreshInterval;
                        Report(c => c.SearchComplete(searchId));
                    }

                    RemoveExpiredDevices(now);
                    ReceiveMessages(searchSockets.Select(s => s.Socket).Concat(listenSockets).ToList(), buffer);
                }
            }
            catch (Exception)
            {
                // A socket closed or a wait cut short by the cancellation; any other failure ends
                // this search only (the thread must not take the process down).
            }
            finally
            {
                foreach (var searchSocket in searchSockets)
                {
                    searchSocket.Socket.Close();
                }

                foreach (var socket in listenSockets)
                {
                    socket.Close();
                }
            }
        }

        private void WaitForDescriptions(CancellationToken token)
        {
            Task[] tasks;
            lock (devices)
            {
                tasks = pendingDescriptions.ToArray();
                pendingDescriptions.Clear();
            }

            try
            {
                Task.WaitAll(tasks, (int)(DescriptionTimeout.TotalMilliseconds * 2), token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (AggregateException)
            {
                // Each description task handles its own failures; nothing to report here.
            }
        }

        private void SendSearch(List<SearchSocket> searchSockets)
        {
            foreach (var searchSocket in searchSockets)
            {
                var message = "M-SEARCH * HTTP/1.1\r\n" +
                              "HOST: " + searchSocket.HostHeader + "\r\n" +
                              "MAN: \"ssdp:discover\"\r\n" +
                              "MX: " + MaxWaitSeconds.ToString(CultureInfo.InvariantCulture) + "\r\n" +
                              "ST: " + searchTarget + "\r\n" +
                              "\r\n";
                try
                {
                    searchSocket.Socket.SendTo(Encoding.ASCII.GetBytes(message), searchSocket.Target);
                }
                catch (SocketException)
                {
                    // An interface that cannot send now (e.g. no route); the others still search.
                }
            }
        }

        private void ReceiveMessages(List<Socket> sockets, byte[] buffer)
        {
            if (sockets.Count == 0)
            {
                cancellation.Token.WaitHandle.WaitOne(PollInterval);
                return;
            }

            Socket.Select(sockets, null, null, (int)(PollInterval.TotalMilliseconds * 1000));
            foreach (var socket in sockets)
            {
                EndPoint sender = socket.AddressFamily == AddressFamily.InterNetworkV6
                    ? new IPEndPoint(IPAddress.IPv6Any, 0)
                    : new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref sender);
                }
                catch (SocketException)
                {
                    // E.g. an ICMP "port unreachable" reported on the socket; skip it.
                    continue;
                }

                HandleMessage(Encoding.UTF8.GetString(buffer, 0, length));
            }
        }

        private void HandleMessage(string message)
        {
            var lines = message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (lines.Length == 0)
            {
                return;
            }

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }

            var startLine = lines[0].Trim();
            if (startLine.StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase))
            {
                // An answer to M-SEARCH.
                if (startLine.Split(' ').ElementAtOrDefault(1) == "200" && IsSearched(Header(headers, "ST")))
                {
                    DeviceAlive(Header(headers, "USN"), Header(headers, "LOCATION"), Header(headers, "CACHE-CONTROL"));
                }
            }
            else if (startLine.StartsWith("NOTIFY ", StringComparison.OrdinalIgnoreCase) && IsSearched(Header(headers, "NT")))
            {
                var subtype = Header(headers, "NTS");
                if (string.Equals(subtype, "ssdp:byebye", StringComparison.OrdinalIgnoreCase))
                {
                    DeviceGone(Header(headers, "USN"));
                }
                else if (string.Equals(subtype, "ssdp:alive", StringComparison.OrdinalIgnoreCase))
                {
                    DeviceAlive(Header(headers, "USN"), Header(headers, "LOCATION"), Header(headers, "CACHE-CONTROL"));
                }
            }
        }

        private bool IsSearched(string target)
        {
            return !string.IsNullOrEmpty(target) &&
                   (string.Equals(searchTarget, "ssdp:all", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(target, searchTarget, StringComparison.OrdinalIgnoreCase));
        }

        private void DeviceAlive(string usn, string location, string cacheControl)
        {
            var uuid = UuidOfUsn(usn);
            if (uuid == null || string.IsNullOrEmpty(location) || !Uri.TryCreate(location, UriKind.Absolute, out var locationUri) ||
                (locationUri.Scheme != Uri.UriSchemeHttp && locationUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }

            var expiresAt = DateTime.UtcNow.AddSeconds(MaxAge(cacheControl));
            lock (devices)
            {
                if (devices.TryGetValue(uuid, out var known))
                {
                    known.ExpiresAt = expiresAt;
                    return;
                }

                known = new KnownDevice { ExpiresAt = expiresAt };
                devices[uuid] = known;
                pendingDescriptions.RemoveAll(task => task.IsCompleted);
                pendingDescriptions.Add(Task.Run(() => ReadDescription(uuid, known, locationUri)));
            }
        }

        private void DeviceGone(string usn)
        {
            var uuid = UuidOfUsn(usn);
            if (uuid == null)
            {
                return;
            }

            KnownDevice known;
            lock (devices)
            {
                if (!devices.TryGetValue(uuid, out known))
                {
                    return;
                }

                devices.Remove(uuid);
            }

            if (known.ReportedName != null)
            {
                Report(c => c.DeviceRemoved(searchId, known.ReportedName));
            }
        }

        private void RemoveExpiredDevices(DateTime now)
        {
            List<KnownDevice> expired;
            lock (devices)
            {
                var expiredKeys = devices.Where(pair => pair.Value.ExpiresAt <= now).Select(pair => pair.Key).ToList();
                expired = expiredKeys.Select(key => devices[key]).ToList();
                foreach (var key in expiredKeys)
                {
                    devices.Remove(key);
                }
            }

            foreach (var known in expired.Where(known => known.ReportedName != null))
            {
                Report(c => c.DeviceRemoved(searchId, known.ReportedName));
            }
        }

        // Reads the description document and reports the device; a device whose document cannot
        // be read is forgotten, so a later answer tries again.
        private void ReadDescription(string uuid, KnownDevice known, Uri location)
        {
            UPnPDevice device = null;
            try
            {
                device = FetchDevice(uuid, location, cancellation.Token);
            }
            catch (Exception)
            {
                // Unreachable, not XML, not a device description, or cancelled.
            }

            if (device == null)
            {
                lock (devices)
                {
                    if (devices.TryGetValue(uuid, out var current) && current == known)
                    {
                        devices.Remove(uuid);
                    }
                }

                return;
            }

            lock (devices)
            {
                if (!devices.TryGetValue(uuid, out var current) || current != known)
                {
                    // It left (byebye) while its document was being read.
                    return;
                }

                known.ReportedName = device.UniqueDeviceName;
            }

            Report(c => c.DeviceAdded(searchId, device));
        }

        private UPnPDevice FetchDevice(string uuid, Uri location, CancellationToken token)
        {
            var request = (HttpWebRequest)WebRequest.Create(location);
            request.Method = "GET";
            request.Timeout = (int)DescriptionTimeout.TotalMilliseconds;
            request.ReadWriteTimeout = (int)DescriptionTimeout.TotalMilliseconds;
            request.Proxy = null;

            var document = new XmlDocument { XmlResolver = null };
            using (token.Register(request.Abort))
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                document.Load(stream);
            }

            var deviceElements = document.GetElementsByTagName("device", "*")
                .Cast<XmlElement>()
                .Where(element => element.LocalName == "device")
                .ToList();
            if (deviceElements.Count == 0)
            {
                return null;
            }

            // The answer's USN names the device (root or embedded) that matched the search; else
            // the first device of the searched type, else the root device.
            var match = deviceElements.FirstOrDefault(element => string.Equals(ChildText(element, "UDN"), "uuid:" + uuid, StringComparison.OrdinalIgnoreCase))
                        ?? deviceElements.FirstOrDefault(element => string.Equals(ChildText(element, "deviceType"), searchTarget, StringComparison.OrdinalIgnoreCase))
                        ?? deviceElements[0];

            var udn = ChildText(match, "UDN");
            if (string.IsNullOrEmpty(udn))
            {
                udn = "uuid:" + uuid;
            }

            // The device that is reported gets only the UDN, the device type and the description
            // URL. The device that Windows' finder reports is loaded from the whole description
            // document, with its friendly name, services and embedded devices.
            return new UPnPDevice(udn, ChildText(match, "deviceType"), location.AbsoluteUri);
        }

        private void Report(Action<IUPnPDeviceFinderCallback> report)
        {
            lock (callbackLock)
            {
                if (cancellation.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    report(callback);
                }
                catch (Exception)
                {
                    // A failing callback does not end the search.
                }
            }
        }

        private static string ChildText(XmlElement element, string localName)
        {
            return element.ChildNodes.OfType<XmlElement>().FirstOrDefault(child => child.LocalName == localName)?.InnerText.Trim();
        }

        private static string Header(Dictionary<string, string> headers, string name)
        {
            return headers.TryGetValue(name, out var value) ? value : null;
        }

        // "uuid:1234-abcd::urn:schemas-upnp-org:device:X:1" and "uuid:1234-abcd" give "1234-abcd".
        private static string UuidOfUsn(string usn)
        {
            if (string.IsNullOrEmpty(usn) || !usn.StartsWith("uuid:", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var uuid = usn.Substring("uuid:".Length);
            int end = uuid.IndexOf("::", StringComparison.Ordinal);
            if (end >= 0)
            {
                uuid = uuid.Substring(0, end);
            }

            return uuid.Length > 0 ? uuid : null;
        }

        // "max-age=1800" gives 1800; a missing or unreadable value gives the default.
        private static int MaxAge(string cacheControl)
        {
            if (!string.IsNullOrEmpty(cacheControl))
            {
                foreach (var directive in cacheControl.Split(','))
                {
                    var parts = directive.Split('=');
                    if (parts.Length == 2 && parts[0].Trim().Equals("max-age", StringComparison.OrdinalIgnoreCase) &&
                        int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds) && seconds > 0)
                    {
                        return seconds;
                    }
                }
            }

            return DefaultMaxAgeSeconds;
        }

        private static IEnumerable<NetworkInterface> MulticastInterfaces(NetworkInterfaceComponent component)
        {
            NetworkInterface[] interfaces;
            try
            {
                interfaces = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                yield break;
            }

            foreach (var networkInterface in interfaces)
            {
                bool usable;
                try
                {
                    usable = networkInterface.OperationalStatus == OperationalStatus.Up &&
                             networkInterface.SupportsMulticast &&
                             networkInterface.Supports(component);
                }
                catch (Exception e) when (e is NetworkInformationException || e is NotImplementedException || e is PlatformNotSupportedException)
                {
                    usable = false;
                }

                if (usable)
                {
                    yield return networkInterface;
                }
            }
        }

        // One socket per IPv4 address of each multicast interface, so every network is searched;
        // a socket on any address when there is none.
        private static IEnumerable<SearchSocket> OpenIPv4SearchSockets()
        {
            var target = new IPEndPoint(MulticastIPv4, SsdpPort);
            var host = MulticastIPv4 + ":" + SsdpPort;
            var sockets = new List<SearchSocket>();
            var addresses = MulticastInterfaces(NetworkInterfaceComponent.IPv4)
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Select(unicast => unicast.Address)
                .Where(address => address.AddressFamily == AddressFamily.InterNetwork)
                .Distinct()
                .ToList();
            foreach (var address in addresses)
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    socket.Bind(new IPEndPoint(address, 0));
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, address.GetAddressBytes());
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
                    sockets.Add(new SearchSocket(socket, target, host));
                }
                catch (SocketException)
                {
                    socket.Close();
                }
            }

            if (sockets.Count == 0)
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
                    sockets.Add(new SearchSocket(socket, target, host));
                }
                catch (SocketException)
                {
                    socket.Close();
                }
            }

            return sockets;
        }

        // One socket per IPv6 multicast interface, sending to the link-local group on it.
        private static IEnumerable<SearchSocket> OpenIPv6SearchSockets()
        {
            var sockets = new List<SearchSocket>();
            if (!Socket.OSSupportsIPv6)
            {
                return sockets;
            }

            foreach (var networkInterface in MulticastInterfaces(NetworkInterfaceComponent.IPv6))
            {
                int index;
                try
                {
                    index = networkInterface.GetIPProperties().GetIPv6Properties().Index;
                }
                catch (Exception e) when (e is NetworkInformationException || e is NotImplementedException || e is PlatformNotSupportedException)
                {
                    continue;
                }

                var socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    socket.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));
                    socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, index);
                    socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastTimeToLive, 2);
                    var group = new IPAddress(MulticastIPv6.GetAddressBytes(), index);
                    sockets.Add(new SearchSocket(socket, new IPEndPoint(group, SsdpPort), "[FF02::C]:" + SsdpPort));
                }
                catch (SocketException)
                {
                    socket.Close();
                }
            }

            return sockets;
        }

        // The announcements (NOTIFY) arrive on port 1900, which is shared with any other SSDP
        // listener of the machine; null when it cannot be shared.
        private static Socket OpenIPv4Listener()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.Bind(new IPEndPoint(IPAddress.Any, SsdpPort));
                bool joined = false;
                var addresses = MulticastInterfaces(NetworkInterfaceComponent.IPv4)
                    .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                    .Select(unicast => unicast.Address)
                    .Where(address => address.AddressFamily == AddressFamily.InterNetwork)
                    .Distinct();
                foreach (var address in addresses)
                {
                    try
                    {
                        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(MulticastIPv4, address));
                        joined = true;
                    }
                    catch (SocketException)
                    {
                    }
                }

                if (!joined)
                {
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(MulticastIPv4));
                }

                return socket;
            }
            catch (SocketException)
            {
                socket.Close();
                return null;
            }
        }

        private static Socket OpenIPv6Listener()
        {
            if (!Socket.OSSupportsIPv6)
            {
                return null;
            }

            var socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.Bind(new IPEndPoint(IPAddress.IPv6Any, SsdpPort));
                bool joined = false;
                foreach (var networkInterface in MulticastInterfaces(NetworkInterfaceComponent.IPv6))
                {
                    try
                    {
                        var index = networkInterface.GetIPProperties().GetIPv6Properties().Index;
                        socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, new IPv6MulticastOption(MulticastIPv6, index));
                        joined = true;
                    }
                    catch (Exception e) when (e is SocketException || e is NetworkInformationException || e is NotImplementedException || e is PlatformNotSupportedException)
                    {
                    }
                }

                if (joined)
                {
                    return socket;
                }

                socket.Close();
                return null;
            }
            catch (SocketException)
            {
                socket.Close();
                return null;
            }
        }

        private static void AddIfOpened(List<Socket> sockets, Socket socket)
        {
            if (socket != null)
            {
                sockets.Add(socket);
            }
        }

        /// <summary>A socket that sends M-SEARCH to a multicast group and receives the answers.</summary>
        private sealed class SearchSocket
        {
            internal SearchSocket(Socket socket, EndPoint target, string hostHeader)
            {
                Socket = socket;
                Target = target;
                HostHeader = hostHeader;
            }

            internal Socket Socket { get; }

            internal EndPoint Target { get; }

            internal string HostHeader { get; }
        }

        /// <summary>A device heard of: when it expires, and the name it was reported with.</summary>
        private sealed class KnownDevice
        {
            internal DateTime ExpiresAt { get; set; }

            // Null until DeviceAdded has been reported for it.
            internal string ReportedName { get; set; }
        }
    }
}
