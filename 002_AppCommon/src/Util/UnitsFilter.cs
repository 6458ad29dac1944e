using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AppCommon.ViewModels;
using KVMClient;

namespace AppCommon.Util
{
    /// <summary>
    /// A class supporting filtering on a collection of <see cref="BaseUnitViewModel"/> and a collection of single items results using <see cref="Filter"/>
    /// </summary>
    public class UnitsFilter : ObservableObject
    {
        #region Events

        /// <summary>
        /// Raised only when a change asked for notification and either the filter is active or its
        /// on/off state has just flipped.
        /// </summary>
        public event EventHandler? FilterResultsChanged;

        /// <summary>
        /// Every verify handler ORs its own need into FilterNeeded, so filtering is on if any
        /// single criterion is active.
        /// </summary>
        private event EventHandler<FiltersVerificationEventArgs> VerifyFiltering;

        /// <summary>
        /// The handlers run in the order subscribed, and each one skips its work once IsShown is
        /// false, so the criteria combine with AND.
        /// </summary>
        private event EventHandler<FilterExecutionEventArgs> ExecuteFiltering;

        #endregion

        private bool filterEnabled;
        private bool isStringFilterEnabled;
        private bool isAccessibilityFilterEnabled;
        private bool isPermissionsFilterEnabled;
        private bool isDeviceTypeFilterEnabled;
        private bool isGroupNameFilterEnabled;
        private bool allGroupFiltersEnabled;
        private bool connectionStateFilter;

        private readonly ObservableCollection<DeviceTileViewModel> filteredUnits = new ObservableCollection<DeviceTileViewModel>();
        private readonly GroupSortedObservableCollection<DeviceTileViewModel> allDevices;

        /// <summary>
        /// A value of true means the state is selected; when all are false the accessibility
        /// criterion is off.
        /// </summary>
        private readonly Dictionary<Accessibility, bool> accessibilityFilters = new Dictionary<Accessibility, bool>()
                                                                                {
                                                                                    { Accessibility.Accessible, false },
                                                                                    { Accessibility.PresentSlowToRespond, false },
                                                                                    { Accessibility.PresentUnresponsive, false },
                                                                                    { Accessibility.PresentInError, false },
                                                                                    { Accessibility.Lost, false },
                                                                                    { Accessibility.Unknown, false } };

        private readonly Dictionary<DevicePermissions, bool> permissionsFilters = new Dictionary<DevicePermissions, bool>()
                                                                                 {
                                                                                     { DevicePermissions.NoCredentials, false },
                                                                                     { DevicePermissions.ReadOnly, false },
                                                                                     { DevicePermissions.ReadWrite, false } };

        private readonly Dictionary<Extio3.Types.DeviceType, bool> deviceTypeFilters = new Dictionary<Extio3.Types.DeviceType, bool>()
                                                                                      {
                                                                                          { Extio3.Types.DeviceType.Controller, false },
                                                                                          { Extio3.Types.DeviceType.Switch, false },
                                                                                          { Extio3.Types.DeviceType.Unknown, false }
                                                                                      };

        private string stringFilter = string.Empty;
        private ObservableCollection<ObservablePair<string, bool>> groupNameFilters = new();

        /// <summary>
        /// When <see langword="true"/>, only transmitters are ever taken into account: the group
        /// filters and the filtered results leave every other device out.
        /// </summary>
        private readonly bool filterOnTransmitters;


        /// <summary>
        /// Group filters are seeded once from the devices present at construction; groups added to
        /// deviceTiles later have no filter entry.
        /// </summary>
        /// <param name="deviceTiles">All devices to filter.</param>
        /// <param name="canOperateImmmediately">Initial value of <see cref="InitCompleted"/>.</param>
        /// <param name="filterOnTransmitters">Set to <see langword="true"/> to take only transmitters into account.</param>
        public UnitsFilter(GroupSortedObservableCollection<DeviceTileViewModel> deviceTiles, bool canOperateImmmediately = true, bool filterOnTransmitters = false)
        {
            allDevices = deviceTiles;
            this.filterOnTransmitters = filterOnTransmitters;
            foreach (DeviceTileViewModel device in allDevices)
            {
                if (!IsTakenIntoAccount(device))
                {
                    continue;
                }

                if (GroupNameFilters.FirstOrDefault(c => device.Group == c.Item1) is null)
                {
                    GroupNameFilters.Add(new ObservablePair<string, bool>(device.Group, false));
                }
            }

            // The verify handlers also set the Is…Enabled flags, which the execute handlers read
            // afterwards, so verification has to run first.
            this.VerifyFiltering += this.VerifyFilteringOfAccessibilityHandler;
            this.VerifyFiltering += this.VerifyFilteringOfConnectionStateHandler;
            this.VerifyFiltering += this.VerifyFilteringOfTextFilterHandler;
            this.VerifyFiltering += this.VerifyFilteringOfPermissionsHandler;
            this.VerifyFiltering += this.VerifyFilteringOfDeviceTypeHandler;
            this.VerifyFiltering += this.VerifyFilteringOfGroupNameHandler;

            this.ExecuteFiltering += this.ExecuteAccessibilityAndConnectionStateFiltering;
            this.ExecuteFiltering += this.ExecuteTextFiltering;
            this.ExecuteFiltering += this.ExecutePermissionsFiltering;
            this.ExecuteFiltering += this.ExecuteDeviceTypeFiltering;
            this.ExecuteFiltering += this.ExecuteGroupNameFiltering;

            // While InitCompleted is false, FilterDevices does nothing and FilteredDevices stays
            // empty.
            this.InitCompleted = canOperateImmmediately;
        }


        #region Filters States

        public bool FilterEnabled
        {
            get => filterEnabled;
            set
            {
                if (filterEnabled != value)
                {
                    filterEnabled = value;
                    SignalPropertyChanged(nameof(FilterEnabled));
                }
            }
        }

        public bool IsStringFilterEnabled
        {
            get => this.isStringFilterEnabled;
            private set
            {
                if (this.isStringFilterEnabled != value)
                {
                    this.isStringFilterEnabled = value;
                    this.SignalPropertyChanged(nameof(this.IsStringFilterEnabled));
                }
            }
        }

        public bool IsAccessibilityFilterEnabled
        {
            get => this.isAccessibilityFilterEnabled;
            private set
            {
                if (this.isAccessibilityFilterEnabled != value)
                {
                    this.isAccessibilityFilterEnabled = value;
                    this.SignalPropertyChanged(nameof(this.IsAccessibilityFilterEnabled));
                }
            }
        }

        public bool IsConnectionStateFilterEnabled
        {
            get => connectionStateFilter;
            private set
            {
                if (connectionStateFilter != value)
                {
                    connectionStateFilter = value;
                    SignalPropertyChanged(nameof(IsConnectionStateFilterEnabled));
                }
            }
        }

        public bool IsPermissionsFilterEnabled
        {
            get => this.isPermissionsFilterEnabled;
            private set
            {
                if (this.isPermissionsFilterEnabled != value)
                {
                    this.isPermissionsFilterEnabled = value;
                    this.SignalPropertyChanged(nameof(this.IsPermissionsFilterEnabled));
                }
            }
        }

        public bool IsDeviceTypeFilterEnabled
        {
            get => this.isDeviceTypeFilterEnabled;
            private set
            {
                if (this.isDeviceTypeFilterEnabled != value)
                {
                    this.isDeviceTypeFilterEnabled = value;
                    this.SignalPropertyChanged(nameof(this.IsDeviceTypeFilterEnabled));
                }
            }
        }

        public bool AllGroupFiltersEnabled
        {
            get => this.allGroupFiltersEnabled;
            private set
            {
                if (this.allGroupFiltersEnabled != value)
                {
                    this.allGroupFiltersEnabled = value;
                    this.SignalPropertyChanged(nameof(this.AllGroupFiltersEnabled));
                }
            }
        }

        #endregion

        #region Filters action properties

        public string StringFilter
        {
            get => stringFilter;
            set
            {
                if (stringFilter != value)
                {
                    stringFilter = value;
                    SignalPropertyChanged(nameof(StringFilter));
                }
            }
        }

        public ObservableCollection<ObservablePair<string, bool>> GroupNameFilters
        {
            get => this.groupNameFilters;
            set
            {
                if (this.groupNameFilters != value)
                {
                    this.groupNameFilters = value;
                    this.SignalPropertyChanged(nameof(this.GroupNameFilters));
                }
            }
        }

        #endregion


        /// <summary>
        /// If our business requirements allow for swift filtering initiation, set this to <see langword="true"/> and make sure to set to <see langword="false"/>
        /// after the view initiation ensures a second filtering iteration after first one already passed.
        /// </summary>
        public bool InitCompleted { get; set; }

        #region collections properties definition

        public ObservableCollection<DeviceTileViewModel> FilteredDevices => filteredUnits;

        #endregion


        #region Filters

        #region Toggling filters

        #region Accessibility

        public void ToggleAccessibilityFilter(Accessibility parameter)
        {
            // The indexer throws KeyNotFoundException for a value that was not seeded in the
            // dictionary.
            accessibilityFilters[parameter] = !accessibilityFilters[parameter];
            this.FilterDevices(true);
        }

        #endregion


        #region Connection State

        public void ToggleConnectionStateFilter()
        {
            IsConnectionStateFilterEnabled = !IsConnectionStateFilterEnabled;
            this.FilterDevices(true);
        }

        #endregion


        #region Permissions

        public void TogglePermissionsFilter(DevicePermissions parameter)
        {
            this.permissionsFilters[parameter] = !permissionsFilters[parameter];
            this.FilterDevices(true);
        }

        #endregion


        #region Device Type

        public void ToggleDeviceTypeFilter(Extio3.Types.DeviceType parameter)
        {
            deviceTypeFilters[parameter] = !deviceTypeFilters[parameter];
            this.FilterDevices(notifyChange: true);
        }
            
        #endregion


        #region Selected Group Name

        /// <summary>
        /// Based upon name of device's group, the method finds out which <see cref="BaseUnitViewModel"/> instance ot filter.
        /// </summary>
        /// <param name="parameter">Group name.</param>
        public void ToggleGroupNameFilter(string parameter)
        {
            var group = this.groupNameFilters.FirstOrDefault(c => c.Item1 == parameter);
            // Throws NullReferenceException when no group has this name, because FirstOrDefault
            // returns null.
            group.Item2 = !group.Item2;
            this.FilterDevices(notifyChange: true);
        }

        #endregion


        #region Text

        /// <summary>
        /// Simply apply given text for filtering devices <see cref="KVMDeviceViewModel.FriendlyName"/> properties text.
        /// </summary>
        /// <param name="textToSearch"></param>
        public void ProvideStringToFilter(string textToSearch)
        {
            this.StringFilter = textToSearch;
            FilterDevices(notifyChange: true);
        }

        #endregion

        #endregion


        #region Filtering aggregate handler

        /// <summary>
        /// Method executes filtering on all <see cref="BaseUnitViewModel"/> in <see cref="allDevices"/> collection and places filtered results in <see cref="filteredUnits"/> collection.
        /// </summary>
        /// <param name="notifyChange">Set optionally to <see langword="true"/> in order to notify if filter is applied or disabled.</param>
        public void FilterDevices(bool notifyChange = false)
        {
            // Until InitCompleted is set, the call is ignored entirely, including the
            // notification.
            if (!this.InitCompleted)
            {
                return;
            }

            FiltersVerificationEventArgs verificationResult = new FiltersVerificationEventArgs();
            this.VerifyFiltering?.Invoke(this, verificationResult);

            // This compares the state before the recalculation with the state after it, to detect
            // a switch on or off.
            bool filterChanged = this.FilterEnabled != verificationResult.FilterNeeded;
            this.FilterEnabled = verificationResult.FilterNeeded;

            // The list is rebuilt in full on each call, which raises a Reset followed by one Add
            // per shown device.
            this.filteredUnits.Clear();

            // Non-short-circuit OR; both operands are plain bools, so the result is the same as
            // with ||.
            var resultChange = this.FilterEnabled | filterChanged;
            if (this.FilterEnabled)
            {
                foreach (var device in this.allDevices.Where(this.IsTakenIntoAccount))
                {
                    FilterExecutionEventArgs executionResult = new FilterExecutionEventArgs(isShown: true, device);
                    this.ExecuteFiltering?.Invoke(this, executionResult);

                    if (executionResult.IsShown)
                    {
                        this.filteredUnits.Add(device);
                    }
                }
            }
            else
            {
                foreach (var device in this.allDevices.Where(this.IsTakenIntoAccount))
                {
                    this.FilteredDevices.Add(device);
                }
            }

            if (notifyChange && resultChange)
            {
                this.FilterResultsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Tells whether <paramref name="device"/> belongs to the devices this filter works on: every
        /// device, or only transmitters when the filter was made to filter on transmitters.
        /// </summary>
        /// <param name="device">Device to check.</param>
        /// <returns> <see langword="true"/> if the device may appear in the results. </returns>
        private bool IsTakenIntoAccount(DeviceTileViewModel device)
        {
            return !this.filterOnTransmitters
                || device.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Transmitter;
        }

        #endregion


        #region Verification segment

        /// <summary>
        /// Verify if we should take into account a excluding factor of accessibility into a decision whether or not filter what we want.
        /// <br/>
        /// Should we verify something;
        /// <br/>
        /// Should we filter or not.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Argument of the event.</param>
        private void VerifyFilteringOfAccessibilityHandler(object sender, FiltersVerificationEventArgs e)
        {
            // The assignment also updates IsAccessibilityFilterEnabled as a side effect, which the
            // execute step relies on.
            e!.FilterNeeded |= this.IsAccessibilityFilterEnabled = accessibilityFilters.Any(pair => pair.Value);
        }

        /// <summary>
        /// Verify if we should take into account any or all unit(s) lacking an selected and necessary <see cref="UnitConnectionStates"/> substate(s).
        /// <br/>
        /// Should we verify something;
        /// <br/>
        /// Should we filter or not.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Argumanet of the event.</param>
        private void VerifyFilteringOfConnectionStateHandler(object sender, FiltersVerificationEventArgs e)
        {
            e!.FilterNeeded |= IsConnectionStateFilterEnabled;
        }

        /// <summary>
        /// Verify if we can fast avoid validating a constructed description text property of a <see cref="BaseUnitViewModel"/> and filter whole <see cref="allDevices"/> collection on a default manner.
        /// <br/>
        /// Should we verify something;
        /// <br/>
        /// Should we filter or not.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Argument of the event.</param>
        private void VerifyFilteringOfTextFilterHandler(object sender, FiltersVerificationEventArgs e)
        {
            e!.FilterNeeded |= this.IsStringFilterEnabled = !string.IsNullOrWhiteSpace(this.StringFilter);
        }

        /// <summary>
        /// Verify if we should take into account devices permission type of <see cref="DevicePermissions"/> in a decision whether or not filter what we want.
        /// <br/>
        /// Should we verify something;
        /// <br/>
        /// Should we filter or not.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Argument of the event.</param>
        private void VerifyFilteringOfPermissionsHandler(object sender, FiltersVerificationEventArgs e)
        {
            e!.FilterNeeded |= this.IsPermissionsFilterEnabled = permissionsFilters.Any(pair => pair.Value);
        }

        /// <summary>
        /// Verify if we should take into account devices type in a decision whether or not filter what we want.
        /// <br/>
        /// Should we verify something;
        /// <br/>
        /// Should we filter or not.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Argument of the event.</param>
        private void VerifyFilteringOfDeviceTypeHandler(object sender, FiltersVerificationEventArgs e)
        {
            e!.FilterNeeded |= this.IsDeviceTypeFilterEnabled = deviceTypeFilters.Any(pair => pair.Value);
        }

        /// <summary>
        /// Method verifies if a simple list of group name filters has at least one name on or all of them off in order to perform the actual filtering.
        /// <br/>
        /// Should we verify something;
        /// <br/>
        /// Should we filter or not.
        /// </summary>
        /// <param name="sender"> Who raised the event? </param>
        /// <param name="e"> Arguments of the event. </param>
        private void VerifyFilteringOfGroupNameHandler(object sender, FiltersVerificationEventArgs e)
        {
            // The second half is true whenever the first is false, so this is true for any
            // non-empty list. The group criterion is therefore active whenever at least one group
            // exists, even when none are selected.
            this.isGroupNameFilterEnabled = this.groupNameFilters.Any() 
                                         && (this.groupNameFilters.Any(pair => pair.Item2) 
                                         || this.groupNameFilters.All(pair => !pair.Item2));

            e!.FilterNeeded |= this.isGroupNameFilterEnabled;

            VerifyIfAllGroupFiltersAreEnabled();
        }

        private void VerifyIfAllGroupFiltersAreEnabled()
        {
            this.AllGroupFiltersEnabled = this.groupNameFilters.All(pair => pair.Item2);
        }

        #endregion


        #region Execution segment

        /// <summary>
        /// Execute accessibility and connection state filtering.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Result of the event.</param>
        private void ExecuteAccessibilityAndConnectionStateFiltering(object sender, FilterExecutionEventArgs e)
        {
            // Filtering occured only if something is filtered and should be filtered.
            if (e!.IsShown &&
                    (isAccessibilityFilterEnabled || this.IsConnectionStateFilterEnabled))
            {
                bool isShown = false;

                if (this.isAccessibilityFilterEnabled && accessibilityFilters.TryGetValue(e.Unit.CommonDeviceProperties.Accessibility, out var accessibilityFound) && accessibilityFound)
                {
                    // A device passes only if its state is selected and it is not both Accessible
                    // and connected.
                    isShown = e.Unit.CommonDeviceProperties.Accessibility is not Accessibility.Accessible || !e.Unit.IsConnectedToDevice;
                }

                // The connection criterion adds devices that are connected and Accessible, so the
                // two criteria combine with OR.
                if (!isShown && this.IsConnectionStateFilterEnabled)
                {
                    isShown = e.Unit.IsConnectedToDevice && e.Unit.CommonDeviceProperties.Accessibility == Accessibility.Accessible;
                }

                e.IsShown = isShown;
            }
        }

        /// <summary>
        /// Execute device type filtering.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Result of the event.</param>
        private void ExecuteDeviceTypeFiltering(object sender, FilterExecutionEventArgs e)
        {
            // Device types that have no entry in the dictionary are left as they are.
            if (e!.IsShown && this.isDeviceTypeFilterEnabled && this.deviceTypeFilters.TryGetValue(e.Unit.CommonDeviceProperties.DeviceType, out var deviceTypeFound))
            {
                e.IsShown = deviceTypeFound;
            }
        }

        /// <summary>
        /// Method executes filetring on the name of a group existing for a specific unit.
        /// <br/>
        /// Should we filter;
        /// <br/>
        /// Should we add a device.
        /// </summary>
        /// <param name="sender">Who raised the event?</param>
        /// <param name="e">Result of the event.</param>
        private void ExecuteGroupNameFiltering(object? sender, FilterExecutionEventArgs e)
        {
            var deviceGroup = e!.Unit.Group;
            if (e.IsShown && this.isGroupNameFilterEnabled)
            {
                var found  = this.groupNameFilters.FirstOrDefault(c => c.Item1 == deviceGroup);
                // Devices whose group has no filter entry stay shown. Because the criterion is
                // always active once any group exists, selecting no groups hides every listed
                // group.
                if (found is { })
                {
                    e.IsShown = found.Item2;
                }
            }
        }

        /// <summary>
        /// Execute permissions filtering.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Result of the event.</param>
        private void ExecutePermissionsFiltering(object sender, FilterExecutionEventArgs e)
        {
            if (e!.IsShown && this.isPermissionsFilterEnabled && this.permissionsFilters.TryGetValue(e.Unit.CommonDeviceProperties.Permissions, out var permissionsFound))
            {
                e.IsShown = permissionsFound;
            }
        }

        /// <summary>
        /// Execute text filtering.
        /// </summary>
        /// <param name="sender">Who raised the event.</param>
        /// <param name="e">Result of the event.</param>
        private void ExecuteTextFiltering(object sender, FilterExecutionEventArgs e)
        {
            if (e!.IsShown && this.IsStringFilterEnabled)
            {
                var device = e.Unit;

                // friendly name verification
                if (device.CommonDeviceProperties.FriendlyName?.IndexOf(this.StringFilter, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    // UUID property verification
                    if (device.CommonDeviceProperties.Uuid?.IndexOf(this.StringFilter, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        // if we have a KVM Device, go on
                        if (device.CommonDeviceProperties.Uri?.Uris?.All(i => this.HostDoesNotMatchFilter(i)) == true)
                        {
                            e.IsShown = false;
                        }
                    }
                }
            }
        }

        private bool HostDoesNotMatchFilter(System.Uri i)
        {
            // A null URI or host counts as not matching.
            return (i?.Host?.IndexOf(this.StringFilter, StringComparison.OrdinalIgnoreCase) ?? -1) < 0;
        }

        #endregion

        #endregion

        public class ObservablePair<TFirst, TSecond> : ObservableObject
        {
            private TFirst item1;
            private TSecond item2;

            public ObservablePair(TFirst item1, TSecond item2)
            {
                this.item1 = item1;
                this.item2 = item2;
            }

            public TFirst Item1
            {
                get => this.item1;
                set
                {
                    this.item1 = value; 
                    this.SignalPropertyChanged(nameof(this.Item1));
                }
            }

            public TSecond Item2
            {
                get => this.item2;
                set
                {
                    this.item2 = value;
                    this.SignalPropertyChanged(nameof(this.Item2));
                }
            }
        }

        #region Events definition

        /// <summary>
        /// <see cref="VerifyFiltering"/> arguments
        /// </summary>
        private class FiltersVerificationEventArgs : EventArgs
        {
            public FiltersVerificationEventArgs(bool filterNeeded = false)
            {
                this.FilterNeeded = filterNeeded;
            }

            public bool FilterNeeded { get; set; }
        }

        /// <summary>
        /// <see cref="ExecuteFiltering"/> arguments
        /// </summary>
        private class FilterExecutionEventArgs : EventArgs
        {
            public FilterExecutionEventArgs(bool isShown, DeviceTileViewModel unit)
            {
                IsShown = isShown;
                Unit = unit;
            }

            public bool IsShown { get; set; }

            public DeviceTileViewModel Unit { get; }
        }
        #endregion
    }
}
