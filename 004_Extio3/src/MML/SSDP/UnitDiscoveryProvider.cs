using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace MML.SSDP
{
    /// <summary>
    /// Finds devices by SSDP multicast search: while started it sends an M-SEARCH for each search
    /// target on every active network interface (IPv4 to 239.255.255.250:1900, IPv6 to
    /// [FF02::C]:1900), repeats the search periodically, and raises
    /// <see cref="OnDeviceUpdatedEvent"/> for every answer from a device of a searched type.
    /// </summary>
    public sealed class UnitDiscoveryProvider : IDisposable
    {
        /// <summary>Time between two searches; answers older than a few searches count as stale.</summary>
        private static readonly TimeSpan SearchInterval = TimeSpan.FromSeconds(10);

        /// <summary>The MX sent: devices spread their answers over this many seconds.</summary>
        private const int MaxWaitSeconds = 2;

        /// <summary>Each search is sent this many times, since UDP datagrams can be lost.</summary>
        private const int SearchRepeatCount = 2;

        private readonly string[] searchTargets;
        private readonly object syncLock = new object();
        private readonly Dictionary<string, Device> devices = new Dictionary<string, Device>(StringComparer.OrdinalIgnoreCase);
        private List<SearchSocket> sockets;
        private CancellationTokenSource cancellationSource;
        private bool isDisposed;

        /// <summary>
        /// Creates a provider searching for the given targets (device type URNs).
        /// </summary>
        /// <param name="searchTargets">The search targets; each answer must carry one of them as its ST.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="searchTargets"/> is null.</exception>
        public UnitDiscoveryProvider(IEnumerable<string> searchTargets)
        {
            if (searchTargets == null)
            {
                throw new ArgumentNullException(nameof(searchTargets));
            }

            this.searchTargets = searchTargets.Where(t => !string.IsNullOrWhiteSpace(t)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// Raised, on a pool thread, for every answer of a device of a searched type (also for
        /// repeated answers, so that the addresses' ages stay current).
        /// </summary>
        public event Action<Device> OnDeviceUpdatedEvent;

        /// <summary>
        /// Starts searching. Does nothing if already started.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the provider has been disposed.</exception>
        public void Start()
        {
            lock (syncLock)
            {
                if (isDisposed)
                {
                    throw new ObjectDisposedException(nameof(UnitDiscoveryProvider));
                }

                if (cancellationSource != null)
                {
                    return;
                }

                cancellationSource = new CancellationTokenSource();
                sockets = OpenSockets();
                var token = cancellationSource.Token;

                foreach (var socket in sockets)
                {
                    Task.Run(() => ReceiveLoopAsync(socket, token));
                }

                Task.Run(() => SearchLoopAsync(sockets, token));
            }
        }

        /// <summary>
        /// Stops searching and forgets the devices found. No event is raised after it returns.
        /// </summary>
        public void Stop()
        {
            List<SearchSocket> socketsToClose;

            lock (syncLock)
            {
                if (cancellationSource == null)
                {
                    return;
                }

                cancellationSource.Cancel();
                cancellationSource.Dispose();
                cancellationSource = null;
                socketsToClose = sockets;
                sockets = null;
                devices.Clear();
            }

            // Closing the sockets ends the pending receives.
            foreach (var socket in socketsToClose)
            {
                socket.Client.Close();
            }
        }

        /// <summary>
        /// Stops searching and releases the sockets.
        /// </summary>
        public void Dispose()
        {
            Stop();

            lock (syncLock)
            {
                isDisposed = true;
            }
        }

        /// <summary>
        /// Opens one socket per IPv4 address and per IPv6 link-local address of the active,
        /// multicast-capable interfaces; falls back to one IPv4 socket on the default interface.
        /// </summary>
        private static List<SearchSocket> OpenSockets()
        {
            var result = new List<SearchSocket>();

            NetworkInterface[] interfaces;
            try
            {
                interfaces = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                interfaces = new NetworkInterface[0];
            }

            foreach (var networkInterface in interfaces)
            {
                try
                {
                    if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                        networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                        !networkInterface.SupportsMulticast)
                    {
                        continue;
                    }

                    foreach (var unicast in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        var address = unicast.Address;
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            var socket = TryOpenSocket(address, new IPEndPoint(IPAddress.Parse(SsdpMessage.MulticastAddressIPv4), SsdpMessage.MulticastPort));
                            if (socket != null)
                            {
                                result.Add(socket);
                            }
                        }
                        else if (address.AddressFamily == AddressFamily.InterNetworkV6 && address.IsIPv6LinkLocal)
                        {
                            var group = IPAddress.Parse(SsdpMessage.MulticastAddressIPv6);
                            group.ScopeId = address.ScopeId;
                            var socket = TryOpenSocket(address, new IPEndPoint(group, SsdpMessage.MulticastPort));
                            if (socket != null)
                            {
                                result.Add(socket);
                            }
                        }
                    }
                }
                catch (NetworkInformationException)
                {
                    // An interface that cannot be read is skipped.
                }
            }

            if (result.Count == 0)
            {
                var socket = TryOpenSocket(IPAddress.Any, new IPEndPoint(IPAddress.Parse(SsdpMessage.MulticastAddressIPv4), SsdpMessage.MulticastPort));
                if (socket != null)
                {
                    result.Add(socket);
                }
            }

            return result;
        }

        private static SearchSocket TryOpenSocket(IPAddress localAddress, IPEndPoint multicastEndPoint)
        {
            UdpClient client = null;
            try
            {
                client = new UdpClient(localAddress.AddressFamily);
                client.Client.Bind(new IPEndPoint(localAddress, 0));
                if (localAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 4);
                }
                else
                {
                    client.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastTimeToLive, 4);
                    client.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, (int)localAddress.ScopeId);
                }

                return new SearchSocket(client, multicastEndPoint);
            }
            catch (SocketException)
            {
                client?.Close();
                return null;
            }
        }

        private async Task SearchLoopAsync(List<SearchSocket> searchSockets, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                for (int repeat = 0; repeat < SearchRepeatCount && !token.IsCancellationRequested; repeat++)
                {
                    foreach (var socket in searchSockets)
                    {
                        foreach (var searchTarget in searchTargets)
                        {
                            var host = socket.MulticastEndPoint.AddressFamily == AddressFamily.InterNetworkV6
                                ? $"[{SsdpMessage.MulticastAddressIPv6}]:{SsdpMessage.MulticastPort}"
                                : $"{SsdpMessage.MulticastAddressIPv4}:{SsdpMessage.MulticastPort}";
                            var request = SsdpMessage.CreateSearchRequest(host, searchTarget, MaxWaitSeconds);
                            try
                            {
                                await socket.Client.SendAsync(request, request.Length, socket.MulticastEndPoint).ConfigureAwait(false);
                            }
                            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                            {
                                // An interface that went away, or a socket closed by Stop; the
                                // next round tries again or ends.
                            }
                        }
                    }

                    if (repeat + 1 < SearchRepeatCount)
                    {
                        await DelayAsync(TimeSpan.FromMilliseconds(300), token).ConfigureAwait(false);
                    }
                }

                await DelayAsync(SearchInterval, token).ConfigureAwait(false);
            }
        }

        private async Task ReceiveLoopAsync(SearchSocket socket, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                UdpReceiveResult received;
                try
                {
                    received = await socket.Client.ReceiveAsync().ConfigureAwait(false);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // e.g. an ICMP "port unreachable" reported on the socket; keep listening.
                    continue;
                }

                HandleAnswer(received.Buffer, received.RemoteEndPoint, token);
            }
        }

        private void HandleAnswer(byte[] buffer, IPEndPoint remoteEndPoint, CancellationToken token)
        {
            if (!SsdpMessage.TryParseSearchResponse(buffer, out SsdpSearchResponse response))
            {
                return;
            }

            // Answers to other searches (or other device types) are ignored.
            var urn = searchTargets.FirstOrDefault(t => string.Equals(t, response.SearchTarget, StringComparison.OrdinalIgnoreCase));
            if (urn == null)
            {
                return;
            }

            Device device;
            lock (syncLock)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var key = response.Uuid + "|" + urn;
                if (!devices.TryGetValue(key, out device))
                {
                    device = new Device(response.Uuid, urn, response.Location);
                    devices.Add(key, device);
                }

                device.Seen(remoteEndPoint.Address, response.Location);
            }

            try
            {
                OnDeviceUpdatedEvent?.Invoke(device);
            }
            catch (Exception ex)
            {
                // A failing handler must not end discovery.
                System.Diagnostics.Debug.WriteLine($"SSDP device handler failed: {ex}");
            }
        }

        private static async Task DelayAsync(TimeSpan delay, CancellationToken token)
        {
            try
            {
                await Task.Delay(delay, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Stop was called.
            }
            catch (ObjectDisposedException)
            {
                // Stop disposed the token source.
            }
        }

        /// <summary>
        /// A socket bound to one local address, with the multicast group it searches.
        /// </summary>
        private sealed class SearchSocket
        {
            public SearchSocket(UdpClient client, IPEndPoint multicastEndPoint)
            {
                Client = client;
                MulticastEndPoint = multicastEndPoint;
            }

            public UdpClient Client { get; }

            public IPEndPoint MulticastEndPoint { get; }
        }
    }
}
