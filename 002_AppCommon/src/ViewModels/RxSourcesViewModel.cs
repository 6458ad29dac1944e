using AppAndDevice;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace AppCommon.ViewModels
{
    
    /// <summary>
    /// Keeps Sources in step with the receiver's snapshot, the allowed-units list and the grouping
    /// configurations; every source removed from Sources is deactivated first so it stops receiving
    /// updates.
    /// </summary>
    public class RxSourcesViewModel : ObservableObject
    {
        #region Enums 
        public enum SourcesMode
        {
            All,            // Source list includes aggregations and unit sources.
            AggregationsOnly,   // Source list includes aggregations only.
            TransmittersOnly    // Source list included unit sources only. 
        }
        #endregion
        //--------------------------------------
        #region Private variables

        private IMainWindowControl mainWindowControl;
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        private bool multipleAllowedSources = false;

        private UnitSnapshot latestSnapshot = null;
        private long latestAggregationMark = 0;

        private SourcesMode mode = SourcesMode.All;
        private bool isActive = false;
        private HashSet<string> allowedTransmitters = new HashSet<string>();
        private bool ignoreWhiteList = false;
        private static readonly RxSourceComparer SourceComparer = new RxSourceComparer();
        private bool retrieveTransmitterPreviews = true;

        private List<DisplayOutputLayoutRegions> availableTiledLayouts = new List<DisplayOutputLayoutRegions>();

        #endregion

        #region Observable Collection

        public ObservableCollection<RxSourceViewModel> Sources { get; } = new ObservableCollection<RxSourceViewModel>();
        public List<AggregationConfigDetails> AggregationsList { get; private set; } = new List<AggregationConfigDetails>();

        #endregion

        #region Events

        public static event EventHandler<EventArgs> AggregationLoadingCompleted;
        public static event EventHandler<EventArgs> AggregationUpdated;

        #endregion

        //--------------------------------------
        #region Constructor
        public RxSourcesViewModel(bool ignoreWhiteList)
        {
            this.ignoreWhiteList = ignoreWhiteList;
        }

        #endregion
        //--------------------------------------
        #region Override properties

        /// <summary>
        ///  Selector for the aggregation or transmitter to use if the current transmitter is not among the displayed sources.
        ///  It first tries to match the connection id of the currently active source (retrieved in the snapshot); if that
        ///  cannot work it picks the first accessible transmitter or transmitter/aggregation based on preview setting.
        /// </summary>
        public RxSourceViewModel DefaultItemToSelect
        {
            get => Sources.FirstOrDefault(device => device.ConnectionId == latestSnapshot?.Context?.RxInformation?.ConnectionId) ?? 
                Sources.FirstOrDefault(device => device.IncludeTransmitterPreviews || (!RetrieveTransmitterPreviews && device.IsAccessible && device.IsConnectable));
        }

        /// <summary>
        /// Determines if aggregations have been loaded.
        /// This is used since aggregation information is loaded asynchronously
        /// and some derived view models only allow selection when all aggregations
        /// have been returned.
        /// </summary>
        public bool AggregationsLoaded { get; private set; } = false;

        /// <summary>
        ///  Determines if we are in single or multiple source use case based on available devices.
        /// </summary>
        public bool MultipleAllowedSources
        {
            get => multipleAllowedSources;
            set
            {
                if (value != multipleAllowedSources)
                {
                    multipleAllowedSources = value;
                    SignalPropertyChanged();
                }
            }
        }

        public bool RetrieveTransmitterPreviews
        {
            get => retrieveTransmitterPreviews;
            set
            {
                if(value != retrieveTransmitterPreviews)
                {
                    retrieveTransmitterPreviews = value;
                    SignalPropertyChanged(nameof(RetrieveTransmitterPreviews));
                    ReloadSources();
                }
            }
        }

        #endregion
        //--------------------------------------
        #region Public methods
        
        /// <summary>
        ///  Initializes the client RxSource lists to display allowed ones when their 
        ///  transmitter devices become available. Each of the client RxSources then subscribes to such 
        ///  device availability to provide rx source switching and usability.
        /// </summary>
        /// <param name="windowControl">Interface allowing access to window devices not owned by the app.</param>
        /// <param name="initialSnapshot">Initial Rx device snapshot.</param>
        public void ActivateViewModel(IMainWindowControl windowControl, UnitSnapshot initialSnapshot, SourcesMode mode = SourcesMode.All)
        {
            if (isActive)
            {
                return;
            }

            mainWindowControl = windowControl;
            this.mode = mode;
            latestSnapshot = initialSnapshot;

            // Captured here because within the Task.Run below CurrentDispatcher would belong to a
            // worker thread.
            var dispatcher = Dispatcher.CurrentDispatcher;

            if (this.mode != SourcesMode.TransmittersOnly)
            {
                Task.Run(async () =>
                {
                    if (initialSnapshot != null)
                    {
                        // The transmitter ID should be specific to the Rx
                        var aggregationList = await KVMClient.UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(initialSnapshot.Uuid, initialSnapshot.UnitUri, System.Threading.CancellationToken.None);

                        var layoutResult = await KVMClient.UnitAccess.Instance.SV2Controller.GetDisplayOutputLayoutRegionsAsync(initialSnapshot.Uuid, initialSnapshot.UnitUri, System.Threading.CancellationToken.None);
                        // Layouts are taken only from a successful result; the default layout is
                        // left out, so availableTiledLayouts holds only the non-default layouts.
                        var isResultValid = layoutResult?.Item1.IsSuccess == true;
                        if (isResultValid)
                        {
                            foreach (var layout in layoutResult.Item2)
                            {
                                if (layout.Id != DisplayOutputLayoutRegions.Default.Id)
                                {
                                    availableTiledLayouts.Add(layout);
                                }
                            }
                        }

                        if (aggregationList != null)
                        {
                            // LoadAggregations changes the observable Sources, so it has to run on
                            // the dispatcher that was captured.
                            dispatcher.Invoke(() =>
                            {
                                LoadAggregations(aggregationList);

                                // Records the mark that goes with the loaded list, so
                                // UpdateUnitSnapshot only fetches again when the mark reported is
                                // higher.
                                latestAggregationMark = initialSnapshot?.Context?.RxInformation?.AggregationsMark ?? 0;
                                AggregationsLoaded = true;
                                AggregationLoadingCompleted?.Invoke(this, EventArgs.Empty);
                            });
                        }
                    }
                });
            }

            // Set after the background fetch has started but before UpdateUnitSnapshot, which does
            // nothing while the view model is inactive.
            isActive = true;

            UpdateUnitSnapshot(initialSnapshot);

            if(mainWindowControl != null && this.mode != SourcesMode.AggregationsOnly)
            {
                mainWindowControl.AddingNewDevice += AddingNewDeviceHandler;
                mainWindowControl.DeviceRemoved += DeviceRemovedHandler;
            }

            // Re-sorts Sources when a source's display name changes.
            ObservablePropertyChanged += OnRxSourceViewModelObservablePropertyChanged;
        }

        /// <summary>
        /// Cleanup of the client RX source lists and listen of removed devices.
        /// </summary>
        public void DeactivateViewModel()
        {
            ObservablePropertyChanged -= OnRxSourceViewModelObservablePropertyChanged;
            if (mainWindowControl != null && mode != SourcesMode.AggregationsOnly)
            {
                mainWindowControl.AddingNewDevice -= AddingNewDeviceHandler;
                mainWindowControl.DeviceRemoved -= DeviceRemovedHandler;
            }

            Cleanup();
            isActive = false;
        }

        public void Synchronize(UnitSnapshot snapshot)
        {
            latestSnapshot = snapshot;
        }

        public void Reset() 
        {
        }

        public void LoadAggregations(List<AggregationConfigDetails> aggregationsList) 
        {
            // In TransmittersOnly mode the list can be loaded even while the view model is
            // inactive.
            if (!isActive && mode != SourcesMode.TransmittersOnly)
            {
                return;
            }

            this.AggregationsList = aggregationsList;
            foreach(var config in this.AggregationsList)
            {
                CreateUnitSource(config);
            }

            // After adding aggregation sources, we remove all aggregations that have empty streams but no tranmsitter has that stream.
            // This is necessary to filter aggregations correctly when a new stream is assigned to the aggregation that no other aggregations contain at that time
            // and it is replacing an existing unit source
            if(mode == SourcesMode.All)
            {
                // Removes any source all of whose thumbnails have the type NoSource.
                var orphanAggregations = Sources.Where(s => s.ThumbnailInfo.All(c => c.SourceType == RxSourceType.NoSource))
                    .ToList();

                foreach(var orphanAggregationToRemove in orphanAggregations)
                {
                    orphanAggregationToRemove.DeactivateViewModel();
                    Sources.Remove(orphanAggregationToRemove);
                }
            }
            

            // True only when more than one source is listed; zero or one source means the
            // single-source case.
            MultipleAllowedSources = Sources.Count > 1;
        }

        /// <summary>
        /// This will check all of the aggregation configs against the loaded sources (view models).
        /// Any aggregations that no longer exist will be deleted, any aggregation that has been updated will
        /// be updated and new aggregations will be loaded.
        /// The configs will also be set again and notfy the consumer that they have been updated.
        /// </summary>
        /// <param name="updatedAggregationsList"></param>
        /// <returns></returns>
        public async Task UpdateAggregations(List<AggregationConfigDetails> updatedAggregationsList)
        {
            // find aggregations that no longer exist or that have been updated
            var removed = AggregationsList.Where(n => !updatedAggregationsList.Any(c => c.Id == n.Id)).ToList();
            var addedAggregationConfigs = new List<AggregationConfigDetails>();
            var updatedAggregationConfigs = new List<AggregationConfigDetails>();

            foreach (var updatedConfig in updatedAggregationsList)
            {
                var config = AggregationsList.FirstOrDefault(c => c.Id == updatedConfig.Id);
                if (config != null)
                {
                    // Only a changed name or changed mapping counts as an update; other field
                    // changes are left as they are.
                    if(config.Name != updatedConfig.Name || config.ConnectionMapping != updatedConfig.ConnectionMapping)
                    {
                        Log.Debug($"Update required for {config.Name} - {config.Id}");
                        updatedAggregationConfigs.Add(updatedConfig);
                    }
                    else
                    {
                        Log.Debug($"No update necessary for {config.Name} - {config.Id}");
                    }
                    // I thinks its safer to update these later when the UI is updated
                    // updating here would put the data out of sync with the cache.
                }
                else
                {
                    addedAggregationConfigs.Add(updatedConfig);
                }
            }

            var removedAggregationsViewModels = new List<RxAggregationSourceViewModel>();

            foreach (var aggregationViewModel in Sources
                .Where(s => s is RxAggregationSourceViewModel))
            {
                // Aggregation view models are matched to configs through ConnectionId, which
                // carries the aggregation Id.
                if (removed.Any(a => a.Id == aggregationViewModel.ConnectionId))
                {
                    removedAggregationsViewModels.Add(aggregationViewModel as RxAggregationSourceViewModel);
                }
            }

            // Remove existing
            foreach (var aggregationToRemove in removedAggregationsViewModels)
            {
                aggregationToRemove.DeactivateViewModel();
                Sources.Remove(aggregationToRemove);

                var config = AggregationsList.FirstOrDefault(c => c.Id == aggregationToRemove.ConnectionId);
                if (config != null)
                {
                    AggregationsList.Remove(config);
                }
            }

            // Add new ones
            foreach (var addedConfig in addedAggregationConfigs)
            {
                CreateUnitSource(addedConfig);
                AggregationsList.Add(addedConfig);
            }

            // Update existing ones
            foreach (var item  in updatedAggregationConfigs)
            {
                var existingSource = Sources.FirstOrDefault(c => c.ConnectionId == item.Id);
                if (existingSource != null)
                {
                    if (existingSource is RxAggregationSourceViewModel aggregationViewModel)
                    {
                        aggregationViewModel.DeactivateViewModel();
                    }

                    // The existing view model is activated again using the updated config; nothing
                    // is recreated.
                    var success = await (existingSource as RxAggregationSourceViewModel)?.ActivateViewModel(item, false);
                }

                // The cached config is updated in place after the view model, so both end up
                // holding the new name and mapping.
                var config = AggregationsList.FirstOrDefault(c => c.Id == item.Id);
                if (config != null)
                {
                    config.ConnectionMapping = item.ConnectionMapping;
                    config.Name = item.Name;
                }
            }

            // Set if it is single or dual source
            MultipleAllowedSources = Sources.Count > 1;

            // Notify 
            AggregationUpdated?.Invoke(null, EventArgs.Empty);
        }

        public void UpdateUnitSnapshot(UnitSnapshot snapshot, bool skipSynchronizationFromExternalUpdate = false)
        {
            // A null snapshot or an inactive view model leaves the state as it is.
            if (snapshot == null || !isActive)
            {
                return;
            }

            latestSnapshot = snapshot;

            // The flag is set on each aggregation before its UpdateRxUnitSnapshot is called below.
            foreach (var aggregation in Sources.Where(c => c is RxAggregationSourceViewModel))
            {
                (aggregation as RxAggregationSourceViewModel).SkipAggregationChangesOnUpdate = skipSynchronizationFromExternalUpdate;
            }

            // Update the transmitters running in aggregations so now we have the latest tx information
            // Aggregations may not be updated through these means since transmitter changes are still not supported
            foreach (var source in Sources)
            {
                source.UpdateRxUnitSnapshot(latestSnapshot);
            }

            // Deep clones are taken so the sets compared below are separate from the snapshot.
            var commonSettings = snapshot?.Context?.CommonSettings?.DeepClone() as CommonSettings;
            var rxInformation = snapshot?.Context?.RxInformation?.DeepClone() as RxInformation;
            // Update the allowed transmitters conservatively; that is present in the allowed transmitter list and 
            //  in the transmitters detected list: Removal or addition based on visibility to the Rx
            var allowedUnits = commonSettings?.AllowedUnits ?? new HashSet<string>();
            var availableTransmitters = rxInformation?.TransmittersDetected ?? new HashSet<string>();
            // Only transmitters that are both allowed and detected become sources; e.g. allowed
            // {A,B,C} and detected {B,C,D} give {B,C}.
            var intersectedTransmitters = allowedUnits.Intersect(availableTransmitters).ToHashSet();
            // On a change, sources are added for the difference new minus old and destroyed for
            // old minus new; e.g. old {A,B} and new {B,C} add C and destroy A.
            if (!allowedTransmitters.SetEquals(intersectedTransmitters))
            {
                var addedTransmitters = new HashSet<string>(intersectedTransmitters);
                var removedTransmitters = new HashSet<string>(allowedTransmitters);
                addedTransmitters.ExceptWith(allowedTransmitters);
                removedTransmitters.ExceptWith(intersectedTransmitters);

                // Update
                // Add and delete virtual clients for transmitter units of interest.
                allowedTransmitters = intersectedTransmitters;
                AddTransmitters(addedTransmitters);
                foreach (var tx in removedTransmitters)
                {
                    DestroySource(tx);
                }

                // Sort
                Sources.Sort(SourceComparer);
                MultipleAllowedSources = Sources.Count > 1;
            }
            else // The transmitter list didn't change, but their visibility may have
            {
                // Same allowed set, so the transmitter sources are rebuilt by reachability:
                // unreachable ones are removed, and allowed ones without a connectable source are
                // created again.
                var remainingTransmitters = new HashSet<string>(intersectedTransmitters);
                var connectableTransmitters = new List<string>();
                // ToList takes a copy so that Sources can be changed inside the loop.
                foreach (var tx in Sources.Where(c => c is RxTransmitterSourceViewModel).ToList())
                {
                    if (tx.IsAccessible && tx.IsConnectable)
                    {
                        connectableTransmitters.Add(tx.ConnectionId);
                    }
                    else
                    {
                        tx.DeactivateViewModel();
                        Sources.Remove(tx);
                    }
                }

                // Allowed transmitters minus those already connectable; e.g. allowed {A,B} with
                // only A connectable re-adds B.
                var newlyAccessibleTransmiteers = new HashSet<string>(remainingTransmitters);
                newlyAccessibleTransmiteers.ExceptWith(connectableTransmitters);
                AddTransmitters(newlyAccessibleTransmiteers);
            }

            // Aggregations may be destroyed only (?) or updated in terms of streams later aggregations arise: Now updated after new tx are updated
            if (mode != SourcesMode.TransmittersOnly && latestAggregationMark < snapshot?.Context?.RxInformation?.AggregationsMark  && AggregationsLoaded)
            {
                // The mark is advanced before the fetch, so a change is fetched once, and a
                // skipped synchronization is also counted as seen.
                latestAggregationMark = snapshot?.Context?.RxInformation?.AggregationsMark ?? 0;

                // only when there is an actual change should we return the aggregation from the unit.
                if (!skipSynchronizationFromExternalUpdate)
                {
                    // Captured on the calling thread, so the fetched list is applied on this
                    // dispatcher and not on the worker thread.
                    var dispatcher = Dispatcher.CurrentDispatcher;

                    Task.Run(async () =>
                    {
                        var aggregationList = await KVMClient.UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(snapshot.Uuid, snapshot.UnitUri, System.Threading.CancellationToken.None);
                        if (aggregationList != null)
                        {
                            // UpdateAggregations changes Sources and AggregationsList, so it has
                            // to run on the captured dispatcher thread.
                            await dispatcher.Invoke(() => { return UpdateAggregations(aggregationList); });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Creates a new aggregation view model and refreshes the sources for use.
        /// </summary>
        /// <param name="configDetails"></param>
        public void AddNewAggregationSource(AggregationConfigDetails configDetails)
        {
            // The same rules as CreateUnitSource; invalid configs are logged and ignored, and are
            // never added to AggregationsList.
            if (configDetails == null || configDetails.ConnectionMapping == null || string.IsNullOrWhiteSpace(configDetails.Id))
            {
                Log.Error("Unable to add aggregation source, configuration details invalid.");
                return;
            }
            // Contains uses the list's default equality, so an equal config is not added twice.
            if (!this.AggregationsList.Contains(configDetails))
            {
                this.AggregationsList.Add(configDetails);
            }
            // CreateUnitSource runs without a duplicate check, so calling it twice for one Id adds
            // two view models.
            CreateUnitSource(configDetails);
        }

        /// <summary>
        /// Removes the aggregation view model and refreshes the sources for use.
        /// </summary>
        /// <param name="configDetails"></param>
        public void RemoveAggregationSource(AggregationConfigDetails configDetails)
        {
            if (configDetails == null || configDetails.ConnectionMapping == null || string.IsNullOrWhiteSpace(configDetails.Id))
            {
                Log.Error("Unable to remove aggregation source, configuration details invalid.");
                return;
            }

            if (this.AggregationsList.Contains(configDetails))
            {
                this.AggregationsList.Remove(configDetails);
            }

            // find view model and remove
            var source = Sources.FirstOrDefault(s => s.ConnectionId == configDetails.Id);
            if (source != null)
            {
                source.DeactivateViewModel();
                Sources.Remove(source);
            }
        }

        /// <summary>
        /// AggregationsOnly clears every source; All replaces only the aggregation sources and
        /// keeps the transmitters.
        /// </summary>
        public void ReloadAggregations()
        {
            if(mode == SourcesMode.AggregationsOnly)
            {
                foreach (var source in Sources)
                {
                    source.DeactivateViewModel();
                }
                Sources.Clear();
                LoadAggregations(this.AggregationsList);
                AggregationUpdated?.Invoke(null, EventArgs.Empty);
            }
            else if(mode == SourcesMode.All)
            {
                var removedSources = new List<RxAggregationSourceViewModel>();
                // The views to remove are collected first, because Sources cannot be changed while
                // it is being enumerated.
                foreach (var aggregationViewModel in Sources.Where(s => s is RxAggregationSourceViewModel))
                {
                    aggregationViewModel.DeactivateViewModel();
                    removedSources.Add(aggregationViewModel as RxAggregationSourceViewModel);
                }

                foreach(var sourceViewModel in removedSources)
                {
                    Sources.Remove(sourceViewModel);
                }

                LoadAggregations(this.AggregationsList);
                AggregationUpdated?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Replaces all sources, transmitters included, with the imported configs; AggregationsList
        /// becomes the list passed in.
        /// </summary>
        public void Import(List<AggregationConfigDetails> configList)
        {
            foreach (var source in Sources)
            {
                source.DeactivateViewModel();
            }
            Sources.Clear();
            LoadAggregations(configList);
            AggregationUpdated?.Invoke(null, EventArgs.Empty);
        }

        public void UpdateSorting()
        {
            Sources.Sort(new RxSourceComparer());
        }

        #endregion
        //--------------------------------------
        #region Private methods

        private void AddTransmitters(HashSet<string> addedTransmitters)
        {
            // Add virtual clients for units of our interest that
            // are transmitters: they are RX Topology Transmitters,
            // that are of ConnectionState == Connected,
            // that are in our list of allowed transmitter devices.
            //
            foreach (var uuid in addedTransmitters)
            {
                // GetUnit may return null; CreateUnitSource ignores a null snapshot.
                var snapshot = UnitDistributionCenter.Instance.GetUnit(uuid);
                if (mode != SourcesMode.AggregationsOnly)
                {
                    CreateUnitSource(snapshot);

                    if (mode != SourcesMode.TransmittersOnly)
                    {
                        AddAggregationsContainingTransmitter(uuid);
                    }
                }
                else // Aggregations Only
                {
                    AddAggregationsContainingTransmitter(uuid);
                }
            }
        }

        // Create a virtual client from a loaded snapshot of transmitters.
        private void CreateUnitSource(UnitSnapshot transmitterSnapshot)
        {
            // Only Extio3Tx units become transmitter sources.
            if (transmitterSnapshot == null || transmitterSnapshot.Urn != UnitURN.Extio3Tx)
            {
                return;
            }

            var contains = allowedTransmitters.Contains(transmitterSnapshot.Uuid);
            if (contains)
            {
                // Skips a transmitter that already has a source, so repeated add events do not
                // create a duplicate.
                var alreadyContained = Sources.FirstOrDefault(item => item.CommonDeviceProperties.Uuid == transmitterSnapshot.Uuid && item is RxTransmitterSourceViewModel);
                if (alreadyContained != null)
                {
                    return;
                }

                // latestSnapshot is used without a null check, so a snapshot must have been
                // received first.
                var createdSource = new RxTransmitterSourceViewModel(latestSnapshot.Uuid);
                createdSource.ActivateViewModel(transmitterSnapshot);
                createdSource.UpdateRxUnitSnapshot(latestSnapshot);
                // A source that cannot connect is deactivated at once and is never listed.
                if (createdSource.ConnectableState == ConnectableState.Connectable)
                {
                    Sources.AddSorted(createdSource, SourceComparer);
                }
                else
                {
                    // Destroy it if not able to connect: this is more robust in case the transmitter became inaccesible during snapshot update.
                    createdSource.DeactivateViewModel();
                }
            }
        }

        private void CreateUnitSource(AggregationConfigDetails aggregationConfig)
        {
            if (aggregationConfig?.ConnectionMapping == null)
            {
                Log.Error("Unable to create unit source, aggregation is empty");
                return;
            }
            if (string.IsNullOrEmpty(aggregationConfig.Id))
            {
                Log.Error("Unable to create unit source, aggregation identifier is null or empty");
                return;
            }

            // Dual receivers reject any aggregation that uses a tiled layout.
            if (latestSnapshot.DetailedDeviceType.IsDual())
            {
                if (aggregationConfig.ConnectionMapping.DisplayOutputLayoutById.Values.Any(layout => layout?.Layout == DisplayOutputLayoutType.TILED))
                {
                    Log.Info("Unit source creation aborted, a dual RX isn't allowed to do tilings");
                    return;
                }
            }

            var createdSource = new RxAggregationSourceViewModel(latestSnapshot.Uuid, aggregationConfig.Id);

            // Every aggregation view model gets the same list instance, not a copy.
            createdSource.AvailableTiledLayouts = availableTiledLayouts;

            var transmitterUuids = RxAggregationSourceViewModel.RetrieveTransmittersFromAggregation(aggregationConfig.ConnectionMapping);
            var allowedUnits = latestSnapshot.Context?.CommonSettings?.AllowedUnits ?? new HashSet<string>();
            // Allowed when at least one allowed unit exists and some single-stream output has no
            // stream assigned yet, so an aggregation with no members still shows up.
            var hasSingleUnsetStream = allowedUnits.Any() && aggregationConfig.ConnectionMapping.DisplayOutputLayoutById.Values.Any(
                o => o != null && o.Layout == DisplayOutputLayoutType.FIXED && o.Streams.Count == 0);
            // At least one member transmitter has to be allowed, unless the white list is ignored.
            if (allowedUnits.Any(t => transmitterUuids.Contains(t)) 
                || hasSingleUnsetStream || ignoreWhiteList)
            {
                createdSource.ActivateViewModel(aggregationConfig, false);
                createdSource.UpdateRxUnitSnapshot(latestSnapshot);
                Sources.AddSorted(createdSource, SourceComparer);
            }
            else
            {
                Log.Debug($"Unable to add aggregation {aggregationConfig.Name} since no member transmitter is in the list of allowed devices.");
            }
        }

        /// <summary>
        /// Removes the transmitter source, then any aggregation that has no allowed member left,
        /// except a dynamic aggregation with no fixed transmitters.
        /// </summary>
        private void DestroySource(string uuid) 
        {
            var unitclient = Sources.FirstOrDefault(c => c.CommonDeviceProperties.Uuid == uuid && c is RxTransmitterSourceViewModel);
            if (unitclient != null)
            {
                // Need to deactivate RxUnitVirtualClient and RxSource
                // Remove from RX Sources
                unitclient.DeactivateViewModel();
                Sources.Remove(unitclient);
            }

            var aggregationsContainingTransmitter = new List<RxAggregationSourceViewModel>();
            foreach (var aggregationViewModel in Sources.OfType<RxAggregationSourceViewModel>())
            {
                var transmitterUuids = RxAggregationSourceViewModel.RetrieveTransmittersFromAggregation(aggregationViewModel.ConnectionMapping);
                var isDynamicAggregation = aggregationViewModel.DynamicStreamPresent && transmitterUuids.Count == 0;

                // Checks against allowedTransmitters, so this must run after that set has been
                // updated.
                if (!allowedTransmitters.Any(t => transmitterUuids.Contains(t)) && !isDynamicAggregation)
                {
                    aggregationsContainingTransmitter.Add(aggregationViewModel);
                }

            }

            foreach (var aggregationToRemove in aggregationsContainingTransmitter)
            {
                aggregationToRemove.DeactivateViewModel();
                Sources.Remove(aggregationToRemove);
            }
        }

        /// <summary>
        /// Applies the preview setting to every source; an aggregation with no cached config is
        /// skipped.
        /// </summary>
        private void ReloadSources()
        {
            foreach(var source in Sources)
            {
                if(source is RxTransmitterSourceViewModel transmitterSourceViewModel)
                {
                    transmitterSourceViewModel.UpdatePreviewProcessing(RetrieveTransmitterPreviews);
                }
                else if(source is RxAggregationSourceViewModel aggregationSourceViewModel)
                {
                    var configDetails = this.AggregationsList.FirstOrDefault(a => a.Id == aggregationSourceViewModel.ConnectionId);
                    if (configDetails != null)
                    {
                        aggregationSourceViewModel.UpdatePreviewProcessing(configDetails, RetrieveTransmitterPreviews);
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates every source before clearing, so none are left subscribed.
        /// </summary>
        private void Cleanup() 
        {
            foreach (var source in Sources)
            {
                source.DeactivateViewModel();
            }
            Sources.Clear();
            allowedTransmitters.Clear();
            AggregationsList.Clear();
            availableTiledLayouts.Clear();
            // Resetting this keeps snapshots from fetching aggregations again until a new load has
            // completed.
            AggregationsLoaded = false;
        }

        #endregion
        //--------------------------------------
        #region Event handler for Adding and Removing unit devices

        private void AddingNewDeviceHandler(object sender, AppAndDevice.EventArgs<string> e)
        {
            var snapshot = UnitDistributionCenter.Instance.GetUnit(e.Value);
            if (snapshot != null)
            {
                CreateUnitSource(snapshot);
            }
        }

        private void DeviceRemovedHandler(object sender, AppAndDevice.EventArgs<string> e)
        {
            DestroySource(e.Value);
        }

        private void AddAggregationsContainingTransmitter(string addedTransmitterUuid)
        {
            foreach (var aggregation in AggregationsList)
            {
                // Check that transmitter is in aggregation
                var transmitterUuids = RxAggregationSourceViewModel.RetrieveTransmittersFromAggregation(aggregation.ConnectionMapping);
                var transmitterInAggregation = transmitterUuids.Contains(addedTransmitterUuid);

                // Check that aggregation is not in sources
                var sourceExists = Sources.Any(s => s.ConnectionId == aggregation.Id);

                // If transmitter is in aggregation but source does not already exist then we need to create it, e.g. on sync of a new added transmitter
                if(transmitterInAggregation && !sourceExists)
                {
                    CreateUnitSource(aggregation);
                }
            }
        }

        private void OnRxSourceViewModelObservablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var senderViewModel = sender as RxSourceViewModel;
            if(senderViewModel == null)
            {
                return;
            }

            if (e.PropertyName == nameof(RxSourceViewModel.DisplayName))
            {
                // Verify the transmitter is indeed in the sources
                var source = Sources.FirstOrDefault(c => c.CommonDeviceProperties.FriendlyName == senderViewModel.CommonDeviceProperties.FriendlyName);
                if (source != null)
                {
                    Sources.Sort(SourceComparer);
                }
            }
        }

        #endregion
    }
}
