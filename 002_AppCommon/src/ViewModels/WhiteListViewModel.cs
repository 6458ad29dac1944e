/*
 * Keeps an editable matrix of receiver-to-transmitter whitelist cells for the Extio3 units the
 * user administers, shows it as a DataTable, and sends changed settings to the units. Activate
 * subscribes to the main window's device added and removed events and to the shared
 * ObservablePropertyChanged event. It collects units from UnitDistributionCenter, creates one
 * WhiteListItemViewModel per editable RX/TX pair keyed by WhiteListItemKey, and then applies the
 * group filters and builds the table. Property changes from the cells drive IsDirty,
 * HasInvalidSettings and the pre-connection counts, and these enable or disable the main window's
 * Apply and Undo buttons. Apply turns the cells into per-device sets, compares them with deep
 * clones of each unit's settings, and starts one background SetSettingsAsync task per changed
 * unit. Deactivate removes what Activate subscribed and clears the caches, and UpdateWithGroups
 * relies on calling the two in that order.
 */
using AppAndDevice;
using AppCommon.Util;
using AppCommon.ViewModels;
using Extio3.Types;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Internal.Shared;
using DevicePermissions = AppCommon.Util.DevicePermissions;

namespace AppCommon.ViewModels
{
    public class WhiteListViewModel : ObservableObject
    {
        /// <summary>
        /// Chooses which unit type runs along the columns of DevicesTable, with the other type
        /// forming the rows. RebuildTable and the TableFormat setter compare it by equality, one
        /// value at a time.
        /// </summary>
        [Flags]
        public enum WhiteListTableFormat
        {
            /// <summary>
            /// Receivers become columns and transmitters become rows; TransmitterColumns is the
            /// reverse.
            /// </summary>
            ReceiverColumns = 0,
            TransmitterColumns = 1,
        }

        /// <summary>
        /// Static, so subscribers hear every instance. Raised at the end of each public Apply call
        /// whether the apply succeeded, failed or threw.
        /// </summary>
        public static event EventHandler<EventArgs<OnBoardingSettingsType>> WhitelistUpdated;
        /// <summary>
        /// Raised by UpdatePreConnectionCounts once for every whitelist cell, carrying that cell's
        /// TX uuid, its pre-connection count and its reserved HID count.
        /// </summary>
        public static event EventHandler<WhiteListPreConnectionChangedEventArgs> ItemPreConnectionChanged;
        /// <summary>
        /// Raised by UpdateEditableUnits when tracking finds no responding admin transmitter or no
        /// responding admin receiver among the editable units.
        /// </summary>
        public static event EventHandler CloseWhiteListRequest;

        /// <summary>
        /// ChangeBegins opens each public Apply call, and ChangeEnds closes it exactly once: with
        /// the exception, with a failed Result, or with the map of started tasks.
        /// </summary>
        public event EventHandler<EventArgs> ChangeBegins;
        public event EventHandler<MultiUnitOperationResultEventArgs> ChangeEnds;
        /// <summary>
        /// Bracket RebuildTable. When there are no editable units, the early return sets an empty
        /// table and TableRebuilt is not raised.
        /// </summary>
        public event EventHandler<EventArgs> TableRebuilding;
        public event EventHandler<EventArgs> TableRebuilt;

        // Collection containing all detected units.
        private readonly ObservableCollection<UnitSnapshot> allUnits = new ObservableCollection<UnitSnapshot>();

        // Collection containing all detected units to which the current user has admin access.
        private readonly ObservableCollection<UnitSnapshot> editableUnits = new ObservableCollection<UnitSnapshot>();

        // Tracks the warnings of the editable units.
        private readonly WhiteListWarningManager whiteListWarningManager = new WhiteListWarningManager();

        // Comes from the DTC, uuid -> device group name
        private readonly Dictionary<string, string> uuidToGroup = new Dictionary<string, string>(50);

        // Indexed dictionary containing all whitelist items.
        private readonly Dictionary<WhiteListItemKey, WhiteListItemViewModel> whiteListViewModels = new Dictionary<WhiteListItemKey, WhiteListItemViewModel>(25);

        /// <summary>
        /// Editable receivers and transmitters by uuid, filled in Activate and AddUnit.
        /// BuildDirtyListsPerDevice walks both maps to visit every cell from each side.
        /// </summary>
        private readonly Dictionary<string, UnitSnapshot> rxUuidToSnapshot = new Dictionary<string, UnitSnapshot>(25);
        private readonly Dictionary<string, UnitSnapshot> txUuidToSnapshot = new Dictionary<string, UnitSnapshot>(25);

        /// <summary>
        /// Rebuilt by every RebuildTable call. Column names are unit uuids, so a DataTable column
        /// name maps back to its snapshot here and to its display text in the header map.
        /// </summary>
        private readonly Dictionary<string, UnitSnapshot> columnNameToUnits = new Dictionary<string, UnitSnapshot>(25);
        private readonly Dictionary<string, string> columnNameToColumnHeader = new Dictionary<string, string>(25);

        //Reverse dictionary to access each row unit by its row name.
        private readonly Dictionary<string, UnitSnapshot> rowNameToUnits = new Dictionary<string, UnitSnapshot>(25);
        /// <summary>
        /// Row uuid to display text. In the receiver-columns format the friendly name falls back to
        /// the uuid.
        /// </summary>
        private readonly Dictionary<string, string> rowNameToRowHeader = new Dictionary<string, string>(25);

        // Indexed collection of header view models by device UUID.
        private readonly Dictionary<string, WhiteListHeaderViewModel> deviceUuidToHeader = new Dictionary<string, WhiteListHeaderViewModel>();

        //cached format
        private static readonly List<WhiteListTableFormat> CachedAvailableTableFormats = new List<WhiteListTableFormat> { WhiteListTableFormat.ReceiverColumns,
                                                                                                                         WhiteListTableFormat.TransmitterColumns };

        private bool isDirty;
        private bool hasInvalidSettings;
        private IMainWindowControl mainWindowControl;
        /// <summary>
        /// Never mutated in place; RebuildTable builds a new table and assigns it through
        /// DevicesTable so bindings get one change notification.
        /// </summary>
        private DataTable devicesTable = new DataTable();
        /// <summary>
        /// The default when no ClientSettings is given to the constructor.
        /// </summary>
        private WhiteListTableFormat tableFormat = WhiteListTableFormat.TransmitterColumns;
        private readonly ClientSettings clientSettings;
        private UnitsFilter unitsFilter;
        private bool allFiltersEnabled = true;
        private string filterDescription;
        private bool canAcceptFilterOptions;
        private bool isActive;
        private bool shouldTrackForMinimumRequirements;
        /// <summary>
        /// Recalculated from editableUnits by UpdateUnitCounts and reset to 0 by Deactivate.
        /// </summary>
        private int editableRxCount = 0;
        private int editableTxCount = 0;

        /// <summary>
        /// The table format is read from <paramref name="clientSettings"/> and kept there when it
        /// changes.
        /// </summary>
        public WhiteListViewModel(ClientSettings clientSettings = null)
        {
            // When clientSettings is null, the ?. access yields null and the ?? keeps the
            // TransmitterColumns field default.
            this.clientSettings = clientSettings;
            tableFormat = clientSettings?.WhiteListTableFormat ?? tableFormat;
        }

        #region Properties

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public ObservableCollection<UnitSnapshot> AllUnits
        {
            get
            {
                return allUnits;
            }
        }

        public ObservableCollection<UnitSnapshot> EditableUnits
        {
            get
            {
                return editableUnits;
            }
        }

        public WhiteListWarningManager WhiteListWarningManager
        {
            get
            {
                return whiteListWarningManager;
            }
        }

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public int EditableRxCount
        {
            get
            {
                return this.editableRxCount;
            }

            set
            {
                // As with the other bindable properties here, PropertyChanged is raised only on a
                // real change, so setting the same value repeatedly sends no notifications.
                if (this.editableRxCount != value)
                {
                    this.editableRxCount = value;
                    this.SignalPropertyChanged("EditableRxCount");
                }
            }
        }

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public int EditableTxCount
        {
            get
            {
                return this.editableTxCount;
            }

            set
            {
                if (this.editableTxCount != value)
                {
                    this.editableTxCount = value;
                    this.SignalPropertyChanged("EditableTxCount");
                }
            }
        }

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public bool HasInvalidSettings
        {
            get
            {
                return this.hasInvalidSettings;
            }

            set
            {
                if (this.hasInvalidSettings != value)
                {
                    this.hasInvalidSettings = value;
                    this.SignalPropertyChanged("HasInvalidSettings");
                }
            }
        }

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public DataTable DevicesTable
        {
            get
            {
                return this.devicesTable;
            }

            // Unlike the other setters, this one raises PropertyChanged on every assignment, so
            // each RebuildTable call refreshes the bound grid.
            private set
            {
                this.devicesTable = value;
                this.SignalPropertyChanged("DevicesTable");
            }
        }

        public WhiteListTableFormat TableFormat
        {
            get
            {
                return this.tableFormat;
            }
            set
            {
                // Changing the format writes it back to the settings and rebuilds the table at
                // once, so the grid swaps rows and columns immediately.
                if(this.tableFormat != value)
                {
                    this.tableFormat = value;
                    if (this.clientSettings != null)
                    {
                        this.clientSettings.WhiteListTableFormat = value;
                    }
                    this.SignalPropertyChanged(nameof(this.TableFormat));
                    this.RebuildTable();
                }
            }
        }

        public List<WhiteListTableFormat> AvailableTableFormats
        {
            get
            {
                // Returns the same static list to every instance, so a change to it would show in
                // all of them.
                return CachedAvailableTableFormats;
            }
        }

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return this.isDirty;
            }
            set
            {
                if (value != this.isDirty)
                {
                    this.isDirty = value;
                    this.SignalPropertyChanged("IsDirty");
                }
            }
        }

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public string FilterDescription
        {
            get
            {
                return this.filterDescription;
            }
            set
            {
                if (value != this.filterDescription)
                {
                    this.filterDescription = value;
                    this.SignalPropertyChanged("FilterDescription");
                }
            }
        }

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public bool CanAcceptFilterOptions
        {
            get
            {
                return this.canAcceptFilterOptions;
            }
            set
            {
                if (value != this.canAcceptFilterOptions)
                {
                    this.canAcceptFilterOptions = value;
                    this.SignalPropertyChanged("CanAcceptFilterOptions");
                }
            }
        }

        public bool AllFiltersEnabled
        {
            get
            {
                return this.allFiltersEnabled;
            }
            set
            {
                if (value != this.allFiltersEnabled)
                {
                    this.allFiltersEnabled = value;
                    this.SignalPropertyChanged("AllFiltersEnabled");
                }
            }
        }

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }

            // Activate sets it true as its last step and Deactivate sets it false.
            // ObservablePropertyChangedHandler ignores cell events while it is false.
            private set
            {
                if (value != this.isActive)
                {
                    this.isActive = value;
                    this.SignalPropertyChanged("IsActive");
                }
            }
        }

        public bool ShouldTrackForMinimumRequirements
        {
            get
            {
                // Tracking for minimum requirements
                return this.shouldTrackForMinimumRequirements;
            }
            // Set only through TrackForMinimumRequirements and cleared by Deactivate. While it is
            // true, each unit update re-checks for at least one admin TX and one admin RX.
            private set
            {
                if (value != this.shouldTrackForMinimumRequirements)
                {
                    this.shouldTrackForMinimumRequirements = value;
                    this.SignalPropertyChanged("ShouldTrackForMinimumRequirements");
                }
            }
        }

        /// <summary>
        /// Property used for data binding.
        /// </summary>
        public UnitsFilter UnitsFilter
        {
            get
            {
                return this.unitsFilter;
            }
            // Activate replaces it with a new filter over the main window's devices, and it always
            // raises PropertyChanged.
            private set
            {
                this.unitsFilter = value;
                this.SignalPropertyChanged("UnitsFilter");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// windowControl is used as a MainWindowViewModel, and the result of the as-cast is
        /// dereferenced directly. With useAllDetectedUnits false, only uuids in devices are taken,
        /// and a null devices set selects none.
        /// </summary>
        public void Activate(IMainWindowControl windowControl, List<string> orderedGroupsList, bool useAllDetectedUnits = true, HashSet<string> devices = null)
        {
            mainWindowControl = windowControl;
            var dataModel = mainWindowControl as MainWindowViewModel;
            dataModel.AddingNewDevice += AddingNewDeviceHandler;
            dataModel.DeviceRemoved += DeviceRemovedHandler;

            // Collects the names of groups that were unchecked (Item2 false) in the previous
            // filter, so that after the filter is recreated those groups stay unchecked and all
            // others are enabled.
            var filterNames = new List<string>();
            if (UnitsFilter != null)
            {
               filterNames = UnitsFilter.GroupNameFilters?.Where(item => item.Item2 == false).Select(item => item.Item1).ToList();
            }

            UnitsFilter = new UnitsFilter(dataModel.Devices, true);
            EnableAllFiltersExcept(true, filterNames);

            // The warning manager is activated before editable units are added to it below.
            whiteListWarningManager.Activate();

            List<DeviceTileViewModel> orderedDevicesList = new List<DeviceTileViewModel>();
            // With a group order given, only devices in a listed group are taken, in group order.
            // Each unit's group is recorded for the group-based hiding in RebuildTable.
            if (orderedGroupsList.Count > 0)
            {
                foreach (var group in orderedGroupsList)
                {
                    // Devices appear in the order of orderedGroupsList. A device whose group is
                    // not listed is left out entirely and gets no uuidToGroup entry.
                    foreach(var unit in dataModel.Devices.Where(c => { return c.Group == group;}))
                    {
                        this.uuidToGroup[unit.CommonDeviceProperties.Uuid] = unit.Group; // Keep this mapping, will use it to assign group-specific color blind icons.
                        if (unit != null)
                        {
                            orderedDevicesList.Add(unit);
                        }
                    }
                }
            }
            else
            {
                // With no group order, every non-null device is taken in the main window's order,
                // and its group is still recorded for the filter-based hiding in RebuildTable.
                foreach(var device in dataModel.Devices)
                {
                    if (device != null)
                    {
                        this.uuidToGroup[device.CommonDeviceProperties.Uuid] = device.Group;
                        orderedDevicesList.Add(device);
                    }
                }
            }

            var units = UnitDistributionCenter.Instance.Units;
            foreach (var unit in orderedDevicesList)
            {
                // For example, with useAllDetectedUnits false and devices {A}, only unit A passes;
                // with devices null, the ?? makes every unit fail.
                bool deviceSelected = useAllDetectedUnits || (devices?.Contains(unit.CommonDeviceProperties.Uuid) ?? false);
                // Prevents a second entry in allUnits when the same uuid comes up twice, for
                // example when a group name is repeated in orderedGroupsList.
                bool containsDevice = allUnits.FirstOrDefault(c => c.Uuid == unit.CommonDeviceProperties.Uuid) != null;
                if (deviceSelected && !containsDevice)
                {
                    // Only Extio3 transmitters and receivers take part in the whitelist; other
                    // device kinds are skipped.
                    if (unit.CommonDeviceProperties.Urn == UnitURN.Extio3Tx || unit.CommonDeviceProperties.Urn == UnitURN.Extio3Rx)
                    {
                        UnitSnapshot unitToAdd = units.FirstOrDefault(c => c.Uuid == unit.CommonDeviceProperties.Uuid);
                        if (unitToAdd != null)
                        {
                            // Registration is paired with membership in allUnits. Deactivate and
                            // RemoveUnit unregister by walking allUnits, so a unit added without
                            // registering, or registered without being added, would unbalance
                            // that.
                            UnitDistributionCenter.Instance.RegisterUpdate(unitToAdd.Uuid, UnitSnapshotUpdateHandler);

                            allUnits.Add(unitToAdd);
                            // Null privileges count as not admin, so such a unit is shown in
                            // AllUnits but never gets cells or warnings.
                            if (unitToAdd.UserPrivileges?.IsAdmin ?? false)
                            {
                                editableUnits.Add(unitToAdd);
                                whiteListWarningManager.AddUnit(unitToAdd);
                            }
                        }
                    }
                }
            }

            // These queries are not materialised and are re-run over editableUnits on each
            // enumeration below. With 2 editable receivers and 3 editable transmitters, the nested
            // loop creates 6 cells.
            var rxEditableUnits = editableUnits.Where((c) => { return c.DeviceType == Extio3.Types.DeviceType.Receiver; });
            var txEditableUnits = editableUnits.Where((c) => { return c.DeviceType == Extio3.Types.DeviceType.Transmitter; });

            foreach (var editableRx in rxEditableUnits)
            {
                foreach (var editableTx in txEditableUnits)
                {
                    var itemViewModel = new WhiteListItemViewModel();

                    WhiteListItemKey addressKey = new WhiteListItemKey(editableRx.Uuid, editableTx.Uuid);

                    // A cell already held for the same pair is deactivated and dropped first, so
                    // the stale cell stops tracking before its replacement is stored.
                    if (this.whiteListViewModels.TryGetValue(addressKey, out WhiteListItemViewModel existing))
                    {
                        existing.Deactivate();
                        this.whiteListViewModels.Remove(addressKey);
                    }

                    // An ArgumentException from either Add or Activate skips to the next pair. In
                    // that case the new view model may be missing from the dictionary or present
                    // without having been activated.
                    try
                    {
                        this.whiteListViewModels.Add(addressKey, itemViewModel);
                        itemViewModel.Activate(editableRx, editableTx);
                    }
                    catch(ArgumentException)
                    {
                        // This can happen when there are a lot of RX-TX connections.
                        // The UpdateWhiteListModel of the WhiteListItemViewModel calls the
                        // ValidatePreConnectionSettings method of this (the WhiteListViewModel) when the event
                        // is being handled. There pre-connection settings are checked for the
                        // pre-connectable device, the matching one in the whitelistitemmodel, and the new one being
                        // edited. This has to be done, because pre-connection calls needs to (maybe) be broken up.
                        // That happens when there is a new endpoint on the pre-connectable device endpoints.
                        // That operation needs to check both the WhiteListItemModel for the WhiteListItemViewModel that
                        // is sending the event now and the WhiteListItemModel to which it is talking. It calls methods
                        // in WhiteListItemModel to allow for that, and in doing so it is possible to manipulate the underlying
                        // data structure of the WhiteListItemViewModel dictionary. This causes an exception to be thrown
                        // during the enumeration of the underlying data structure.
                        continue;
                    }
                }
            }

            // Remove followed by Add acts as an overwrite: the latest snapshot wins and a repeated
            // uuid does not throw.
            foreach (var unit in rxEditableUnits)
            {
                this.rxUuidToSnapshot.Remove(unit.Uuid);
                this.rxUuidToSnapshot.Add(unit.Uuid, unit);
            }

            foreach (var unit in txEditableUnits)
            {
                this.txUuidToSnapshot.Remove(unit.Uuid);
                this.txUuidToSnapshot.Add(unit.Uuid, unit);
            }

            // We set the filters only after initialization, so that we can load the previous state.
            this.UpdateFilters();
            // Besides filtering and rebuilding, ApplyFilters refills the warning manager from the
            // filtered editable units and sets EditableRxCount and EditableTxCount.
            this.ApplyFilters();
            this.RebuildTable();

            // The handler goes on a static event shared by all ObservableObjects. Deactivate must
            // remove it, or this instance keeps reacting to cell changes.
            ObservableObject.ObservablePropertyChanged += this.ObservablePropertyChangedHandler;

            UpdateDirtiness();
            UpdateMainWindowActionStates();

            // Set last, so property changes raised by cells during the setup above are ignored by
            // ObservablePropertyChangedHandler.
            this.IsActive = true;
        }

        /// <summary>
        /// Performs a full teardown and rebuild with useAllDetectedUnits true, so any device
        /// selection passed to an earlier Activate is not reused. It depends on mainWindowControl
        /// from a previous Activate.
        /// </summary>
        public void UpdateWithGroups(List<string> orderedGroupsList)
        {
            Deactivate();
            Activate(mainWindowControl, orderedGroupsList, true);
        }

        public void Deactivate()
        {
            // Does nothing before the first Activate. mainWindowControl is not cleared, so a
            // second call runs the teardown again, and removing handlers that are not attached has
            // no effect.
            if (mainWindowControl == null)
            {
                return;
            }

            var dataModel = mainWindowControl as MainWindowViewModel;
            dataModel.AddingNewDevice -= AddingNewDeviceHandler;
            dataModel.DeviceRemoved -= DeviceRemovedHandler;

            ObservableObject.ObservablePropertyChanged -= this.ObservablePropertyChangedHandler;

            // Reset table cached data
            CleanupTableViewModels();

            // Only the lookup caches are cleared. DevicesTable keeps its last table until the next
            // RebuildTable, and uuidToGroup keeps its entries, which are overwritten when a uuid
            // is seen again.
            columnNameToUnits.Clear();
            columnNameToColumnHeader.Clear();
            rowNameToUnits.Clear();
            rowNameToRowHeader.Clear();

            // Unregisters before allUnits is cleared, because that list is the only record of
            // which uuids were registered.
            foreach (var unit in allUnits)
            {
                UnitDistributionCenter.Instance.UnregisterUpdate(unit.Uuid, UnitSnapshotUpdateHandler);
            }

            this.allUnits.Clear();

            this.editableUnits.Clear();

            this.rxUuidToSnapshot.Clear();
            this.txUuidToSnapshot.Clear();

            // The cells were deactivated by CleanupTableViewModels above, so dropping them here
            // leaves none still tracking.
            this.whiteListViewModels.Clear();

            this.deviceUuidToHeader.Clear();

            this.whiteListWarningManager.Deactivate();

            // The chained assignment sets both counts to 0, each raising its own change
            // notification if it was not already 0.
            this.EditableRxCount = this.EditableTxCount = 0;
            this.IsDirty = false;
            IsActive = false;
            ShouldTrackForMinimumRequirements = false;
        }

        /// <summary>
        /// The tasks started by the private Apply are not awaited here. The ChangeEnds listener
        /// receives the task map and is left to observe each unit's completion.
        /// </summary>
        public void Apply()
        {
            ChangeBegins?.Invoke(this, EventArgs.Empty);

            Dictionary<Task<TaskCompletionInfo>, TaskInfo> tasksCompletionInfoByTasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(25);
            Result result = null;

            try
            {
                // The private overload never returns null, so result is null only when it threw.
                result = this.Apply(tasksCompletionInfoByTasks);
            }
            catch (Exception ex)
            {
                // When an exception is caught, result stays null and neither branch below runs, so
                // ChangeEnds is raised once.
                ChangeEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(ex));
            }

            if (result != null && result.IsSuccess)
            {
                ChangeEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(tasksCompletionInfoByTasks));
            }
            else if (result != null)
            {
                ChangeEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(result));
            }

            // Raised on every path, including failure, so listeners cannot take it as a sign of
            // success.
            WhitelistUpdated?.Invoke(this, new EventArgs<OnBoardingSettingsType>(OnBoardingSettingsType.Whitelist));

            UpdateMainWindowActionStates();
            // Dirtiness is recomputed from the cells, and Apply does not reset the cells itself;
            // their IsDirty decides whether Apply stays enabled.
            UpdateDirtiness();
        }

        public void TrackForMinimumRequirements(bool enableState)
        {
            ShouldTrackForMinimumRequirements = enableState;
        }

        /// <summary>
        /// Returns a unit view model for a given column name.
        /// </summary>
        /// <param name="columnName">Dictionary key</param>
        /// <returns>A unit view model or null.</returns>
        public UnitSnapshot GetUnitViewModelFromColumnName(string columnName)
        {
            UnitSnapshot unitVm = null;
            // A null or empty name returns null without a lookup, because Dictionary throws
            // ArgumentNullException on a null key.
            if (!string.IsNullOrEmpty(columnName))
            {
                this.columnNameToUnits.TryGetValue(columnName, out unitVm);
            }

            return unitVm;
        }

        public string GetColumnHeaderFromColumnName(string columnName)
        {
            string columnHeader;
            // There is no empty check here: a null name reaches TryGetValue, which throws, and an
            // unknown name returns null.
            this.columnNameToColumnHeader.TryGetValue(columnName, out columnHeader);

            return columnHeader;
        }

        public string GetRowHeaderFromRowName(string rowName)
        {
            string rowHeader;
            // Same lookup behaviour as GetColumnHeaderFromColumnName, applied to the row header
            // cache.
            this.rowNameToRowHeader.TryGetValue(rowName, out rowHeader);

            return rowHeader;
        }

        /// <summary>
        /// Returns a unit view model for a given row name.
        /// </summary>
        /// <param name="rowName">Dictionary key.</param>
        /// <returns>A unit view model or null.</returns>
        public UnitSnapshot GetUnitViewModelFromRowName(string rowName)
        {
            UnitSnapshot unitVm = null;
            if (!string.IsNullOrEmpty(rowName))
            {
                this.rowNameToUnits.TryGetValue(rowName, out unitVm);
            }

            return unitVm;
        }

        public void UpdateMainWindowActionStates()
        {
            // Buttons are touched only while the whitelist page is displayed. For example, dirty
            // but invalid settings give Apply disabled, Undo enabled and Cancel enabled.
            if (this.mainWindowControl != null && this.mainWindowControl.CurrentlyDisplayedSettingPage == SettingPageCategory.WhiteList)
            {
                this.mainWindowControl.IsApplyEnabled = this.IsDirty && !this.HasInvalidSettings;
                this.mainWindowControl.IsUndoChangesEnabled = this.IsDirty;
                this.mainWindowControl.IsCancelEnabled = true;
            }
        }

        /// <summary>
        /// Reads InitialAccess, the access held before any edits, not the edited Access. It stops
        /// at the first Allowed cell and returns false when there are no cells.
        /// </summary>
        public bool AtLeastOneConnectionSet()
        {
            bool atLeastOneConnectionSet = false;
            foreach (KeyValuePair<WhiteListItemKey, WhiteListItemViewModel> entry in whiteListViewModels)
            {
                atLeastOneConnectionSet = (entry.Value.InitialAccess == WhiteListItemViewModel.AccessType.Allowed);

                if (atLeastOneConnectionSet)
                {
                    break;
                }
            }

            return atLeastOneConnectionSet;
        }

        /// <summary>
        /// Clears and refills the four caller-owned dictionaries. RX and TX uuids share the keys of
        /// whiteListByUuid and prePairedListByUuid. A device appears in whiteListByUuid only if at
        /// least one of its cells is dirty, and the value is its full set of allowed peers, not
        /// just the changed ones.
        /// </summary>
        public void BuildDirtyListsPerDevice(
            Dictionary<string, HashSet<string>> whiteListByUuid,
            Dictionary<string, HashSet<string>> prePairedListByUuid,
            Dictionary<string, HashSet<string>> fastSwitchListByUuid,
            Dictionary<string, HashSet<(string, HashSet<int>)>> allowedMonitorsByUuid)
        {
            whiteListByUuid.Clear();
            prePairedListByUuid.Clear();
            fastSwitchListByUuid.Clear();
            allowedMonitorsByUuid.Clear();

            // We need to both remove unconnected RX and TX that do not have any valid connection set in the whitelist.
            // We should also leave the current connection if there was one before.

            foreach (var rx in this.rxUuidToSnapshot)
            {
                bool rxIsDirty = false;
                // Every editable receiver gets a pre-paired set, possibly empty. The private Apply
                // indexes prePairedListByUuid directly for each dirty device and relies on this.
                prePairedListByUuid[rx.Value.Uuid] = new HashSet<string>();
                var endpointsAllowedByRx = new HashSet<string>();
                foreach (var tx in this.txUuidToSnapshot.Values)
                {
                    WhiteListItemKey addressKey = new WhiteListItemKey(rx.Value.Uuid, tx.Uuid);
                    if (whiteListViewModels.TryGetValue(addressKey, out WhiteListItemViewModel viewModel))
                    {
                        // One dirty cell is enough to mark the whole receiver for sending. For
                        // example, r1 with t1 Allowed and dirty and t2 Denied and clean gives
                        // whiteListByUuid[r1] = {t1}.
                        rxIsDirty |= viewModel.IsDirty;

                        if (viewModel.Access == WhiteListItemViewModel.AccessType.Allowed)
                        {
                            endpointsAllowedByRx.Add(tx.Uuid);
                        }

                        if (viewModel.IsPrePaired == true)
                        {
                            prePairedListByUuid[rx.Value.Uuid].Add(tx.Uuid);
                        }

                        // Fast-switch transmitters are collected only in this receiver pass. The
                        // private Apply reads them only to choose each receiver's
                        // ConnectionMethod.
                        if (viewModel.UseFastSwitch)
                        {
                            if (!fastSwitchListByUuid.TryGetValue(rx.Value.Uuid, out HashSet<string> fastSwitchUnits))
                            {
                                fastSwitchUnits = new HashSet<string>();
                                fastSwitchListByUuid.Add(rx.Value.Uuid, fastSwitchUnits);
                            }

                            fastSwitchUnits.Add(tx.Uuid);
                        }

                        // Monitor settings are gathered only for cells that are Allowed and whose
                        // monitor configuration is valid. UpdateConnectionSettings later reads
                        // Item1 of each tuple as the transmitter uuid.
                        if (viewModel.MonitorManagementViewModel.IsValid &&
                            viewModel.Access == WhiteListItemViewModel.AccessType.Allowed)
                        {
                            (string, HashSet<int>) monitorsSetting = (string.Empty, new HashSet<int>());
                            // The tuple is passed by ref and filled by the monitor view model,
                            // starting from an empty string and an empty set.
                            viewModel.MonitorManagementViewModel.SetSettingsWithViewModel(ref monitorsSetting);
                            if (allowedMonitorsByUuid.ContainsKey(rx.Value.Uuid))
                            {
                                allowedMonitorsByUuid[rx.Value.Uuid].Add(monitorsSetting);
                            }
                            else
                            {
                                allowedMonitorsByUuid[rx.Value.Uuid] = new HashSet<(string, HashSet<int>)> { monitorsSetting };
                            }
                        }
                    }
                }

                if (rxIsDirty)
                {
                    whiteListByUuid[rx.Value.Uuid] = endpointsAllowedByRx;
                }
            }

            // The transmitter pass fills only the allowed and pre-paired sets. Fast switch and
            // monitor selections are receiver settings and are not collected here.
            foreach (var tx in this.txUuidToSnapshot.Values)
            {
                bool txIsDirty = false;
                prePairedListByUuid[tx.Uuid] = new HashSet<string>();
                var endpointsAllowedByTx = new HashSet<string>();
                foreach (var rx in this.rxUuidToSnapshot.Values)
                {
                    WhiteListItemKey addressKey = new WhiteListItemKey(rx.Uuid, tx.Uuid);
                    if (whiteListViewModels.TryGetValue(addressKey, out WhiteListItemViewModel viewModel))
                    {
                        txIsDirty |= viewModel.IsDirty;

                        if (viewModel.Access == WhiteListItemViewModel.AccessType.Allowed)
                        {
                            endpointsAllowedByTx.Add(rx.Uuid);
                        }

                        if (viewModel.IsPrePaired == true)
                        {
                            prePairedListByUuid[tx.Uuid].Add(rx.Uuid);
                        }
                    }
                }

                if (txIsDirty)
                {
                    whiteListByUuid[tx.Uuid] = endpointsAllowedByTx;
                }
            }
        }
        #endregion

        #region Filters
        /// <summary>
        /// Only changes the checked state of each group. The caller must call ApplyFilters for the
        /// table and warnings to follow.
        /// </summary>
        public void EnableAllFilters(bool enable)
        {
            UnitsFilter.GroupNameFilters.ForEach((item) => item.Item2 = enable);
        }

        /// <summary>
        /// A null exception list throws InvalidOperationException. Group names are matched exactly,
        /// and groups named in the list keep their current state.
        /// </summary>
        public void EnableAllFiltersExcept(bool enable, List<string> exceptionList)
        {
            if (exceptionList == null)
            {
                throw new System.InvalidOperationException("Exception list cannot be null.");
            }

            foreach (var item in UnitsFilter.GroupNameFilters)
            {
                if (!exceptionList.Contains(item.Item1))
                {
                    item.Item2 = enable;
                }
            }
        }

        public void ApplyFilters()
        {
            // Order matters: UpdateFilters refreshes FilteredDevices before RebuildTable and
            // before the warning manager below is refilled from them.
            UpdateFilters();
            RebuildTable();

            // The warning manager is deactivated and then given only units that pass the filter
            // and are editable.
            this.WhiteListWarningManager.Deactivate();

            foreach (var item in this.UnitsFilter.FilteredDevices)
            {
                // A filtered device counts only if it is editable. Its snapshot is taken from
                // AllUnits so that the tracked object is the one this view model holds.
                bool containsItem = editableUnits.Any( c => { return c.Uuid == item.CommonDeviceProperties.Uuid; });
                var unit = AllUnits.FirstOrDefault( c => { return c.Uuid == item.CommonDeviceProperties.Uuid; });
                if (unit != null && containsItem)
                {
                    this.WhiteListWarningManager.AddUnit(unit);
                }
            }

            UpdateUnitCounts();
        }

        /// <summary>
        /// For example, groups A (checked), B (unchecked) and C (checked) give "A, C" inside the
        /// SomeFormat text. With no group filters at all, both flags stay true and the All text is
        /// shown.
        /// </summary>
        public void UpdateFiltersMessage()
        {
            StringBuilder filterMessageBuilder = new StringBuilder();

            bool areAllGroupsChecked = true;
            bool areNoGroupsChecked = true;
            foreach (var item in UnitsFilter.GroupNameFilters)
            {
                if (item.Item2) // Item2 means the group has been checked.
                {
                    if (filterMessageBuilder.Length > 0)
                    {
                        filterMessageBuilder.Append(", ");
                    }

                    filterMessageBuilder.Append(item.Item1);

                    areNoGroupsChecked = false;
                }
                else
                {
                    areAllGroupsChecked = false;
                }
            }

            if (areAllGroupsChecked)
            {
                FilterDescription = StringProvider.LoadString("GroupFilterDescription_All"); // We show the filter status without "Filter" in the name. i.e. Group (All)
            }
            else if (areNoGroupsChecked)
            {
                FilterDescription = StringProvider.LoadString("GroupFilterDescription_None");
            }
            else
            {
                string filterMessage = string.Format(StringProvider.LoadString("GroupFilterDescription_SomeFormat"), filterMessageBuilder.ToString());
                FilterDescription = filterMessage;
            }
        }

        public void UpdateFilters()
        {
            UpdateFiltersMessage();

            // Re-runs the filter before counting, so the counts below reflect the current group
            // selection.
            UnitsFilter.FilterDevices(false);

            // Counts only read-write transmitters and receivers among the filtered devices. For
            // example, 3 read-write transmitters with 0 read-write receivers leave
            // CanAcceptFilterOptions false.
            int deviceCountForAdditionalFilter = UnitsFilter.FilteredDevices.Where((c) =>
            {
                return c.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Transmitter
                       && c.CommonDeviceProperties.Permissions == Util.DevicePermissions.ReadWrite;
            }).Count();

            int receiverCount = UnitsFilter.FilteredDevices.Where((c) =>
            {
                return c.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Receiver
                       && c.CommonDeviceProperties.Permissions == Util.DevicePermissions.ReadWrite;
            }).Count();

            CanAcceptFilterOptions = UnitsFilter.FilterEnabled
                                   && deviceCountForAdditionalFilter > 0
                                   && receiverCount > 0;
        }
        #endregion

        #region Table
        /// <summary>
        /// Builds a new DataTable each time. Column 0 holds each row's unit uuid, and then there is
        /// one WhiteListItemViewModel column per column-unit uuid. Both the rows and the columns
        /// follow the order of EditableUnits.
        /// </summary>
        public void RebuildTable()
        {
            TableRebuilding?.Invoke(this, new EventArgs());

            DataTable table = new DataTable();

            // reset cached data
            this.columnNameToUnits.Clear();
            this.columnNameToColumnHeader.Clear();
            this.rowNameToUnits.Clear();
            this.rowNameToRowHeader.Clear();

            // With no editable units, the table is empty, with no columns at all.
            if (EditableUnits.Count == 0)
            {
                // Nothing really to show.
                DevicesTable = table;
                return;
            }

            // The first column's name depends on the format. Its cells hold the row unit uuids,
            // which are used by the row lookups.
            if (TableFormat == WhiteListTableFormat.TransmitterColumns)
            {
                // First column holds the row names.
                table.Columns.Add("Transmitters", typeof(string));
            }
            else
            {
                // First column holds the row names.
                table.Columns.Add("Receivers", typeof(string));
            }

            List<string> columnNames = new List<string>();
            List<string> rowNames = new List<string>();

            foreach (var unit in EditableUnits)
            {
                // A unit is hidden when its recorded group has a filter entry that is unchecked. A
                // unit with no recorded group, or whose group has no filter entry, is always
                // shown.
                if(uuidToGroup.TryGetValue(unit.Uuid, out string groupName))
                {
                    // units should not appear until their group is enabled
                    var temp = UnitsFilter.GroupNameFilters.FirstOrDefault(c => c.Item1 == groupName);
                    if (temp != null && temp.Item2 == false)
                    {
                        continue;
                    }
                }

                if (TableFormat == WhiteListTableFormat.ReceiverColumns)
                {
                    if (unit.DeviceType == Extio3.Types.DeviceType.Receiver)
                    {
                        string name = unit.Uuid;
                        columnNames.Add(name);
                        // The ContainsKey guards keep the first snapshot and header for a uuid
                        // already cached in this rebuild.
                        if(!this.columnNameToUnits.ContainsKey(name))
                        {
                            this.columnNameToUnits.Add(name, unit);
                        }

                        if(!this.columnNameToColumnHeader.ContainsKey(name))
                        {
                            // Falls back from the context's friendly name to LastKnownFriendlyName
                            // and then to the uuid. For example, with no context and an empty
                            // last-known name, the uuid is shown.
                            string header = unit.Context?.CommonSettings?.FriendlyName ?? unit.LastKnownFriendlyName;
                            if(string.IsNullOrEmpty(header))
                            {
                                header = unit.Uuid;
                            }

                            this.columnNameToColumnHeader.Add(name, header);
                        }
                    }
                    else if (unit.DeviceType == Extio3.Types.DeviceType.Transmitter)
                    {
                        string name = unit.Uuid;
                        rowNames.Add(name);
                        if (!this.rowNameToUnits.ContainsKey(name))
                        {
                            this.rowNameToUnits.Add(name, unit);
                        }

                        if (!this.rowNameToRowHeader.ContainsKey(name))
                        {
                            string rowHeader = unit.Context?.CommonSettings?.FriendlyName ?? unit.LastKnownFriendlyName;
                            if (string.IsNullOrEmpty(rowHeader))
                            {
                                rowHeader = unit.Uuid;
                            }

                            this.rowNameToRowHeader.Add(name, rowHeader);
                        }
                    }
                }
                else if (TableFormat == WhiteListTableFormat.TransmitterColumns)
                {
                    if (unit.DeviceType == Extio3.Types.DeviceType.Transmitter)
                    {
                        string name = unit.Uuid;
                        columnNames.Add(name);
                        if (!this.columnNameToUnits.ContainsKey(name))
                        {
                            this.columnNameToUnits.Add(name, unit);
                        }

                        if (!this.columnNameToColumnHeader.ContainsKey(name))
                        {
                            string header = unit.Context?.CommonSettings?.FriendlyName ?? unit.LastKnownFriendlyName;

                            this.columnNameToColumnHeader.Add(name, header);
                        }
                    }
                    else if (unit.DeviceType == Extio3.Types.DeviceType.Receiver)
                    {
                        string name = unit.Uuid;
                        rowNames.Add(name);
                        if (!this.rowNameToUnits.ContainsKey(name))
                        {
                            this.rowNameToUnits.Add(name, unit);
                        }

                        if (!this.rowNameToRowHeader.ContainsKey(name))
                        {
                            string rowHeader = unit.Context?.CommonSettings?.FriendlyName ?? unit.LastKnownFriendlyName;

                            this.rowNameToRowHeader.Add(name, rowHeader);
                        }
                    }
                }
            }

            // Columns are added only after the scan, so the column order matches the order in
            // which column units were met in EditableUnits.
            foreach (var name in columnNames)
            {
                table.Columns.Add(name, typeof(WhiteListItemViewModel));
            }

            foreach (var name in rowNames)
            {
                // Holds one slot per column. Slot 0 is the row uuid, and i walks the cell slots
                // from 1 in step with the non-label columns.
                object[] itemArray = new object[table.Columns.Count];
                itemArray[0] = name;

                var columns = table.Columns;
                var i = 1;
                foreach (var colObject in columns)
                {
                    // Ordinal 0 is the label column and has no unit behind it, so it is skipped.
                    if ((colObject as DataColumn).Ordinal != 0)
                    {
                        var columnName = (colObject as DataColumn).ColumnName;

                        var columnUnit = GetUnitViewModelFromColumnName(columnName);
                        var rowUnit = GetUnitViewModelFromRowName(name);

                        WhiteListItemKey key = null;
                        // The key is always built as (receiver, transmitter), whichever side is
                        // the column. For example, in TransmitterColumns, column t1 and row r1
                        // give the key (r1, t1).
                        if (columnUnit.DeviceType == Extio3.Types.DeviceType.Receiver && rowUnit.DeviceType == Extio3.Types.DeviceType.Transmitter)
                        {
                            key = new WhiteListItemKey(columnUnit.Uuid, rowUnit.Uuid);
                        }
                        else if (columnUnit.DeviceType == Extio3.Types.DeviceType.Transmitter && rowUnit.DeviceType == Extio3.Types.DeviceType.Receiver)
                        {
                            key = new WhiteListItemKey(rowUnit.Uuid, columnUnit.Uuid);
                        }

                        // When both units have the same type, or no cell exists for the pair, the
                        // slot is left null in the array.
                        if (key != null)
                        {
                            if (this.whiteListViewModels.TryGetValue(key, out var value))
                            {
                                itemArray[i] = value;
                            }
                        }
                        
                        i++;
                    }
                }

                table.Rows.Add(itemArray);
            }

            // Assigning through the property raises the DevicesTable change notification only
            // after the table is fully built.
            this.DevicesTable = table;

            TableRebuilt?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Dirtiness
        public void UpdateDirtiness()
        {
            // True when any cell is dirty and false when there are no cells. The main window
            // buttons are refreshed right after.
            this.IsDirty = this.whiteListViewModels.Any(entry => entry.Value.IsDirty);
            UpdateMainWindowActionStates();
        }

        public void Resynchronize()
        {
            // Only dirty cells get UpdateReferenceSnapshots. This method does not recompute the
            // view model's own IsDirty.
            foreach (var viewModel in this.whiteListViewModels.Values)
            {
                if (viewModel.IsDirty)
                {
                    viewModel.UpdateReferenceSnapshots();
                }
            }
        }
        #endregion

        #region Pre-Connection Counter
        /// <summary>
        /// Gets its result from every cell of the given transmitter. For example, three pre-paired
        /// cells reserving 6, 6 and 5 HIDs give (3, 17), and all cells of that transmitter,
        /// including the ones that are not pre-paired, get HidPreConnectionMaximumReached = true
        /// because 17 &gt; 16.
        /// </summary>
        public (int, int) GetPrePairedCounts(string uuid)
        {
            int preConnectionCount = 0;
            int reservedHidCount = 0;

            // This is a lazy query, enumerated twice: once to count and once to set the flag.
            var itemsWithPreConnected = this.whiteListViewModels.Where(p => p.Key.TxUuid == uuid);
            foreach (var item in itemsWithPreConnected)
            {
                if(item.Value.IsPrePaired == true)
                {
                    reservedHidCount += item.Value.ReservedHidCount;
                    preConnectionCount++;
                }
            }

            itemsWithPreConnected.ForEach(p => p.Value.HidPreConnectionMaximumReached = reservedHidCount > 16);

            return (preConnectionCount, reservedHidCount);
        }

        public void UpdatePreConnectionCounts()
        {
            // Runs once per cell, not once per transmitter. A transmitter paired with N receivers
            // therefore has its counts computed, and the event raised, N times with the same
            // values.
            foreach(var keyValuePair in whiteListViewModels)
            {
                (int preConnectionCount, int reservedHidCount) = GetPrePairedCounts(keyValuePair.Key.TxUuid);

                ItemPreConnectionChanged?.Invoke(this, new WhiteListPreConnectionChangedEventArgs(keyValuePair.Key.TxUuid, preConnectionCount, reservedHidCount) );
            }
        }
        #endregion

        /// <summary>
        /// The ContainsKey and Add followed by the indexer amount to a plain set, so the last
        /// header given for a uuid wins. That header's warning icon is refreshed straight away.
        /// </summary>
        public void AddHeader(UnitSnapshot snapshot, WhiteListHeaderViewModel headerViewModel)
        {
            if (!deviceUuidToHeader.ContainsKey(snapshot.Uuid))
            {
                deviceUuidToHeader.Add(snapshot.Uuid, headerViewModel);
            }

            deviceUuidToHeader[snapshot.Uuid] = headerViewModel;

            whiteListWarningManager.UpdateWarningIcon(allUnits.Count, headerViewModel, snapshot);
        }
        #region Private members
        /// <summary>
        /// Only deactivates the cells. Deactivate removes them afterwards by clearing
        /// whiteListViewModels, while AddUnit and RemoveUnit manage single cells themselves.
        /// </summary>
        private void CleanupTableViewModels()
        {
            // It is important to unsubscribe from each item, because only some
            // of the items in this matrix might reflect the current whitelist setting
            // snapshot. We do a cleanup to release resources and stop tracking.
            whiteListViewModels.ForEach(
                item =>
                {
                    item.Value.Deactivate();
                });
        }

        private Result Apply(Dictionary<Task<TaskCompletionInfo>, TaskInfo> tasksCompletionInfoByTasks)
        {
            var whiteListByUuid = new Dictionary<string, HashSet<string>>(25);
            var prePairedListByUuid = new Dictionary<string, HashSet<string>>(25);
            var fastSwitchListByUuid = new Dictionary<string, HashSet<string>>(25);
            var allowedMonitorsByUuid = new Dictionary<string, HashSet<(string, HashSet<int>)>>(25);
            // Only devices listed in whiteListByUuid are visited below, which means devices with
            // at least one dirty cell.
            BuildDirtyListsPerDevice(whiteListByUuid, prePairedListByUuid, fastSwitchListByUuid, allowedMonitorsByUuid);

            var controller = UnitAccess.Instance.SV2Controller;

            try
            {
                // CancellationToken.None is passed to every settings call.
                CancellationToken cancelToken = CancellationToken.None;

                foreach (var entry in whiteListByUuid)
                {
                    RxSettings rxSettings;
                    CommonSettings commonSettings;
                    TxSettings txSettings;

                    string uuid = entry.Key;

                    var unitSnapshot = UnitDistributionCenter.Instance.GetUnit(uuid);
                    // A unit that is known but absent or not responding is skipped, so no task is
                    // started for it and nothing about it reaches ChangeEnds.
                    if (unitSnapshot != null && (!unitSnapshot.IsPresent || unitSnapshot.Responsiveness != UnitResponsiveness.Responding))
                    {
                        // Do not do an update while unit is not responsive.
                        continue;
                    }

                    var context = unitSnapshot?.Context;
                    // The settings are deep-cloned so that the edits below do not alter the live
                    // snapshot until the unit accepts them.
                    commonSettings = context?.CommonSettings.DeepClone() as CommonSettings;
                    rxSettings = context?.RxSettings?.DeepClone() as RxSettings;
                    txSettings = context?.TxSettings?.DeepClone() as TxSettings;

                    bool whiteListIsChanged = false;
                    bool fastSwitchIsChanged = false;
                    bool connectionSettingsAreChanged = false;

                    // Update the whitelist snapshot
                    if (!commonSettings.AllowedUnits.SetEquals(entry.Value))
                    {
                        // AllowedUnits is replaced with the full allowed set built for this
                        // device, and only when the sets differ.
                        commonSettings.AllowedUnits = entry.Value;
                        whiteListIsChanged = true;
                    }

                    // Update the fast switch snapshot
                    if (rxSettings != null)
                    {
                        // The receiver's FastSwitchUnits is compared with, and set from, this
                        // device's pre-paired set. The fast-switch set below only chooses each
                        // transmitter's ConnectionMethod.
                        if (!rxSettings.FastSwitchUnits.SetEquals(prePairedListByUuid[entry.Key]))
                        {
                            rxSettings.FastSwitchUnits = prePairedListByUuid[entry.Key];
                            fastSwitchIsChanged = true;
                        }

                        // fastSwitchUuids stays null when the receiver has no fast-switch cells.
                        // UpdateConnectionSettings then picks Auto for every transmitter.
                        fastSwitchListByUuid.TryGetValue(uuid, out HashSet<string> fastSwitchUuids);
                        if (rxSettings.ConnectionSettingsByTransmitters == null)
                        {
                            rxSettings.ConnectionSettingsByTransmitters = new Dictionary<string, ConnectionSettings>(25);
                        }

                        // Each transmitter with allowed monitors needs to have a connection settings structure.
                        if (allowedMonitorsByUuid.TryGetValue(uuid, out HashSet<(string, HashSet<int>)> allowedMonitorsOnTransmitters))
                        {
                            // Without allowed monitors, every connection entry is dropped, and
                            // this counts as a change only if entries existed. For example, 2 old
                            // entries give true, while 0 give false.
                            connectionSettingsAreChanged |= UpdateConnectionSettings(rxSettings.ConnectionSettingsByTransmitters, fastSwitchUuids, allowedMonitorsOnTransmitters);
                        }
                        else
                        {
                            connectionSettingsAreChanged |= rxSettings.ConnectionSettingsByTransmitters.Count > 0;
                            rxSettings.ConnectionSettingsByTransmitters.Clear();
                        }

                        // Removes hotkeys for transmitters that are no longer allowed, but keeps
                        // any key that parses as a Guid. ToList copies the keys so the dictionary
                        // can be changed while they are processed.
                        rxSettings.HotKeys.TransmitterInvokesByUuid.Keys.Except(commonSettings.AllowedUnits)
                                                                        .Where(c => Guid.TryParse(c, out _) == false)
                                                                        .ToList()
                                                                        .ForEach(hk => rxSettings.HotKeys.TransmitterInvokesByUuid.Remove(hk));

                        // Every allowed transmitter gets a hotkey entry, set to
                        // KeyCombination.None when missing. These hotkey edits set no changed
                        // flag, so they are sent only together with some other change.
                        foreach (var validUnitUuid in commonSettings.AllowedUnits)
                        {
                            if (!rxSettings.HotKeys.TransmitterInvokesByUuid.ContainsKey(validUnitUuid))
                            {
                                rxSettings.HotKeys.TransmitterInvokesByUuid.Add(validUnitUuid, KeyCombination.None);
                            }
                        }
                    }

                    if (whiteListIsChanged || fastSwitchIsChanged || connectionSettingsAreChanged)
                    {
                        // The task starts at once and is not awaited. The settings locals are
                        // declared inside the loop, so each closure sends its own unit's clones.
                        Task<TaskCompletionInfo> applyTask = Task.Run(async () =>
                        {
                            Result result = null;

                            try
                            {
                                // Only the Result part of the returned tuple is kept.
                                result = (await controller.SetSettingsAsync(unitSnapshot.Uuid, unitSnapshot.UnitUri, unitSnapshot.Urn, commonSettings, rxSettings, txSettings, cancelToken)).Item1;
                            }
                            catch (WebException ex)
                            {
                                // HTTP 401 or 403 becomes AccessDenied, 408 becomes Timeout, any
                                // other status or a missing response becomes RemoteError, and any
                                // other exception becomes AppError. Failures end up in the
                                // completion info instead of faulting the task.
                                HttpWebResponse webResponse = ex.Response as HttpWebResponse;
                                if (webResponse != null)
                                {
                                    if (webResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized ||
                                        webResponse.StatusCode == System.Net.HttpStatusCode.Forbidden)
                                    {
                                        result = new Result(ResultValue.AccessDenied, nameof(Apply), ex.ToString()?.Trim());
                                    }
                                    else if (webResponse.StatusCode == System.Net.HttpStatusCode.RequestTimeout)
                                    {
                                        result = new Result(ResultValue.Timeout, nameof(Apply), ex.ToString()?.Trim());
                                    }
                                    else
                                    {
                                        result = new Result(ResultValue.RemoteError, nameof(Apply), ex.ToString()?.Trim());
                                    }
                                }
                                else
                                {
                                    result = new Result(ResultValue.RemoteError, nameof(Apply), ex.ToString()?.Trim());
                                }
                            }
                            catch (Exception ex)
                            {
                                result = new Result(ResultValue.AppError, nameof(Apply), ex.ToString()?.Trim());
                            }

                            var completionInfo = new TaskCompletionInfo { IsSuccess = result.IsSuccess, Details = result.Details };
                            return completionInfo;
                        });

                        // Each task is recorded with the unit's friendly name, so listeners can
                        // report results per unit.
                        tasksCompletionInfoByTasks.Add(applyTask, new TaskInfo(commonSettings.FriendlyName));
                    }
                }
            }
            catch (OperationCanceledException) // Task was canceled, do not display error message.
            {
                return new Result(ResultValue.Success);
            }

            // This is Success whenever the loop completes. Failures of individual units are
            // reported only through the tasks in the map.
            return new Result(ResultValue.Success);
        }

        /// <summary>
        /// Counts every editable unit by DetailedDeviceType, regardless of filter or
        /// responsiveness. Units that are neither transmitters nor receivers are not counted.
        /// </summary>
        private void UpdateUnitCounts()
        {
            int receiverNumber = 0;
            int transmitterNumber = 0;

            foreach (var unit in editableUnits)
            {
                if (unit.DetailedDeviceType.IsTransmitter())
                {
                    transmitterNumber++;
                }
                else if (unit.DetailedDeviceType.IsReceiver())
                {
                    receiverNumber++;
                }
            }

            EditableTxCount = transmitterNumber;
            EditableRxCount = receiverNumber;
        }

        private void AddUnit(UnitSnapshot snapshot)
        {
            if (snapshot != null)
            {
                if (snapshot.Urn == UnitURN.Extio3Tx || snapshot.Urn == UnitURN.Extio3Rx)
                {
                    var unitToAdd = allUnits.FirstOrDefault(c => { return c.Uuid == snapshot.Uuid; });
                    var editableUnit = editableUnits.FirstOrDefault(c => { return c.Uuid == snapshot.Uuid; });
                    // Returns early only when the unit is in both lists. A unit already in
                    // allUnits but not yet editable, for example one that has just gained admin
                    // rights, goes on to become editable.
                    if(unitToAdd != null && editableUnit != null)
                    {
                        // don't add duplicates
                        return;
                    }

                    if (unitToAdd == null)
                    {
                        // Registers only when the unit is new to allUnits, so the update handler
                        // is never registered twice for one uuid.
                        UnitDistributionCenter.Instance.RegisterUpdate(snapshot.Uuid, UnitSnapshotUpdateHandler);
                        allUnits.Add(snapshot);
                    }

                    // A unit without admin rights lands only in allUnits. The filter, table and
                    // counts below are still refreshed.
                    if (snapshot.UserPrivileges?.IsAdmin ?? false)
                    {
                        editableUnits.Add(snapshot);
                        if (snapshot.DeviceType == Extio3.Types.DeviceType.Receiver)
                        {
                            // The new receiver is paired with every editable transmitter, and the
                            // new transmitter below with every editable receiver, each cell keyed
                            // as (receiver, transmitter).
                            rxUuidToSnapshot.Add(snapshot.Uuid, snapshot);

                            foreach (var editableTx in editableUnits.Where((c) => { return c.DeviceType == Extio3.Types.DeviceType.Transmitter; }))
                            {
                                var itemViewModel = new WhiteListItemViewModel();
                                whiteListViewModels.Add(new WhiteListItemKey(snapshot.Uuid, editableTx.Uuid), itemViewModel);
                                itemViewModel.Activate(snapshot, editableTx);
                            }
                        }
                        else if (snapshot.DeviceType == Extio3.Types.DeviceType.Transmitter)
                        {
                            txUuidToSnapshot.Add(snapshot.Uuid, snapshot);

                            foreach (var editableRx in editableUnits.Where((c) => { return c.DeviceType == Extio3.Types.DeviceType.Receiver; }))
                            {
                                var itemViewModel = new WhiteListItemViewModel();
                                whiteListViewModels.Add(new WhiteListItemKey(editableRx.Uuid, snapshot.Uuid), itemViewModel);
                                itemViewModel.Activate(editableRx, snapshot);
                            }
                        }

                        whiteListWarningManager.AddUnit(snapshot);
                        // The unit goes to the group of its tile (the new-unit group when it has
                        // none yet), so the group filter shows or hides it with its group.
                        this.uuidToGroup[snapshot.Uuid] = (mainWindowControl as MainWindowViewModel)?.Devices
                            .FirstOrDefault(d => d.CommonDeviceProperties.Uuid == snapshot.Uuid)?.Group ?? DeviceTileViewModel.NewUnitGroupName;
                    }

                    // Refreshes the filter, table and counts here. The warning manager is updated
                    // only through the AddUnit call above.
                    UnitsFilter.FilterDevices(false);

                    RebuildTable();
                    UpdateUnitCounts();
                }
            }
        }

        private void RemoveUnit(UnitSnapshot snapshot)
        {
            if (snapshot != null)
            {
                if (snapshot.Urn == UnitURN.Extio3Tx || snapshot.Urn == UnitURN.Extio3Rx)
                {
                    // Matched by uuid, so a newer snapshot object of the same unit still removes
                    // the instance held in the lists.
                    var unitToRemove = allUnits.FirstOrDefault(c => { return c.Uuid == snapshot.Uuid; });
                    if(unitToRemove != null)
                    {
                        allUnits.Remove(unitToRemove);
                        UnitDistributionCenter.Instance.UnregisterUpdate(unitToRemove.Uuid, UnitSnapshotUpdateHandler);
                        // Removing from editableUnits before the loops below is fine: those loops
                        // walk only units of the opposite type.
                        editableUnits.Remove(unitToRemove);

                        if (snapshot.DeviceType == Extio3.Types.DeviceType.Receiver)
                        {
                            rxUuidToSnapshot.Remove(unitToRemove.Uuid);
                            foreach (var editableTx in editableUnits.Where((c) => { return c.DeviceType == Extio3.Types.DeviceType.Transmitter; }))
                            {
                                var itemViewModelKey = new WhiteListItemKey(unitToRemove.Uuid, editableTx.Uuid);
                                if (whiteListViewModels.TryGetValue(itemViewModelKey, out WhiteListItemViewModel itemViewModel))
                                {
                                    // Each cell of the removed unit is deactivated before being
                                    // dropped, so it stops tracking its snapshots.
                                    itemViewModel?.Deactivate();
                                    whiteListViewModels.Remove(itemViewModelKey);
                                }
                            }
                        }
                        else if (snapshot.DeviceType == Extio3.Types.DeviceType.Transmitter)
                        {
                            txUuidToSnapshot.Remove(unitToRemove.Uuid);

                            foreach (var editableRx in editableUnits.Where((c) => { return c.DeviceType == Extio3.Types.DeviceType.Receiver; }))
                            {
                                var itemViewModelKey = new WhiteListItemKey(editableRx.Uuid, unitToRemove.Uuid);
                                if (whiteListViewModels.TryGetValue(itemViewModelKey, out WhiteListItemViewModel itemViewModel))
                                {
                                    itemViewModel?.Deactivate();
                                    whiteListViewModels.Remove(itemViewModelKey);
                                }
                            }
                        }

                        whiteListWarningManager.RemoveUnit(unitToRemove);

                        // The table and counts are refreshed only when the unit was actually held.
                        // An unknown uuid changes nothing.
                        UnitsFilter.FilterDevices(false);

                        RebuildTable();
                        UpdateUnitCounts();
                    }
                }
            }
        }

        private void AddingNewDeviceHandler(object sender, EventArgs<string> e)
        {
            // The event carries only a uuid. An unknown uuid, for which GetUnit returns null, is
            // ignored.
            var snapshot = UnitDistributionCenter.Instance.GetUnit(e.Value);
            if (snapshot != null)
            {
                this.AddUnit(snapshot);
            }
        }

        private void DeviceRemovedHandler(object sender, EventArgs<string> e)
        {
            // If the distribution center no longer returns a snapshot for the uuid, nothing is
            // removed.
            var snapshot = UnitDistributionCenter.Instance.GetUnit(e.Value);
            if (snapshot != null)
            {
                this.RemoveUnit(snapshot);
            }
        }

        /// <summary>
        /// The event is shared by every ObservableObject, so cells owned by another
        /// WhiteListViewModel also pass the type check. Only four property names are acted on.
        /// </summary>
        private void ObservablePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (!this.IsActive)
            {
                return;
            }

            if (sender is WhiteListItemViewModel)
            {
                switch (e.PropertyName)
                {
                    case "IsDirty":
                        this.UpdateDirtiness();
                        return;
                    case "HasInvalidSettings":
                        // Recomputed over all cells rather than copied from the sender, so one
                        // cell becoming valid does not hide another cell that is still invalid.
                        this.HasInvalidSettings = this.whiteListViewModels.Values.Any(vm => vm.HasInvalidSettings);
                        this.UpdateMainWindowActionStates();
                        return;
                    case "IsPrePaired":
                    case "ReservedHidCount":
                        // Every cell's counts are recomputed and announced, because one cell's
                        // change alters the totals seen by all cells of the same transmitter.
                        this.UpdatePreConnectionCounts();
                        break;                          
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Reconciles the receiver's per-transmitter entries with the allowed monitors and returns
        /// true if anything changed. For example, from {t1: [0, 1], Auto}, with allowed {(t1, {0,
        /// 1}), (t2, {0})} and fast switch {t2}, t1 stays as it is, t2 is added with FastSwitch,
        /// and the result is true.
        /// </summary>
        private bool UpdateConnectionSettings(Dictionary<string, ConnectionSettings> connectionSettingsByTransmitters,
                                              HashSet<string> fastSwitchTxUuids,
                                              HashSet<(string, HashSet<int>)> allowedMonitorsOnTransmitters)
        {
            bool isChanged = false;
            
            // Remove invalid connection settings
            connectionSettingsByTransmitters.Where(x => !allowedMonitorsOnTransmitters.Any(y => y.Item1 == x.Key)) // Remove entries that are not associated with a transmitter with allowed monitors.
                                            .ToList() // Copy is required to remove from dictionary.
                                            .ForEach(x =>
                                                {
                                                    connectionSettingsByTransmitters.Remove(x.Key);
                                                    isChanged = true;
                                                });

            foreach (var preConfig in allowedMonitorsOnTransmitters)
            {
                string txUuid = preConfig.Item1;
                HashSet<int> monitors = preConfig.Item2;

                // Uses FastSwitch when the transmitter is in the fast-switch set and Auto
                // otherwise, including when the set is null.
                ConnectionMethod desiredMethod = fastSwitchTxUuids?.Contains(txUuid) == true ? ConnectionMethod.FastSwitch : ConnectionMethod.Auto;

                if (connectionSettingsByTransmitters.TryGetValue(txUuid, out ConnectionSettings settings))
                {
                    // SequenceEqual compares the two collections in enumeration order. The indexes
                    // are replaced only when that comparison gives false.
                    if (settings.AllowedOutputIndexes?.SequenceEqual(monitors) == false)
                    {
                        settings.AllowedOutputIndexes = monitors;
                        isChanged = true;
                    }

                    if (settings.ConnectionMethod != desiredMethod)
                    {
                        settings.ConnectionMethod = desiredMethod;
                        isChanged = true;
                    }
                }
                else
                {
                    // A transmitter with allowed monitors but no entry gets a new one, and that
                    // always counts as a change.
                    connectionSettingsByTransmitters.Add(txUuid, new ConnectionSettings { AllowedOutputIndexes = monitors, ConnectionMethod = desiredMethod });
                    isChanged = true;
                }
            }

            return isChanged;
        }

        private void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            // Three cases follow: a present admin unit not yet editable is added; an admin unit
            // already editable is refreshed; anything else only has its warning removed.
            bool containsDevice = editableUnits.Any(c => { return c.Uuid == snapshot.Uuid; });
            if (snapshot.IsPresent && (snapshot.UserPrivileges?.IsAdmin ?? false) && !containsDevice)
            {
                // Unit has become available, we need to add it to the whitelist table.
                this.AddUnit(snapshot);
            }
            else if ((snapshot.UserPrivileges?.IsAdmin ?? false) && containsDevice)
            {
                // This device has some changes (warning signs...) which we should check out.
                if (UnitsFilter.FilteredDevices.Any((c) => { return c.CommonDeviceProperties.Uuid == snapshot.Uuid; }))
                {
                    // Warnings are refreshed only for units that pass the current filter, in line
                    // with ApplyFilters.
                    whiteListWarningManager.AddUnit(snapshot);
                }

                // Update the unit in the editable list
                // since it might be a snapshot that has changed due to
                // the unit being disconnected or some other change.
                for (int i = 0; i < editableUnits.Count; i++)
                {
                    if (editableUnits[i].Uuid == snapshot.Uuid)
                    {
                        // Replacing by index in an ObservableCollection raises a Replace
                        // notification, so bindings pick up the newer snapshot.
                        editableUnits[i] = snapshot;
                        break;
                    }
                }

                for (int i = 0; i < allUnits.Count; i++)
                {
                    if (allUnits[i].Uuid == snapshot.Uuid)
                    {
                        allUnits[i] = snapshot;
                        break;
                    }
                }
            }
            else // If it does not contain device, then we remove the warning.
            {
                whiteListWarningManager.RemoveUnit(snapshot);
            }

            // Update the warning signs in headers.
            // This also handles the cases when AllUnits has been changed but EditableUnits are unchanged.
            if(deviceUuidToHeader.ContainsKey(snapshot.Uuid))
            {
                // Runs for every update that has a registered header, including updates that did
                // not change EditableUnits.
                whiteListWarningManager.UpdateWarningIcon(allUnits.Count, deviceUuidToHeader[snapshot.Uuid], snapshot);
            }

            // When user is redirected to the whitelist page as part of the onboarding process, then we have a special tracking event enabled.
            // This event looks specifically at any changes in the devices, so we can know if the minimum of 1 TX and 1 RX admin device is available.
            // If not, then we cancel the whitelist configuration and redirect back to the dashboard, because further progress is not possible.
            if(this.ShouldTrackForMinimumRequirements)
            {
                UpdateEditableUnits();
            }
        }

        /// <summary>
        /// Counts editable units that are present, responding and admin in their latest snapshot,
        /// and stops once both counts are above 0. For example, a responding t1 together with an
        /// absent r1 ends with 1 and 0, which raises CloseWhiteListRequest; an empty editableUnits
        /// raises it too.
        /// </summary>
        private void UpdateEditableUnits()
        {
            int receiverNumber = 0;
            int transmitterNumber = 0;

            foreach (var unit in editableUnits)
            {
                var unitUpdate = UnitDistributionCenter.Instance.GetUnit(unit.Uuid);
                if (unitUpdate.IsPresent && unitUpdate.Responsiveness == UnitResponsiveness.Responding)
                {
                    if (unitUpdate.UserPrivileges?.IsAdmin ?? false)
                    {
                        if (unitUpdate.DetailedDeviceType.IsTransmitter())
                        {
                            transmitterNumber++;
                        }
                        else if (unitUpdate.DetailedDeviceType.IsReceiver())
                        {
                            receiverNumber++;
                        }
                    }
                }

                if (transmitterNumber > 0 && receiverNumber > 0)
                {
                    return;
                }
            }

            if (receiverNumber == 0 || transmitterNumber == 0)
            {
                CloseWhiteListRequest?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
