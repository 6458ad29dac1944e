/*
 * Models one receiver aggregation as a source: its connection mapping, the audio, back-channel and
 * RS-232 routing mirrored from that mapping as bindable properties, and one thumbnail per output.
 * ActivateViewModel loads the mapping, fetching it from the receiver when absent, clones it,
 * builds the thumbnails and registers for updates of each member transmitter; DeactivateViewModel
 * unregisters. Receiver snapshots update presence, preview rights and connectability. For the
 * editable copy, a higher aggregations mark triggers a fetch of the stored aggregation and, when
 * it differs from the edited one, the static refresh event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppAndDevice;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Source entry for one aggregation of a receiver: its name, its connection mapping (layout of
    /// each output, audio, back-channel and RS-232 routing) and one thumbnail per output. The
    /// listed sources are built from the receiver's aggregation list; the copy being edited is
    /// built with <c>isEditable</c> and asks for a refresh when the aggregation changes on the
    /// receiver during the edit.
    /// </summary>
    public class RxAggregationSourceViewModel : RxSourceViewModel
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Raised by the aggregation being edited when the receiver reports a newer aggregations
        /// mark and the stored aggregation differs from the edited one. It carries the aggregation
        /// as stored on the receiver.
        /// </summary>
        public static event EventHandler<EventArgs<AggregationConfigDetails>> RefreshEditionViewModelRequested;

        /// <summary>
        /// Fixed at construction; only the editable copy reuses its thumbnails in BuildThumbnails
        /// and watches the receiver for outside changes.
        /// </summary>
        private readonly bool isEditable;

        /// <summary>
        /// Last aggregations mark seen; -1 means not known yet, and ActivateViewModel then takes
        /// the receiver's current mark, so only later increases count as changes.
        /// </summary>
        private long aggregationsMark;

        /// <summary>
        /// Set while a fetch from RequestRefreshIfChangedAsync runs, so overlapping snapshots start
        /// no second fetch.
        /// </summary>
        private bool refreshInProgress;

        /// <summary>
        /// Uuids registered with the unit registry, so each is registered once and unregistered
        /// once however often RegisterTransmitters runs.
        /// </summary>
        private readonly HashSet<string> registeredTransmitters = new HashSet<string>();

        /// <summary>
        /// True while OnThumbnailsUpdated is registered; UnregisterTransmitters removes transmitter
        /// previews only when it is true.
        /// </summary>
        private bool isThumbnailsHandlerRegistered;

        /// <summary>
        /// Listed aggregation of a receiver; the content comes with <see cref="ActivateViewModel"/>.
        /// </summary>
        public RxAggregationSourceViewModel(string receiverUuid, string aggregationId)
            : base(receiverUuid)
        {
            this.ConnectionId = aggregationId;
            this.SourceType = RxSourceType.Aggregation;
            this.aggregationsMark = -1;
        }

        /// <summary>
        /// Aggregation built from given content (a new aggregation, an edited copy or a cached copy
        /// of the edit). The thumbnails are taken as they are.
        /// </summary>
        public RxAggregationSourceViewModel(
            string receiverUuid,
            string name,
            string aggregationId,
            ConnectionMapping connectionMapping,
            ObservableCollection<RxThumbnailInfoViewModel> thumbnailInfo,
            bool isEditable,
            long aggregationsMark = -1)
            : this(receiverUuid, aggregationId)
        {
            this.isEditable = isEditable;
            this.aggregationsMark = aggregationsMark;
            this.Name = name;
            // A null mapping is replaced by an empty one, so this copy always has a mapping to
            // write the routing into.
            this.UpdateConnectionMapping(connectionMapping ?? new ConnectionMapping());

            if (thumbnailInfo != null)
            {
                foreach (var thumbnail in thumbnailInfo)
                {
                    this.ThumbnailInfo.Add(thumbnail);
                }
            }
        }

        #region Properties

        /// <summary>
        /// Tiled layouts the receiver offers; used to show the layout of a tiled output.
        /// </summary>
        public List<DisplayOutputLayoutRegions> AvailableTiledLayouts { get; set; } = new List<DisplayOutputLayoutRegions>();

        bool isViewModelActive;

        /// <summary>
        /// Whether the view model is in use (activated and not yet deactivated).
        /// </summary>
        public bool IsViewModelActive
        {
            get { return isViewModelActive; }
            set
            {
                if (value != isViewModelActive)
                {
                    isViewModelActive = value;
                    SignalPropertyChanged("IsViewModelActive");
                }
            }
        }

        /// <summary>
        /// Set before a receiver snapshot is passed on when that snapshot comes from the app's own
        /// apply: the aggregation changes it reports are then not treated as outside changes.
        /// </summary>
        public bool SkipAggregationChangesOnUpdate { get; set; }

        AudioOutputSource headphoneAudioSource;

        public AudioOutputSource HeadphoneAudioSource
        {
            get { return headphoneAudioSource; }
            set
            {
                if (value != headphoneAudioSource)
                {
                    headphoneAudioSource = value;
                    // Like the other routing setters, this writes the value through to the mapping
                    // when there is one, so the mapping holds what the view shows; without a
                    // mapping only the property changes.
                    if (ConnectionMapping != null)
                    {
                        ConnectionMapping.HeadphoneAudioSource = value;
                    }
                    SignalPropertyChanged("HeadphoneAudioSource");
                }
            }
        }

        RxRegionAudioPlaybackSelection headphoneSourceRegion;

        public RxRegionAudioPlaybackSelection HeadphoneSourceRegion
        {
            get { return headphoneSourceRegion; }
            set
            {
                if (value != headphoneSourceRegion)
                {
                    headphoneSourceRegion = value;
                    if (ConnectionMapping != null)
                    {
                        ConnectionMapping.HeadphoneSourceRegion = value;
                    }
                    SignalPropertyChanged("HeadphoneSourceRegion");
                }
            }
        }

        AudioOutputSource lineOutAudioSource;

        public AudioOutputSource LineOutAudioSource
        {
            get { return lineOutAudioSource; }
            set
            {
                if (value != lineOutAudioSource)
                {
                    lineOutAudioSource = value;
                    if (ConnectionMapping != null)
                    {
                        ConnectionMapping.LineoutAudioSource = value;
                    }
                    SignalPropertyChanged("LineOutAudioSource");
                }
            }
        }

        RxRegionAudioPlaybackSelection lineOutSourceRegion;

        public RxRegionAudioPlaybackSelection LineOutSourceRegion
        {
            get { return lineOutSourceRegion; }
            set
            {
                if (value != lineOutSourceRegion)
                {
                    lineOutSourceRegion = value;
                    if (ConnectionMapping != null)
                    {
                        ConnectionMapping.LineoutSourceRegion = value;
                    }
                    SignalPropertyChanged("LineOutSourceRegion");
                }
            }
        }

        RxBackChannelAudioSource backChannelSource;

        public RxBackChannelAudioSource BackChannelSource
        {
            get { return backChannelSource; }
            set
            {
                if (value != backChannelSource)
                {
                    backChannelSource = value;
                    if (ConnectionMapping != null)
                    {
                        ConnectionMapping.AudioBackChannelSource = value;
                    }
                    SignalPropertyChanged("BackChannelSource");
                }
            }
        }

        RxBackChannelAudioDestination backChannelDestination;

        public RxBackChannelAudioDestination BackChannelDestination
        {
            get { return backChannelDestination; }
            set
            {
                if (value != backChannelDestination)
                {
                    backChannelDestination = value;
                    if (ConnectionMapping != null)
                    {
                        ConnectionMapping.AudioBackChannelDestination = value;
                    }
                    SignalPropertyChanged("BackChannelDestination");
                }
            }
        }

        RxRegionSelection backChannelDestinationRegion;

        public RxRegionSelection BackChannelDestinationRegion
        {
            get { return backChannelDestinationRegion; }
            set
            {
                if (value != backChannelDestinationRegion)
                {
                    backChannelDestinationRegion = value;
                    if (ConnectionMapping != null)
                    {
                        ConnectionMapping.AudioBackChannelDestinationRegion = value;
                    }
                    SignalPropertyChanged("BackChannelDestinationRegion");
                }
            }
        }

        RxRS232Destination rs232Destination;

        /// <summary>
        /// Where the RS-232 data goes. The mapping keeps only the destination region: none, a
        /// region of a tiled output, or the output whose source gets the data.
        /// </summary>
        public RxRS232Destination Rs232Destination
        {
            get { return rs232Destination; }
            set
            {
                if (value != rs232Destination)
                {
                    rs232Destination = value;

                    // NONE clears the region. TILED_LAYOUT leaves the region as it is, for a
                    // region of a tiled output to be picked. Any other value points the region at
                    // an output as below.
                    if (value == RxRS232Destination.NONE)
                    {
                        Rs232DestinationRegion = null;
                    }
                    else if (value != RxRS232Destination.TILED_LAYOUT)
                    {
                        // A display based destination points at the first fixed output (the
                        // first extended output for the extended content choices).
                        bool extended = value == RxRS232Destination.EXTENDED_CONTENT_BREAK || value == RxRS232Destination.EXTENDED_CONTENT_BREAK_AWARE;
                        var outputs = ConnectionMapping?.DisplayOutputLayoutById?
                            .Where(o => o.Value != null && o.Value.Layout != DisplayOutputLayoutType.TILED)
                            .Select(o => o.Key)
                            .OrderBy(o => o.ToIndex())
                            .ToList() ?? new List<RxDisplayOutputId>();
                        // Outputs are sorted by index. Extended choices take the first non-tiled
                        // output with index 2 or more; the others take the first with index below
                        // 2. Example: with non-tiled outputs at indexes 1 and 3,
                        // CONFIGURED_DISPLAY_OUTPUT_BREAK_AWARE picks index 1 and
                        // EXTENDED_CONTENT_BREAK picks index 3.
                        var outputId = outputs.FirstOrDefault(o => extended ? o.ToIndex() >= 2 : o.ToIndex() < 2);
                        // When no output matches, the fixed default output of that group is used.
                        if (outputId == RxDisplayOutputId.NONE)
                        {
                            outputId = extended ? RxDisplayOutputId.Bottom_Left : RxDisplayOutputId.Top_Left;
                        }

                        // Set through the property so the mapping and the thumbnails' RS-232 flags
                        // follow; region 0 is always used here.
                        Rs232DestinationRegion = new RxRegionSelection { DisplayOutputId = outputId, RegionId = 0 };
                    }

                    SignalPropertyChanged("Rs232Destination");
                }
            }
        }

        RxRegionSelection rs232DestinationRegion;

        public RxRegionSelection Rs232DestinationRegion
        {
            get { return rs232DestinationRegion; }
            set
            {
                if (value != rs232DestinationRegion)
                {
                    rs232DestinationRegion = value;
                    if (ConnectionMapping != null)
                    {
                        ConnectionMapping.Rs232DestinationRegion = value;
                    }
                    // Flags are recomputed after the mapping is written, on every real change of
                    // the region.
                    UpdateRs232DestinationFlags();
                    SignalPropertyChanged("Rs232DestinationRegion");
                }
            }
        }

        /// <summary>
        /// Other names under which the same aggregation (same mapping) is stored on other
        /// receivers; filled when several receivers are edited together.
        /// </summary>
        public ObservableCollection<string> AlternateNames { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Adds a name to <see cref="AlternateNames"/> once.
        /// </summary>
        public void AddAlternateName(string name)
        {
            // Null, empty and already present names are ignored.
            if (!string.IsNullOrEmpty(name) && !AlternateNames.Contains(name))
            {
                AlternateNames.Add(name);
            }
        }

        #endregion

        #region Static helpers

        /// <summary>
        /// Uuids of the transmitters whose streams the mapping shows (fixed and tiled outputs).
        /// </summary>
        public static HashSet<string> RetrieveTransmittersFromAggregation(ConnectionMapping connectionMapping)
        {
            var transmitters = new HashSet<string>();
            if (connectionMapping?.DisplayOutputLayoutById == null)
            {
                return transmitters;
            }

            // Only valid, non-null streams count; the set reduces a transmitter shown on several
            // outputs or ports to one uuid.
            foreach (var layout in connectionMapping.DisplayOutputLayoutById.Values.Where(l => l?.Streams != null))
            {
                foreach (var stream in layout.Streams.Where(s => s != null && s.IsValid()))
                {
                    transmitters.Add(stream.Uuid);
                }
            }

            return transmitters;
        }

        /// <summary>
        /// Whether a connection id is an aggregation id (a GUID) rather than a transmitter uuid.
        /// </summary>
        public static bool IsValidGUID(string connectionId)
        {
            // Guid.TryParse accepts the usual GUID text forms and returns false for null or empty
            // ids.
            return Guid.TryParse(connectionId, out _);
        }

        /// <summary>
        /// RS-232 destination matching an output showing a fixed source: the first two outputs are
        /// the configured displays, the other two the extended content.
        /// </summary>
        public static RxRS232Destination GetRs232DestinationFromDisplayOutputId(RxDisplayOutputId displayOutputId)
        {
            // Indexes 0 and 1 give the configured-display choice, 2 and 3 the extended-content
            // choice, and anything else NONE; only the break-aware variants are ever returned.
            int index = displayOutputId.ToIndex();
            if (index == 0 || index == 1)
            {
                return RxRS232Destination.CONFIGURED_DISPLAY_OUTPUT_BREAK_AWARE;
            }
            if (index == 2 || index == 3)
            {
                return RxRS232Destination.EXTENDED_CONTENT_BREAK_AWARE;
            }
            return RxRS232Destination.NONE;
        }

        #endregion

        /// <summary>
        /// Equal to another aggregation source with the same id, name and mapping, so an edited copy
        /// or the baseline copy of an aggregation compares equal while unchanged.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is RxAggregationSourceViewModel other
                && other.ConnectionId == ConnectionId
                && other.Name == Name
                && other.ConnectionMapping == ConnectionMapping;
        }

        public override int GetHashCode()
        {
            // The hash uses the id only, which agrees with Equals since equal sources share the
            // id; a null id hashes to 0.
            return ConnectionId?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// An aggregation has at most one dynamic output, so an empty tile can become dynamic only
        /// while no output is dynamic yet.
        /// </summary>
        public bool CanSetDynamicSource()
        {
            // Reads the thumbnails, so the answer reflects what BuildThumbnails last produced.
            return !ThumbnailInfo.Any(t => t.SourceType == RxSourceType.Dynamic);
        }

        /// <summary>
        /// Takes a new mapping and reads the audio, back-channel and RS-232 routing from it.
        /// </summary>
        public void UpdateConnectionMapping(ConnectionMapping connectionMapping)
        {
            // The mapping is stored first so the property setters below write their values into
            // the new mapping, not into the previous one.
            ConnectionMapping = connectionMapping;
            if (connectionMapping == null)
            {
                DynamicStreamPresent = false;
                return;
            }

            HeadphoneAudioSource = connectionMapping.HeadphoneAudioSource;
            HeadphoneSourceRegion = connectionMapping.HeadphoneSourceRegion;
            LineOutAudioSource = connectionMapping.LineoutAudioSource;
            LineOutSourceRegion = connectionMapping.LineoutSourceRegion;
            BackChannelSource = connectionMapping.AudioBackChannelSource;
            BackChannelDestination = connectionMapping.AudioBackChannelDestination;
            BackChannelDestinationRegion = connectionMapping.AudioBackChannelDestinationRegion;
            // The region field is written directly, bypassing the setter's write-back and flag
            // update; the flags are updated once at the end.
            rs232DestinationRegion = connectionMapping.Rs232DestinationRegion;
            SignalPropertyChanged("Rs232DestinationRegion");

            // A display based destination chosen by the user stays as it is while its output
            // still shows a fixed source; otherwise it follows the region.
            var derived = DeriveRs232Destination(connectionMapping);
            bool keep = derived != RxRS232Destination.NONE && derived != RxRS232Destination.TILED_LAYOUT
                && rs232Destination != RxRS232Destination.NONE && rs232Destination != RxRS232Destination.TILED_LAYOUT;
            // Example: the chosen destination is EXTENDED_CONTENT_BREAK and the region is on
            // output index 2, which derives EXTENDED_CONTENT_BREAK_AWARE. Both are display based,
            // so the choice stays. If the region moves to a tiled output, the derived TILED_LAYOUT
            // replaces it. The field is written directly because the setter would rewrite the
            // region.
            if (!keep && derived != rs232Destination)
            {
                rs232Destination = derived;
                SignalPropertyChanged("Rs232Destination");
            }

            // Any output with a DYNAMIC layout marks a dynamic stream as present; a missing layout
            // table gives false.
            DynamicStreamPresent = connectionMapping.DisplayOutputLayoutById?.Values.Any(l => l?.Layout == DisplayOutputLayoutType.DYNAMIC) ?? false;
            UpdateRs232DestinationFlags();
        }

        /// <summary>
        /// Shows the aggregation given: name, mapping and one thumbnail per output. A config
        /// without mapping is read from the receiver first.
        /// </summary>
        /// <returns>false when there is nothing to show.</returns>
        public async Task<bool> ActivateViewModel(AggregationConfigDetails config, bool includeTransmitterPreviews = false)
        {
            if (config == null)
            {
                return false;
            }

            try
            {
                if (config.ConnectionMapping == null)
                {
                    // A config without a mapping is only a reference. The stored aggregation is
                    // fetched using the unit address from the latest receiver snapshot, or from
                    // the registry's snapshot.
                    var rxSnapshot = LatestRxSnapshot ?? UnitDistributionCenter.Instance.GetUnit(ReceiverUuid);
                    var stored = await UnitAccess.Instance.SV2Controller.GetAggregationAsync(ReceiverUuid, rxSnapshot?.UnitUri, config.Id, CancellationToken.None);
                    if (stored?.ConnectionMapping == null)
                    {
                        return false;
                    }
                    config = stored;
                }

                IncludeTransmitterPreviews = includeTransmitterPreviews;
                Name = config.Name;
                ConnectionId = config.Id;
                // The mapping is cloned, so edits through the routing setters never change the
                // config passed in.
                UpdateConnectionMapping(config.ConnectionMapping.DeepClone() as ConnectionMapping);

                // Only an unknown mark is initialized. A mark given to the constructor is kept, so
                // a cached edit still detects changes made since it was taken; with no receiver
                // information the mark starts at 0.
                if (aggregationsMark < 0)
                {
                    aggregationsMark = (LatestRxSnapshot ?? UnitDistributionCenter.Instance.GetUnit(ReceiverUuid))?.Context?.RxInformation?.AggregationsMark ?? 0;
                }

                // Thumbnails are built before registering, since registration takes the
                // transmitter uuids from them.
                BuildThumbnails();
                RegisterTransmitters();
                IsViewModelActive = true;
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including the fetch, is logged and reported as nothing to show, and
                // IsViewModelActive is not set.
                Log.Error((object)ex);
                return false;
            }
        }

        public override void DeactivateViewModel()
        {
            // Marked inactive first, so transmitter snapshot callbacks arriving during
            // unregistration return without touching the thumbnails.
            IsViewModelActive = false;
            UnregisterTransmitters();
        }

        /// <summary>
        /// Turns the transmitter previews on or off and rebuilds the thumbnails from the config.
        /// </summary>
        public void UpdatePreviewProcessing(AggregationConfigDetails config, bool includePreviews)
        {
            IncludeTransmitterPreviews = includePreviews;
            if (config?.ConnectionMapping != null && config.ConnectionMapping != ConnectionMapping)
            {
                UpdateConnectionMapping(config.ConnectionMapping.DeepClone() as ConnectionMapping);
            }

            // Registration depends on IncludeTransmitterPreviews, so an active view model
            // registers again to add or remove previews; an inactive one applies the new setting
            // at its next activation.
            if (IsViewModelActive)
            {
                UnregisterTransmitters();
                BuildThumbnails();
                RegisterTransmitters();
            }
        }

        public override void UpdateRxUnitSnapshot(UnitSnapshot snapshot)
        {
            base.UpdateRxUnitSnapshot(snapshot);

            var rxInformation = snapshot?.Context?.RxInformation;
            var allowedUnits = snapshot?.Context?.CommonSettings?.AllowedUnits;

            IsPresent = snapshot?.IsPresent ?? false;
            IsAccessible = snapshot?.Responsiveness == UnitResponsiveness.Responding;
            // Connected only when the receiver reports this aggregation's id as its connection; a
            // null id never matches.
            IsRxConnectedToThisSource = rxInformation?.ConnectionId != null && rxInformation.ConnectionId == ConnectionId;
            IsConnectedToThisDevice = IsRxConnectedToThisSource;

            foreach (var thumbnail in ThumbnailInfo.Where(t => !string.IsNullOrEmpty(t.Uuid)))
            {
                // A preview is allowed only for transmitters listed in the receiver's allowed
                // units; without that list, no preview is allowed.
                thumbnail.IsPreviewAllowed = allowedUnits?.Contains(thumbnail.Uuid) ?? false;
            }

            UpdateConnectableState();

            // Only the editable copy watches for outside changes, and only while active. The mark
            // is stored before the check so the same mark never triggers twice, and snapshots from
            // the app's own apply only advance the mark.
            if (isEditable && IsViewModelActive && rxInformation != null)
            {
                if (rxInformation.AggregationsMark > aggregationsMark)
                {
                    aggregationsMark = rxInformation.AggregationsMark;
                    if (!SkipAggregationChangesOnUpdate)
                    {
                        RequestRefreshIfChangedAsync(snapshot);
                    }
                }
            }
        }

        #region Private

        /// <summary>
        /// Connectable unless no transmitter of the aggregation can be connected (an aggregation
        /// with only dynamic or unused outputs stays connectable).
        /// </summary>
        private void UpdateConnectableState()
        {
            var transmitters = RetrieveTransmittersFromAggregation(ConnectionMapping);
            // Example: a mapping with only dynamic or empty outputs has no transmitters and is
            // connectable. With transmitters A and B, where A is absent and B responds and is
            // detected, the aggregation is still connectable.
            if (transmitters.Count == 0)
            {
                ConnectableState = ConnectableState.Connectable;
                return;
            }

            // When the receiver reports no detected list, or there is no receiver snapshot, the
            // detection condition passes.
            bool anyConnectable = transmitters.Any(uuid =>
            {
                var txSnapshot = UnitDistributionCenter.Instance.GetUnit(uuid);
                return txSnapshot != null
                    && txSnapshot.IsPresent
                    && txSnapshot.Responsiveness == UnitResponsiveness.Responding
                    && (LatestRxSnapshot?.Context?.RxInformation?.TransmittersDetected?.Contains(uuid) ?? true);
            });

            ConnectableState = anyConnectable ? ConnectableState.Connectable : ConnectableState.AggregationAllTxUnconnectable;
        }

        private async void RequestRefreshIfChangedAsync(UnitSnapshot snapshot)
        {
            // A fetch already running absorbs this call; the caller has already advanced the mark.
            if (refreshInProgress)
            {
                return;
            }

            refreshInProgress = true;
            try
            {
                var stored = await UnitAccess.Instance.SV2Controller.GetAggregationAsync(snapshot.Uuid, snapshot.UnitUri, ConnectionId, CancellationToken.None);
                // IsViewModelActive is checked after the await, because the edit may have been
                // closed while the fetch ran.
                if (stored?.ConnectionMapping != null && IsViewModelActive && HasChanged(stored))
                {
                    RefreshEditionViewModelRequested?.Invoke(this, new EventArgs<AggregationConfigDetails>(stored));
                }
            }
            catch (Exception ex)
            {
                Log.Error((object)ex);
            }
            finally
            {
                refreshInProgress = false;
            }
        }

        private bool HasChanged(AggregationConfigDetails stored)
        {
            if (stored.Name != Name)
            {
                return true;
            }

            // Mappings are compared by their JSON text, so equal content counts as unchanged even
            // for different instances; a null mapping reads as an empty string.
            var serializer = new Func<ConnectionMapping, string>(m => m == null ? string.Empty : ServiceStack.Text.JsonSerializer.SerializeToString(m));
            return serializer(stored.ConnectionMapping) != serializer(ConnectionMapping);
        }

        private static RxRS232Destination DeriveRs232Destination(ConnectionMapping connectionMapping)
        {
            var region = connectionMapping?.Rs232DestinationRegion;
            // No region, or a region on NONE, means no RS-232 destination.
            if (region == null || region.DisplayOutputId == RxDisplayOutputId.NONE)
            {
                return RxRS232Destination.NONE;
            }

            // A region on an output with a tiled layout derives TILED_LAYOUT; otherwise the output
            // index picks the display based choice.
            if (connectionMapping.DisplayOutputLayoutById != null
                && connectionMapping.DisplayOutputLayoutById.TryGetValue(region.DisplayOutputId, out var layout)
                && layout?.Layout == DisplayOutputLayoutType.TILED)
            {
                return RxRS232Destination.TILED_LAYOUT;
            }

            return GetRs232DestinationFromDisplayOutputId(region.DisplayOutputId);
        }

        private void UpdateRs232DestinationFlags()
        {
            foreach (var thumbnail in ThumbnailInfo)
            {
                // Thumbnails number outputs from 1, so a region on the output with index 0 flags
                // the thumbnail whose OutputIndex is 1.
                thumbnail.IsRS232Destination = rs232DestinationRegion != null
                    && rs232DestinationRegion.DisplayOutputId != RxDisplayOutputId.NONE
                    && rs232DestinationRegion.DisplayOutputId.ToIndex() + 1 == thumbnail.OutputIndex;
            }
        }

        /// <summary>
        /// One thumbnail per output of the mapping (output indexes are 1-based). An edited copy
        /// keeps its entries (one per physical output) and only updates them.
        /// </summary>
        private void BuildThumbnails()
        {
            var layouts = ConnectionMapping?.DisplayOutputLayoutById ?? new Dictionary<RxDisplayOutputId, DisplayOutputLayout>();

            // The editable copy keeps one entry per physical output, whether filled or not, and
            // only refreshes each one. Other copies are rebuilt from the mapping's non-null
            // layouts only.
            if (isEditable && ThumbnailInfo.Count > 0)
            {
                foreach (var thumbnail in ThumbnailInfo)
                {
                    int outputIndex = thumbnail.OutputIndex;
                    // OutputIndex is 1-based, so OutputIndex 3 passes port index 2 to
                    // FromPortIndex; a missing layout yields a NoSource thumbnail. The index is
                    // saved before Reset and Update and set again afterwards, so the entry stays
                    // on its output whatever those calls change.
                    var outputId = RxDisplayOutputIdHelper.FromPortIndex(outputIndex - 1);
                    layouts.TryGetValue(outputId, out var layout);
                    thumbnail.Reset();
                    thumbnail.Update(CreateThumbnail(layout));
                    thumbnail.OutputIndex = outputIndex;
                    thumbnail.IsEditable = true;
                }
            }
            else
            {
                ThumbnailInfo.Clear();
                foreach (var pair in layouts.Where(l => l.Value != null).OrderBy(l => l.Key.ToIndex()))
                {
                    var thumbnail = CreateThumbnail(pair.Value);
                    // Example: layouts for outputs with indexes 0 and 2 give two thumbnails, with
                    // OutputIndex 1 and 3, in that order.
                    thumbnail.OutputIndex = pair.Key.ToIndex() + 1;
                    thumbnail.IsEditable = isEditable;
                    ThumbnailInfo.Add(thumbnail);
                }
            }

            UpdateRs232DestinationFlags();
        }

        private RxThumbnailInfoViewModel CreateThumbnail(DisplayOutputLayout layout)
        {
            if (layout == null)
            {
                return new RxThumbnailInfoViewModel(RxSourceType.NoSource);
            }

            switch (layout.Layout)
            {
                case DisplayOutputLayoutType.DYNAMIC:
                    return new RxThumbnailInfoViewModel(RxSourceType.Dynamic);

                case DisplayOutputLayoutType.TILED:
                    // The tiled layout is looked up by id among the receiver's tiled layouts; an
                    // unknown id leaves it null.
                    return new RxThumbnailInfoViewModel(RxSourceType.Tiled)
                    {
                        TiledLayout = AvailableTiledLayouts?.FirstOrDefault(l => l.Id == layout.LayoutId)
                    };

                default:
                    var stream = layout.Streams?.FirstOrDefault(s => s != null && s.IsValid());
                    if (stream == null)
                    {
                        return new RxThumbnailInfoViewModel(RxSourceType.NoSource);
                    }

                    var txSnapshot = UnitDistributionCenter.Instance.GetUnit(stream.Uuid);
                    RxSourceType sourceType;
                    // Unknown units and units that are not transmitters show as a generic source;
                    // transmitters are split by the appliance check.
                    if (txSnapshot == null || txSnapshot.DeviceType != DeviceType.Transmitter)
                    {
                        sourceType = RxSourceType.GenericTx;
                    }
                    else
                    {
                        sourceType = txSnapshot.DetailedDeviceType.IsAppliance() ? RxSourceType.TxAppliance : RxSourceType.TxBoard;
                    }

                    string txName = txSnapshot?.Context?.CommonSettings?.FriendlyName;
                    if (string.IsNullOrWhiteSpace(txName))
                    {
                        // The name falls back from the current friendly name to the last known
                        // one, then to the stream's uuid.
                        txName = string.IsNullOrWhiteSpace(txSnapshot?.LastKnownFriendlyName) ? stream.Uuid : txSnapshot.LastKnownFriendlyName;
                    }

                    bool isAllowed = LatestRxSnapshot?.Context?.CommonSettings?.AllowedUnits?.Contains(stream.Uuid) ?? false;
                    // Present only when the unit is known, present and responding; the video
                    // signal is read from the input matching the stream's port.
                    var thumbnail = new RxThumbnailInfoViewModel(stream.Uuid, txName, stream.PortIndex, sourceType, isAllowed, isEditable)
                    {
                        IsPresent = txSnapshot != null && txSnapshot.IsPresent && txSnapshot.Responsiveness == UnitResponsiveness.Responding,
                        IsVideoSignalPresent = txSnapshot?.Context?.CommonInformation?.InputsInformation?
                            .FirstOrDefault(i => i.PortIndex == stream.PortIndex)?.Video?.IsVideoSignalPresent ?? false
                    };

                    // Uses the image held for this transmitter port, or the generic thumbnail when
                    // there is none.
                    thumbnail.Thumbnail = ThumbnailsDistributionCenter.Instance.TryGetThumbnail(stream.Uuid, stream.PortIndex, out byte[] image)
                        ? image
                        : ThumbnailsDistributionCenter.Instance.GenericThumbnail;
                    return thumbnail;
            }
        }

        private void RegisterTransmitters()
        {
            foreach (var uuid in ThumbnailInfo.Select(t => t.Uuid).Where(u => !string.IsNullOrEmpty(u)).Distinct())
            {
                // HashSet.Add returns false for a uuid already registered, so repeated calls
                // register nothing twice.
                if (registeredTransmitters.Add(uuid))
                {
                    UnitDistributionCenter.Instance.RegisterUpdate(uuid, this.UpdateTxUnitSnapshot);
                    if (IncludeTransmitterPreviews)
                    {
                        ThumbnailsDistributionCenter.Instance.AddTransmitter(uuid);
                    }
                }
            }

            // The thumbnails handler serves all transmitters and is registered once, and only with
            // previews on.
            if (IncludeTransmitterPreviews && !isThumbnailsHandlerRegistered)
            {
                ThumbnailsDistributionCenter.Instance.Updated.Register(new EventHandler<EventArgs<(string, Dictionary<int, byte[]>)>>(this.OnThumbnailsUpdated));
                isThumbnailsHandlerRegistered = true;
            }
        }

        private void UnregisterTransmitters()
        {
            foreach (var uuid in registeredTransmitters)
            {
                UnitDistributionCenter.Instance.UnregisterUpdate(uuid, this.UpdateTxUnitSnapshot);
                // Previews are removed under the same flag that marks the handler as registered,
                // matching how they were added.
                if (isThumbnailsHandlerRegistered)
                {
                    ThumbnailsDistributionCenter.Instance.RemoveTransmitter(uuid);
                }
            }
            registeredTransmitters.Clear();

            if (isThumbnailsHandlerRegistered)
            {
                // Delegates built from the same method and instance compare equal, so this new
                // delegate stands for the one registered.
                ThumbnailsDistributionCenter.Instance.Updated.Unregister(new EventHandler<EventArgs<(string, Dictionary<int, byte[]>)>>(this.OnThumbnailsUpdated));
                isThumbnailsHandlerRegistered = false;
            }
        }

        private void OnThumbnailsUpdated(object sender, EventArgs<(string transmitterUuid, Dictionary<int, byte[]> portsToThumbnails)> eventArgs)
        {
            UpdateThumbnails(eventArgs.Value.transmitterUuid, eventArgs.Value.portsToThumbnails);
        }

        /// <summary>
        /// Keeps the thumbnails of a member transmitter up to date (name, presence, signal).
        /// </summary>
        private void UpdateTxUnitSnapshot(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            try
            {
                if (snapshot == null || !IsViewModelActive)
                {
                    return;
                }

                foreach (var thumbnail in ThumbnailInfo.Where(t => t.Uuid == snapshot.Uuid))
                {
                    string name = snapshot.Context?.CommonSettings?.FriendlyName;
                    // A blank name in the snapshot keeps the thumbnail's current name.
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        thumbnail.TxName = name;
                    }
                    thumbnail.IsPresent = snapshot.IsPresent && snapshot.Responsiveness == UnitResponsiveness.Responding;
                    thumbnail.IsVideoSignalPresent = snapshot.Context?.CommonInformation?.InputsInformation?
                        .FirstOrDefault(i => i.PortIndex == thumbnail.PortIndex)?.Video?.IsVideoSignalPresent ?? false;
                }

                // A member's presence can change connectability, so it is recomputed for each
                // snapshot.
                UpdateConnectableState();
            }
            catch (Exception ex)
            {
                // Errors are logged here rather than passed back to the unit registry that invoked
                // the callback.
                Log.Error((object)ex);
            }
        }

        #endregion
    }
}
