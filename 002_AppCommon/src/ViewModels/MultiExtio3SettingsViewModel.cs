/*
 * Drives one settings page for a selection of several Extio3 units of a single device type.
 * ActivateViewModel builds one per-unit settings view model for each accessible unit with admin
 * rights, and picks one of them as the master; the values edited on the master are pushed to every
 * unit. SynchronizeAll must follow activation: it wires the change handlers and sets the flag that
 * lets UpdateIsDirty and ResetBaselineAsync run. UpdateIsDirty compares the master's edited values
 * with every unit's latest snapshot and sets per-group dirty flags. ApplyAsync copies each
 * enabled, dirty group into cloned settings per unit and starts one thread-pool task per unit;
 * ExecuteChangeOnUIThread then reports those tasks through MultiChangeEnds. DeactivateViewModel
 * undoes the wiring and clears all shared state, and UpdateMaster rebuilds everything around a
 * different master.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AppAndDevice;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;
using NLog;
using Utilities.Internal.Shared;
using KeyCombination = Extio3.Types.KeyCombination;
using DeviceType = Extio3.Types.DeviceType;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Multi-unit form of the Extio3 settings view model. It holds its own Modify* and IsMulti*
    /// flags from the base class, but the per-group decisions in UpdateIsDirty and ApplyAsync read
    /// those flags on the master Rx or Tx view model returned by GetActiveViewModel. The master
    /// view model is also an element of Units, so work done over Units reaches it as well.
    /// </summary>
    public class MultiExtio3SettingsViewModel : Extio3SettingsViewModelBase, IMultiUnit
    {
        /// <summary>
        /// Used only in SelectConfiguration, to log a configuration that carries neither Rx
        /// settings, Tx settings nor an aggregations list.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Every tile passed to ActivateViewModel, including tiles the filter there later drops.
        /// UpdateMaster copies this list before DeactivateViewModel clears it, so the rebuilt
        /// selection starts from the same tiles and is filtered again.
        /// </summary>
        private readonly ObservableCollection<DeviceTileViewModel> originalSelection = new ObservableCollection<DeviceTileViewModel>();
        /// <summary>
        /// Master view model when the reference unit is a receiver. Only one of this field and the
        /// transmitter field is set per activation, and GetActiveViewModel checks this one first.
        /// </summary>
        private RxSettingsViewModel receiverSettingsViewModel;
        /// <summary>
        /// Master view model when the reference unit is a transmitter. DeactivateViewModel sets it
        /// back to null through the TxSettingsViewModel property.
        /// </summary>
        private TxSettingsViewModel transmitterSettingsViewModel;
        /// <summary>
        /// Snapshot of the master unit. ApplyAsync and ChangeOperationalModeAsync check its Context
        /// and its UserPrivileges before they schedule any task, and ResetBaselineAsync fetches it
        /// again from UnitDistributionCenter.
        /// </summary>
        private UnitSnapshot referenceSnapshot;
        // Copy of Rx/Tx settings from master unit of the multi-unit selection
        private TxSettings referenceTxSettings;
        /// <summary>
        /// DeepClone of the master's Rx settings, or null for a transmitter master.
        /// UpdateHotKeysCompatibility compares every unit's hotkey transmitter keys with the keys
        /// stored here.
        /// </summary>
        private RxSettings referenceRxSettings;
        /// <summary>
        /// Read only to supply MasterFriendlyName during activation.
        /// </summary>
        private CommonSettings referenceCommonSettings;
        /// <summary>
        /// Chooses which branches run in UpdateIsDirty, ApplyAsync and SelectConfiguration. It is
        /// taken from the reference unit, and DeactivateViewModel leaves it unchanged, which
        /// UpdateMaster relies on.
        /// </summary>
        private DeviceType activeDeviceType;
        private Extio3SettingsViewModelBase activeViewModel;
        private bool hotkeyTransmittersIdentical;
        /// <summary>
        /// Set only at the end of SynchronizeAll and cleared by ResetSettings. While it is false,
        /// UpdateIsDirty and ResetBaselineAsync return at once, so they never reach
        /// GetActiveViewModel before a master exists.
        /// </summary>
        private bool synchronizationDone;
        /// <summary>
        /// True when at least one unit's NetworkViewModel has VPN mode enabled. While it is set,
        /// UpdateIsDirty skips the IPv4 mode, bonding, congestion-control and IGMPv3 comparisons.
        /// </summary>
        private bool isDeviceInVpnModePresent;
        /// <summary>
        /// Created once with the object. It is activated only when the selection is made of
        /// receivers.
        /// </summary>
        private MultiRxAggregationsViewModel multiRxAggregationsViewModel = new MultiRxAggregationsViewModel();
        public MultiExtio3SettingsViewModel()
        {
            // Marks this instance as the multi-unit variant for base-class logic that reads
            // IsMultiUnit.
            IsMultiUnit = true;
            // RS232 is not available for multi unit selection
            Rs232ViewModel.IsRS232Enabled = false;
            // Starts empty. ActivateViewModel fills it and DeactivateViewModel empties it.
            Units = new ObservableCollection<Extio3SettingsViewModelBase>();
        }

        /// <summary>
        /// Raised before an apply or operational-mode change. A handler that sets Cancel stops the
        /// change before any unit task is created, and MultiChangeEnds is then not raised.
        /// </summary>
        public event EventHandler<CancelEventArgs> MultiChangeBegins;

        /// <summary>
        /// Raised once for each change that was not cancelled. It carries either the thrown
        /// exception, the failed scheduling result, or the dictionary of per-unit tasks, which may
        /// still be running.
        /// </summary>
        public event EventHandler<MultiUnitOperationResultEventArgs> MultiChangeEnds;

        /// <summary>
        /// One settings view model per accessible admin unit of the selected device type, with the
        /// master's own view model among them.
        /// </summary>
        public ObservableCollection<Extio3SettingsViewModelBase> Units { get; set; }
        /// <summary>
        /// Copy of the group order given to ActivateViewModel. It survives DeactivateViewModel, so
        /// UpdateMaster can pass it back in.
        /// </summary>
        public List<string> OrderedGroups { get; set; }

        public TxSettingsViewModel TxSettingsViewModel
        {
            get
            {
                return this.transmitterSettingsViewModel;
            }
            private set
            {
                this.transmitterSettingsViewModel = value;
            }
        }

        public RxSettingsViewModel RxSettingsViewModel
        {
            get
            {
                return this.receiverSettingsViewModel;
            }
            private set
            {
                this.receiverSettingsViewModel = value;
            }
        }

        /// <summary>
        /// Recomputed from all units whenever any observable object reports an IsVpnModeEnabled
        /// change. It raises PropertyChanged only when the value actually flips.
        /// </summary>
        public bool IsDeviceInVpnModePresent
        {
            get
            {
                return isDeviceInVpnModePresent;
            }

            private set
            {
                if (isDeviceInVpnModePresent != value)
                {
                    this.isDeviceInVpnModePresent = value;

                    this.SignalPropertyChanged("IsDeviceInVpnModePresent");
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change. ActivateViewModel sets it from the
        /// reference unit.
        /// </summary>
        public DeviceType ActiveDeviceType
        {
            get
            {
                return activeDeviceType;
            }

            set
            {
                if (this.activeDeviceType != value)
                {
                    this.activeDeviceType = value;
                    this.SignalPropertyChanged("ActiveDeviceType");
                }
            }
        }

        /// <summary>
        /// Compares by reference, so assigning the same instance again raises no notification.
        /// </summary>
        public Extio3SettingsViewModelBase ActiveViewModel
        {
            get
            {
                return activeViewModel;
            }

            set
            {
                if (!ReferenceEquals(this.activeViewModel, value))
                {
                    this.activeViewModel = value;
                    this.SignalPropertyChanged("ActiveViewModel");
                }
            }
        }

        /// <summary>
        /// Receives the aggregation selection for receiver multi-selections. ApplyAsync asks it
        /// which units are selected and which aggregations to apply.
        /// </summary>
        public MultiRxAggregationsViewModel MultiRxAggregationsViewModel
        {
            get
            {
                return multiRxAggregationsViewModel;
            }

            set
            {
                if (multiRxAggregationsViewModel != value)
                {
                    this.multiRxAggregationsViewModel = value;
                    this.SignalPropertyChanged("MultiRxAggregationsViewModel");
                }
            }
        }

        /// <summary>
        /// Set by UpdateHotKeysCompatibility. It is true unless at least one receiver's set of
        /// hotkey transmitter keys differs from the master's.
        /// </summary>
        public bool HotkeyTransmittersIdentical
        {
            get
            {
                return hotkeyTransmittersIdentical;
            }

            set
            {
                if (hotkeyTransmittersIdentical != value)
                {
                    this.hotkeyTransmittersIdentical = value;

                    SignalPropertyChanged("HotkeyTransmittersIdentical");
                }
            }
        }

        /// <summary>
        /// Builds the selection. It first resets the flags, then filters the tiles to accessible
        /// admin units of deviceType and picks the master: uuidMaster when it is among them,
        /// otherwise the first one. Next it clones the master's settings, creates and activates one
        /// view model per unit, and activates this object on the master snapshot. Last come the
        /// receiver aggregations, the transmitter EDID state and the receiver OSD languages.
        /// SynchronizeAll has to be called afterwards before dirty tracking starts.
        /// </summary>
        public void ActivateViewModel(ObservableCollection<DeviceTileViewModel> selectedUnits, IMainWindowControl windowControl, string uuidMaster, DeviceType deviceType, List<string> orderedGroups)
        {
            // Clears every Modify and IsMulti flag and synchronizationDone, so dirty tracking
            // stays inactive until SynchronizeAll runs again.
            ResetSettings();
            MainWindowControl = windowControl;
            // Remembers every tile as given, before filtering, so UpdateMaster can rerun the same
            // filter later.
            foreach (var unit in selectedUnits)
            {
                originalSelection.Add(unit);
            }

            // With an empty selection nothing further happens. Units stays empty and no master is
            // chosen.
            if (selectedUnits != null && selectedUnits.Count >= 1)
            {
                OrderedGroups = new List<string>(orderedGroups);

                // We determine common settings in the intersection between all the unit snapshots (whatever after a Tx/Rx state change)
                // for which we have rights, and the initial selection to process.

                var selectedAccessibleUnits = new ObservableCollection<DeviceTileViewModel>();

                foreach (var selectedAccessibleUnit in selectedUnits)
                {
                    // A tile is kept only when all three conditions hold. For example, with
                    // deviceType Receiver, a selection of three receivers and one transmitter
                    // keeps only those receivers that are accessible and for which the user is
                    // admin.
                    if ((selectedAccessibleUnit.CommonDeviceProperties.DeviceType == deviceType)
                            && (selectedAccessibleUnit.CommonDeviceProperties.Accessibility == Accessibility.Accessible)
                            && selectedAccessibleUnit.CommonDeviceProperties.IsAdmin)
                    {
                        selectedAccessibleUnits.Add(selectedAccessibleUnit);
                    }
                }

                // We then choose one to provide us with options that will potentially be used as master.
                // The accessible selected unit is chosen in this order:
                //  Option 1: the one on the unit that was already master for the previous settings update
                //  Option 2: the first from the list of accessible units

                DeviceTileViewModel selectedUnitForReference = selectedAccessibleUnits?.FirstOrDefault(p => p.CommonDeviceProperties.Uuid == uuidMaster);

                // Falls back to the first accessible unit when uuidMaster is null or names a unit
                // that was filtered out. When no unit passed the filter, the reference stays null
                // and nothing below runs.
                if ((selectedUnitForReference == null) && (selectedAccessibleUnits.Count > 0))
                {
                    selectedUnitForReference = selectedAccessibleUnits?.First();
                }

                //  Configurations retrieved from the reference viewmodel for a multi-selection will be compolsory used as master in all operations
                if (selectedUnitForReference != null)
                {
                    // The device type now comes from the reference unit, which by the filter
                    // matches deviceType.
                    ActiveDeviceType = selectedUnitForReference.CommonDeviceProperties.DeviceType;
                    // The snapshot is taken from the shared UnitDistributionCenter, not from the
                    // tile, so it reflects the latest known state of the unit.
                    referenceSnapshot = UnitDistributionCenter.Instance.GetUnit(selectedUnitForReference.CommonDeviceProperties.Uuid);

                    var referenceContext = referenceSnapshot.Context;
                    var onlyOneViewModelRequired = true;

                    if (referenceContext != null)
                    {
                        // The Rx and Tx clones use ?., so a context without Rx or Tx settings
                        // leaves the matching reference field null. Common settings are cloned
                        // without that check.
                        referenceCommonSettings = referenceContext.CommonSettings.DeepClone() as CommonSettings;
                        referenceRxSettings = referenceContext.RxSettings?.DeepClone() as RxSettings;
                        referenceTxSettings = referenceContext.TxSettings?.DeepClone() as TxSettings;

                        // The friendly name used for user interaction purpose is common to all viewmodels of the multi-unit selection
                        // (in multi-configuration card at least) and obtained from the reference unit.
                        MasterFriendlyName = referenceCommonSettings.FriendlyName;
                    }

                    // Creating view models based on the each snapshot, so TX to TX and RX to RX respectively.
                    foreach (var selectedAccessibleUnit in selectedAccessibleUnits)
                    {
                        // Each unit's view model is built from that unit's own snapshot, so
                        // receivers get Rx view models and transmitters Tx view models.
                        var snapshot = UnitDistributionCenter.Instance.GetUnit(selectedAccessibleUnit.CommonDeviceProperties.Uuid);

                        // Units whose URN is neither Extio3Tx nor Extio3Rx get no view model and
                        // are absent from Units.
                        if ((snapshot.Urn == UnitURN.Extio3Tx) || (snapshot.Urn == UnitURN.Extio3Rx))
                        {
                            Extio3SettingsViewModelBase unitSettingsViewModel = null;

                            if (snapshot.DeviceType == DeviceType.Receiver)
                            {
                                unitSettingsViewModel = new RxSettingsViewModel(true);
                            }
                            else if (snapshot.DeviceType == DeviceType.Transmitter)
                            {
                                unitSettingsViewModel = new TxSettingsViewModel(true);
                            }

                            if (unitSettingsViewModel != null)
                            {
                                // The unit whose Uuid matches the reference becomes the master. It
                                // is flagged, stored in the Rx or Tx field according to the
                                // reference device type, has its multi flags reset, and becomes
                                // ActiveViewModel.
                                if (selectedUnitForReference.CommonDeviceProperties.Uuid == selectedAccessibleUnit.CommonDeviceProperties.Uuid)
                                {
                                    unitSettingsViewModel.IsMultiUnitMaster = true;

                                    if (referenceSnapshot.DeviceType == DeviceType.Receiver)
                                    {
                                        this.receiverSettingsViewModel = unitSettingsViewModel as RxSettingsViewModel;
                                        this.receiverSettingsViewModel.ResetMultiFlags();
                                    }
                                    else if (referenceSnapshot.DeviceType == DeviceType.Transmitter)
                                    {
                                        this.transmitterSettingsViewModel = unitSettingsViewModel as TxSettingsViewModel;
                                        this.transmitterSettingsViewModel.ResetMultiFlags();
                                    }

                                    ActiveViewModel = unitSettingsViewModel;
                                }

                                // The master is activated and added like every other unit, so
                                // every loop over Units includes it.
                                unitSettingsViewModel.ActivateViewModel(snapshot, MainWindowControl, true);
                                Units.Add(unitSettingsViewModel);
                            }
                        }
                    }

                    // When the first unit is a receiver, all units are compared on their video
                    // output count. For example, one unit with 2 outputs and one with 4 gives
                    // false, and every unit then gets IsMultiMixOfDualsAndQuads set to true.
                    var standardOutput = (Units.First() as RxSettingsViewModel)?.VideoOutputCount;
                    if (standardOutput.HasValue)
                    {
                        onlyOneViewModelRequired = Units.All(o => (o as RxSettingsViewModel).VideoOutputCount == standardOutput.Value);
                        foreach (RxSettingsViewModel o in Units)
                        {
                            o.IsMultiMixOfDualsAndQuads = !onlyOneViewModelRequired;
                        }
                    }
                    // Subscribes to a static event raised by any observable object. The handler
                    // filters by MonitoringStarted and by property name, and DeactivateViewModel
                    // removes the subscription.
                    ObservableObject.ObservablePropertyChanged += ObservablePropertyChangedHandler;

                    // Activates this object itself on the master's snapshot, which gives its own
                    // sub view models the master's values.
                    ActivateViewModel(referenceSnapshot, MainWindowControl, true);

                    if (ActiveDeviceType == DeviceType.Receiver)
                    {
                        // Only receiver selections get aggregations. The two strings name the
                        // dirty and Modify properties the aggregation view model works with.
                        MultiRxAggregationsViewModel.ActivateViewModel(MainWindowControl, referenceSnapshot, selectedAccessibleUnits, selectedUnitForReference, RxSettingsViewModel, "IsMultiRXAggregationsDirty", "ModifyRXAggregationsSettings", orderedGroups);
                        // Unsubscribed in DeactivateViewModel. Each dirty-state change triggers
                        // UpdateIsDirty and UpdateHasInvalidSettings.
                        this.MultiRxAggregationsViewModel.DirtyStateUpdated += MultiRxAggregationsViewModel_DirtyStateUpdated;
                    }
                    
                    // Returns at once unless the selection is made of transmitters.
                    ActivateEdidManagement();

                    // Returns at once unless the selection is made of receivers. The language
                    // lookup continues in the background after this method returns.
                    ActivateDefaultLanguageAndKeyboardSettings();
                }
            }
        }

        /// <summary>
        /// Tears the selection down in this order: detach the handlers added by SynchronizeAll and
        /// ActivateViewModel, deactivate this object, deactivate and reset each unit and the
        /// aggregation view model, clear the thumbnail center, and finally clear the master
        /// references, the lists and the cloned reference settings. ActiveDeviceType and
        /// OrderedGroups are left as they are.
        /// </summary>
        public void DeactivateViewModel()
        {
            this.NetworkViewModel.SettingsChanged -= SettingsChangedHandler;
            this.DateTimeViewModel.SettingsChanged -= SettingsChangedHandler;
            this.Rs232ViewModel.SettingsChanged -= SettingsChangedHandler;
            this.StreamingSettingsViewModel.SettingsChanged -= SettingsChangedHandler;
            this.HotKeysViewModel.SettingsChanged -= SettingsChangedHandler;
            ObservableObject.ObservablePropertyChanged -= ObservablePropertyChangedHandler;

            // MainWindowControl is nulled before the base deactivation, so
            // UpdateMainWindowActionStates does nothing from here on.
            this.MainWindowControl = null;

            base.DeactivateViewModel();
            Reset();

            // Every unit view model, the master's included, is deactivated and reset before Units
            // is cleared.
            foreach (var unit in Units)
            {
                unit.DeactivateViewModel();
                unit.Reset();
            }

            // These reach the master view model, which was already deactivated in the loop above
            // because it is also in Units.
            this.RxSettingsViewModel?.DeactivateViewModel();
            this.TxSettingsViewModel?.DeactivateViewModel();
            this.MultiRxAggregationsViewModel?.DeactivateViewModel();
            this.MultiRxAggregationsViewModel?.Reset();
            if (MultiRxAggregationsViewModel != null)
            {
                MultiRxAggregationsViewModel.DirtyStateUpdated -= MultiRxAggregationsViewModel_DirtyStateUpdated;
            }

            // Acts on the process-wide ThumbnailsDistributionCenter.Instance, so these calls
            // affect every other user of that instance as well.
            ThumbnailsDistributionCenter.Instance.RemoveAllTransmitters();
            ThumbnailsDistributionCenter.Instance.Updated.UnregisterAll();
            this.ActiveViewModel = null;
            this.RxSettingsViewModel = null;
            this.TxSettingsViewModel = null;

            Units.Clear();
            originalSelection.Clear();

            referenceSnapshot = null;
            referenceCommonSettings = null;
            referenceRxSettings = null;
            referenceTxSettings = null;
            // The friendly name goes back to empty until a new activation reads it from the next
            // reference unit.
            MasterFriendlyName = string.Empty;

            // Runs last, so synchronizationDone is false again and the dirty checks stay inactive
            // until the next SynchronizeAll.
            ResetSettings();
        }  

        /// <summary>
        /// Sets every Modify* selection flag and every IsMulti*Dirty flag on this object to false
        /// and clears synchronizationDone. The master view model's own flags are reset separately,
        /// through ResetMultiFlags during activation.
        /// </summary>
        public void ResetSettings()
        {
            ModifyDateTime = false;

            ModifyNetwork = false;
            ModifyOtherSettings = false;

            ModifyRS232 = false;

            ModifyUSBSettings = false;
            ModifyMonitorSettings = false;
            ModifyOsdSettings = false;
            ModifyAudioSettings = false;

            ModifyRXConnectionSettings = false;
            ModifyRXAggregationsSettings = false;

            ModifyTXConnectionSettings = false;
            ModifyTXStreamingSettings = false;
            ModifyTXEdidSettings = false;

            ModifyHotKeysSettings = false;

            ModifyManualTransmittersDiscoverySettings = false;

            IsMultiLanDirty = false;

            IsMultiRS232Dirty = false;

            IsMultiDateTimeDirty = false;
            IsMultiOtherSettingsDirty = false;

            IsMultiStreamingSettingsDirty = false;

            IsMultiRXConnectionDirty = false;
            IsMultiTXConnectionDirty = false;
            IsMultiTXEdidSettingsDirty = false;

            IsMultiHotKeysDirty = false;
            IsMultiMonitorDirty = false;
            IsMultiOsdDirty = false;
            IsMultiUsbDirty = false;
            IsMultiAudioDirty = false;

            IsMultiManualTransmittersDiscoveryDirty = false;
            IsMultiRXAggregationsDirty = false;

            IsMultiDirty = false;

            synchronizationDone = false;
        }

        /// <summary>
        /// Synchronizes every unit, then this object, then the master view model again. Inside the
        /// same internal-update scope it attaches SettingsChangedHandler to five sub view models,
        /// and afterwards it recomputes dirty and invalid state, hotkey compatibility and
        /// certificate status. It sets synchronizationDone last.
        /// </summary>
        public void SynchronizeAll()
        {
            // The handlers are attached only after all Synchronize calls inside this scope, so the
            // synchronization itself does not reach SettingsChangedHandler.
            using (this.InitiateInternalUpdate())
            {
                foreach (var unit in Units)
                {
                    unit.Synchronize();
                }

                this.Synchronize();
                this.RxSettingsViewModel?.Synchronize();
                this.TxSettingsViewModel?.Synchronize();
                // Don't call NetworkViewModel's Synchronize as this would erase the model values (since NetworkViewModel is not get/set-backed-up by view model)

                // Restore active monitoring
                this.NetworkViewModel.SettingsChanged += this.SettingsChangedHandler;
                this.DateTimeViewModel.SettingsChanged += this.SettingsChangedHandler;
                this.Rs232ViewModel.SettingsChanged += this.SettingsChangedHandler;
                this.StreamingSettingsViewModel.SettingsChanged += this.SettingsChangedHandler;
                this.HotKeysViewModel.SettingsChanged += this.SettingsChangedHandler;
            }

            // Because synchronizationDone is still false at this point after a fresh
            // ResetSettings, this call returns early. The dirty state is first computed by later
            // change notifications.
            this.UpdateIsDirty();
            this.UpdateHasMultiInvalidSettings();
            // Hotkey compatibility and certificate status are computed only here, once per
            // synchronization.
            UpdateHotKeysCompatibility();
            UpdateCertificateStatus();
            synchronizationDone = true;
        }

        /// <summary>
        /// Passes the scheduling method as an untyped delegate. ExecuteChangeOnUIThread casts it
        /// back to the same Func type, so the two signatures must stay identical.
        /// </summary>
        public override void ExecuteApplyOnUIThread()
        {
            this.ExecuteChangeOnUIThread(new Func<Dictionary<Task<TaskCompletionInfo>, TaskInfo>, Extio3.Types.Result>(ApplyAsync));
        }

        /// <summary>
        /// Same pattern as ExecuteApplyOnUIThread, for switching WAN mode.
        /// </summary>
        public override void ExecuteChangeOperationalModeOnUIThread()
        {
            this.ExecuteChangeOnUIThread(new Func<Dictionary<Task<TaskCompletionInfo>, TaskInfo>, Extio3.Types.Result>(ChangeOperationalModeAsync));
        }

        /// <summary>
        /// Returns as soon as the per-unit tasks are scheduled; it does not await them. Success
        /// here means only that scheduling finished, and each unit's outcome is in its task's
        /// TaskCompletionInfo. The master view model supplies every value; each accessible unit
        /// gets cloned settings edited group by group, then one thread-pool task that sets them,
        /// adjusts time and may apply EDID or aggregations.
        /// </summary>
        public Extio3.Types.Result ApplyAsync(Dictionary<Task<TaskCompletionInfo>, TaskInfo> tasksCompletionInfoByTasks)
        {
            // One controller instance is captured by every task started below.
            var controller = UnitAccess.Instance.SV2Controller;

            // A master without a context stops the whole apply with UnitError, and no task is
            // created.
            if (this.referenceSnapshot.Context == null)
            {
                return new Extio3.Types.Result(ResultValue.UnitError);
            }

            // Null privileges pass this check. Only privileges that are known and not admin reject
            // the apply.
            if ((this.referenceSnapshot.UserPrivileges != null) && (!this.referenceSnapshot.UserPrivileges.IsAdmin))
            {
                return new Extio3.Types.Result(ResultValue.AuthenticationRejected, this.referenceSnapshot.Uuid);
            }

            try
            {
                // Throws InvalidOperationException when neither master field is set. The catch
                // below handles only OperationCanceledException, so the exception reaches
                // ExecuteChangeOnUIThread.
                var currentlyActiveViewModel = GetActiveViewModel();
                bool updateAggregations = false;
                // ApplyInternalAsync sets the aggregations on every selected receiver and then clears
                // the selection, so it runs once, from the first selected receiver's task.
                bool aggregationsApplyScheduled = false;

                // Every unit, the master included, is handled the same way.
                foreach (var unit in Units)
                {
                    var commonDeviceProperties = unit.CommonDeviceProperties;

                    // Inaccessible units get no task, so they do not appear in the dictionary or
                    // in the reported results.
                    if (commonDeviceProperties.Accessibility == Accessibility.Accessible)
                    {
                        // Uses the unit's LatestSnapshot, whereas UpdateIsDirty fetches the
                        // snapshot from UnitDistributionCenter.
                        var context = unit.LatestSnapshot.Context;

                        // All edits below go into these clones, and the clones are what
                        // SetSettingsAsync receives.
                        var commonSettings = context.CommonSettings.DeepClone() as CommonSettings;
                        var receiverSettings = context.RxSettings?.DeepClone() as RxSettings;
                        var transmitterSettings = context.TxSettings?.DeepClone() as TxSettings;

                    var commonInformation = context.CommonInformation;
                        // True only for a receiver with exactly 2 video outputs. For a transmitter
                        // the left side is null, and null == 2 is false.
                        var onlyOneViewModelRequired = (unit as RxSettingsViewModel)?.VideoOutputCount == 2;

                        if (commonSettings != null)
                        {
                            // A group is written only when the user enabled it on the master
                            // (ModifyNetwork) and UpdateIsDirty found at least one unit that
                            // differs (IsMultiLanDirty).
                            if (currentlyActiveViewModel.ModifyNetwork && currentlyActiveViewModel.IsMultiLanDirty)
                            {
                                // update of the device's settings are applied directly to a unit (not the reference unit from the multi-select collection)
                                // see page 36 (Property Summary) of 'Extio3_SDK_Documentation_174_13.1.0.0.pdf'

                                if (commonSettings.FirstEthernetInterface != null)
                                {
                                    // Only a DHCP choice changes the mode here. When bonding is
                                    // on, the mode goes to the bonded EthernetInterface instead of
                                    // the first interface.
                                    if (currentlyActiveViewModel.NetworkViewModel.EthernetInterface1ControlViewModel.IPv4UseDhcp)
                                    {
                                        if (commonSettings.EnableNetworkBonding)
                                        {
                                            commonSettings.EthernetInterface.IPv4Mode = IPv4Mode.Dhcp;
                                        }
                                        else
                                        {
                                            commonSettings.FirstEthernetInterface.IPv4Mode = IPv4Mode.Dhcp;
                                        }
                                    }

                                    if (currentlyActiveViewModel.NetworkViewModel.EthernetInterface1ControlViewModel.IPv6UseDhcp)
                                    {
                                        if (commonSettings.EnableNetworkBonding)
                                        {
                                            commonSettings.EthernetInterface.IPv6Mode = IPv6Mode.AutoConfiguration;
                                        }
                                        else
                                        {
                                            commonSettings.FirstEthernetInterface.IPv6Mode = IPv6Mode.AutoConfiguration;
                                        }
                                    }

                                    // Within the network group, the address configuration and MTU
                                    // from the master's first interface are copied
                                    // unconditionally.
                                    commonSettings.FirstEthernetInterface.IpConfiguration = currentlyActiveViewModel.NetworkViewModel.EthernetInterface1ControlViewModel.IpConfiguration;
                                    commonSettings.FirstEthernetInterface.MTU = currentlyActiveViewModel.NetworkViewModel.EthernetInterface1ControlViewModel.MTU;
                                }

                                if (commonSettings.SecondEthernetInterface != null)
                                {
                                    // Appliances take all second-interface values from the master.
                                    // Other units only mirror their first interface's MTU; for
                                    // example, a first-interface MTU of 9000 gives the second
                                    // interface 9000 as well.
                                    if (currentlyActiveViewModel.CommonDeviceProperties.DetailedDeviceType.IsAppliance())
                                    {
                                        if (currentlyActiveViewModel.NetworkViewModel.EthernetInterface2ControlViewModel.IPv4UseDhcp)
                                        {
                                            commonSettings.SecondEthernetInterface.IPv4Mode = IPv4Mode.Dhcp;
                                        }

                                        if (currentlyActiveViewModel.NetworkViewModel.EthernetInterface2ControlViewModel.IPv6UseDhcp)
                                        {
                                            commonSettings.SecondEthernetInterface.IPv6Mode = IPv6Mode.AutoConfiguration;
                                        }

                                        commonSettings.SecondEthernetInterface.IpConfiguration = currentlyActiveViewModel.NetworkViewModel.EthernetInterface2ControlViewModel.IpConfiguration;
                                        commonSettings.SecondEthernetInterface.MTU = currentlyActiveViewModel.NetworkViewModel.EthernetInterface2ControlViewModel.MTU;
                                    }
                                    else
                                    {
                                        commonSettings.SecondEthernetInterface.MTU = commonSettings.FirstEthernetInterface.MTU;
                                    }
                                }

                                // Network Bonding - Only applicable for appliances
                                var isAppliance = (currentlyActiveViewModel.LatestSnapshot)?.DetailedDeviceType.IsBoard() is true;

                                // only apply bonding if hardware supports it
                                if (commonInformation.IsAppliance && !isAppliance)
                                {
                                    commonSettings.EnableNetworkBonding = currentlyActiveViewModel.NetworkViewModel.EnableNetworkBonding;
                                }

                                // EAP-TLS and EAPOL version are copied whenever the network group
                                // is written, with no per-unit condition.
                                commonSettings.EnableEapTls = currentlyActiveViewModel.NetworkViewModel.EnableEapTls;
                                commonSettings.EapolVersion = currentlyActiveViewModel.NetworkViewModel.EapolVersion;
                            }

                            if (currentlyActiveViewModel.ModifyDateTime && currentlyActiveViewModel.IsMultiDateTimeDirty)
                            {
                                // Fills the unit's cloned time settings from the master's date and
                                // time view model.
                                currentlyActiveViewModel.DateTimeViewModel.SetTimeSettingsWithViewModel(commonSettings.TimeSettings, true);
                            }

                            // Guarded by ModifyOtherSettings alone, so every value enabled here is
                            // written whether or not it differs on this unit.
                            if (currentlyActiveViewModel.ModifyOtherSettings)
                            {
                                // Per-unit component flags gate these values. A unit without the
                                // Network or Power component keeps its own values for them.
                                if (commonInformation.Components.HasFlag(UnitComponents.Network))
                                {
                                    commonSettings.AllowForceReboot = currentlyActiveViewModel.AllowForceReboot;
                                    commonSettings.EnableWakeOnLan = currentlyActiveViewModel.EnableWakeOnLan;
                                }

                                if (commonInformation.Components.HasFlag(UnitComponents.Power))
                                {
                                    commonSettings.DisablePowerButton = currentlyActiveViewModel.DisablePowerButton;
                                    commonSettings.PowerRecoveryPolicy = currentlyActiveViewModel.PowerRecoveryPolicy;
                                }

                                commonSettings.DisableAudio = currentlyActiveViewModel.DisableAudio;
                                commonSettings.EnableAuditLogs = currentlyActiveViewModel.EnableAuditLogs;
                                commonSettings.AuditLogMinLevel = currentlyActiveViewModel.AuditLogMinLevel;

                                if (commonInformation.Components.HasFlag(UnitComponents.HDCPEncryption))
                                {
                                    commonSettings.EnableHdcp = currentlyActiveViewModel.EnableHdcp;
                                }

                                // Only effetive for Receiver
                                if (commonInformation.DeviceType == DeviceType.Receiver)
                                {
                                    // Reached only for receivers, whose master is an Rx view
                                    // model, so the cast yields a value here.
                                    receiverSettings.SuppressNoKeyboardLedBlinking = (currentlyActiveViewModel as RxSettingsViewModel).SuppressNoKeyboardLedBlinking;
                                }

                                // Syslog settings are written only while UpdateCertificateStatus
                                // has not marked the selection as mixing units with and without a
                                // certificate.
                                if (!currentlyActiveViewModel.IsMultiMixofSyslogCerts)
                                {
                                    currentlyActiveViewModel.SyslogServerViewModel.SetSettingsWithViewModel(commonSettings.SyslogServerSettings);
                                }
                            }
                        }

                        // Receiver groups run only for a receiver selection and a unit that has Rx
                        // settings. Each group needs both its Modify flag and its IsMulti dirty
                        // flag.
                        if (receiverSettings != null && ActiveDeviceType == DeviceType.Receiver)
                        {
                            var rxViewModel = currentlyActiveViewModel as RxSettingsViewModel;
                            // The receiver's three network values belong to the network group, as
                            // in UpdateIsDirty.
                            if (currentlyActiveViewModel.ModifyNetwork && currentlyActiveViewModel.IsMultiLanDirty)
                            {
                                receiverSettings.IsInternetLinkHighBandwidth = currentlyActiveViewModel.NetworkViewModel.IsInternetLinkHighBandwidth;
                                receiverSettings.NetworkCongestionControl = currentlyActiveViewModel.NetworkViewModel.NetworkCongestionControl;
                                receiverSettings.IGMPv3 = currentlyActiveViewModel.NetworkViewModel.IGMPv3;
                            }

                            if (currentlyActiveViewModel.ModifyRXConnectionSettings && currentlyActiveViewModel.IsMultiRXConnectionDirty)
                            {
                                // Only AutoReconnect belongs to the receiver connection group.
                                receiverSettings.AutoReconnect = rxViewModel.AutoReconnect;
                            }

                            if (currentlyActiveViewModel.ModifyMonitorSettings && currentlyActiveViewModel.IsMultiMonitorDirty)
                            {
                                receiverSettings.MaximizeMonitorCompatibility = rxViewModel.MaximizeMonitorCompatibility;
                                receiverSettings.EnableMonitorPowerSaving = rxViewModel.EnableMonitorPowerSaving;
                                receiverSettings.MonitorPowerSavingDelay = rxViewModel.MonitorPowerSavingDelay;
                                receiverSettings.UnmappedDisplayOutputBehaviour = rxViewModel.UnmappedDisplayOutputBehaviour;

                                // In this case the Layout shouldn't be modifiable by the user.
                                if (onlyOneViewModelRequired)
                                {
                                    // Only include physical outputs
                                    var DisplayList = new List<RxDisplayOutputId>(rxViewModel.PhysicalMonitorsLayout.OrderedOutputs.Where(m => m < RxDisplayOutputId.HeadphoneNumber));
                                    var monitorLayout = MonitorsLayout.Dual;

                                    if ((rxViewModel.PhysicalMonitorsLayout.MonitorsLayout != MonitorsLayout.Custom) &&
                                        (rxViewModel.PhysicalMonitorsLayout.MonitorsLayout != MonitorsLayout.Quad) &&
                                        (rxViewModel.PhysicalMonitorsLayout.MonitorsLayout != MonitorsLayout.None))
                                    {
                                        monitorLayout = rxViewModel.PhysicalMonitorsLayout.MonitorsLayout;
                                    }

                                    switch (DisplayList.Count)
                                    {
                                        case 0:
                                            // Invalid Layout. isDirty is false but there could be invalid property. 
                                            break;
                                        case 1:
                                            monitorLayout = MonitorsLayout.Single;
                                            receiverSettings.PhysicalMonitorsLayout = new PhysicalMonitorsLayout(monitorLayout, DisplayList);
                                            break;
                                        default:
                                            receiverSettings.PhysicalMonitorsLayout = new PhysicalMonitorsLayout(monitorLayout, DisplayList);
                                            break;
                                    }
                                }
                                else
                                {
                                    // Other units receive the master's layout object as-is.
                                    receiverSettings.PhysicalMonitorsLayout = rxViewModel.PhysicalMonitorsLayout;
                                }
                            }

                            if (currentlyActiveViewModel.ModifyOsdSettings && currentlyActiveViewModel.IsMultiOsdDirty)
                            {
                                // Maps the three-way OSD mode onto two booleans: Full clears both,
                                // FullWithMinimizedDetails sets only MinimizeOSDDetails, and
                                // Disabled sets both. Any other value leaves both as the unit had
                                // them.
                                switch (rxViewModel.OSDControl)
                                {
                                    case OSDControl.Full:
                                        receiverSettings.RemoteTransmitterSelectionOnly = false;
                                        receiverSettings.MinimizeOSDDetails = false;
                                        break;
                                    case OSDControl.FullWithMinimizedDetails:
                                        receiverSettings.RemoteTransmitterSelectionOnly = false;
                                        receiverSettings.MinimizeOSDDetails = true;
                                        break;
                                    case OSDControl.Disabled:
                                        receiverSettings.RemoteTransmitterSelectionOnly = true;
                                        receiverSettings.MinimizeOSDDetails = true;
                                        break;
                                }
                                receiverSettings.EnableAutoLogOutWhenIdle = rxViewModel.EnableAutoLogOutWhenIdle;
                                receiverSettings.AutoLogOutWhenIdleDuration = rxViewModel.AutoLogOutWhenIdleDuration;
                                receiverSettings.FilterSourcesList = rxViewModel.FilterSources;
                                receiverSettings.DefaultOSDLanguage = rxViewModel.DefaultOSDLanguage;
                                receiverSettings.DefaultOSDKeyboard = rxViewModel.DefaultOSDKeyboardLayout;
                                receiverSettings.KeepOverlayMessagesHidden = rxViewModel.KeepOverlayMessagesHidden;
                                receiverSettings.UseGenericPreview = rxViewModel.UseGenericPreview;
                                receiverSettings.ShowUsbFocusBorderIndicator = rxViewModel.ShowUsbFocusBorderIndicator;
                                receiverSettings.UsbFocusBorderIndicatorColor = rxViewModel.UsbFocusBorderIndicatorColor;
                                receiverSettings.ShowConnectedVideoSourceName = rxViewModel.ShowConnectedVideoSourceName;

                                // Writes the display selection into the unit's clone and tells the
                                // sub view model whether this unit is a dual model.
                                rxViewModel.OsdDisplaySelectionViewModel.SetSettingsWithViewModel(receiverSettings, commonInformation.DetailedDeviceType.IsDual());
                            }

                            if (currentlyActiveViewModel.ModifyUSBSettings && currentlyActiveViewModel.IsMultiUsbDirty)
                            {
                                receiverSettings.PermitAllUsbHidDevices = rxViewModel.UsbSettingsViewModel.AllowAllHIDDevices;
                            }

                            if (currentlyActiveViewModel.ModifyAudioSettings && currentlyActiveViewModel.IsMultiAudioDirty)
                            {
                                // Multi Quad version devices can mapping fixed AudioOutputSources individuaelly.
                                if ((unit as RxSettingsViewModel).VideoOutputCount >= 3)
                                {
                                    receiverSettings.HeadphoneAudioSource = rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum;
                                    receiverSettings.LineoutAudioSource = rxViewModel.LineoutAudioSource.AudioOutputSourceEnum;
                                    receiverSettings.AudioBackChannelDestination = rxViewModel.BackChannelAudioDestination;
                                }
                                else
                                {
                                    if ((rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut1) &&
                                        (rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut2) &&
                                        (rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut3) &&
                                        (rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut4))
                                    {
                                        receiverSettings.HeadphoneAudioSource = rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum;
                                    }

                                    if ((rxViewModel.LineoutAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut1) &&
                                        (rxViewModel.LineoutAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut2) &&
                                        (rxViewModel.LineoutAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut3) &&
                                        (rxViewModel.LineoutAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut4))
                                    {
                                        receiverSettings.LineoutAudioSource = rxViewModel.LineoutAudioSource.AudioOutputSourceEnum;
                                    }

                                    if ((rxViewModel.BackChannelAudioDestination != RxBackChannelAudioDestination.HdmiOut1) &&
                                        (rxViewModel.BackChannelAudioDestination != RxBackChannelAudioDestination.HdmiOut2))
                                    {
                                        receiverSettings.AudioBackChannelDestination = rxViewModel.BackChannelAudioDestination;
                                    }
                                }

                                // These three audio values are written for every unit, whatever
                                // its output count.
                                receiverSettings.AudioBackChannel = rxViewModel.BackChannelAudioSource;
                                receiverSettings.DisableOSDAudioConfiguration = rxViewModel.DisableOSDAudioConfiguration;
                                receiverSettings.MuteDigitalAudioOutWhenHeadphoneConnected = rxViewModel.MuteDigitalAudioOutWhenHeadphoneConnected;
                            }

                            if (currentlyActiveViewModel.ModifyRS232 && currentlyActiveViewModel.IsMultiRS232Dirty)
                            {
                                // The RS232 view model gets the 2-output flag so it can write the
                                // unit's RS232 settings for that output count.
                                currentlyActiveViewModel.Rs232ViewModel.SetSettingsWithViewModel(receiverSettings.Rs232, onlyOneViewModelRequired);
                            }

                            if (currentlyActiveViewModel.ModifyHotKeysSettings && currentlyActiveViewModel.IsMultiHotKeysDirty)
                            {
                                // Must run before SetSettingsWithViewModel. It first clears the
                                // unit's conflicting key combinations, then the master's bindings
                                // are written against this unit's own aggregation list.
                                this.PreProcessHotKeySettings(unit.LatestSnapshot, receiverSettings);
                                rxViewModel.HotKeysViewModel.SetSettingsWithViewModel(receiverSettings.HotKeys, unit.LatestSnapshot.Uuid,
                                    (unit as RxSettingsViewModel).AggregationsViewModel.Aggregations.AggregationsList, IsMultiUnit);
                            }

                            if (currentlyActiveViewModel.ModifyOtherSettings && currentlyActiveViewModel.IsMultiOtherSettingsDirty)
                            {
                                // The same value is already written above under
                                // ModifyOtherSettings alone. Here it additionally requires
                                // IsMultiOtherSettingsDirty.
                                receiverSettings.SuppressNoKeyboardLedBlinking = rxViewModel.SuppressNoKeyboardLedBlinking;
                            }

                            if (currentlyActiveViewModel.ModifyManualTransmittersDiscoverySettings && currentlyActiveViewModel.IsMultiManualTransmittersDiscoveryDirty)
                            {
                                rxViewModel.ManualTransmittersDiscoveryViewModel.SetSettingsWithViewModel(receiverSettings);
                            }

                            // Aggregations
                            updateAggregations = (currentlyActiveViewModel.ModifyRXAggregationsSettings) && MultiRxAggregationsViewModel.IsDirty;

                            if (updateAggregations && this.MultiRxAggregationsViewModel.IsUnitSelected(unit.LatestSnapshot.Uuid))
                            {
                                // For units selected in the aggregation view, the allowed invokes
                                // are the unit's AllowedUnits plus the selected connection ids.
                                // Hotkey entries outside that list are removed and missing
                                // selected ids are added with no key. For example, AllowedUnits
                                // {A}, selection {C} and hotkeys {A, B} become hotkeys {A, C},
                                // with C unbound.
                                var invokesList = commonSettings.AllowedUnits.ToList();
                                var selectedConnectionIds = this.MultiRxAggregationsViewModel.GetSelectedAggregations().Select(c => c.ConnectionId).ToList();
                                selectedConnectionIds.ForEach(item => { invokesList.Add(item); });

                                // The keys to remove are copied into a list first, so the
                                // dictionary is not changed while its keys are being enumerated.
                                receiverSettings.HotKeys.TransmitterInvokesByUuid.Keys.Except(invokesList).ToList().ForEach(hk => { receiverSettings.HotKeys.TransmitterInvokesByUuid.Remove(hk); });

                                foreach (var item in selectedConnectionIds)
                                {
                                    if (!receiverSettings.HotKeys.TransmitterInvokesByUuid.ContainsKey(item))
                                    {
                                        receiverSettings.HotKeys.TransmitterInvokesByUuid.Add(item, KeyCombination.None);
                                    }
                                }
                            }
                        }

                        // Only the first selected unit in loop order gets applyAggregations true;
                        // the latch below keeps it false for every later unit.
                        var applyAggregations = updateAggregations && !aggregationsApplyScheduled && this.MultiRxAggregationsViewModel.IsUnitSelected(unit.LatestSnapshot.Uuid);
                        aggregationsApplyScheduled |= applyAggregations;

                        // Reset for each unit. Only a transmitter selection with
                        // ModifyTXEdidSettings can set it.
                        var updateEdid = false;
                        if (transmitterSettings != null && ActiveDeviceType == DeviceType.Transmitter)
                        {
                            var txViewModel = currentlyActiveViewModel as TxSettingsViewModel;

                            // The transmitter groups are guarded only by their Modify flags, not
                            // by IsMulti dirty flags.
                            if (currentlyActiveViewModel.ModifyTXStreamingSettings)
                            {
                                txViewModel.StreamingSettingsViewModel.SetSettingsWithViewModel(transmitterSettings, false, false);
                            }

                            if (currentlyActiveViewModel.ModifyTXConnectionSettings)
                            {
                                transmitterSettings.GuestConstraint = txViewModel.GuestConstraint;
                                transmitterSettings.ShowConnectedUser = txViewModel.ShowConnectedUserName;
                                transmitterSettings.ShowPreviewsWhenUserConnected = txViewModel.ShowPreviewsWhenUserConnected;
                            }

                            if (currentlyActiveViewModel.ModifyTXEdidSettings)
                            {
                                // Taken from the master's EDID view model, so every transmitter
                                // gets the same decision.
                                updateEdid = txViewModel.EdidManagementViewModel.IsDirty;
                            }

                            if (currentlyActiveViewModel.ModifyOtherSettings)
                            {
                                transmitterSettings.IsAdvancedDisplayModesEnabled = txViewModel.IsAdvancedDisplayModesEnabled;

                                // IsAppliance here is this object's property, not a per-unit
                                // value, so one value decides for every transmitter.
                                if (IsAppliance)
                                {
                                    transmitterSettings.AllowLocalConsole = txViewModel.AllowLocalConsole;
                                }
                            }
                        }

                        // Captured on the calling thread, which ExecuteChangeOnUIThread expects to
                        // be the UI thread, so the tasks can marshal their UI work back through
                        // it.
                        var dispatcher = Dispatcher.CurrentDispatcher;

                        // Running on threadpool to prevent deadlock when clicking 'Apply' button on configuration page,
                        // due to the calls with click events that invoke the call of this function.
                        var task = Task.Run(async () =>
                        {
                            Extio3.Types.Result result = null;

                            try
                            {
                                // The controller returns a tuple; only its first item, the result,
                                // is kept.
                                result = (await controller.SetSettingsAsync(unit.CommonDeviceProperties.Uuid,
                                                                           unit.CommonDeviceProperties.Uri,
                                                                           unit.CommonDeviceProperties.Urn,
                                                                           commonSettings,
                                                                           receiverSettings,
                                                                           transmitterSettings,
                                                                           CancellationToken.None)).Item1;

                                // Time adjustment runs only after the settings were set
                                // successfully, and its result replaces the earlier one, so a
                                // failed time adjustment fails the unit.
                                if (result.IsSuccess)
                                {
                                    result = await currentlyActiveViewModel.DateTimeViewModel.ProcessTimeAdjustAsync(
                                                 unit.CommonDeviceProperties.Uuid,
                                                 unit.CommonDeviceProperties.Uri,
                                                 CancellationToken.None,
                                                 controller
                                             );

                                    if (result.IsSuccess)
                                    {
                                        dispatcher.Invoke(() =>
                                        {
                                            // Reset DateTime operation state once settings are succesfully saved.
                                            currentlyActiveViewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.KeepCurrent;
                                            currentlyActiveViewModel.DateTimeViewModel.TimeZoneOperation = false;
                                        });
                                    }
                                }

                                if (result.IsSuccess && updateEdid)
                                {
                                    // Invoke<Task> starts the async lambda on the UI thread and
                                    // returns its Task. Awaiting that Task on the pool thread
                                    // waits until the EDID apply has finished, and a failure stops
                                    // the steps after it.
                                    await dispatcher.Invoke<Task>(async () =>
                                    {
                                        // must do in UI thread
                                        result = await (ActiveViewModel as TxSettingsViewModel).EdidManagementViewModel.ApplyInternalAsync(unit.CommonDeviceProperties.Uuid,
                                            unit.CommonDeviceProperties.Uri, CancellationToken.None);
                                    });
                                }

                                if (result.IsSuccess && applyAggregations)
                                {
                                    // As with EDID, this awaits the aggregation apply to
                                    // completion. It is addressed by this selected unit's Uuid and
                                    // Uri and reaches every selected receiver.
                                    await dispatcher.Invoke<Task>(async () =>
                                    {
                                        // Runs only for the first selected receiver, after its
                                        // settings, time and EDID steps succeeded.
                                        result = await this.MultiRxAggregationsViewModel.ApplyInternalAsync(unit.CommonDeviceProperties.Uuid,
                                                            unit.CommonDeviceProperties.Uri, CancellationToken.None);
                                    });
                                }
                            }
                            catch (WebException webEx) 
                            {
                                // HTTP 401 or 403 becomes AuthenticationRejected, 408 becomes
                                // UnitTimeout, and any other status, or no response at all,
                                // becomes UnitCommunicationFailure. Each result carries the
                                // trimmed exception text as details.
                                var webResponse = webEx.Response as HttpWebResponse;

                                if (webResponse != null)
                                {
                                    if (webResponse.StatusCode == HttpStatusCode.Unauthorized ||
                                        webResponse.StatusCode == HttpStatusCode.Forbidden)
                                    {
                                        result = new Extio3.Types.Result(ResultValue.AuthenticationRejected, "ApplyAsync", webEx.ToString()?.Trim());                                        
                                    }
                                    else if (webResponse.StatusCode == HttpStatusCode.RequestTimeout)
                                    {
                                        result = new Extio3.Types.Result(ResultValue.UnitTimeout, "ApplyAsync", webEx.ToString()?.Trim());                                        
                                    }
                                    else
                                    {
                                        result = new Extio3.Types.Result(ResultValue.UnitCommunicationFailure, "ApplyAsync", webEx.ToString()?.Trim());
                                    }
                                }
                                else
                                {
                                    result = new Extio3.Types.Result(ResultValue.UnitCommunicationFailure, "ApplyAsync", webEx.ToString()?.Trim());
                                }
                            }
                            catch (Exception ex)
                            {
                                // Every other exception, OperationCanceledException included,
                                // turns into InternalError inside the task, so the task itself
                                // completes normally.
                                result = new Extio3.Types.Result(ResultValue.InternalError, "ApplyAsync", ex.ToString()?.Trim());                                
                            }

                            // The task's outcome is whatever result was last assigned above.
                            var completionInfo = new TaskCompletionInfo();
                            completionInfo.IsSuccess = result.IsSuccess;
                            completionInfo.Details = result.Details;

                            // Each finished unit refreshes the dirty and invalid state on the UI
                            // thread, so these updates run once per unit.
                            dispatcher.Invoke(() =>
                            {
                                this.UpdateIsDirty();
                                this.UpdateHasMultiInvalidSettings();
                            });

                            return completionInfo;
                        });

                        // The unit's friendly name travels with the task, and
                        // WhenAllUnitsDoneAsync uses it to label that unit's result.
                        tasksCompletionInfoByTasks.Add(task, new TaskInfo(unit.CommonDeviceProperties.FriendlyName));
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A cancellation while scheduling still reports Success. Tasks already added stay
                // in the dictionary and keep running.
                return new Extio3.Types.Result(ResultValue.Success);
            }

            return new Extio3.Types.Result(ResultValue.Success);
        }

        /// <summary>
        /// Switches WAN mode on each accessible unit, following the same pre-checks as ApplyAsync.
        /// It returns NoSettingsChange when the network group is not enabled on the master. Each
        /// task flips WAN mode only on units in Receiver or CasterReceiver mode; every other unit
        /// reports NoSettingsChange, which counts as success only if Result's bool conversion says
        /// so.
        /// </summary>
        public Extio3.Types.Result ChangeOperationalModeAsync(Dictionary<Task<TaskCompletionInfo>, TaskInfo> tasksCompletionInfoByTasks)
        {
            var controller = UnitAccess.Instance.SV2Controller;
            bool isWanModeEnabled;

            if (this.referenceSnapshot.Context == null)
            {
                return new Extio3.Types.Result(ResultValue.UnitError);
            }

            if ((this.referenceSnapshot.UserPrivileges != null) && (!this.referenceSnapshot.UserPrivileges.IsAdmin))
            {
                return new Extio3.Types.Result(ResultValue.AuthenticationRejected, this.referenceSnapshot.Uuid);
            }

            var currentlyActiveViewModel = GetActiveViewModel();

            if (!currentlyActiveViewModel.ModifyNetwork)
            {
                return new Extio3.Types.Result(ResultValue.NoSettingsChange);
            }

            try
            {
                // Read once, before any task starts, so every unit receives the same target value.
                // For example, a master showing WAN enabled sends false to every receiver.
                isWanModeEnabled = currentlyActiveViewModel.NetworkViewModel.IsWanModeEnabled;

                foreach (var unit in Units)
                {
                    var commonDeviceProperties = unit.CommonDeviceProperties;

                    if (commonDeviceProperties.Accessibility == Accessibility.Accessible)
                    {
                        // Context must be set here, while CommonInformation and the mode may be
                        // null. A null mode matches neither case below.
                        var commonInformation = unit.LatestSnapshot.Context.CommonInformation;
                        var operationalMode = commonInformation?.OperationalMode;

                        // Running on threadpool to prevent deadlock when clicking 'Apply' button on configuration page,
                        // due to the calls with click events that invoke the call of this function.
                        var task = Task.Run(async () =>
                        {
                            var result = new Extio3.Types.Result(ResultValue.NoSettingsChange);

                            // Checked again when the task runs, so clearing ModifyNetwork before
                            // that leaves the result at NoSettingsChange.
                            if (currentlyActiveViewModel.ModifyNetwork)
                            {
                                if ((operationalMode == OperationalMode.Receiver) || (operationalMode == OperationalMode.CasterReceiver))
                                {
                                    try
                                    {
                                        result = await controller.UpdateWanMode(commonDeviceProperties.Uuid, commonDeviceProperties.Uri, !isWanModeEnabled, CancellationToken.None);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception becomes InternalError inside the task,
                                        // tagged with the same operation name as ApplyAsync.
                                        result = new Extio3.Types.Result(ResultValue.InternalError, "ApplyAsync", ex.ToString()?.Trim());
                                    }
                                }
                            }

                            return new TaskCompletionInfo()
                            {
                                IsSuccess = (bool)result,
                                Details = result.Details
                            };
                        });

                        tasksCompletionInfoByTasks.Add(task, new TaskInfo(unit.CommonDeviceProperties.FriendlyName));
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return new Extio3.Types.Result(ResultValue.Success);
            }

            return new Extio3.Types.Result(ResultValue.Success);
        }

        /// <summary>
        /// Applies to every unit as <see cref="ApplyAsync(Dictionary{Task{TaskCompletionInfo}, TaskInfo})"/>
        /// does and waits for all of them.
        /// </summary>
        public override async Task<Extio3.Types.Result> ApplyAsync()
        {
            // Sized to the number of units. Inaccessible units add no entry, so the dictionary can
            // end up smaller.
            var tasksCompletionInfoByTasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(Units.Count);
            var result = ApplyAsync(tasksCompletionInfoByTasks);
            // A failed pre-check, such as a master without admin rights, is returned directly, and
            // the empty dictionary is dropped.
            return result.IsSuccess ? await WhenAllUnitsDoneAsync(tasksCompletionInfoByTasks) : result;
        }

        /// <summary>
        /// Changes the operational mode of every unit as
        /// <see cref="ChangeOperationalModeAsync(Dictionary{Task{TaskCompletionInfo}, TaskInfo})"/> does
        /// and waits for all of them.
        /// </summary>
        public override async Task<Extio3.Types.Result> ChangeOperationalModeAsync()
        {
            var tasksCompletionInfoByTasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(Units.Count);
            var result = ChangeOperationalModeAsync(tasksCompletionInfoByTasks);
            return result.IsSuccess ? await WhenAllUnitsDoneAsync(tasksCompletionInfoByTasks) : result;
        }

        /// <summary>
        /// The selection stays usable only while at least two units are accessible. With one
        /// accessible unit left this returns false.
        /// </summary>
        public bool CanRemainActivated()
        {
            return Units.Count(u => u.CommonDeviceProperties.Accessibility == Accessibility.Accessible) >= 2;
        }

        /// <summary>
        /// Multi-unit selections export nothing; an empty configuration is returned whatever
        /// defaultConfiguration is.
        /// </summary>
        public override ExportedConfiguration CreateConfigurationToExport(bool defaultConfiguration)
        {
            return new ExportedConfiguration();
        }

        /// <summary>
        /// Does nothing before SynchronizeAll. Otherwise it fetches the master's snapshot again,
        /// resets the master's baseline and recomputes the dirty and invalid state against the new
        /// values.
        /// </summary>
        public override async Task ResetBaselineAsync()
        {
            if (!synchronizationDone)
            {
                return;
            }

            var currentViewModel = GetActiveViewModel();

            referenceSnapshot = UnitDistributionCenter.Instance.GetUnit(currentViewModel.CommonDeviceProperties.Uuid);

            await currentViewModel.ResetBaselineAsync();
            UpdateIsDirty();
            UpdateHasMultiInvalidSettings();
        }

        /// <summary>
        /// Rebuilds the selection around another master. The window control and the selection are
        /// copied first because DeactivateViewModel nulls the one and clears the other.
        /// ActiveDeviceType and OrderedGroups are left untouched by deactivation, so the rebuilt
        /// selection keeps the same type and group order. SynchronizeAll then restarts dirty
        /// tracking.
        /// </summary>
        public void UpdateMaster(string uuid)
        {
            using (this.InitiateInternalUpdate())
            {
                var tempWindowControl = MainWindowControl;
                var originalSelectionCopy = new ObservableCollection<DeviceTileViewModel>(originalSelection);

                DeactivateViewModel();
                // DeactivateViewModel has already set both master properties to null, so these ?.
                // calls find nothing to deactivate.
                this.RxSettingsViewModel?.DeactivateViewModel();
                this.TxSettingsViewModel?.DeactivateViewModel();
                Reset();
                // uuid becomes the preferred master. If it is not among the accessible units, the
                // first accessible unit is chosen instead, as in any activation.
                ActivateViewModel(originalSelectionCopy, tempWindowControl, uuid, ActiveDeviceType, OrderedGroups);
                SynchronizeAll();
            }
        }

        /// <summary>
        /// Computes one dirty flag per settings group by comparing the master's edited values with
        /// every unit's current snapshot. A group is dirty as soon as at least one unit differs,
        /// and once a group is dirty the remaining units skip its check. The flags are written to
        /// the master view model, and IsMultiDirty then requires both an enabled group and a dirty
        /// group.
        /// </summary>
        public override void UpdateIsDirty()
        {
            // Used only as the value ORed into otherSettingsDirty and monitorSettingsDirty.
            const Boolean c_True = true;
            bool multiDirty;

            if (!synchronizationDone)
            {
                return;
            }

            var currentlyActiveViewModel = GetActiveViewModel();

            // No dirty computation while the master is not monitoring or is in its own internal
            // update, so the flags keep their previous values.
            if (!currentlyActiveViewModel.MonitoringStarted || currentlyActiveViewModel.IsInternalUpdateInProgress)
            {
                return;
            }

            // True when the user enabled at least one group on the master, whether or not any unit
            // differs in it.
            multiDirty = currentlyActiveViewModel.ModifyDateTime ||
                         currentlyActiveViewModel.ModifyNetwork ||
                         currentlyActiveViewModel.ModifyOtherSettings ||
                         currentlyActiveViewModel.ModifyRS232 ||
                         currentlyActiveViewModel.ModifyTXStreamingSettings ||
                         currentlyActiveViewModel.ModifyRXConnectionSettings ||
                         currentlyActiveViewModel.ModifyTXConnectionSettings ||
                         currentlyActiveViewModel.ModifyMonitorSettings ||
                         currentlyActiveViewModel.ModifyUSBSettings ||
                         currentlyActiveViewModel.ModifyAudioSettings ||
                         currentlyActiveViewModel.ModifyHotKeysSettings ||
                         currentlyActiveViewModel.ModifyTXEdidSettings ||
                         currentlyActiveViewModel.ModifyManualTransmittersDiscoverySettings ||
                         currentlyActiveViewModel.ModifyRXAggregationsSettings ||
                         currentlyActiveViewModel.ModifyOsdSettings;

            // начальные значения флагов
            var lanDirty = false;                                                             //LAN Settings
            var rs232Dirty = false;                                                           //RS232 Settings
            var dateTimeDirty = false;                                                        //Date and time Settings
            var otherSettingsDirty = false;                                                   //Other Settings
            var streamingSettingsDirty = false;                                               //Streaming Settings
            var rxConnectionSettingsDirty = false;                                            //Rx connection settings
            var txConnectionSettingsDirty = false;                                            //Tx connection settings
            var multiHotKeysDirty = false;                                                    //Hot keys settings
            var monitorSettingsDirty = false;                                                 //Monitor & VGA settings
            var osdSettingsDirty = false;                                                     //OSD settings
            var usbSettingsDirty = false;                                                     //USB Settings
            var audioSettingsDirty = false;                                                   //Audio Settings
            var txEdidSettingsDirty = false;                                                  //Tx Edid settings
            var manualTransmittersDiscoverySettingsDirty = false;                                                   //Manual Transmitters Discovery settings
            var multiRxAggregationsDirty = false;                                                   //Rx Aggregations settings

            foreach (var unit in this.Units)
            {
                // Fetched from UnitDistributionCenter on each call, so changes made to a unit
                // after activation are taken into account.
                var snapshot = UnitDistributionCenter.Instance.GetUnit(unit.CommonDeviceProperties.Uuid);
                var context = snapshot?.Context;
                var commonSettings = context?.CommonSettings;
                var txSettings = context?.TxSettings;
                var rxSettings = context?.RxSettings;
                var commonInformation = context?.CommonInformation;
                // Same 2-output test as in ApplyAsync. Transmitters give false.
                var onlyOneViewModelRequired = (unit as RxSettingsViewModel)?.VideoOutputCount == 2;

                if (commonSettings != null)
                {
                    // The whole network comparison is skipped once any earlier unit made the group
                    // dirty.
                    if (currentlyActiveViewModel.ModifyNetwork && !lanDirty)
                    {
                        var isAppliance = currentlyActiveViewModel.CommonDeviceProperties.DetailedDeviceType.IsAppliance();
                        IPv4Mode deviceIPv4ModeConfig;
                        IPv4Mode deviceIPv4ModeConfigInterface1;
                        IPv4Mode deviceIPv4ModeConfigInterface2;

                        IPv4Mode vmIPv4ModeConfigInterface1;
                        IPv4Mode vmIPv4ModeConfigInterface2;

                        if (!IsDeviceInVpnModePresent)
                        {
                            // A missing interface counts as DHCP, so it matches a master that
                            // chose DHCP.
                            deviceIPv4ModeConfig = commonSettings.EthernetInterface?.IPv4Mode ?? IPv4Mode.Dhcp;
                            deviceIPv4ModeConfigInterface1 = commonSettings.FirstEthernetInterface?.IPv4Mode ?? IPv4Mode.Dhcp;
                            deviceIPv4ModeConfigInterface2 = commonSettings.SecondEthernetInterface?.IPv4Mode ?? IPv4Mode.Dhcp;

                            vmIPv4ModeConfigInterface1 = currentlyActiveViewModel.NetworkViewModel.EthernetInterface1ControlViewModel.IPv4UseDhcp ? IPv4Mode.Dhcp : IPv4Mode.Static;
                            // A missing second-interface view model also counts as DHCP.
                            vmIPv4ModeConfigInterface2 = currentlyActiveViewModel.NetworkViewModel.EthernetInterface2ControlViewModel?.IPv4UseDhcp ?? true ? IPv4Mode.Dhcp : IPv4Mode.Static;

                            // With bonding on, only a DHCP choice on the master is compared,
                            // against the bonded interface's mode. For example, a bonded unit in
                            // Static mode against a master set to DHCP makes the group dirty. A
                            // Static choice is left to the address comparison further down.
                            if (commonSettings.EnableNetworkBonding)
                            {
                                if (vmIPv4ModeConfigInterface1 == IPv4Mode.Dhcp)
                                {
                                    if (deviceIPv4ModeConfig != vmIPv4ModeConfigInterface1)
                                    {
                                        lanDirty = true;
                                    }
                                }
                            }
                            else
                            {
                                // Without bonding, interface 1 is compared whenever the master
                                // chose DHCP. Interface 2 is compared only on an appliance master
                                // that chose DHCP for it as well.
                                if (vmIPv4ModeConfigInterface1 == IPv4Mode.Dhcp)
                                {
                                    if (deviceIPv4ModeConfigInterface1 != vmIPv4ModeConfigInterface1 ||
                                        (isAppliance && vmIPv4ModeConfigInterface2 == IPv4Mode.Dhcp && deviceIPv4ModeConfigInterface2 != vmIPv4ModeConfigInterface2))
                                    {
                                        lanDirty = true;
                                    }
                                }
                            }

                            // only apply bonding if hardware supports it
                            if (!lanDirty && currentlyActiveViewModel.IsAppliance && commonInformation.IsAppliance)
                            {
                                if (commonSettings.EnableNetworkBonding != currentlyActiveViewModel.NetworkViewModel.EnableNetworkBonding)
                                {
                                    lanDirty = true;
                                }
                            }
                        }

                        // MTU is compared on the bonded interface when bonding is on, otherwise on
                        // interface 1, and also on interface 2 for appliance masters.
                        if (commonSettings.EnableNetworkBonding)
                        {
                            if (!lanDirty)
                            {
                                if (commonSettings.EthernetInterface?.MTU != currentlyActiveViewModel.NetworkViewModel.EthernetInterface1ControlViewModel.MTU)
                                {
                                    lanDirty = true;
                                }
                            }
                        }
                        else
                        {
                            if (!lanDirty)
                            {
                                if ((commonSettings.FirstEthernetInterface?.MTU != currentlyActiveViewModel.NetworkViewModel.EthernetInterface1ControlViewModel.MTU) ||
                                    ((commonSettings.SecondEthernetInterface != null) && (isAppliance &&
                                        commonSettings.SecondEthernetInterface.MTU != currentlyActiveViewModel.NetworkViewModel.EthernetInterface2ControlViewModel.MTU)))
                                {
                                    lanDirty = true;
                                }
                            }
                        }

                        // Address configuration is compared even while VPN mode is present, using
                        // the != operator of the configuration type.
                        if (!lanDirty)
                        {
                            if ((commonSettings.FirstEthernetInterface?.IpConfiguration != currentlyActiveViewModel.NetworkViewModel.EthernetInterface1ControlViewModel.IpConfiguration) ||
                                ((commonSettings.SecondEthernetInterface != null) &&
                                    (commonSettings.SecondEthernetInterface.IpConfiguration != currentlyActiveViewModel.NetworkViewModel.EthernetInterface2ControlViewModel.IpConfiguration)))
                            {
                                lanDirty = true;
                            }
                        }

                        // EAP-TLS and EAPOL version are compared for every unit while the network
                        // group is enabled.
                        lanDirty |= commonSettings.EnableEapTls != currentlyActiveViewModel.NetworkViewModel.EnableEapTls ||
                                    commonSettings.EapolVersion != currentlyActiveViewModel.NetworkViewModel.EapolVersion;
                    }

                    // A TimeSettings object is built from the master's date and time view model
                    // for every unit that has common settings, even when ModifyDateTime is off.
                    var timeSettings = new TimeSettings();
                    currentlyActiveViewModel.DateTimeViewModel.SetTimeSettingsWithViewModel(timeSettings, true);

                    if (currentlyActiveViewModel.ModifyDateTime)
                    {
                        // Dirty when the unit's time settings differ from that object under its !=
                        // operator, or when the master's date and time view model reports itself
                        // dirty.
                        if ((commonSettings.TimeSettings != timeSettings) || currentlyActiveViewModel.DateTimeViewModel.IsDirty)
                        {
                            if (!dateTimeDirty)
                            {
                                dateTimeDirty = true;
                            }
                        }
                    }

                    // Each component-gated check needs the component on both the master and this
                    // unit. For example, a master with Power and a unit without it ignores the
                    // power-button and recovery values for that unit.
                    if (currentlyActiveViewModel.ModifyOtherSettings && !otherSettingsDirty)
                    {
                        if (currentlyActiveViewModel.UnitComponents.HasFlag(UnitComponents.Power) && commonInformation.Components.HasFlag(UnitComponents.Power))
                        {
                            if (commonSettings.DisablePowerButton != currentlyActiveViewModel.DisablePowerButton ||
                                commonSettings.PowerRecoveryPolicy != currentlyActiveViewModel.PowerRecoveryPolicy)
                            {
                                otherSettingsDirty = true;
                            }
                        }

                        if (currentlyActiveViewModel.UnitComponents.HasFlag(UnitComponents.Network) && commonInformation.Components.HasFlag(UnitComponents.Network))
                        {
                            if (commonSettings.EnableWakeOnLan != currentlyActiveViewModel.EnableWakeOnLan ||
                                commonSettings.AllowForceReboot != currentlyActiveViewModel.AllowForceReboot)
                            {
                                otherSettingsDirty = true;
                            }
                        }

                        if (commonSettings.DisableAudio != (currentlyActiveViewModel.DisableAudio) ||
                            commonSettings.EnableAuditLogs != currentlyActiveViewModel.EnableAuditLogs ||
                            commonSettings.AuditLogMinLevel != currentlyActiveViewModel.AuditLogMinLevel)
                        {
                            otherSettingsDirty = true;
                        }

                        // A syslog difference is ignored while the selection mixes units with and
                        // without a syslog certificate, as in ApplyAsync.
                        if (currentlyActiveViewModel.SyslogServerViewModel.AreSettingsDirty(commonSettings.SyslogServerSettings) && !(currentlyActiveViewModel.IsMultiMixofSyslogCerts))
                        {
                            otherSettingsDirty = true;
                        }

                        if (currentlyActiveViewModel.UnitComponents.HasFlag(UnitComponents.HDCPEncryption) && commonInformation.Components.HasFlag(UnitComponents.HDCPEncryption))
                        {
                            if (commonSettings.EnableHdcp != currentlyActiveViewModel.EnableHdcp)
                            {
                                otherSettingsDirty = true;
                            }
                        }
                    }
                }

                // Receiver checks need a receiver selection, Rx settings on the unit and a master
                // that really is an Rx view model.
                if (rxSettings != null && ActiveDeviceType == DeviceType.Receiver)
                {
                    var rxViewModel = currentlyActiveViewModel as RxSettingsViewModel;

                    if (rxViewModel != null)
                    {
                        // Builds the RS232 settings the master would write for this unit's output
                        // count, so they can be compared with the unit's own.
                        var tmpRs232 = new Rs232Settings();
                        currentlyActiveViewModel.Rs232ViewModel.SetSettingsWithViewModel(tmpRs232, onlyOneViewModelRequired);

                        if (currentlyActiveViewModel.ModifyRS232)
                        {
                            // Because && binds tighter than ||, the group is dirty when the
                            // settings differ on a 2-output unit whose destination sets neither
                            // PhysicalOutput3 nor PhysicalOutput4, or whenever the master's RS232
                            // view model is dirty.
                            if (rxSettings.Rs232 != tmpRs232 && onlyOneViewModelRequired &&
                                (!tmpRs232.RS232Destination.HasFlag(RxRS232Destination.PhysicalOutput3) && !tmpRs232.RS232Destination.HasFlag(RxRS232Destination.PhysicalOutput4))
                                || currentlyActiveViewModel.Rs232ViewModel.IsDirty)
                            {
                                if (!rs232Dirty)
                                {
                                    rs232Dirty = true;
                                }
                            }
                        }

                        // The LED-blinking value counts toward the other-settings group.
                        if (currentlyActiveViewModel.ModifyOtherSettings &&
                            rxSettings.SuppressNoKeyboardLedBlinking != rxViewModel.SuppressNoKeyboardLedBlinking)
                        {
                            otherSettingsDirty |= c_True;
                        }

                        if (currentlyActiveViewModel.ModifyMonitorSettings && !monitorSettingsDirty)
                        {
                            // The power-saving delay is compared only when the unit itself has
                            // power saving enabled.
                            monitorSettingsDirty = rxSettings.MaximizeMonitorCompatibility != rxViewModel.MaximizeMonitorCompatibility ||
                                                   rxSettings.EnableMonitorPowerSaving != rxViewModel.EnableMonitorPowerSaving ||
                                                   (rxSettings.EnableMonitorPowerSaving && rxSettings.MonitorPowerSavingDelay != rxViewModel.MonitorPowerSavingDelay) ||
                                                   rxSettings.UnmappedDisplayOutputBehaviour != rxViewModel.UnmappedDisplayOutputBehaviour;

                            // The layout is compared only when the master's firmware revision
                            // supports layouts and the unit reports one.
                            if (rxViewModel.IsMonitorLayoutSupportedByFirmwareRevision && rxSettings.PhysicalMonitorsLayout != null)
                            {
                                // Only Dual And Quads
                                if (onlyOneViewModelRequired)
                                {
                                    // For 2-output units, the layout is compared only when the
                                    // master's layout value has no bits above the low four and its
                                    // output list contains neither the headphone nor the line-out
                                    // id. Then the layout kind and the exact output order are
                                    // compared; otherwise the layout is ignored for this unit.
                                    if (((int)(rxViewModel.PhysicalMonitorsLayout.MonitorsLayout) & 0x0F) == (int)rxViewModel.PhysicalMonitorsLayout.MonitorsLayout &&
                                            !rxViewModel.PhysicalMonitorsLayout.OrderedOutputs.Contains(RxDisplayOutputId.HeadphoneNumber) &&
                                            !rxViewModel.PhysicalMonitorsLayout.OrderedOutputs.Contains(RxDisplayOutputId.LineoutNumber))
                                    {
                                        if (rxViewModel.MonitorsLayout != rxSettings.PhysicalMonitorsLayout.MonitorsLayout || !rxViewModel.PhysicalMonitorsLayout.OrderedOutputs.SequenceEqual(rxSettings.PhysicalMonitorsLayout.OrderedOutputs))
                                        {
                                            monitorSettingsDirty |= c_True;
                                        }
                                    }
                                }
                                else
                                {
                                    // Other units compare the layout kind and the layout object
                                    // under its != operator.
                                    monitorSettingsDirty |= rxViewModel.MonitorsLayout != rxSettings.PhysicalMonitorsLayout.MonitorsLayout ||
                                                                      rxViewModel.PhysicalMonitorsLayout != rxSettings.PhysicalMonitorsLayout;
                                }
                            }
                            
                        }

                        if (currentlyActiveViewModel.ModifyOsdSettings && !osdSettingsDirty)
                        {
                            // each of the syntax below can be either true or false, like if (False || False || False || False || True)
                            var isOsdControlDirty = false;

                            // Mirrors the mapping in ApplyAsync. For example, Disabled against a
                            // unit with RemoteTransmitterSelectionOnly true but MinimizeOSDDetails
                            // false is dirty. Any other OSDControl value leaves this false.
                            switch (rxViewModel.OSDControl)
                            {
                                case OSDControl.Full:
                                    isOsdControlDirty = rxSettings.RemoteTransmitterSelectionOnly || rxSettings.MinimizeOSDDetails;
                                    break;
                                case OSDControl.FullWithMinimizedDetails:
                                    isOsdControlDirty = rxSettings.RemoteTransmitterSelectionOnly || !rxSettings.MinimizeOSDDetails;
                                    break;
                                case OSDControl.Disabled:
                                    isOsdControlDirty = !rxSettings.RemoteTransmitterSelectionOnly || !rxSettings.MinimizeOSDDetails;
                                    break;
                            }

                            var isOsdAutoLogOutTimeDirty = (rxSettings.AutoLogOutWhenIdleDuration != rxViewModel.AutoLogOutWhenIdleDuration) || (rxSettings.EnableAutoLogOutWhenIdle != rxViewModel.EnableAutoLogOutWhenIdle);
                            var isOsdFilterSourcesDirty = rxSettings.FilterSourcesList != rxViewModel.FilterSources;
                            var isOsdLanguageDirty = rxSettings.DefaultOSDLanguage != rxViewModel.DefaultOSDLanguage;
                            var isOsdKeyboardDirty = rxSettings.DefaultOSDKeyboard != rxViewModel.DefaultOSDKeyboardLayout;
                            var isOsdKeepOverlayMsgsHiddenDirty = rxSettings.KeepOverlayMessagesHidden != rxViewModel.KeepOverlayMessagesHidden;
                            var isOsdGenericPreviewDirty = rxSettings.UseGenericPreview != rxViewModel.UseGenericPreview;
                            var isShowUsbFocusBorderIndicatorDirty = rxSettings.ShowUsbFocusBorderIndicator != rxViewModel.ShowUsbFocusBorderIndicator;
                            var isSuppressNoKeyboardLedBlinkingDirty = rxSettings.SuppressNoKeyboardLedBlinking != rxViewModel.SuppressNoKeyboardLedBlinking;
                            // The border color counts only while the master shows the indicator.
                            var isUsbFocusBorderIndicatorColorDirty = rxViewModel.ShowUsbFocusBorderIndicator && rxSettings.UsbFocusBorderIndicatorColor != rxViewModel.UsbFocusBorderIndicatorColor;
                            var isWillDisplayVideoSourceNameDirty = rxSettings.ShowConnectedVideoSourceName != rxViewModel.ShowConnectedVideoSourceName;

                            osdSettingsDirty |= isOsdControlDirty || isOsdLanguageDirty || isOsdKeyboardDirty || isOsdKeepOverlayMsgsHiddenDirty ||
                                               isOsdGenericPreviewDirty || isOsdFilterSourcesDirty || isShowUsbFocusBorderIndicatorDirty ||
                                               isOsdAutoLogOutTimeDirty || rxViewModel.OsdDisplaySelectionViewModel.IsDirty ||
                                               isSuppressNoKeyboardLedBlinkingDirty ||
                                               isUsbFocusBorderIndicatorColorDirty || isWillDisplayVideoSourceNameDirty;
                        }

                        if (currentlyActiveViewModel.ModifyRXConnectionSettings && !rxConnectionSettingsDirty)
                        {
                            rxConnectionSettingsDirty = rxSettings.AutoReconnect != rxViewModel.AutoReconnect;
                        }

                        if (currentlyActiveViewModel.ModifyRXAggregationsSettings && !multiRxAggregationsDirty)
                        {
                            // Aggregation dirtiness comes from the shared aggregation view model,
                            // not from this unit, so every receiver yields the same value.
                            multiRxAggregationsDirty = this.MultiRxAggregationsViewModel.IsDirty;
                        }

                        // USB has no short-circuit; once a unit is found to differ the flag stays
                        // true for the rest of the loop.
                        if (currentlyActiveViewModel.ModifyUSBSettings && rxSettings.PermitAllUsbHidDevices != rxViewModel.UsbSettingsViewModel.AllowAllHIDDevices)
                        {
                            usbSettingsDirty = true;
                        }

                        if (currentlyActiveViewModel.ModifyAudioSettings && !audioSettingsDirty)
                        {
                            // For 2-output units, a headphone, line-out or back-channel
                            // destination difference counts only when the master's choice is not
                            // one of the HDMI outputs that ApplyAsync skips for such units. Other
                            // units compare all six audio values directly.
                            if (onlyOneViewModelRequired)
                            {
                                audioSettingsDirty = rxSettings.HeadphoneAudioSource != rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum &&
                                    (rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut1 &&
                                    rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut2 &&
                                    rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut3 &&
                                    rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut4);

                                if (!audioSettingsDirty)
                                {
                                    audioSettingsDirty = rxSettings.LineoutAudioSource != rxViewModel.LineoutAudioSource.AudioOutputSourceEnum &&
                                        (rxViewModel.LineoutAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut1 &&
                                        rxViewModel.LineoutAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut2 &&
                                        rxViewModel.LineoutAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut3 &&
                                        rxViewModel.LineoutAudioSource.AudioOutputSourceEnum != AudioOutputSource.HdmiOut4);
                                }

                                if (!audioSettingsDirty)
                                {
                                    audioSettingsDirty = rxSettings.AudioBackChannelDestination != rxViewModel.BackChannelAudioDestination &&
                                    (rxViewModel.BackChannelAudioDestination != RxBackChannelAudioDestination.HdmiOut1 &&
                                    rxViewModel.BackChannelAudioDestination != RxBackChannelAudioDestination.HdmiOut2);
                                }

                                if (!audioSettingsDirty)
                                {
                                    audioSettingsDirty = rxSettings.AudioBackChannel != rxViewModel.BackChannelAudioSource ||
                                        rxSettings.DisableOSDAudioConfiguration != rxViewModel.DisableOSDAudioConfiguration ||
                                        rxSettings.MuteDigitalAudioOutWhenHeadphoneConnected != rxViewModel.MuteDigitalAudioOutWhenHeadphoneConnected;
                                }
                            }
                            else
                            {
                                audioSettingsDirty = rxSettings.HeadphoneAudioSource != rxViewModel.HeadphoneAudioSource.AudioOutputSourceEnum ||
                                    rxSettings.AudioBackChannelDestination != rxViewModel.BackChannelAudioDestination ||
                                    rxSettings.LineoutAudioSource != rxViewModel.LineoutAudioSource.AudioOutputSourceEnum ||
                                    rxSettings.AudioBackChannel != rxViewModel.BackChannelAudioSource ||
                                    rxSettings.DisableOSDAudioConfiguration != rxViewModel.DisableOSDAudioConfiguration ||
                                    rxSettings.MuteDigitalAudioOutWhenHeadphoneConnected != rxViewModel.MuteDigitalAudioOutWhenHeadphoneConnected;
                            }
                        }

                        // Evaluated for every receiver, but it only counts when the hotkeys group
                        // is enabled.
                        var multiHotkeysChanged = currentlyActiveViewModel.HotKeysViewModel.AreSettingsDirty(rxSettings.HotKeys);

                        if (currentlyActiveViewModel.ModifyHotKeysSettings && !multiHotKeysDirty)
                        {
                            multiHotKeysDirty = multiHotkeysChanged;
                        }

                        if (currentlyActiveViewModel.ModifyManualTransmittersDiscoverySettings && !manualTransmittersDiscoverySettingsDirty)
                        {
                            // The discovery view model compares against the whole snapshot of this
                            // unit.
                            manualTransmittersDiscoverySettingsDirty = rxViewModel.ManualTransmittersDiscoveryViewModel.AreSettingsDirty(snapshot);
                        }

                        // Bandwidth is always compared. Congestion control and IGMPv3 are skipped
                        // while VPN mode is present.
                        if (currentlyActiveViewModel.ModifyNetwork && !lanDirty)
                        {
                            lanDirty |= currentlyActiveViewModel.NetworkViewModel.IsInternetLinkHighBandwidth != rxSettings.IsInternetLinkHighBandwidth;

                            if (!IsDeviceInVpnModePresent)
                            {
                                lanDirty |= currentlyActiveViewModel.NetworkViewModel.NetworkCongestionControl != rxSettings.NetworkCongestionControl ||
                                        currentlyActiveViewModel.NetworkViewModel.IGMPv3 != rxSettings.IGMPv3;
                            }
                        }
                    }
                }

                if (txSettings != null && ActiveDeviceType == DeviceType.Transmitter)
                {
                    var txViewModel = currentlyActiveViewModel as TxSettingsViewModel;

                    if (txViewModel != null)
                    {
                        // Only encryption, encoding quality and routing scheme make up the
                        // streaming group.
                        if (currentlyActiveViewModel.ModifyTXStreamingSettings && !streamingSettingsDirty)
                        {
                            if ((currentlyActiveViewModel.StreamingSettingsViewModel.IsStreamEncrypted != txSettings.IsStreamEncrypted) ||
                                (currentlyActiveViewModel.StreamingSettingsViewModel.EncodingQuality != txSettings.EncodingQuality) ||
                                (currentlyActiveViewModel.StreamingSettingsViewModel.RoutingScheme != txSettings.RoutingScheme))
                            {
                                streamingSettingsDirty = true;
                            }                            
                        }

                        if (currentlyActiveViewModel.ModifyTXConnectionSettings && !txConnectionSettingsDirty)
                        {
                            if ((txViewModel.GuestConstraint != txSettings.GuestConstraint) ||
                                (txViewModel.ShowConnectedUserName != txSettings.ShowConnectedUser) ||
                                (txViewModel.ShowPreviewsWhenUserConnected != txSettings.ShowPreviewsWhenUserConnected))
                            {
                                txConnectionSettingsDirty = true;
                            }
                        }

                        if (currentlyActiveViewModel.ModifyTXEdidSettings)
                        {
                            // Taken from the master's EDID view model, so it has the same value
                            // for every transmitter.
                            txEdidSettingsDirty = txViewModel.EdidManagementViewModel.IsDirty;
                        }

                        if (currentlyActiveViewModel.ModifyOtherSettings)
                        {
                            otherSettingsDirty |= (txViewModel.IsAdvancedDisplayModesEnabled != txSettings.IsAdvancedDisplayModesEnabled);
                            // Uses this object's IsAppliance, as ApplyAsync does.
                            if (IsAppliance)
                            {
                                otherSettingsDirty |= (txViewModel.AllowLocalConsole != txSettings.AllowLocalConsole);
                            }
                        }
                    }
                }
            }

            // LAN, date and time, and other settings are written back for both device types.
            currentlyActiveViewModel.IsMultiLanDirty = lanDirty;
            currentlyActiveViewModel.IsMultiDateTimeDirty = dateTimeDirty;
            currentlyActiveViewModel.IsMultiOtherSettingsDirty = otherSettingsDirty;

            // Only the flags of the active device type are written. The other type's flags keep
            // the values they got from ResetMultiFlags.
            if (ActiveDeviceType == DeviceType.Receiver)
            {
                currentlyActiveViewModel.IsMultiRXConnectionDirty = rxConnectionSettingsDirty;
                currentlyActiveViewModel.IsMultiRXAggregationsDirty = multiRxAggregationsDirty;
                currentlyActiveViewModel.IsMultiMonitorDirty = monitorSettingsDirty;
                currentlyActiveViewModel.IsMultiOsdDirty = osdSettingsDirty;
                currentlyActiveViewModel.IsMultiUsbDirty = usbSettingsDirty;
                currentlyActiveViewModel.IsMultiAudioDirty = audioSettingsDirty;
                currentlyActiveViewModel.IsMultiRS232Dirty = rs232Dirty;
                currentlyActiveViewModel.IsMultiHotKeysDirty = multiHotKeysDirty;
                currentlyActiveViewModel.IsMultiManualTransmittersDiscoveryDirty = manualTransmittersDiscoverySettingsDirty;
            }
            else if (ActiveDeviceType == DeviceType.Transmitter)
            {
                currentlyActiveViewModel.IsMultiStreamingSettingsDirty = streamingSettingsDirty;
                currentlyActiveViewModel.IsMultiTXConnectionDirty = txConnectionSettingsDirty;
                currentlyActiveViewModel.IsMultiTXEdidSettingsDirty = txEdidSettingsDirty;
            }

            // For example, with ModifyNetwork on but every unit already matching the master, all
            // group flags are false, IsMultiDirty stays false and Apply stays disabled.
            IsMultiDirty = multiDirty && (currentlyActiveViewModel.IsMultiRXConnectionDirty || currentlyActiveViewModel.IsMultiMonitorDirty || currentlyActiveViewModel.IsMultiUsbDirty ||
                                          currentlyActiveViewModel.IsMultiAudioDirty || currentlyActiveViewModel.IsMultiLanDirty || currentlyActiveViewModel.IsMultiDateTimeDirty ||
                                          currentlyActiveViewModel.IsMultiRS232Dirty || currentlyActiveViewModel.IsMultiOtherSettingsDirty || currentlyActiveViewModel.IsMultiStreamingSettingsDirty ||
                                          currentlyActiveViewModel.IsMultiTXConnectionDirty || currentlyActiveViewModel.IsMultiHotKeysDirty || currentlyActiveViewModel.IsMultiTXEdidSettingsDirty ||
                                          currentlyActiveViewModel.IsMultiManualTransmittersDiscoveryDirty || currentlyActiveViewModel.IsMultiRXAggregationsDirty || currentlyActiveViewModel.IsMultiOsdDirty);

            // Mirrors the hotkey flag onto this object as well as onto the master view model.
            IsMultiHotKeysDirty = multiHotKeysDirty;
            // Bits are only added here when the settings are invalid; this method never clears
            // them.
            InvalidProperties |= currentlyActiveViewModel.DateTimeViewModel.HasInvalidSettings ? InvalidProperty.MultiDateTime_HasInvalidSettings : 0;

            if (currentlyActiveViewModel.ModifyRXAggregationsSettings)
            {
                InvalidProperties |= this.MultiRxAggregationsViewModel.HasInvalidSettings ? InvalidProperty.MultiRxAggregations_HasInvalidSettings : 0;
            }
        }

        /// <summary>
        /// Forwards external changes to each unit, the master included; this object itself gets no
        /// call.
        /// </summary>
        public override void UpdateExternalChanges(bool synchronize)
        {
            foreach (var units in Units)
            {
                units.UpdateExternalChanges(synchronize);
            }
        }

        /// <summary>
        /// Imports a saved configuration. The master receives it first, receivers hand the
        /// aggregations list to the aggregation view model, and then each unit imports it. A group
        /// is enabled on the master whenever the import changed that group on at least one unit.
        /// For example, a date change on one of three units turns ModifyDateTime on. Dirty flags
        /// and window actions are refreshed afterwards.
        /// </summary>
        public override void SelectConfiguration(ExportedConfiguration configuration, SettingsSelection selectedSettings)
        {
            // A null configuration fails all three tests and is only logged.
            if ((configuration?.SavedRxSettings != null) ||
                (configuration?.SavedTxSettings != null) ||
                (configuration?.AggregationsList != null))
            {
                this.activeViewModel.SelectConfiguration(configuration, selectedSettings);

                bool dateTimeDirty = false;
                bool networkDirty = false;

                bool rxConnectionDirty = false;
                bool connectionSettingsDirty = false;  //tx connection
                bool monitorSettingsDirty = false;     //monitor
                bool osdSettingsDirty = false;         //OSD
                bool audioSettingsDirty = false;
                bool rs232SettingsDirty = false;
                bool hotKeysDirty = false;
                bool usbSettingsDirty = false;
                bool multiRxAggregationsDirty = false;

                bool otherDirty = false;
                bool streamDirty = false;
                bool txEdidDirty = false;

                if (this.activeDeviceType == DeviceType.Receiver)
                {
                    if (selectedSettings.HasFlag(SettingsSelection.Aggregations))
                    {
                        this.MultiRxAggregationsViewModel.StartImport(configuration.AggregationsList);
                    }
                }

                foreach (var unit in Units)
                {
                    // Clears the Aggregations bit for transmitter selections before each unit
                    // imports. Repeating this on every pass has no further effect.
                    if (this.ActiveDeviceType == DeviceType.Transmitter)
                    {
                        // Removing the receiver-only aggregations from the selection.
                        selectedSettings &= ~SettingsSelection.Aggregations;
                    }

                    unit.SelectConfiguration(configuration, selectedSettings);

                    dateTimeDirty |= unit.IsDateTimeSettingsDirty;
                    networkDirty |= unit.IsNetworkSettingsDirty;
                    otherDirty |= unit.IsOtherSettingsDirty;

                    if (this.activeDeviceType == DeviceType.Receiver)
                    {
                        rxConnectionDirty |= unit.IsConnectionDirty;
                        multiRxAggregationsDirty |= unit.IsAggregationsDirty;
                        monitorSettingsDirty |= unit.IsMonitorConnectionsDirty;
                        osdSettingsDirty |= unit.IsOsdDirty;
                        audioSettingsDirty |= unit.IsAudioDirty;
                        rs232SettingsDirty |= unit.IsRS232SettingsDirty;
                        hotKeysDirty |= unit.IsHotKeysDirty;
                        usbSettingsDirty |= unit.IsUsbSettingsDirty;
                        multiRxAggregationsDirty |= unit.IsAggregationsDirty;
                    }
                    else if (this.activeDeviceType == DeviceType.Transmitter)
                    {
                        connectionSettingsDirty |= unit.IsConnectionDirty;
                        streamDirty |= unit.IsStreamingSettingsDirty;
                        // Reads the master's EDID dirty state, so every transmitter contributes
                        // the same value.
                        txEdidDirty |= (activeViewModel as TxSettingsViewModel).EdidManagementViewModel.IsDirty;
                    }
                }

                this.ActiveViewModel.ModifyDateTime = dateTimeDirty;

                this.ActiveViewModel.ModifyNetwork = networkDirty;
                this.ActiveViewModel.ModifyOtherSettings = otherDirty;

                if (this.ActiveDeviceType == DeviceType.Receiver)
                {
                    this.ActiveViewModel.ModifyRXConnectionSettings = rxConnectionDirty;
                    this.ActiveViewModel.ModifyRXAggregationsSettings = multiRxAggregationsDirty;
                    this.ActiveViewModel.ModifyMonitorSettings = monitorSettingsDirty;
                    this.ActiveViewModel.ModifyOsdSettings = osdSettingsDirty;
                    this.ActiveViewModel.ModifyAudioSettings = audioSettingsDirty;
                    this.ActiveViewModel.ModifyRS232 = rs232SettingsDirty;
                    this.ActiveViewModel.ModifyHotKeysSettings = hotKeysDirty;
                    this.ActiveViewModel.ModifyUSBSettings = usbSettingsDirty;
                    // The aggregations flag is assigned twice with the same value.
                    this.ActiveViewModel.ModifyRXAggregationsSettings = multiRxAggregationsDirty;
                }

                else if (this.ActiveDeviceType == DeviceType.Transmitter)
                {
                    this.ActiveViewModel.ModifyTXConnectionSettings = connectionSettingsDirty;
                    this.ActiveViewModel.ModifyTXStreamingSettings = streamDirty;
                    this.ActiveViewModel.ModifyTXEdidSettings = txEdidDirty;
                }

                // Recomputes the dirty state with the newly enabled groups before the window's
                // buttons are refreshed.
                UpdateIsDirty();
                UpdateMainWindowActionStates();
            }
            else
            {
                Log.Error("The configuration is invalid, both RX and TX settings are empty.");
            }
        }

        /// <summary>
        /// Raises MultiChangeBegins and stops if a handler cancels, without raising
        /// MultiChangeEnds. Otherwise it runs the scheduling delegate and raises MultiChangeEnds
        /// exactly once: with the exception if scheduling threw, with the task dictionary on
        /// success (tasks may still be running), or with the result when it failed or was null.
        /// </summary>
        protected override void ExecuteChangeOnUIThread(object asyncFunc)
        {
            var cancelEventArgs = new CancelEventArgs(false);
            this.MultiChangeBegins?.Invoke(this, cancelEventArgs);

            if (cancelEventArgs.Cancel)
            {
                return;
            }

            // Handed to the delegate, which fills it with one task per accessible unit.
            var taskCompletionInfoByTask = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(this.Units.Count);
            Extio3.Types.Result result = null;

            try
            {
                result = ((Func<Dictionary<Task<TaskCompletionInfo>, TaskInfo>, Extio3.Types.Result>)asyncFunc)(taskCompletionInfoByTask);
            }
            catch (Exception ex)
            {
                this.MultiChangeEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(ex));
                return;
            }

            if (result != null && result.IsSuccess)
            {
                this.MultiChangeEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(taskCompletionInfoByTask));
            }
            else
            {
                this.MultiChangeEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(result));
            }
        }

        /// <summary>
        /// Applies only while the multiple-device page is shown. Apply needs IsMultiDirty with no
        /// invalid settings on this object or on the master, Undo needs only IsMultiDirty, and
        /// Cancel is always enabled.
        /// </summary>
        protected override void UpdateMainWindowActionStates()
        {
            if (MainWindowControl != null)
            {
                if (MainWindowControl.CurrentlyDisplayedSettingPage == SettingPageCategory.MultipleDevice)
                {
                    MainWindowControl.IsApplyEnabled = IsMultiDirty && !this.HasMultiInvalidSettings && !(this.GetActiveViewModel().HasInvalidSettings);
                    MainWindowControl.IsUndoChangesEnabled = IsMultiDirty;
                    MainWindowControl.IsCancelEnabled = true;
                }
            }
        }

        /// <summary>
        /// Adds the aggregation invalid bit on top of the base result, then recomputes the
        /// multi-unit invalid state and the window actions.
        /// </summary>
        protected override void UpdateHasInvalidSettings()
        {
            base.UpdateHasInvalidSettings();

            if (this.MultiRxAggregationsViewModel?.HasInvalidSettings ?? false)
            {
                InvalidProperties |= InvalidProperty.MultiRxAggregations_HasInvalidSettings;
            }

            UpdateHasMultiInvalidSettings();
            UpdateMainWindowActionStates();
        }

        /// <summary>
        /// Hands the latest snapshot of every unit, the master's included, to the master Tx view
        /// model's EDID management.
        /// </summary>
        private void ActivateEdidManagement()
        {
            if (ActiveDeviceType != DeviceType.Transmitter)
            {
                return;
            }

            var snapshots = new List<UnitSnapshot>();

            foreach (var unit in Units)
            {
                snapshots.Add(unit.LatestSnapshot);
            }

            (ActiveViewModel as TxSettingsViewModel).ActivateEdidManagementViewModel(snapshots);
        }

        /// <summary>
        /// Runs in the background and restricts the master's OSD language and keyboard lists to the
        /// entries that every responding unit supports. It returns before the lookup finishes, and
        /// the lists are applied later on the UI thread.
        /// </summary>
        private void ActivateDefaultLanguageAndKeyboardSettings()
        {
            if (ActiveDeviceType != DeviceType.Receiver)
            {
                return;
            }

            var commonLanguages = new List<LocaleDetails>();
            var commonKeyboardLayouts = new List<KeyboardLayoutDetails>();

            // Captured before the background task starts, so the final update runs on this calling
            // thread's dispatcher.
            var dispatcher = Dispatcher.CurrentDispatcher;

            // The UI thread becomes unresponsive with these up calls if ran in there.
            // Thus we setting the ViewModel using the corresponding dispatcher from the UI thread
            var taskList = new List<Task<Tuple<List<LocaleDetails>, List<KeyboardLayoutDetails>>>>();

            // Getting the available language and keyboard information for each online and physically available unit.
            async Task GetCommonLanguagesAndKeyboards()
            {
                foreach (var unit in Units)
                {
                    // Only present, responding units are queried. Others do not narrow the lists.
                    if (unit.LatestSnapshot.IsPresent && unit.LatestSnapshot.Responsiveness == UnitResponsiveness.Responding)
                    {
                        taskList.Add(UnitAccess.Instance.SV2Controller.GetAvailableLanguagesAndKeyboardsAsync(unit.LatestSnapshot.Uuid, unit.LatestSnapshot.UnitUri, CancellationToken.None));
                    }
                }

                // wait for all data to become available
                await Task.WhenAll(taskList);

                // The first non-null list is taken whole, and later lists are intersected with it.
                // For example, {en, de, fr} and {en, fr} give {en, fr}. If an intersection becomes
                // empty, the next non-null list is again taken whole, since Count == 0 is the same
                // test as for the first one.
                foreach (var task in taskList)
                {
                    var languages = task.Result?.Item1;
                    if (languages != null)
                    {
                        if (commonLanguages.Count == 0)
                        {
                            commonLanguages = languages;
                        }
                        else
                        {
                            commonLanguages = commonLanguages.Intersect(languages).ToList();
                        }
                    }

                    var keyboardLayouts = task.Result?.Item2;
                    if (keyboardLayouts != null)
                    {
                        if (commonKeyboardLayouts.Count == 0)
                        {
                            commonKeyboardLayouts = keyboardLayouts;
                        }
                        else
                        {
                            commonKeyboardLayouts = commonKeyboardLayouts.Intersect(keyboardLayouts).ToList();
                        }
                    }
                }

                // Invoke blocks the background task until the UI thread has applied the lists.
                dispatcher.Invoke(() => { InitializeMultiConfigDefaultLanguageAndKeyboardSettings(); });
            }

            void InitializeMultiConfigDefaultLanguageAndKeyboardSettings()
            {
                // An empty or missing result leaves the master's current choices unchanged.
                if (!commonLanguages.IsNullOrEmpty())
                {
                    (ActiveViewModel as RxSettingsViewModel).UpdateAvailableOSDLanguages(commonLanguages);
                }

                if (!commonKeyboardLayouts.IsNullOrEmpty())
                {
                    (ActiveViewModel as RxSettingsViewModel).UpdateAvailableOSDKeyboards(commonKeyboardLayouts);
                }
            }

            // Start asynchronous task
            Task.Run(GetCommonLanguagesAndKeyboards);
        }

        /// <summary>
        /// For any unit other than the master, frees the key combinations the master is about to
        /// bind. For each of the master's connection invokes whose connection id is also in this
        /// unit's map, that invoke's combination is collected, and every entry of the unit using a
        /// collected combination is set to None. For example, master X on Ctrl+1 against a unit
        /// with X on Ctrl+3 and Y on Ctrl+1 unbinds Y.
        /// </summary>
        private void PreProcessHotKeySettings(UnitSnapshot unit, RxSettings rxSettingsToUpdate)
        {
            var rxviewModel = GetActiveViewModel() as RxSettingsViewModel;

            if (rxviewModel == null)
            {
                return;
            }

            var invokesToDeleteByValue = new List<KeyCombination>();

            // The master's own unit is left untouched.
            if (unit.Uuid != rxviewModel.CommonDeviceProperties.Uuid)
            {
                foreach (var ch in rxviewModel.HotKeysViewModel.ConnectionSourceInvokes)
                {
                    if (rxSettingsToUpdate.HotKeys.TransmitterInvokesByUuid.ContainsKey(ch.ConnectionId))
                    {
                        invokesToDeleteByValue.Add(ch.KeyboardShortcut);
                    }
                }

                // Keys are collected first and changed only after the enumeration of the
                // dictionary has finished.
                var transmitterInvokesByUuidKeysToDelete = new List<string>();

                foreach (var kvp in rxSettingsToUpdate.HotKeys.TransmitterInvokesByUuid)
                {
                    if (invokesToDeleteByValue.Contains(kvp.Value))
                    {
                        transmitterInvokesByUuidKeysToDelete.Add(kvp.Key);
                    }
                }

                foreach (var key in transmitterInvokesByUuidKeysToDelete)
                {
                    rxSettingsToUpdate.HotKeys.TransmitterInvokesByUuid[key] = KeyCombination.None;
                }
            }
        }

        /// <summary>
        /// For receiver selections, compares each unit's sorted hotkey transmitter keys with the
        /// master's sorted keys and stops at the first mismatch. Units with no Rx settings or
        /// hotkeys, or a master without them, leave the result true. Transmitter selections always
        /// give true.
        /// </summary>
        private void UpdateHotKeysCompatibility()
        {
            var hotkeyTransmitters = true;

            if (ActiveDeviceType == DeviceType.Receiver)
            {
                var referenceHotKeyTransmitters = referenceRxSettings?.HotKeys?.TransmitterInvokesByUuid?.Keys.OrderBy(i => i);

                foreach (var unit in Units)
                {
                    var rxSettings = UnitDistributionCenter.Instance.GetUnit(unit.CommonDeviceProperties.Uuid)?.Context?.RxSettings;
                    if (rxSettings != null)
                    {
                        var hotkeyTransmitterInvokes = rxSettings.HotKeys?.TransmitterInvokesByUuid?.Keys.OrderBy(i => i);
                        if (hotkeyTransmitterInvokes != null && referenceHotKeyTransmitters != null)
                        {
                            hotkeyTransmitters = hotkeyTransmitterInvokes.SequenceEqual(referenceHotKeyTransmitters);
                        }
                    }

                    if (!hotkeyTransmitters)
                    {
                        break;
                    }
                }
            }
            
            HotkeyTransmittersIdentical = hotkeyTransmitters;            
        }

        /// <summary>
        /// Marks every unit, the master included, as a certificate mix when at least one unit's
        /// CertificatePresent differs from the master's. Nothing here sets the flag back to false,
        /// and ApplyAsync and UpdateIsDirty read it on the master to skip syslog settings.
        /// </summary>
        private void UpdateCertificateStatus()
        {
            bool CertificatePresentStatus = GetActiveViewModel().SyslogServerViewModel.CertificatePresent;

            if (!Units.All(c => c.SyslogServerViewModel.CertificatePresent == CertificatePresentStatus))
            {
                foreach (var unit in Units)
                {
                    unit.IsMultiMixofSyslogCerts = true;
                }
            }
        }

        /// <summary>
        /// Prefers the Rx master when one is set. It throws when neither is set, which happens
        /// after DeactivateViewModel; UpdateIsDirty and ResetBaselineAsync check
        /// synchronizationDone first, so they return before reaching this call.
        /// </summary>
        private Extio3SettingsViewModelBase GetActiveViewModel()
        {
            Extio3SettingsViewModelBase currentViewModel;

            if (this.RxSettingsViewModel != null)
            {
                currentViewModel = this.RxSettingsViewModel;
            }
            else if (this.TxSettingsViewModel != null)
            {
                currentViewModel = this.TxSettingsViewModel;
            }
            else
            {
                throw new InvalidOperationException("Multi-unit settings viewmdoel must have an active viewmodel, Tx or Rx.");
            }

            return currentViewModel;
        }

        /// <summary>
        /// Receives changes from every observable object through the static event and filters them
        /// by property name alone, not by sender. Any listed name triggers a dirty and
        /// invalid-state refresh. A VPN mode change first recomputes whether any unit has VPN mode
        /// enabled.
        /// </summary>
        private void ObservablePropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!MonitoringStarted)
            {
                return;
            }

            var hasChanged = false;

            switch (e.PropertyName)
            {
                case nameof(IsDirty):
                case nameof(HasMultiInvalidSettings):
                case nameof(IsMultiDirty):
                case "DhcpEnabledOnBothInterfaces":
                case nameof(ModifyOtherSettings):
                case nameof(ModifyDateTime):
                case nameof(ModifyRS232):
                case nameof(ModifyNetwork):
                case nameof(ModifyTXStreamingSettings):
                case nameof(ModifyUSBSettings):
                case nameof(ModifyMonitorSettings):
                case nameof(ModifyOsdSettings):
                case nameof(ModifyRXConnectionSettings):
                case nameof(ModifyRXAggregationsSettings):
                case nameof(ModifyTXConnectionSettings):
                case nameof(ModifyTXEdidSettings):
                case nameof(ModifyAudioSettings):
                case nameof(ModifyHotKeysSettings):
                case nameof(ModifyManualTransmittersDiscoverySettings):
                case nameof(MasterFriendlyName):
                    hasChanged = true;
                    break;

                case nameof(NetworkViewModel.IsVpnModeEnabled):
                    IsDeviceInVpnModePresent = this.Units.Any(vm => vm.NetworkViewModel.IsVpnModeEnabled);

                    hasChanged = true;
                    break;
            }

            if (hasChanged)
            {
                UpdateIsDirty();
                UpdateHasMultiInvalidSettings();
            }
        }

        /// <summary>
        /// One result for all units: a success, or the failures with each unit's name and details.
        /// </summary>
        private static async Task<Extio3.Types.Result> WhenAllUnitsDoneAsync(Dictionary<Task<TaskCompletionInfo>, TaskInfo> tasksCompletionInfoByTasks)
        {
            // The tasks catch their own exceptions around the controller calls, so each Result is
            // normally available once WhenAll completes.
            await Task.WhenAll(tasksCompletionInfoByTasks.Keys);
            // Each unit is labelled with its friendly name. A failure also carries that unit's
            // details.
            return new AggregateResult(tasksCompletionInfoByTasks.Select(pair => pair.Key.Result.IsSuccess
                ? new Extio3.Types.Result(ResultValue.Success, pair.Value.TaskName)
                : new Extio3.Types.Result(ResultValue.Failed, pair.Value.TaskName, pair.Key.Result.Details)));
        }

        /// <summary>
        /// Attached in SynchronizeAll to the network, date and time, RS232, streaming and hotkey
        /// view models, and detached in DeactivateViewModel.
        /// </summary>
        private void SettingsChangedHandler(object sender, EventArgs e)
        {
            this.UpdateIsDirty();
            this.UpdateHasMultiInvalidSettings();
        }

        /// <summary>
        /// Calls UpdateHasInvalidSettings, which also adds the aggregation invalid bit and
        /// refreshes the window actions, rather than UpdateHasMultiInvalidSettings alone.
        /// </summary>
        private void MultiRxAggregationsViewModel_DirtyStateUpdated(object sender, EventArgs e)
        {
            UpdateIsDirty();
            UpdateHasInvalidSettings();
        }
    }
}
