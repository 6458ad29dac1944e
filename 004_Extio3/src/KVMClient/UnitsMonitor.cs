using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Extio3.Types;
using Extio3.WebServiceModel;
using KVMClient.Internal;
using ServiceStack;
using ServiceStack.Text;

namespace KVMClient
{
    /// <summary>
    /// Keeps the latest known state of each Unit, by UUID, as discovery, the Units' contexts and
    /// the controllers report it, and tells the registered progress listeners about every Unit
    /// added, updated, replaced or removed.
    /// </summary>
    public class UnitsMonitor : IDisposable
    {
        #region Private Fields

        private static readonly ILogger2 Log = LoggerManager.GetLogger2();

        private readonly ConcurrentDictionary<string, Context> contextsByUuid = new ConcurrentDictionary<string, Context>();

        /// <summary>
        /// The monitored Units by UUID (case ignored). Every read or change happens under
        /// <see cref="sync"/>; the records are replaced, never changed, so a record read under the
        /// lock can be used after it.
        /// </summary>
        private readonly Dictionary<string, UnitRecord> unitsByUuid = new Dictionary<string, UnitRecord>(StringComparer.OrdinalIgnoreCase);
        private readonly object sync = new object();
        private readonly List<IProgress<UnitProgressSnapshot>> progressListeners = new List<IProgress<UnitProgressSnapshot>>();
        private readonly object recordingSync = new object();
        private readonly List<IBackgroundUnitDiscoveryProvider> activeProviders = new List<IBackgroundUnitDiscoveryProvider>();
        private readonly SemaphoreSlim monitoringLock = new SemaphoreSlim(1, 1);

        private CancellationTokenSource monitoringCancelSource;
        private Task monitoringTask;
        private DebugOptions recordingOptions;
        private bool isDisposed;

        #endregion Private Fields

        #region Internal Constructors

        /// <summary>
        /// Creates an empty monitor.
        /// </summary>
        internal UnitsMonitor()
        {
            Exclusion = new UnitsExclusion(this);
        }

        #endregion Internal Constructors

        #region Public Properties

        /// <summary>
        /// Gets the latest snapshot of every monitored Unit.
        /// </summary>
        public UnitSnapshot[] Units
        {
            get
            {
                lock (sync)
                {
                    return unitsByUuid.Values.Select(r => r.Snapshot).ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the Units left out of monitoring.
        /// </summary>
        public UnitsExclusion Exclusion { get; }

        /// <summary>
        /// Gets a value indicating whether monitoring (background discovery and the periodic
        /// refresh of the Units' state, or a playback) is running.
        /// </summary>
        public bool IsMonitoring => Volatile.Read(ref monitoringTask) != null;

        #endregion Public Properties

        #region Internal Properties

        /// <summary>
        /// Gets or sets the source of the credentials with which the Units' contexts and the user's
        /// privileges are read; null or a null result reads them without credentials.
        /// </summary>
        internal Func<Credentials> CredentialsSource { get; set; }

        /// <summary>
        /// Gets or sets the source of the credentials with which the Maevex units are read (their
        /// device password); null or a null result for none.
        /// </summary>
        internal Func<Credentials> MaevexCredentialsSource { get; set; }

        /// <summary>
        /// Gets or sets the time between two refreshes of the monitored Units' state.
        /// </summary>
        internal TimeSpan RefreshInterval { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Gets or sets how long reading a Unit's context or the user's privileges may take.
        /// </summary>
        internal TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(5);

        #endregion Internal Properties

        #region Public Methods

        /// <summary>
        /// Registers a listener told about every Unit added, updated, replaced or removed. The
        /// same listener registered twice is told once.
        /// </summary>
        /// <exception cref="ArgumentNullException">If <paramref name="progress"/> is null.</exception>
        public void RegisterProgress(IProgress<UnitProgressSnapshot> progress)
        {
            if (progress == null)
            {
                throw new ArgumentNullException(nameof(progress));
            }

            lock (progressListeners)
            {
                if (!progressListeners.Contains(progress))
                {
                    progressListeners.Add(progress);
                }
            }
        }

        /// <summary>
        /// Unregisters a listener; an unknown or null listener is ignored.
        /// </summary>
        public void UnregisterProgress(IProgress<UnitProgressSnapshot> progress)
        {
            lock (progressListeners)
            {
                progressListeners.Remove(progress);
            }
        }

        /// <summary>
        /// Adds Units seen in earlier sessions, as not present until they answer; the monitoring
        /// refresh contacts them at their last known address. Excluded Units, Units already
        /// monitored and entries without a UUID or an address are skipped.
        /// </summary>
        public Task AddKnownUnitsAsync(IEnumerable<KnownUnit> knownUnits)
        {
            foreach (var knownUnit in knownUnits ?? Enumerable.Empty<KnownUnit>())
            {
                var uri = knownUnit?.LastKnownUnitUri ?? (knownUnit?.LastKnownUri != null ? new UnitUri(knownUnit.LastKnownUri) : null);
                if (string.IsNullOrWhiteSpace(knownUnit?.Uuid) || uri == null || Exclusion.IsExcluded(knownUnit.Uuid, uri))
                {
                    continue;
                }

                var record = new UnitRecord
                {
                    Urn = knownUnit.Urn,
                    Uuid = knownUnit.Uuid,
                    Uri = uri,
                    IsPresent = false,
                    Responsiveness = UnitResponsiveness.Unknown,
                    DeviceType = knownUnit.DeviceType,
                    LastKnownFriendlyName = knownUnit.LastKnownFriendlyName,
                    DetailedDeviceType = knownUnit.DetailedDeviceType,
                    ProductName = knownUnit.ProductName,
                    PhysicalAddress = knownUnit.PhysicalAddress,
                    PhysicalAddresses = knownUnit.PhysicalAddresses
                };

                bool added = false;
                lock (sync)
                {
                    if (!unitsByUuid.ContainsKey(record.Uuid))
                    {
                        unitsByUuid[record.Uuid] = record.Seal();
                        added = true;
                    }
                }

                if (added)
                {
                    Report(record, UnitSnapshotProgressType.Added);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Contacts a Unit of type <paramref name="unitTypeUrn"/> at the host of
        /// <paramref name="uri"/> and, if it answers, adds it (or updates it when already
        /// monitored) with its context read from its web service.
        /// </summary>
        /// <param name="unitTypeUrn">The URN of the Unit type looked for.</param>
        /// <param name="uri">Where to contact the Unit (its host is used).</param>
        /// <param name="cancellationToken">Stops the contact; the Unit is then not added.</param>
        /// <param name="isFirstContact">
        /// True when the Unit may not be known yet: it is contacted by unicast SSDP, which gives its
        /// UUID and the URI of its web service. False for a known Unit at its known address: it
        /// is pinged and the monitored Unit at that host is refreshed.
        /// </param>
        /// <returns>True if the Unit answered and is monitored.</returns>
        public async Task<bool> TryAddUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken, bool isFirstContact)
        {
            if (uri?.Primary == null || Exclusion.IsExcluded(null, uri))
            {
                return false;
            }

            if (!isFirstContact)
            {
                var known = FindByHost(uri.Primary.Host);
                if (known == null)
                {
                    return false;
                }

                var pingClient = await ResolveAsync<IUnitContactClient>(cancellationToken, () => new PingUnitContactClient()).ConfigureAwait(false);
                var pingEntry = await pingClient.ContactUnitAsync(unitTypeUrn, uri, cancellationToken).ConfigureAwait(false);
                if (!pingEntry.IsPresent)
                {
                    return false;
                }

                await RefreshUnitAsync(known, cancellationToken).ConfigureAwait(false);
                return true;
            }

            var contactClient = await ResolveAsync<IUnitFirstContactClient>(cancellationToken, () => new UnicastSsdpUnitContactClient()).ConfigureAwait(false);
            var entry = await contactClient.ContactUnitAsync(unitTypeUrn, uri, cancellationToken).ConfigureAwait(false);
            if (entry == null || !entry.IsPresent || string.IsNullOrWhiteSpace(entry.Uuid) || cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            return await AddOrUpdateDiscoveredUnitAsync(new UnitDiscoveryEntry(entry.UnitTypeUrn ?? unitTypeUrn, entry.Uuid, entry.Uri), cancellationToken).ConfigureAwait(false) != null;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;
            StopAsync(CancellationToken.None).Wait();
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Records that the Unit <paramref name="uuid"/> at <paramref name="uri"/> now has the
        /// context <paramref name="context"/> (as returned by the Unit after a request). A null
        /// context or a blank UUID is ignored. A monitored Unit's snapshot is updated and the
        /// listeners are told.
        /// </summary>
        internal Task NotifyUnitChangedAsync(string uuid, UnitUri uri, Context context)
        {
            if (!string.IsNullOrWhiteSpace(uuid) && context != null)
            {
                contextsByUuid[uuid] = context;

                UnitRecord updated = null;
                lock (sync)
                {
                    if (unitsByUuid.TryGetValue(uuid, out UnitRecord record))
                    {
                        updated = record.With(r =>
                        {
                            r.ApplyContext(context);
                            r.IsPresent = true;
                            r.Responsiveness = UnitResponsiveness.Responding;
                        });
                        unitsByUuid[uuid] = updated;
                    }
                }

                if (updated != null)
                {
                    Report(updated, UnitSnapshotProgressType.Updated);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the latest context reported for the Unit <paramref name="uuid"/>, or null if none.
        /// </summary>
        internal Context GetLatestContext(string uuid)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                return null;
            }

            return contextsByUuid.TryGetValue(uuid, out Context context) ? context : null;
        }

        /// <summary>
        /// Starts monitoring: with playback active, the recorded Units are played back from the
        /// recording file; otherwise every background discovery provider is activated and the
        /// monitored Units' state is refreshed every <see cref="RefreshInterval"/>. Calling it
        /// while monitoring has no further effect.
        /// </summary>
        internal async Task StartAsync(IEnumerable<IBackgroundUnitDiscoveryProvider> providers, DebugOptions debugOptions)
        {
            await monitoringLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (monitoringTask != null || isDisposed)
                {
                    return;
                }

                var cancelSource = new CancellationTokenSource();
                monitoringCancelSource = cancelSource;

                lock (recordingSync)
                {
                    recordingOptions = debugOptions?.IsRecordingActive == true ? debugOptions : null;
                    if (recordingOptions != null && !recordingOptions.IsRecordingAppended)
                    {
                        File.WriteAllText(GetRecordingPath(recordingOptions), string.Empty);
                    }
                }

                if (debugOptions?.IsPlaybackActive == true)
                {
                    monitoringTask = Task.Run(() => PlaybackAsync(debugOptions, cancelSource.Token));
                    return;
                }

                foreach (var provider in providers ?? Enumerable.Empty<IBackgroundUnitDiscoveryProvider>())
                {
                    try
                    {
                        provider.ActivateBackgroundMonitoring(OnUnitDiscovered);
                        activeProviders.Add(provider);
                    }
                    catch (Exception ex)
                    {
                        // A provider that cannot search (e.g. no network) leaves the others working.
                        Log.Warn($"Background discovery provider {provider.GetType().Name} could not be activated", ex);
                    }
                }

                monitoringTask = Task.Run(() => RefreshLoopAsync(cancelSource.Token));
            }
            finally
            {
                monitoringLock.Release();
            }
        }

        /// <summary>
        /// Stops monitoring: the background discovery providers are deactivated and the refresh
        /// (or playback) ends. Waits for it to end unless <paramref name="cancellationToken"/>
        /// fires first.
        /// </summary>
        internal async Task StopAsync(CancellationToken cancellationToken)
        {
            await monitoringLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                foreach (var provider in activeProviders)
                {
                    try
                    {
                        provider.DeactivateBackgroundMonitoring();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn($"Background discovery provider {provider.GetType().Name} could not be deactivated", ex);
                    }
                }

                activeProviders.Clear();

                var task = monitoringTask;
                monitoringCancelSource?.Cancel();
                if (task != null)
                {
                    var cancelled = new TaskCompletionSource<bool>();
                    using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
                    {
                        await Task.WhenAny(task, cancelled.Task).ConfigureAwait(false);
                    }
                }

                monitoringCancelSource?.Dispose();
                monitoringCancelSource = null;
                monitoringTask = null;
            }
            finally
            {
                monitoringLock.Release();
            }
        }

        /// <summary>
        /// Scans the addresses of <paramref name="range"/> for Units of the monitored types, at
        /// most <paramref name="concurrentScans"/> addresses at a time, each for at most
        /// <paramref name="timeout"/>. Every Unit found is added (or updated) and reported to
        /// <paramref name="unitFound"/>; <paramref name="ipProgress"/> is told after each address.
        /// Excluded addresses are skipped (but counted as scanned).
        /// </summary>
        /// <returns>The number of Units found.</returns>
        internal async Task<int> ScanAddressRangeAsync(IPV4AddressRange range, CancellationToken cancellationToken, TimeSpan timeout, int concurrentScans,
            IProgress<UnitDiscoveryEntry> unitFound, IProgress<UnitIPProgressInfo> ipProgress)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            var addresses = range.ToList();
            int total = addresses.Count;
            int scanned = 0;
            int found = 0;
            ipProgress?.Report(new UnitIPProgressInfo(0, total));

            using (var throttle = new SemaphoreSlim(Math.Max(1, concurrentScans)))
            {
                var tasks = addresses.Select(async address =>
                {
                    await throttle.WaitAsync(cancellationToken).ConfigureAwait(false);
                    try
                    {
                        if (!Exclusion.IsExcluded(null, address))
                        {
                            foreach (var entry in await ContactAddressAsync(address, timeout, cancellationToken).ConfigureAwait(false))
                            {
                                Interlocked.Increment(ref found);
                                unitFound?.Report(entry);
                            }
                        }
                    }
                    finally
                    {
                        throttle.Release();
                        ipProgress?.Report(new UnitIPProgressInfo(Interlocked.Increment(ref scanned), total));
                    }
                }).ToList();

                await Task.WhenAll(tasks).ConfigureAwait(false);
            }

            return found;
        }

        /// <summary>
        /// Drops the monitored Units that the exclusion list now covers, telling the listeners.
        /// </summary>
        internal Task RemoveExcludedUnitsAsync()
        {
            List<UnitRecord> removed;
            lock (sync)
            {
                removed = unitsByUuid.Values.Where(r => Exclusion.IsExcluded(r.Uuid, r.Uri)).ToList();
                foreach (var record in removed)
                {
                    unitsByUuid.Remove(record.Uuid);
                }
            }

            foreach (var record in removed)
            {
                Report(record, UnitSnapshotProgressType.Removed);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the state of every monitored Unit again (e.g. after the credentials changed).
        /// </summary>
        internal Task RefreshAllAsync(CancellationToken cancellationToken)
        {
            UnitRecord[] records;
            lock (sync)
            {
                records = unitsByUuid.Values.ToArray();
            }

            return Task.WhenAll(records.Select(r => RefreshUnitAsync(r, cancellationToken)));
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Entry point of the background discovery providers.
        /// </summary>
        private void OnUnitDiscovered(UnitDiscoveryEntry entry)
        {
            if (entry?.Uri == null || string.IsNullOrWhiteSpace(entry.Uuid))
            {
                return;
            }

            var token = monitoringCancelSource?.Token ?? CancellationToken.None;
            Task.Run(async () =>
            {
                try
                {
                    await AddOrUpdateDiscoveredUnitAsync(new UnitDiscoveryEntry(entry.UnitTypeUrn, entry.Uuid, ToServiceUri(entry.Uri)), token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Debug($"Discovered unit {entry.Uuid} could not be added", ex);
                }
            });
        }

        /// <summary>
        /// Contacts every monitored Unit type at <paramref name="address"/> by unicast SSDP and
        /// adds the Units that answer.
        /// </summary>
        private async Task<List<UnitDiscoveryEntry>> ContactAddressAsync(UnitUri address, TimeSpan timeout, CancellationToken cancellationToken)
        {
            var found = new List<UnitDiscoveryEntry>();
            using (var timeoutSource = new CancellationTokenSource(timeout))
            using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token))
            {
                var contactClient = await ResolveAsync<IUnitFirstContactClient>(linkedSource.Token, () => new UnicastSsdpUnitContactClient()).ConfigureAwait(false);
                var contacts = UnitURN.MonitoredUrns.Select(urn => contactClient.ContactUnitAsync(urn, address, linkedSource.Token)).ToArray();
                foreach (var presence in await Task.WhenAll(contacts).ConfigureAwait(false))
                {
                    if (presence.IsPresent && !string.IsNullOrWhiteSpace(presence.Uuid))
                    {
                        var entry = new UnitDiscoveryEntry(presence.UnitTypeUrn, presence.Uuid, presence.Uri);
                        if (await AddOrUpdateDiscoveredUnitAsync(entry, cancellationToken).ConfigureAwait(false) != null)
                        {
                            found.Add(entry);
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Adds the Unit of <paramref name="entry"/>, or updates it when it is monitored already
        /// (replaced when its address changed), with its context and the user's privileges read
        /// from it. Returns null when the Unit is excluded.
        /// </summary>
        private async Task<UnitSnapshot> AddOrUpdateDiscoveredUnitAsync(UnitDiscoveryEntry entry, CancellationToken cancellationToken)
        {
            if (Exclusion.IsExcluded(entry.Uuid, entry.Uri))
            {
                return null;
            }

            var state = await ReadUnitStateAsync(entry.Uri, entry.UnitTypeUrn, cancellationToken).ConfigureAwait(false);

            UnitRecord updated;
            UnitSnapshotProgressType progressType;
            lock (sync)
            {
                unitsByUuid.TryGetValue(entry.Uuid, out UnitRecord existing);
                updated = (existing ?? new UnitRecord { Uuid = entry.Uuid, DeviceType = UnitURN.ToDeviceType(entry.UnitTypeUrn) }).With(r =>
                {
                    r.Urn = entry.UnitTypeUrn ?? r.Urn;
                    r.Uri = entry.Uri;
                    r.IsPresent = true;
                    state.ApplyTo(r);
                });

                progressType = existing == null ? UnitSnapshotProgressType.Added :
                    existing.Uri != entry.Uri ? UnitSnapshotProgressType.Replaced : UnitSnapshotProgressType.Changed;
                if (progressType == UnitSnapshotProgressType.Changed && existing.SameStateAs(updated))
                {
                    return existing.Snapshot;
                }

                unitsByUuid[entry.Uuid] = updated;
            }

            if (state.Context != null)
            {
                contextsByUuid[entry.Uuid] = state.Context;
            }

            Report(updated, progressType);
            return updated.Snapshot;
        }

        /// <summary>
        /// Reads the state of a monitored Unit at its known address. A Unit not present is first
        /// contacted by unicast SSDP, so that a Unit now answering under another UUID is not taken
        /// for it. Listeners are told when the state changed.
        /// </summary>
        private async Task RefreshUnitAsync(UnitRecord record, CancellationToken cancellationToken)
        {
            var uri = record.Uri;
            if (!record.IsPresent)
            {
                var contactClient = await ResolveAsync<IUnitFirstContactClient>(cancellationToken, () => new UnicastSsdpUnitContactClient()).ConfigureAwait(false);
                var presence = await contactClient.ContactUnitAsync(record.Urn, uri, cancellationToken).ConfigureAwait(false);
                if (!presence.IsPresent || !string.Equals(presence.Uuid, record.Uuid, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                uri = presence.Uri ?? uri;
            }

            var state = await ReadUnitStateAsync(uri, record.Urn, cancellationToken).ConfigureAwait(false);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            UnitRecord updated;
            UnitSnapshotProgressType progressType;
            lock (sync)
            {
                if (!unitsByUuid.TryGetValue(record.Uuid, out UnitRecord current))
                {
                    return;
                }

                updated = current.With(r =>
                {
                    r.Uri = uri;
                    r.IsPresent = state.Responsiveness == UnitResponsiveness.Responding;
                    state.ApplyTo(r);
                });

                if (current.SameStateAs(updated))
                {
                    return;
                }

                progressType = current.Uri != uri ? UnitSnapshotProgressType.Replaced : UnitSnapshotProgressType.Changed;
                unitsByUuid[record.Uuid] = updated;
            }

            if (state.Context != null)
            {
                contextsByUuid[record.Uuid] = state.Context;
            }

            Report(updated, progressType);
        }

        /// <summary>
        /// Refreshes every monitored Unit each <see cref="RefreshInterval"/> until cancelled.
        /// </summary>
        private async Task RefreshLoopAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await RefreshAllAsync(cancellationToken).ConfigureAwait(false);
                    await Task.Delay(RefreshInterval, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Log.Warn("Refreshing the monitored units failed", ex);
                }
            }
        }

        /// <summary>
        /// Reads a Unit's context (GET /api/context) and the privileges of the current user on it
        /// (GET /api/users/user/access), with the credentials of <see cref="CredentialsSource"/>
        /// (of <see cref="MaevexCredentialsSource"/> for a Maevex unit). The context is read as
        /// the type of the Unit's kind (<paramref name="urn"/>): a decoder's or a Maevex unit's.
        /// Never throws for web failures: they are reported in the responsiveness.
        /// </summary>
        private async Task<UnitState> ReadUnitStateAsync(UnitUri uri, string urn, CancellationToken cancellationToken)
        {
            var state = new UnitState { Responsiveness = UnitResponsiveness.Responding };
            var credentials = UnitURN.IsMaevex(urn) ? MaevexCredentialsSource?.Invoke() : CredentialsSource?.Invoke();
            var client = new RestWebServiceClientServiceJson(uri.Primary, null)
            {
                UserName = credentials?.UserName,
                Password = credentials?.Password
            };

            try
            {
                state.Context = await ReadContextAsync(client, urn, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is OperationCanceledException)
            {
                state.Responsiveness = ToResponsiveness(ex);
                if (state.Responsiveness != UnitResponsiveness.Responding)
                {
                    return state;
                }
            }

            if (string.IsNullOrEmpty(credentials?.UserName))
            {
                state.Privileges = new UserPrivileges { IsAuthorized = false };
                return state;
            }

            try
            {
                var access = await client.SendRequestAsync("GET", new RetrieveUserAccessRequest(), cancellationToken, RequestTimeout).ConfigureAwait(false);
                state.Privileges = access == null ? null : new UserPrivileges
                {
                    IsAuthorized = access.IsAuthorized || access.IsAdmin || access.IsDefaultAdmin,
                    IsAdmin = access.IsAdmin,
                    IsDefaultAdmin = access.IsDefaultAdmin
                };
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is OperationCanceledException)
            {
                var responsiveness = ToResponsiveness(ex);
                if (responsiveness == UnitResponsiveness.Responding)
                {
                    // The Unit refused the user.
                    state.Privileges = new UserPrivileges { IsAuthorized = false };
                }
                else
                {
                    state.Responsiveness = responsiveness;
                }
            }

            return state;
        }

        /// <summary>
        /// Reads a Unit's context with the request of its kind: an SV2 decoder's as the decoder
        /// context, a Maevex unit's as the Maevex context, an SV2 encoder's as the encoder context,
        /// any other as the common context.
        /// </summary>
        private async Task<Context> ReadContextAsync(RestWebServiceClientServiceJson client, string urn, CancellationToken cancellationToken)
        {
            if (string.Equals(urn, UnitURN.Sv2Decoder, StringComparison.OrdinalIgnoreCase))
            {
                return (await client.SendRequestAsync("GET", new RetrieveDecoderContext(), cancellationToken, RequestTimeout).ConfigureAwait(false))?.Context;
            }

            if (UnitURN.IsMaevex(urn))
            {
                return (await client.SendRequestAsync("GET", new RetrieveMaevexContext(), cancellationToken, RequestTimeout).ConfigureAwait(false))?.Context;
            }

            if (string.Equals(urn, UnitURN.Sv2Encoder, StringComparison.OrdinalIgnoreCase))
            {
                return (await client.SendRequestAsync("GET", new RetrieveEncoderContext(), cancellationToken, RequestTimeout).ConfigureAwait(false))?.Context;
            }

            return (await client.SendRequestAsync("GET", new RetrieveContext(), cancellationToken, RequestTimeout).ConfigureAwait(false))?.Context;
        }

        /// <summary>
        /// An HTTP answer (even an error) means the Unit responds; a timeout or cancellation
        /// means it does not answer in time; anything else that it cannot be reached.
        /// </summary>
        private static UnitResponsiveness ToResponsiveness(Exception ex)
        {
            switch (ex)
            {
                case WebServiceException _:
                    return UnitResponsiveness.Responding;
                case WebException webException when webException.Response is HttpWebResponse:
                    return UnitResponsiveness.Responding;
                case WebException webException when webException.Status == WebExceptionStatus.Timeout:
                case OperationCanceledException _:
                    return UnitResponsiveness.Timeout;
                default:
                    return UnitResponsiveness.Unreachable;
            }
        }

        /// <summary>
        /// Gets the web service URIs of a Unit from the URIs discovery gave (e.g. the address of
        /// its description document): path dropped, and https on the default port unless the URI
        /// is https already (then its port is kept).
        /// </summary>
        private static UnitUri ToServiceUri(UnitUri uri)
        {
            UnitUri result = null;
            foreach (var u in uri.Uris)
            {
                var builder = new UriBuilder(u) { Path = string.Empty, Query = string.Empty, Fragment = string.Empty };
                if (u.Scheme != Uri.UriSchemeHttps)
                {
                    builder.Scheme = Uri.UriSchemeHttps;
                    builder.Port = -1;
                }

                if (result == null)
                {
                    result = new UnitUri(builder.Uri);
                }
                else
                {
                    result.AddUri(builder.Uri);
                }
            }

            return result ?? uri;
        }

        private UnitRecord FindByHost(string host)
        {
            lock (sync)
            {
                return unitsByUuid.Values.FirstOrDefault(r => r.Uri.Uris.Any(u => string.Equals(u.Host, host, StringComparison.OrdinalIgnoreCase)));
            }
        }

        /// <summary>
        /// Resolves a service from the KVMClient container, or creates it with
        /// <paramref name="fallback"/> when no container is built or it has no such service.
        /// </summary>
        private static async Task<T> ResolveAsync<T>(CancellationToken cancellationToken, Func<T> fallback)
        {
            var container = IoCContainer.Instance;
            if (container != null && container.IsRegistered<T>())
            {
                return await container.ResolveAsync<T>(cancellationToken).ConfigureAwait(false);
            }

            return fallback();
        }

        /// <summary>
        /// Tells every listener about the Unit, and records it when recording is active.
        /// </summary>
        private void Report(UnitRecord record, UnitSnapshotProgressType progressType)
        {
            var progressSnapshot = new UnitProgressSnapshot(record.Snapshot, progressType);
            IProgress<UnitProgressSnapshot>[] listeners;
            lock (progressListeners)
            {
                listeners = progressListeners.ToArray();
            }

            foreach (var listener in listeners)
            {
                try
                {
                    listener.Report(progressSnapshot);
                }
                catch (Exception ex)
                {
                    Log.Error("A unit progress listener failed", ex);
                }
            }

            Record(record, progressType);
        }

        #endregion Private Methods

        #region Recording and playback

        /// <summary>
        /// Appends the reported Unit to the recording file, one JSON line per report.
        /// </summary>
        private void Record(UnitRecord record, UnitSnapshotProgressType progressType)
        {
            lock (recordingSync)
            {
                if (recordingOptions == null)
                {
                    return;
                }

                try
                {
                    var line = JsonSerializer.SerializeToString(new RecordedUnit(record, progressType));
                    File.AppendAllText(GetRecordingPath(recordingOptions), line + Environment.NewLine);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    Log.Warn("The unit could not be recorded", ex);
                }
            }
        }

        /// <summary>
        /// Reports the recorded Units again, at their recorded pace unless fast-forwarded, until
        /// the end of the file or cancellation.
        /// </summary>
        private async Task PlaybackAsync(DebugOptions debugOptions, CancellationToken cancellationToken)
        {
            var path = GetRecordingPath(debugOptions);
            if (!File.Exists(path))
            {
                Log.Warn($"Playback file {path} not found");
                return;
            }

            DateTime? previousTime = null;
            foreach (var line in File.ReadLines(path))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                RecordedUnit recorded;
                try
                {
                    recorded = JsonSerializer.DeserializeFromString<RecordedUnit>(line);
                }
                catch (Exception ex)
                {
                    Log.Warn("Skipped an unreadable playback line", ex);
                    continue;
                }

                if (recorded?.Uuid == null || recorded.Uris == null || recorded.Uris.Length == 0)
                {
                    continue;
                }

                if (!debugOptions.IsPlaybackFastForwarded && previousTime.HasValue && recorded.Time > previousTime.Value)
                {
                    try
                    {
                        await Task.Delay(recorded.Time - previousTime.Value, cancellationToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                }

                previousTime = recorded.Time;
                var record = recorded.ToRecord();
                lock (sync)
                {
                    if (recorded.ProgressType == UnitSnapshotProgressType.Removed)
                    {
                        unitsByUuid.Remove(record.Uuid);
                    }
                    else
                    {
                        unitsByUuid[record.Uuid] = record;
                    }
                }

                if (record.Context != null)
                {
                    contextsByUuid[record.Uuid] = record.Context;
                }

                Report(record, recorded.ProgressType);
            }
        }

        private static string GetRecordingPath(DebugOptions debugOptions)
        {
            return string.IsNullOrWhiteSpace(debugOptions?.RecordingLocation) ? DebugOptions.DefaultRecordingFileName : debugOptions.RecordingLocation;
        }

        /// <summary>
        /// One line of a recording file.
        /// </summary>
        private sealed class RecordedUnit
        {
            public RecordedUnit()
            {
            }

            public RecordedUnit(UnitRecord record, UnitSnapshotProgressType progressType)
            {
                Time = DateTime.UtcNow;
                ProgressType = progressType;
                Urn = record.Urn;
                Uuid = record.Uuid;
                Uris = record.Uri.Uris.Select(u => u.ToString()).ToArray();
                IsPresent = record.IsPresent;
                Responsiveness = record.Responsiveness;
                UserPrivileges = record.Privileges;
                DeviceType = record.DeviceType;
                Context = record.Context;
                LastKnownFriendlyName = record.LastKnownFriendlyName;
                DetailedDeviceType = record.DetailedDeviceType;
                ProductName = record.ProductName;
            }

            public DateTime Time { get; set; }
            public UnitSnapshotProgressType ProgressType { get; set; }
            public string Urn { get; set; }
            public string Uuid { get; set; }
            public string[] Uris { get; set; }
            public bool IsPresent { get; set; }
            public UnitResponsiveness Responsiveness { get; set; }
            public UserPrivileges UserPrivileges { get; set; }
            public DeviceType DeviceType { get; set; }
            public Context Context { get; set; }
            public string LastKnownFriendlyName { get; set; }
            public DetailedDeviceType DetailedDeviceType { get; set; }
            public string ProductName { get; set; }

            public UnitRecord ToRecord()
            {
                var uri = new UnitUri(Uris[0]);
                foreach (var alternate in Uris.Skip(1))
                {
                    uri.AddUri(new Uri(alternate));
                }

                return new UnitRecord
                {
                    Urn = Urn,
                    Uuid = Uuid,
                    Uri = uri,
                    IsPresent = IsPresent,
                    Responsiveness = Responsiveness,
                    Privileges = UserPrivileges,
                    DeviceType = DeviceType,
                    Context = Context,
                    LastKnownFriendlyName = LastKnownFriendlyName,
                    DetailedDeviceType = DetailedDeviceType,
                    ProductName = ProductName
                }.Seal();
            }
        }

        #endregion Recording and playback

        #region Unit records

        /// <summary>
        /// What reading a Unit gave.
        /// </summary>
        private sealed class UnitState
        {
            public Context Context { get; set; }
            public UserPrivileges Privileges { get; set; }
            public UnitResponsiveness Responsiveness { get; set; }

            /// <summary>
            /// Applies the state to a record being built; a context or privileges not read keep
            /// the record's.
            /// </summary>
            public void ApplyTo(UnitRecord record)
            {
                record.Responsiveness = Responsiveness;
                if (Context != null)
                {
                    record.ApplyContext(Context);
                }

                if (Privileges != null)
                {
                    record.Privileges = Privileges;
                }
            }
        }

        /// <summary>
        /// The state of a monitored Unit, with its snapshot built once it is sealed.
        /// </summary>
        private sealed class UnitRecord
        {
            public string Urn { get; set; }
            public string Uuid { get; set; }
            public UnitUri Uri { get; set; }
            public bool IsPresent { get; set; }
            public UnitResponsiveness Responsiveness { get; set; }
            public UserPrivileges Privileges { get; set; }
            public DeviceType DeviceType { get; set; }
            public Context Context { get; set; }
            public string PhysicalAddress { get; set; }
            public string LastKnownFriendlyName { get; set; }
            public DetailedDeviceType DetailedDeviceType { get; set; }
            public string ProductName { get; set; }
            public HashSet<string> PhysicalAddresses { get; set; }
            public UnitSnapshot Snapshot { get; private set; }

            /// <summary>
            /// Takes the Unit's class, type and friendly name from its context.
            /// </summary>
            public void ApplyContext(Context context)
            {
                // Settings read alike keep the objects already known: the settings pages compare
                // them by reference, so a change of statistics or information alone changes none.
                if (Context != null && !ReferenceEquals(Context, context))
                {
                    context.CommonSettings = Kept(Context.CommonSettings, context.CommonSettings);
                    context.RxSettings = Kept(Context.RxSettings, context.RxSettings);
                    context.TxSettings = Kept(Context.TxSettings, context.TxSettings);
                }

                Context = context;
                if (context.CommonInformation != null)
                {
                    if (context.CommonInformation.DeviceType != DeviceType.Unknown)
                    {
                        DeviceType = context.CommonInformation.DeviceType;
                    }

                    DetailedDeviceType = context.CommonInformation.DetailedDeviceType;
                }

                if (!string.IsNullOrEmpty(context.CommonSettings?.FriendlyName))
                {
                    LastKnownFriendlyName = context.CommonSettings.FriendlyName;
                }
            }

            private static T Kept<T>(T known, T read) where T : class =>
                JsonSerializer.SerializeToString(known) == JsonSerializer.SerializeToString(read) ? known : read;

            /// <summary>
            /// Returns a sealed copy of this record changed by <paramref name="change"/>.
            /// </summary>
            public UnitRecord With(Action<UnitRecord> change)
            {
                var copy = (UnitRecord)MemberwiseClone();
                change(copy);
                return copy.Seal();
            }

            /// <summary>
            /// Builds the snapshot of the record; the record must not change afterwards.
            /// </summary>
            public UnitRecord Seal()
            {
                Snapshot = new UnitSnapshot(Urn, Uuid, IsPresent, Uri, Responsiveness, Privileges, DeviceType, Context, null,
                    PhysicalAddress, LastKnownFriendlyName, DetailedDeviceType, ProductName, PhysicalAddresses);
                return this;
            }

            /// <summary>
            /// Gets a value indicating whether both records describe the Unit alike (the context
            /// compared by its JSON).
            /// </summary>
            public bool SameStateAs(UnitRecord other)
            {
                return other != null &&
                    Urn == other.Urn &&
                    Uri == other.Uri &&
                    IsPresent == other.IsPresent &&
                    Responsiveness == other.Responsiveness &&
                    Privileges?.IsAuthorized == other.Privileges?.IsAuthorized &&
                    Privileges?.IsAdmin == other.Privileges?.IsAdmin &&
                    Privileges?.IsDefaultAdmin == other.Privileges?.IsDefaultAdmin &&
                    DeviceType == other.DeviceType &&
                    LastKnownFriendlyName == other.LastKnownFriendlyName &&
                    (ReferenceEquals(Context, other.Context) ||
                     JsonSerializer.SerializeToString(Context) == JsonSerializer.SerializeToString(other.Context));
            }
        }

        #endregion Unit records
    }
}
