/*
 * A WPF view model that collects aggregation configurations from a set of receiver units, merges
 * them into one sorted list, lets the user tick aggregations and receivers, and writes the ticked
 * aggregations to the ticked receivers. ActivateViewModel must run first: it fills RxUnits, binds
 * two properties of a caller-supplied target object by reflection, starts the background load and
 * sets activationCompleted, which the public Update methods check before doing anything. Fetching
 * runs on the thread pool, and each unit's result is marshalled back to the dispatcher captured at
 * call time, where LoadAggregationsAsync edits AggregationsCollection. Tick changes pass through
 * UpdateDirtyAndInvalidStates, which raises DirtyStateUpdated whenever either flag changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AppAndDevice;
using AppCommon.Util;
using KVMClient;
using NLog;
using Utilities.Internal.Shared;
using AggregateResult = Extio3.Types.AggregateResult;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;

namespace AppCommon.ViewModels;

public class MultiRxAggregationsViewModel : ObservableObject
{
    public enum FilterMethod
    {
        All,
        SelectedOnly,
        ByKeyword,
        ByGroups
    }

    private static readonly LoggerExt Log = new(LogManager.GetCurrentClassLogger());

    private readonly HashSet<string> aggregationConfigNames = new();

    /// <summary>
    /// Aggregations may be filtered by every FilterMethod except ByGroups, while receivers
    /// (AvailableReceiversFilter) get every value.
    /// </summary>
    private static readonly FilterMethod[] StaticAvailableAggregationsFilter = EnumHelper.GetValuesExcept(FilterMethod.ByGroups).ToArray();
    private bool activationCompleted = false;
    private bool localAggregationsExist = false;

    private bool duplicateNames = false;
    private bool isDirty = false;
    private bool hasInvalidSettings = false;
    private bool showAllAggregations;
    private PropertyInfo propertyIsMultiRxAggregationsDirty;
    private PropertyInfo propertyModifyRxAggregationsSettings;
    private object viewModelTarget;
    private bool aggregationsCheckAllNone;
    private bool receiversCheckAllNone;

    private int aggregationsSelectedCount;
    private int receiversSelectedCount;

    private FilterMethod aggregationsFilter;
    private FilterMethod receiversFilter;

    /// <summary>
    /// One shared comparer, used both for sorted inserts in LoadAggregationsAsync and for the full
    /// re-sort in VerifyForDuplicateNames, so the two orderings always agree.
    /// </summary>
    private static readonly RxSourceComparer SourceComparer = new();

    private ObservableCollection<string> orderedGroups = new();

    /// <summary>
    /// Returns null when the list is empty, otherwise the first item in SourceComparer order,
    /// because every insert goes through AddSorted.
    /// </summary>
    public RxAggregationSourceViewModel DefaultItemToSelect
    {
        get
        {
            if (AggregationsCollection.Count <= 0)
            {
                return null;
            }

            return AggregationsCollection[0];
        }
    }

    public DeviceTileViewModel MasterUnit { get; private set; }

    /// <summary>
    /// True if there are changes to apply
    /// </summary>
    public bool IsDirty
    {
        get => this.isDirty;
        set
        {
            if (value != this.isDirty)
            {
                this.isDirty = value;
                SignalPropertyChanged();
            }
        }
    }

    /// <summary>
    /// True if there are local configurations present
    /// </summary>
    public bool LocalAggregationsExist
    {
        get => localAggregationsExist;
        set
        {
            if (value != localAggregationsExist)
            {
                localAggregationsExist = value;
                SignalPropertyChanged();
            }
        }
    }

    /// <summary>
    /// True if duplicate names exist
    /// </summary>
    public bool DuplicateNames
    {
        get => this.duplicateNames;
        set
        {
            if (value != this.duplicateNames)
            {
                this.duplicateNames = value;
                SignalPropertyChanged();
            }
        }
    }

    /// <summary>
    /// True if there are any invalid settings
    /// </summary>
    public bool HasInvalidSettings
    {
        get => this.hasInvalidSettings;
        set
        {
            if (this.hasInvalidSettings != value)
            {
                this.hasInvalidSettings = value;
                SignalPropertyChanged();
            }
        }
    }

    /// <summary>
    /// True if the aggregation source view should contain all RX aggregations
    /// in the source list. False if it should only contain the selected RX.
    /// </summary>
    public bool ShowAllAggregations
    {
        get => this.showAllAggregations;

        set
        {
            if (this.showAllAggregations != value)
            {
                this.showAllAggregations = value;
                SignalPropertyChanged();

                // We need to trigger a new source here as it will change
                // the alternatives loaded
                UpdateAggregationsSource();
            }
        }
    }

    /// <summary>
    /// Proxies a property of viewModelTarget resolved by name in ActivateViewModel. The getter
    /// returns null and the setter does nothing when that name was not found or activation has not
    /// run. A successful write also re-evaluates the dirty and invalid flags.
    /// </summary>
    public object PropertyIsMultiRxAggregationsDirty
    {
        get => this.propertyIsMultiRxAggregationsDirty?.GetValue(this.viewModelTarget);

        set
        {
            if (this.propertyIsMultiRxAggregationsDirty != null)
            {
                this.propertyIsMultiRxAggregationsDirty.SetValue(this.viewModelTarget, value);
                SignalPropertyChanged();
                this.UpdateDirtyAndInvalidStates();
            }
        }
    }

    public object PropertyModifyRxAggregationsSettings
    {
        get => this.propertyModifyRxAggregationsSettings?.GetValue(this.viewModelTarget);

        set
        {
            if (this.propertyModifyRxAggregationsSettings != null)
            {
                this.propertyModifyRxAggregationsSettings.SetValue(this.viewModelTarget, value);
                SignalPropertyChanged();
                this.UpdateDirtyAndInvalidStates();
            }
        }
    }

    /// <summary>
    /// Setting a new value ticks (true) or unticks (false) every aggregation. Assigning the value
    /// it already has does nothing, so items ticked one by one afterwards are not overwritten until
    /// the value actually flips.
    /// </summary>
    public bool AggregationsCheckAllNone
    {
        get => this.aggregationsCheckAllNone;
        set
        {
            if (this.aggregationsCheckAllNone != value)
            {
                this.aggregationsCheckAllNone = value;
                SignalPropertyChanged();
                UpdateCheckedAggregations();
            }
        }
    }

    public bool ReceiversCheckAllNone
    {
        get => this.receiversCheckAllNone;
        set
        {
            if (this.receiversCheckAllNone != value)
            {
                this.receiversCheckAllNone = value;
                SignalPropertyChanged();
                UpdateCheckedReceivers();
            }
        }
    }

    /// <summary>
    /// Written only by UpdateCounters and not kept in step with individual tick changes.
    /// </summary>
    public int AggregationsSelectedCount
    {
        get => this.aggregationsSelectedCount;
        set
        {
            if (this.aggregationsSelectedCount != value)
            {
                this.aggregationsSelectedCount = value;
                SignalPropertyChanged();
            }
        }
    }

    public int ReceiversSelectedCount
    {
        get => this.receiversSelectedCount;
        set
        {
            if (this.receiversSelectedCount != value)
            {
                this.receiversSelectedCount = value;
                SignalPropertyChanged();
            }
        }
    }

    public FilterMethod AggregationsFilterMethod
    {
        get => this.aggregationsFilter;
        set
        {
            if (this.aggregationsFilter != value)
            {
                this.aggregationsFilter = value;
                SignalPropertyChanged();
            }
        }
    }

    public FilterMethod ReceiversFilterMethod
    {
        get => this.receiversFilter;
        set
        {
            if (this.receiversFilter != value)
            {
                this.receiversFilter = value;
                SignalPropertyChanged();
            }
        }
    }

    public FilterMethod[] AvailableAggregationsFilter => StaticAvailableAggregationsFilter;

    public FilterMethod[] AvailableReceiversFilter { get; } = Enum.GetValues(typeof(FilterMethod)) as FilterMethod[];

    public event EventHandler<EventArgs> DirtyStateUpdated;

    public ObservableCollection<RxAggregationSourceViewModel> AggregationsCollection { get; } = new();

    public ObservableCollection<DeviceTileViewModel> RxUnits { get; private set; } = new();

    public ObservableCollection<string> OrderedGroups
    {
        get => orderedGroups;
        set
        {
            if (orderedGroups != value)
            {
                orderedGroups = value;
                SignalPropertyChanged();
            }
        }
    }

    public void ActivateViewModel(IMainWindowControl windowControl, UnitSnapshot initialSnapshot, ObservableCollection<DeviceTileViewModel> rxUnits, DeviceTileViewModel masterUnit, object target, string propertyNameIsMultiRxAggregationsDirty, string propertyNameModifyRxAggregationsSettings, List<string> orderedGroups)
    {
        // Appends to any units already held rather than replacing them; only Reset empties
        // RxUnits. A null list adds nothing.
        rxUnits?.ForEach(u => RxUnits.Add(u));
        // Unticks every held unit, including ones left from an earlier activation.
        ResetUnitsSelection();
        MasterUnit = masterUnit;
        // On first activation activationCompleted is still false, so the setter's reload returns
        // early and the explicit StartAggregationLoad below does the loading.
        ShowAllAggregations = true;
        // target must not be null. GetProperty returns null for an unknown name, which leaves the
        // matching proxy property inert.
        this.propertyIsMultiRxAggregationsDirty = target.GetType().GetProperty(propertyNameIsMultiRxAggregationsDirty);
        this.propertyModifyRxAggregationsSettings = target.GetType().GetProperty(propertyNameModifyRxAggregationsSettings);
        this.viewModelTarget = target;
        // orderedGroups must not be null, because the ObservableCollection constructor throws
        // ArgumentNullException on a null sequence.
        OrderedGroups = new ObservableCollection<string>(orderedGroups);

        StartAggregationLoad();

        UpdateUnitSnapshot(initialSnapshot);
        UpdateLocalAggregations();
        ObservablePropertyChanged += ObservablePropertyChangedHandler;
        // Deactivation and Reset leave this flag set, so the Update methods stay enabled for later
        // calls.
        this.activationCompleted = true;
    }

    public void DeactivateViewModel()
    {
        ObservablePropertyChanged -= ObservablePropertyChangedHandler;
        CleanupAggregations();
    }

    /// <summary>
    /// Filling in the information that we have about the aggregations on RX units. This is only retrieved
    /// the first a MultiRxAggregationsViewModel is activated, or if the filter changes.
    /// Receiver aggregations that have the same name will be consolidated into one selection
    /// </summary>
    public void StartAggregationLoad()
    {
        // Captured on the calling thread, so this must be called from the UI thread for the
        // collection edits to land there.
        var dispatcher = Dispatcher.CurrentDispatcher;
        var units = new List<DeviceTileViewModel>();
        // With ShowAllAggregations false only MasterUnit is queried, so MasterUnit must be set by
        // then.
        if (ShowAllAggregations)
        {
            units.AddRange(RxUnits);
        }
        else
        {
            units.Add(MasterUnit);
        }

        // Not awaited: the method returns at once, and exceptions inside the task are never seen
        // by the caller.
        Task.Run(async () =>
        {
            var getAggregationListingAndRegionsTasks = new List<Task<(string uuid, List<Extio3.Types.AggregationConfigDetails> aggregationList, List<Extio3.Types.DisplayOutputLayoutRegions> displayLayoutRegions)>>(units.Count);
            foreach (var c in units)
            {
                getAggregationListingAndRegionsTasks.Add(this.GetAggregationListingAndRegionsAsync(c.CommonDeviceProperties.Uuid, c.CommonDeviceProperties.Uri));
            }

            List<Task> dispatcherTaskList = new List<Task>();
            // Handles units in the order they answer. For example, units replying after 2 s, 1 s
            // and 3 s are passed to the dispatcher in the order 1 s, 2 s, 3 s.
            while (getAggregationListingAndRegionsTasks.Count > 0)
            {
                var finishedTask = await Task.WhenAny(getAggregationListingAndRegionsTasks).ConfigureAwait(false);
                getAggregationListingAndRegionsTasks.Remove(finishedTask);
                // Rethrows if that unit's fetch faulted, which ends the loop and leaves the
                // remaining units' results unhandled.
                var (uuid, aggregationList, displayLayoutRegions) = await finishedTask;

                // Do not call the next line with an await operator because we
                // do not want to await completion of task yet, just wait for the
                // task to be created.
                if (aggregationList != null)
                {
                    dispatcherTaskList.Add(dispatcher.InvokeAsync(() => LoadAggregationsAsync(uuid, aggregationList, displayLayoutRegions)).Task);
                }
            }

            // The collected tasks finish once each LoadAggregationsAsync call has started on the
            // UI thread. Nothing observes this await, because the surrounding Task.Run is not
            // awaited.
            await Task.WhenAll(dispatcherTaskList).ConfigureAwait(false);
        });
    }

    /// <summary>
    /// Load the received list of aggregtions.
    /// </summary>
    /// <param name="aggregationsList"></param>
    public async Task LoadAggregationsAsync(string receiverUuid,
        List<Extio3.Types.AggregationConfigDetails> aggregationsList, List<Extio3.Types.DisplayOutputLayoutRegions> displayLayoutRegionsList)
    {
        // Runs on the dispatcher thread, so AggregationsCollection can be changed directly.
        var taskList = new List<Task>();
        foreach (var config in aggregationsList)
        {
            // A null entry or a null mapping aborts the whole list, skipping later configs and the
            // duplicate-name check. Activation tasks already started are not awaited.
            if (config?.ConnectionMapping == null)
            {
                Log.Error("Unable to create viewmodel, aggregation is empty");

                return;
            }

            if (string.IsNullOrEmpty(config.Id))
            {
                Log.Error("Unable to create viewmodel, aggregation identifier is null or empty");

                return;
            }

            // Ids already in the list are skipped, so an aggregation reported by several receivers
            // appears only once, owned by whichever receiver was loaded first.
            if (!AggregationsCollection.Any(a => a.ConnectionId == config.Id))
            {
                // A different id with an equal (==) ConnectionMapping is folded into the existing
                // source as an alternate name instead of becoming a new row.
                var alternate = AggregationsCollection.FirstOrDefault(a => a.ConnectionMapping == config.ConnectionMapping);

                if (alternate != null)
                {
                    // On the first merge the existing name is recorded before the new one. For
                    // example, "A" then "B" gives AlternateNames [A, B], and a later "C" gives [A,
                    // B, C].
                    if (alternate.AlternateNames.Count == 0)
                    {
                        alternate.AddAlternateName(alternate.Name);
                    }
                    alternate.AddAlternateName(config.Name);
                }
                else
                {
                    var receiverSnapshot = UnitDistributionCenter.Instance.GetUnit(receiverUuid);
                    var aggregationSource = new RxAggregationSourceViewModel(receiverUuid, config.Id);

                    aggregationSource.AvailableTiledLayouts = displayLayoutRegionsList;

                    // No await, just to get the task
                    taskList.Add(aggregationSource.ActivateViewModel(config, false));
                    // The snapshot is applied right after activation starts, before that
                    // activation has finished.
                    aggregationSource.UpdateRxUnitSnapshot(receiverSnapshot); // Initial status

                    AggregationsCollection.AddSorted(aggregationSource, SourceComparer);
                }
            }
        }

        // The duplicate-name check runs only after every activation has completed.
        await Task.WhenAll(taskList);
        VerifyForDuplicateNames();
    }

    public void StartImport(List<Extio3.Types.AggregationConfigDetails> configList)
    {
        // Ignored before activation or when there is nothing to import.
        if (!activationCompleted || configList.IsNullOrEmpty())
        {
            return;
        }

        // Drops the currently listed aggregations so the list holds only the imported
        // configurations.
        CleanupAggregations();


        var dispatcher = Dispatcher.CurrentDispatcher;
        Task.Run(async () =>
        {
            var taskList = new List<Task>();
            // The same configList is loaded once per receiver, each time with that receiver's
            // layout regions. Because existing ids are skipped, each imported id keeps the
            // receiver whose load ran first.
            foreach (var unit in RxUnits)
            {
                taskList.Add(Task.Run(async () =>
                {
                    var (_, regions) = await KVMClient.UnitAccess.Instance.SV2Controller.GetDisplayOutputLayoutRegionsAsync(unit.CommonDeviceProperties.Uuid, unit.CommonDeviceProperties.Uri, CancellationToken.None).ConfigureAwait(false);
                    await dispatcher.InvokeAsync(() => LoadAggregationsAsync(unit.CommonDeviceProperties.Uuid, configList, regions));
                }));
            }
            await Task.WhenAll(taskList);

            // Runs synchronously on the UI thread after the per-unit work. It marks the settings
            // as modified and ticks all receivers and aggregations so the import is ready to
            // apply. The two tick setters act only if their value actually changes.
            dispatcher.Invoke(() =>
            {
                UpdateDirtyAndInvalidStates();
                PropertyModifyRxAggregationsSettings = true;
                ReceiversCheckAllNone = true;
                AggregationsCheckAllNone = true;
            });
        });
    }

    /// <summary>
    /// Reloading discards every current aggregation row, so ticks on aggregations are lost.
    /// </summary>
    public void UpdateAggregationsSource()
    {
        if (!activationCompleted)
        {
            return;
        }

        CleanupAggregations();
        StartAggregationLoad();
    }

    /// <summary>
    /// Writes the same value to every item, then refreshes the counters and flags.
    /// </summary>
    public void UpdateCheckedAggregations()
    {
        if (!activationCompleted)
        {
            return;
        }

        foreach (var a in this.AggregationsCollection)
        {
            a.IsSelected = this.AggregationsCheckAllNone;
        }
        UpdateCounters();
        UpdateDirtyAndInvalidStates();
    }

    public void UpdateCheckedReceivers()
    {
        if (!activationCompleted)
        {
            return;
        }

        foreach (var c in this.RxUnits)
        {
            c.IsSelected = this.ReceiversCheckAllNone;
        }
        UpdateCounters();
        UpdateDirtyAndInvalidStates();
    }

    /// <summary>
    /// Counts the ticks from scratch each time, so the result is correct whatever changed the
    /// selection.
    /// </summary>
    public void UpdateCounters()
    {
        this.ReceiversSelectedCount = RxUnits.Count(c => c.IsSelected);
        this.AggregationsSelectedCount = AggregationsCollection.Count(c => c.IsSelected);
    }

    /// <summary>
    /// Values are set through the property setters, so change notifications fire. After activation,
    /// setting the two CheckAllNone values to false unticks every item before RxUnits is cleared.
    /// AggregationsCollection is left as it is.
    /// </summary>
    public void Reset()
    {
        // Ensure we don't carry over any previous errors that might be on the screen if we return again.
        this.DuplicateNames = false;
        this.LocalAggregationsExist = false;
        this.aggregationConfigNames.Clear();

        this.IsDirty = false;
        this.HasInvalidSettings = false;

        // Writes false to the bound target property and re-evaluates the dirty and invalid flags.
        this.PropertyModifyRxAggregationsSettings = false;
        this.ReceiversCheckAllNone = false;
        this.AggregationsCheckAllNone = false;
        this.RxUnits.Clear();
    }

    /// <summary>
    /// Apply and sets the selected aggregations on the selected receiver units.
    /// </summary>
    /// <returns>Result indicating success or otherwise.</returns>
    public async Task<AggregateResult> ApplyInternalAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
    {
        // The uuid acts only as a check: if it is not one of the ticked receivers, an Error result
        // is returned before any unit is contacted. Otherwise every ticked receiver is written.
        if (!RxUnits.Any(u => u.IsSelected && u.CommonDeviceProperties.Uuid == uuid))
        {
            return new(ResultValue.Error);
        }
        var aggregationsToApply = new List<Extio3.Types.AggregationConfigDetails>();

        foreach (var aggregationSource in AggregationsCollection.Where(a => a.IsSelected))
        {
            // Built from each source's current Name, so renamed names, including any " (from …)"
            // suffix, are what gets sent.
            aggregationsToApply.Add(new Extio3.Types.AggregationConfigDetails(aggregationSource.Name, aggregationSource.ConnectionId, aggregationSource.ConnectionMapping));
        }

        var controller = UnitAccess.Instance.SV2Controller;
        var taskList = new List<Task<Result>>();
        foreach (var unit in RxUnits.Where(u => u.IsSelected))
        {
            // Every ticked receiver gets the same list, and the requests run at the same time.
            taskList.Add(controller.SetAllAggregationAsync(unit.CommonDeviceProperties.Uuid, unit.CommonDeviceProperties.Uri, aggregationsToApply, cancelToken));
        }

        // Throws if any request faulted. Otherwise every task has finished, so reading t.Result
        // below cannot block.
        await Task.WhenAll(taskList);

        // Determine the overall result
        var overallResult = new AggregateResult(taskList.Select(t => t.Result));

        // Only on full success is the list reloaded and the receiver ticks cleared. After a
        // failure the selections are kept so the user can retry.
        if (overallResult.IsSuccess)
        {
            UpdateAggregationsSource();
            ResetUnitsSelection();
            UpdateDirtyAndInvalidStates();
        }

        return overallResult;
    }

    public bool IsUnitSelected(string uuid)
    {
        return RxUnits.Any(u => u.IsSelected && u.CommonDeviceProperties.Uuid == uuid);
    }

    public List<RxAggregationSourceViewModel> GetSelectedAggregations()
    {
        return AggregationsCollection.Where(a => a.IsSelected).ToList();
    }

    public async Task<AggregateResult> MigrateLocalConfigurationsAsync()
    {
        var taskList = new List<Task<Result>>();
        foreach (var unit in RxUnits)
        {
            // Every receiver is migrated, not only the ticked ones.
            taskList.Add(UnitAccess.Instance.SV2Controller.MigrateLocalAggregationsAsync(unit.CommonDeviceProperties.Uuid, unit.CommonDeviceProperties.Uri, CancellationToken.None));
        }

        await Task.WhenAll(taskList);

        // Try to update the central list
        UpdateAggregationsSource();

        // Determine the overall result
        AggregateResult overallResult = new AggregateResult(taskList.Select(t => t.Result));

        if (overallResult.IsSuccess)
        {
            UpdateLocalAggregations();
        }

        return overallResult;
    }



    public void UpdateUnitSnapshot(UnitSnapshot snapshot)
    {
        // A null snapshot changes nothing; any other snapshot triggers a re-evaluation of the
        // flags.
        if (snapshot == null)
        {
            return;
        }

        UpdateDirtyAndInvalidStates();
    }

    public void UpdateDirtyAndInvalidStates()
    {
        // Note the differenc in the two calls: We want both to be evaluated, so we can't use ||
        var dirty = UpdateIsDirty();
        var invalid = UpdateHasInvalidSettings();

        // Raised only when at least one flag changed value, not on every evaluation.
        if (dirty || invalid)
        {
            this.DirtyStateUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Determines if there are changes to be applied by the user.
    /// </summary>
    /// <returns>True if something changed.</returns>
    private bool UpdateIsDirty()
    {
        // Dirty when anything at all is ticked. For example, one aggregation ticked and no
        // receiver ticked gives dirty true, and invalid is also true.
        var dirty = AggregationsCollection.Any(s => s.IsSelected) || RxUnits.Any(unit => unit.IsSelected);
        // Returns whether the flag changed, not its new value.
        var result = IsDirty != dirty;

        IsDirty = dirty;
        return result;
    }

    /// <summary>
    /// Check for invalid settings. There should be at least one Rx selected.
    /// </summary>
    private bool UpdateHasInvalidSettings()
    {
        // Invalid whenever no receiver is ticked, even if nothing else is ticked either.
        var hasNoUnitSelected = !RxUnits.Any(unit => unit.IsSelected);

        var result = HasInvalidSettings != hasNoUnitSelected;
        HasInvalidSettings = hasNoUnitSelected;

        return result;
    }

    /// <summary>
    /// Remove the reference to all aggregation viewmodels
    /// </summary>
    private void CleanupAggregations()
    {
        // Each source is deactivated before the collection is cleared, so removed rows do not stay
        // active.
        foreach (var a in AggregationsCollection)
        {
            a.DeactivateViewModel();
        }

        AggregationsCollection.Clear();
    }

    private void ResetUnitsSelection()
    {
        RxUnits.ForEach(u => u.IsSelected = false);
    }

    /// <summary>
    /// Call getLocalAggregations on all the receivers in order to update the
    /// flag LocalAggregationsExist. This needs to be a function, since the
    /// receivers might not be installed yet at the time this viewmodel is
    /// activated.
    /// </summary>
    private async void UpdateLocalAggregations()
    {
        var localAggregationsFound = false;
        // Receivers are queried one at a time. The loop stops at the first one that reports a
        // non-empty list: for example, if the first is empty and the second has one entry, the
        // result is true and the third is never queried.
        foreach (var rxUnit in RxUnits)
        {
            var response = await UnitAccess.Instance.SV2Controller.GetLocalAggregationsAsync(rxUnit.CommonDeviceProperties.Uuid, rxUnit.CommonDeviceProperties.Uri, CancellationToken.None);
            if (response.Item2?.Values.Any(l => l.Count > 0) ?? false)
            {
                localAggregationsFound = true;
                break;
            }
        }

        LocalAggregationsExist = localAggregationsFound;
    }

    /// <summary>
    /// Check if any two aggregations have the same name.
    /// If any similar names are found, rename the offending items so that the
    /// name is unique.
    /// </summary>
    private void VerifyForDuplicateNames()
    {
        // Collects the ids of every source whose Name is shared with another source. The scan
        // compares each item with the whole list.
        HashSet<string> ids = new HashSet<string>();

        foreach (var aggregationViewModel in AggregationsCollection)
        {
            // Find Check if we have two with exactly the same name
            var namedSources = AggregationsCollection.Where(i => i.Name == aggregationViewModel.Name);
            if (namedSources.Count() > 1)
            {
                // Two or more aggregation sources with the same name found
                foreach (var namedSource in namedSources)
                {
                    ids.Add(namedSource.ConnectionId);
                }
            }
        }

        foreach (var id in ids)
        {
            var aggregation = AggregationsCollection.FirstOrDefault(a => a.ConnectionId == id);
            if (aggregation != null)
            {
                // When any link in this chain is null, rx is null and the suffix becomes " (from
                // )".
                var rx = aggregation.LatestRxSnapshot?.Context?.CommonSettings?.FriendlyName;
                // The EndsWith check stops the suffix from being added twice on repeated runs. For
                // example, two "Desk" sources from receivers Rx1 and Rx2 become "Desk (from Rx1)"
                // and "Desk (from Rx2)". Two same-named sources from the same receiver get the
                // same suffix and stay equal.
                if (!aggregation.Name.EndsWith(" (from " + rx + ")"))
                {
                    aggregation.Name = aggregation.Name + " (from " + rx + ")";
                }
            }
        }

        // Re-sorts because renaming can change each item's place under SourceComparer.
        AggregationsCollection.Sort(SourceComparer);
    }

    /// <summary>
    /// Keep track of any property changes. We need to track if anything changes
    /// that will require re-validation of the DuplicateNames flag (such as the name
    /// of an aggregation). Furtermore, also check if something is modified that
    /// would require a dirty flag. In our case, we set dirty also if a user just
    /// select a radio button without making any modifications, and press apply.
    /// </summary>
    private void ObservablePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
    {
        // Property names not listed here are ignored.
        switch (e.PropertyName)
        {
            case nameof(RxAggregationSourceViewModel.Name):
            case nameof(RxAggregationSourceViewModel.HeadphoneAudioSource):
            case nameof(RxAggregationSourceViewModel.LineOutAudioSource):
            case nameof(RxAggregationSourceViewModel.BackChannelDestination):
            case nameof(RxAggregationSourceViewModel.BackChannelSource):
                // The two updates are called directly rather than through
                // UpdateDirtyAndInvalidStates, so DirtyStateUpdated is not raised from here.
                UpdateIsDirty();
                UpdateHasInvalidSettings();
                VerifyForDuplicateNames();
                break;
        }
    }

    private async Task<(string uuid, List<Extio3.Types.AggregationConfigDetails> aggregationList, List<Extio3.Types.DisplayOutputLayoutRegions> displayLayoutRegions)> GetAggregationListingAndRegionsAsync(string uuid, UnitUri uri)
    {
        // Both requests are started before either is awaited, so they run at the same time.
        Task<List<Extio3.Types.AggregationConfigDetails>> aggregationListTask = KVMClient.UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(uuid, uri, CancellationToken.None);
        Task<Tuple<Result, List<Extio3.Types.DisplayOutputLayoutRegions>>> displayLayoutTask = KVMClient.UnitAccess.Instance.SV2Controller.GetDisplayOutputLayoutRegionsAsync(uuid, uri, CancellationToken.None);
        // Throws if either request faulted, and that exception surfaces at StartAggregationLoad's
        // await of this task.
        await Task.WhenAll(new Task[] { aggregationListTask, displayLayoutTask }).ConfigureAwait(false);
        var aggregationList = await aggregationListTask;
        var displayLayout = await displayLayoutTask;

        // A null listing is passed through unchanged so that StartAggregationLoad skips the unit.
        // A null layout tuple gives null regions.
        return (uuid, aggregationList, displayLayout?.Item2);
    }
}
