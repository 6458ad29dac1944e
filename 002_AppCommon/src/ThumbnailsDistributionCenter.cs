using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppAndDevice;
using Extio3.Types;
using KVMClient;

namespace AppCommon
{
    /// <summary>
    /// Process-wide cache of the input thumbnails of the transmitters shown on screen. Views add
    /// the transmitters they show (<see cref="AddTransmitter"/>); the center then watches the
    /// thumbnail revisions the units monitor reports for them, fetches the new images from the
    /// transmitter when a revision changes, and tells the registered handlers through
    /// <see cref="Updated"/>.
    /// </summary>
    public sealed class ThumbnailsDistributionCenter : IDisposable
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private static ThumbnailsDistributionCenter instance;

        /// <summary>How often the thumbnail revisions of the watched transmitters are checked.</summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

        /// <summary>A plain dark grey 16x9 PNG, shown for an input without a thumbnail.</summary>
        private static readonly byte[] GenericThumbnailPng =
        {
            0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
            0x00, 0x00, 0x00, 0x10, 0x00, 0x00, 0x00, 0x09, 0x08, 0x02, 0x00, 0x00, 0x00, 0xB4, 0x48, 0x3B,
            0x65, 0x00, 0x00, 0x00, 0x11, 0x49, 0x44, 0x41, 0x54, 0x78, 0xDA, 0x63, 0x70, 0x20, 0x11, 0x30,
            0x8C, 0x6A, 0x18, 0x14, 0x1A, 0x00, 0x0D, 0x2C, 0x6C, 0x01, 0xF0, 0x06, 0xDF, 0x48, 0x00, 0x00,
            0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82
        };

        private readonly object syncRoot = new object();

        /// <summary>How many views watch each transmitter, by transmitter UUID.</summary>
        private readonly Dictionary<string, int> watchCountByUuid = new Dictionary<string, int>();

        /// <summary>Cached thumbnails by transmitter UUID, then by input port index.</summary>
        private readonly Dictionary<string, Dictionary<int, ImageFileContent>> thumbnailsByUuid = new Dictionary<string, Dictionary<int, ImageFileContent>>();

        /// <summary>Where <see cref="Updated"/> is raised: the context of the thread that first used the center.</summary>
        private readonly SynchronizationContext synchronizationContext;

        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly Timer pollTimer;
        private int polling;
        private bool disposed;

        private ThumbnailsDistributionCenter()
        {
            synchronizationContext = SynchronizationContext.Current;
            pollTimer = new Timer(OnPollTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Gets the single instance; the first call should come from the UI thread, since the
        /// <see cref="Updated"/> handlers are called on the thread that created the instance.
        /// </summary>
        public static ThumbnailsDistributionCenter Instance
        {
            get
            {
                if (instance == null)
                {
                    Interlocked.CompareExchange(ref instance, new ThumbnailsDistributionCenter(), null);
                }

                return instance;
            }
        }

        /// <summary>
        /// Handlers told when new thumbnails of a transmitter arrived; the value holds the
        /// transmitter UUID and its thumbnails (PNG or JPEG bytes) by input port index.
        /// </summary>
        public EventSubscribers<EventArgs<(string, Dictionary<int, byte[]>)>> Updated { get; } = new EventSubscribers<EventArgs<(string, Dictionary<int, byte[]>)>>();

        /// <summary>
        /// Gets the image shown for an input whose thumbnail is not known.
        /// </summary>
        public byte[] GenericThumbnail => GenericThumbnailPng;

        /// <summary>
        /// Gets the cached thumbnail of input <paramref name="portIndex"/> of the transmitter
        /// <paramref name="uuid"/>.
        /// </summary>
        /// <returns>False if no thumbnail is cached for that input.</returns>
        public bool TryGetThumbnail(string uuid, int portIndex, out byte[] thumbnail)
        {
            thumbnail = null;
            if (uuid == null)
            {
                return false;
            }

            lock (syncRoot)
            {
                if (thumbnailsByUuid.TryGetValue(uuid, out var byPort) &&
                    byPort.TryGetValue(portIndex, out var image) &&
                    image?.Content != null && image.Content.Length > 0)
                {
                    thumbnail = image.Content;
                }
            }

            return thumbnail != null;
        }

        /// <summary>
        /// Starts watching the thumbnails of transmitter <paramref name="uuid"/>. Each call must be
        /// matched by a <see cref="RemoveTransmitter"/>.
        /// </summary>
        public void AddTransmitter(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return;
            }

            lock (syncRoot)
            {
                if (disposed)
                {
                    return;
                }

                watchCountByUuid.TryGetValue(uuid, out var count);
                watchCountByUuid[uuid] = count + 1;
                if (watchCountByUuid.Count == 1 && count == 0)
                {
                    // The first watched transmitter starts the polling; a first check runs now.
                    pollTimer.Change(TimeSpan.Zero, PollInterval);
                }
            }
        }

        /// <summary>
        /// Stops one watch of transmitter <paramref name="uuid"/>; its thumbnails are dropped from
        /// the cache when no view watches it any more.
        /// </summary>
        public void RemoveTransmitter(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return;
            }

            lock (syncRoot)
            {
                if (!watchCountByUuid.TryGetValue(uuid, out var count))
                {
                    return;
                }

                if (count > 1)
                {
                    watchCountByUuid[uuid] = count - 1;
                    return;
                }

                watchCountByUuid.Remove(uuid);
                thumbnailsByUuid.Remove(uuid);
                if (watchCountByUuid.Count == 0 && !disposed)
                {
                    pollTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Stops watching every transmitter and empties the cache.
        /// </summary>
        public void RemoveAllTransmitters()
        {
            lock (syncRoot)
            {
                watchCountByUuid.Clear();
                thumbnailsByUuid.Clear();
                if (!disposed)
                {
                    pollTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Stops the polling and any fetch in progress; the center is not used afterwards.
        /// </summary>
        public void Dispose()
        {
            lock (syncRoot)
            {
                if (disposed)
                {
                    return;
                }

                disposed = true;
                watchCountByUuid.Clear();
                thumbnailsByUuid.Clear();
            }

            cancellation.Cancel();
            pollTimer.Dispose();
            Updated.UnregisterAll();
        }

        private async void OnPollTimer(object state)
        {
            // A check still running (slow unit) makes the next tick skip rather than pile up.
            if (Interlocked.Exchange(ref polling, 1) == 1)
            {
                return;
            }

            try
            {
                await PollAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Checking the transmitter thumbnails failed.");
            }
            finally
            {
                Volatile.Write(ref polling, 0);
            }
        }

        /// <summary>
        /// Fetches the thumbnails of every watched transmitter whose reported revisions differ from
        /// the cached ones.
        /// </summary>
        private async Task PollAsync()
        {
            string[] watched;
            lock (syncRoot)
            {
                if (disposed)
                {
                    return;
                }

                watched = watchCountByUuid.Keys.ToArray();
            }

            if (watched.Length == 0)
            {
                return;
            }

            var snapshots = UnitAccess.Instance.Monitor.Units.Where(u => u != null && watched.Contains(u.Uuid)).ToArray();
            foreach (var snapshot in snapshots)
            {
                var revisions = snapshot.Context?.TxInformation?.ThumbnailRevisionByInput;
                if (revisions == null || revisions.Count == 0 || snapshot.Responsiveness != UnitResponsiveness.Responding || !IsNewer(snapshot.Uuid, revisions))
                {
                    continue;
                }

                Dictionary<int, ImageFileContent> thumbnails;
                try
                {
                    thumbnails = await UnitAccess.Instance.SV2Controller.GetAllThumbnailsAsync(snapshot.Uuid, snapshot.UnitUri, cancellation.Token).ConfigureAwait(false);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    Log.Warn(ex, $"Retrieving the thumbnails of transmitter {snapshot.Uuid} failed.");
                    continue;
                }

                if (thumbnails == null || cancellation.IsCancellationRequested)
                {
                    continue;
                }

                Dictionary<int, byte[]> images;
                lock (syncRoot)
                {
                    // The transmitter may have been removed while the request ran.
                    if (!watchCountByUuid.ContainsKey(snapshot.Uuid))
                    {
                        continue;
                    }

                    if (!thumbnailsByUuid.TryGetValue(snapshot.Uuid, out var byPort))
                    {
                        byPort = new Dictionary<int, ImageFileContent>();
                        thumbnailsByUuid[snapshot.Uuid] = byPort;
                    }

                    foreach (var pair in thumbnails)
                    {
                        if (pair.Value != null)
                        {
                            byPort[pair.Key] = pair.Value;
                        }
                    }

                    images = byPort.Where(p => p.Value.Content != null && p.Value.Content.Length > 0)
                                   .ToDictionary(p => p.Key, p => p.Value.Content);
                }

                RaiseUpdated(snapshot.Uuid, images);
            }
        }

        /// <summary>
        /// True when any reported revision is not the cached one (or nothing is cached yet).
        /// </summary>
        private bool IsNewer(string uuid, Dictionary<int, ulong> revisions)
        {
            lock (syncRoot)
            {
                if (!thumbnailsByUuid.TryGetValue(uuid, out var byPort))
                {
                    return true;
                }

                return revisions.Any(r => !byPort.TryGetValue(r.Key, out var image) || image == null || image.Revision != r.Value);
            }
        }

        private void RaiseUpdated(string uuid, Dictionary<int, byte[]> images)
        {
            var args = new EventArgs<(string, Dictionary<int, byte[]>)>((uuid, images));
            if (synchronizationContext != null)
            {
                synchronizationContext.Post(_ => Updated.Raise(this, args), null);
            }
            else
            {
                Updated.Raise(this, args);
            }
        }
    }
}
