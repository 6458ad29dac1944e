/*
 * Holds the editable settings of one transmitter unit, compares them with the unit's latest
 * snapshot to track dirty state, and sends them to the device. Activation stores the first
 * snapshot, activates the EDID child view model, and hooks property-change notifications and the
 * main window's bandwidth-test completion event; deactivation removes these again. Synchronize
 * copies snapshot values into the properties inside an internal-update scope, then recomputes
 * dirty, invalid and warning state once. ApplyAsync clones the snapshot's common and transmitter
 * settings, overwrites them with the view model's values, sends them through the controller, and
 * then applies time and EDID changes when needed. UnitSnapshotUpdateHandler decides whether an
 * incoming snapshot replaces the shown values or is held as pending while the user has conflicting
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppCommon.ViewModels
{
    public class TxSettingsViewModel : Extio3SettingsViewModelBase
    {
        // Members
        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private bool enableIdentificationMode;
        private bool showConnectedUserName;
        private Extio3.Types.GuestConnectionConstraint guestConstraint = Extio3.Types.GuestConnectionConstraint.AnyContinuous; /* the default is used when the console does not find the property that is being set in the configuration */
        /// <summary>
        /// Set true at the end of each Synchronize. Reset does nothing until it is set, so a reset
        /// before any device data has arrived leaves the properties untouched.
        /// </summary>
        private bool synchronizationDone = false;
        /// <summary>
        /// Backs ShowPreviewsWhenUserConnected even though the field name differs from the property
        /// name.
        /// </summary>
        private bool alwaysShowPreviews;

        private bool isAdvancedDisplayModesEnabled;
        private bool allowLocalConsole;

        /// <summary>
        /// Static, so one list serves every instance. It holds every GuestConnectionConstraint
        /// value except None, as the helper returns them. AvailableGuestConstraints returns this
        /// same list object.
        /// </summary>
        private static List<Extio3.Types.GuestConnectionConstraint> availableGuestConstraints = new List<Extio3.Types.GuestConnectionConstraint>(Utilities.Internal.Shared.EnumHelper.GetValuesExcept(Extio3.Types.GuestConnectionConstraint.None));

        /// <summary>
        /// Created together with the view model. Only the private setter can replace it, so
        /// ActivateEdidManagementViewModel deactivates and re-activates this one instance.
        /// </summary>
        private EdidManagementViewModel edidManagementViewModel = new EdidManagementViewModel();

        // Constructors
        public TxSettingsViewModel(bool multiUnit = false)
        {
            // IsMultiUnit is a base-class property. The default argument false gives a single-unit
            // view model.
            IsMultiUnit = multiUnit;
        }

        // Properties
        public EdidManagementViewModel EdidManagementViewModel
        {
            get => edidManagementViewModel;
            private set => edidManagementViewModel = value;
        }

        /// <summary>
        /// Enumerates the available Guest Connection Constraints supported by the console application user interface.
        /// </summary>
        public List<Extio3.Types.GuestConnectionConstraint> AvailableGuestConstraints
        {
            get => availableGuestConstraints;
        }

        public Extio3.Types.GuestConnectionConstraint GuestConstraint
        {
            get => guestConstraint;
            // Assigning the current value does nothing: no change notification and no dirty
            // recomputation. The setters below follow the same pattern. During an internal update
            // UpdateIsDirty returns at once, so batched assignments do not each trigger a
            // comparison.
            set
            {
                if (value != guestConstraint)
                {
                    guestConstraint = value;
                    SignalPropertyChanged(nameof(GuestConstraint));
                    UpdateIsDirty();
                }
            }
        }

        public bool ShowPreviewsWhenUserConnected
        {
            get => alwaysShowPreviews;
            set
            {
                if (value != alwaysShowPreviews)
                {
                    alwaysShowPreviews = value;
                    SignalPropertyChanged(nameof(ShowPreviewsWhenUserConnected));
                    UpdateIsDirty();
                }
            }
        }

        public bool EnableIdentificationMode
        {
            get => enableIdentificationMode;
            // Unlike the other setters, this one does not call UpdateIsDirty. The value mirrors
            // the unit's identification mode and is not among the values AreSettingsDirty compares
            // here.
            set
            {
                if (value != enableIdentificationMode)
                {
                    enableIdentificationMode = value;
                    SignalPropertyChanged(nameof(EnableIdentificationMode));
                }
            }
        }

        public bool ShowConnectedUserName
        {
            get => showConnectedUserName;
            set
            {
                if (value != showConnectedUserName)
                {
                    showConnectedUserName = value;
                    SignalPropertyChanged(nameof(ShowConnectedUserName));
                    UpdateIsDirty();
                }
            }
        }

        /// <summary>
        /// A flag indicating whether larger display mode combinations than those possible with a full 5-output transmitter are enabled when using a 3-output transmitter. Normally, only those combinations possible with a full transmitter are available. Limiting the display combinations disables some 3-output operation functionality as it does for a 4-output transmitter, making it possible to switch devices to other 4-output transmitters that would otherwise not even appear available to the receivers.
        /// </summary>
        public bool IsAdvancedDisplayModesEnabled
        {
            get => isAdvancedDisplayModesEnabled;
            set
            {
                if (value != isAdvancedDisplayModesEnabled)
                {
                    isAdvancedDisplayModesEnabled = value;
                    SignalPropertyChanged(nameof(IsAdvancedDisplayModesEnabled));
                    UpdateIsDirty();
                }
            }
        }

        /// <summary>
        /// A flag indicating whether Local Console Monitor Out is enabled for this transmitter.
        /// </summary>
        public bool AllowLocalConsole
        {
            get => allowLocalConsole;
            set
            {
                if (value != allowLocalConsole)
                {
                    allowLocalConsole = value;
                    SignalPropertyChanged(nameof(AllowLocalConsole));
                    UpdateIsDirty();
                }
            }
        }

        #region Public Methods

        /// <summary>
        /// The base activation runs first (it subscribes the unit's updates), then the snapshot is stored.
        /// The snapshot is dereferenced for its Uuid, so a null initial snapshot throws here.
        /// </summary>
        public override void ActivateViewModel(KVMClient.UnitSnapshot initialSnapshot, IMainWindowControl windowControl, bool updateActionStates = true)
        {
            base.ActivateViewModel(initialSnapshot, windowControl, updateActionStates);

            LatestSnapshot = initialSnapshot;            
            // When the snapshot, its context or its common information is missing, UnitComponents
            // falls back to default with no flags set. The Wake-on-LAN and HDCP assignments in
            // ApplyAsync are then skipped.
            UnitComponents = LatestSnapshot?.Context?.CommonInformation?.Components ?? default(Extio3.Types.UnitComponents);
            // Wraps the snapshot in a one-element list because the EDID view model works on a list
            // of transmitters. The list always has one element, so the count check in
            // ActivateEdidManagementViewModel passes.
            ActivateEdidManagementViewModel(new List<KVMClient.UnitSnapshot>() { LatestSnapshot });

            // DeactivateViewModel removes this subscription at its very start, before it checks
            // MonitoringStarted.
            ObservablePropertyChanged += ObservablePropertyChangedHandler;
            // Gates the teardown in DeactivateViewModel. After one deactivation the flag is false,
            // so a second call skips the base call and the unregistration.
            MonitoringStarted = true;
            UpdateMainWindowActionStates();

            // Bandwidth-test tracking applies only when the window control is the main window view
            // model. The completion subscription is made only when a device tile with this unit's
            // Uuid exists.
            if (this.MainWindowControl is MainWindowViewModel mainWindowViewModel)
            {
                // Copies the matching tile's bandwidth-test state, so a test that is already
                // running when this view opens shows as in progress.
                var deviceTile = mainWindowViewModel.Devices.FirstOrDefault(tile => tile.CommonDeviceProperties.Uuid == initialSnapshot.Uuid);
                if (deviceTile != null)
                {
                    // Search to see if a bandwidth test is already going and get the status
                    NetworkBandwidthTestInProgress = deviceTile.NetworkBandwidthTestInProgress;
                    // Subscribe to bandwidth test completion updates
                    mainWindowViewModel.NetworkBandwidthTestViewModel.NetworkBandwidthTestCompleted += NetworkBandwidthTestViewModel_BandwidthTestCompleted;
                }
            }
        }

        public override void DeactivateViewModel()
        {
            // Placed outside the MonitoringStarted check, so the handler is removed even when
            // monitoring was never marked as started.
            ObservablePropertyChanged -= ObservablePropertyChangedHandler;
            if (MonitoringStarted)
            {
                base.DeactivateViewModel();

                EdidManagementViewModel.Deactivate();

                // Dereferences LatestSnapshot for its Uuid. This relies on ActivateViewModel
                // having stored a non-null snapshot.
                UnitDistributionCenter.Instance.UnregisterUpdate(LatestSnapshot.Uuid, UnitSnapshotUpdateHandler);
                MonitoringStarted = false;

                if (this.MainWindowControl is MainWindowViewModel mainWindowViewModel)
                {
                    // Unsubscribe from bandwidth test completion updates
                    mainWindowViewModel.NetworkBandwidthTestViewModel.NetworkBandwidthTestCompleted -= NetworkBandwidthTestViewModel_BandwidthTestCompleted;
                }
            }
        }

        /// <summary>
        /// An active EDID view model is deactivated first. A call with an empty list therefore
        /// leaves it inactive instead of bound to the earlier transmitters.
        /// </summary>
        public void ActivateEdidManagementViewModel(List<KVMClient.UnitSnapshot> transmitters)
        {
            if (EdidManagementViewModel.IsActive)
            {
                EdidManagementViewModel.Deactivate();
            }
            if (transmitters.Count >= 1)
            {
                EdidManagementViewModel.Activate(transmitters);
            }
        }

        public override void Synchronize()
        {
            // UpdateIsDirty returns early while an internal update is in progress, so the setters
            // below do not recompute dirtiness one field at a time.
            using (InitiateInternalUpdate())
            {
                var context = LatestSnapshot?.Context;
                if (context != null)
                {
                    // Reads from a deep clone of the unit's transmitter settings. When TxSettings
                    // is missing, the transmitter fields keep their values but identification mode
                    // is still read below.
                    if (context.TxSettings?.DeepClone() is Extio3.Types.TxSettings txSettingsClone)
                    {
                        ShowConnectedUserName = txSettingsClone.ShowConnectedUser;
                        GuestConstraint = txSettingsClone.GuestConstraint;
                        ShowPreviewsWhenUserConnected = txSettingsClone.ShowPreviewsWhenUserConnected;
                        IsAdvancedDisplayModesEnabled = txSettingsClone.IsAdvancedDisplayModesEnabled;
                        AllowLocalConsole = txSettingsClone.AllowLocalConsole;
                    }

                    // Missing common information counts as identification mode off.
                    EnableIdentificationMode = context.CommonInformation?.IsIdentificationModeEnabled ?? false;
                }

                // Runs inside the same internal-update scope, after this class's own fields are
                // set.
                base.Synchronize();
            }
            // Called after the using block, when internal-update suppression no longer applies, so
            // the comparison against the snapshot actually runs. For a freshly read, unedited unit
            // it finds no differences.
            UpdateIsDirty();
            UpdateHasInvalidSettings();
            UpdateHasWarningSettings();
            // Records that device data has been loaded at least once, which enables Reset.
            synchronizationDone = true;
        }

        public override void Reset()
        {
            using (InitiateInternalUpdate())
            {
                // Only reset the settings if we have received data from the transmitter
                if (synchronizationDone)
                {
                    // Runs the base reset, then sets the transmitter fields that follow. The
                    // assignments sit inside the internal-update scope, so their setters do not
                    // recompute dirtiness.
                    base.Reset();
                    GuestConstraint = Extio3.Types.GuestConnectionConstraint.None; /* reset to the default overrides the unit's current setting when it is different from the console application's resets to its default */
                    ShowConnectedUserName = false;                                /* reset to the default overrides the unit's current setting when it is different from the console application's resets to its default */
                    ShowPreviewsWhenUserConnected = false;                        /* reset to the default overrides the unit's current setting when it is different from the console application's resets to its default */
                    IsAdvancedDisplayModesEnabled = false;
                    // there is no reset for EDID, because while settings might appear dirty according to the user's changes, the active EDID must be specified in the tx setting's Edid name, which can not be done within the console application.
                }
            }
        }

        public override async System.Threading.Tasks.Task ResetBaselineAsync()
        {
            // fake some async operation
            await System.Threading.Tasks.Task.Delay(0);

            // Re-reads this unit's current snapshot and feeds it through the update handler as
            // Completed. Because LatestSnapshot now is that very snapshot, the handler's reference
            // comparison finds the same settings objects and takes the base path, unless
            // IPAddressChangeHandler stops it first.
            LatestSnapshot = UnitDistributionCenter.Instance.GetUnit(this.CommonDeviceProperties.Uuid);
            UnitSnapshotUpdateHandler(LatestSnapshot, KVMClient.UnitSnapshotProgressType.Completed);
            // The EDID view model's post-apply step runs before dirty state is recomputed against
            // the new baseline.
            EdidManagementViewModel.ProcessPostApply();
            UpdateIsDirty();
        }

        /// <summary>
        /// Set a saved configuration's settings as the current settings for this view model's transmitter, and apply the settings to the transmitter.
        /// </summary>
        /// <param name="configuration">an ExportedConfiguration containing the settings to be selected</param>
        /// <param name="selectedSettings">flags to determine the group of settings to be selected</param>
        public override void SelectConfiguration(AppCommon.Util.ExportedConfiguration configuration, SettingsSelection selectedSettings)
        {
            // A configuration without saved transmitter settings is ignored entirely, including
            // its common settings, because the base call sits inside this check.
            var txSettings = configuration?.SavedTxSettings;
            if (txSettings != null)
            {
                // Read here, but used only when the EDID flag is selected.
                var txEdidSettings = configuration.SavedTxEdidSettings;

                base.SelectConfiguration(configuration, selectedSettings);

                // Each flag selects a group on its own. For example, Connection | Other copies the
                // guest constraint, user-name and preview flags, plus the advanced-display and
                // local-console flags, and leaves the streaming and EDID settings as they are.
                if (selectedSettings.HasFlag(SettingsSelection.Connection))
                {
                    GuestConstraint = txSettings.GuestConstraint;
                    ShowConnectedUserName = txSettings.ShowConnectedUser;
                    ShowPreviewsWhenUserConnected = txSettings.ShowPreviewsWhenUserConnected;
                }

                if (selectedSettings.HasFlag(SettingsSelection.EDID))
                {
                    EdidManagementViewModel.SetSettings(txEdidSettings);
                }
                if (selectedSettings.HasFlag(SettingsSelection.Streaming))
                {
                    // Only the routing scheme, encryption, encoding quality and congestion control
                    // come from the saved settings. The other four arguments are fixed nulls and
                    // false.
                    StreamingSettingsViewModel.SetSettings(null,
                                                           null,
                                                           txSettings.RoutingScheme,
                                                           txSettings.IsStreamEncrypted,
                                                           txSettings.EncodingQuality,
                                                           txSettings.NetworkCongestionControl,
                                                           false,
                                                           false);
                }
                
                if (selectedSettings.HasFlag(SettingsSelection.Other))
                {
                    IsAdvancedDisplayModesEnabled = txSettings.IsAdvancedDisplayModesEnabled;
                    AllowLocalConsole = txSettings.AllowLocalConsole;
                }

                // These assignments run outside an internal-update scope, so each changed setter
                // has already updated dirtiness. This final call runs after the EDID and streaming
                // settings have also been set.
                UpdateIsDirty();
                UpdateMainWindowActionStates();
            }
        }

        public override AppCommon.Util.ExportedConfiguration CreateConfigurationToExport(bool defaultConfiguration)
        {
            // Returns null when there is no device context to export. LatestSnapshot itself is
            // dereferenced, so it must be set.
            if (LatestSnapshot.Context == null)
            {
                return null;
            }
            // defaultConfiguration affects only the base's common-settings export. The transmitter
            // fields below always come from the current view-model values.
            var savedCommonSettings = GetCommonSettings(defaultConfiguration);
            Extio3.Types.TxSettings savedTxSettings = new Extio3.Types.TxSettings();
            Dictionary<int, Extio3.Types.EdidSettings> savedTxEdidSettings = new Dictionary<int, Extio3.Types.EdidSettings>();
            var retVal = new AppCommon.Util.ExportedConfiguration(savedCommonSettings, savedTxSettings, savedTxEdidSettings);
            // result and retVal refer to the same object, so the assignments made through result
            // are what retVal returns.
            AppCommon.Util.ExportedConfiguration result = retVal;
            result.SavedTxSettings.RoutingScheme = this.StreamingSettingsViewModel.RoutingScheme;
            result.SavedTxSettings.IsStreamEncrypted = this.StreamingSettingsViewModel.IsStreamEncrypted;
            result.SavedTxSettings.EncodingQuality = this.StreamingSettingsViewModel.EncodingQuality;
            result.SavedTxSettings.NetworkCongestionControl = this.StreamingSettingsViewModel.NetworkCongestionControl;
            result.SavedTxSettings.GuestConstraint = this.GuestConstraint;
            result.SavedTxSettings.ShowConnectedUser = this.ShowConnectedUserName;
            result.SavedTxSettings.ShowPreviewsWhenUserConnected = this.ShowPreviewsWhenUserConnected;
            result.SavedTxSettings.IsAdvancedDisplayModesEnabled = this.IsAdvancedDisplayModesEnabled;
            result.SavedTxSettings.AllowLocalConsole = AllowLocalConsole;

            // Replaces the empty dictionary passed to the constructor with the EDID view model's
            // settings for this unit.
            result.SavedTxEdidSettings = EdidManagementViewModel.GetEdidSettings(this.CommonDeviceProperties.Uuid);
            return retVal;
        }

        /// <summary>
        /// Apply the unit's configuration settings.
        /// </summary>
        public override async System.Threading.Tasks.Task<Extio3.Types.Result> ApplyAsync()
        {
            // A single controller instance shared by all units. Its credential state decides
            // whether this apply can run at all.
            var controller = KVMClient.UnitAccess.Instance.SV2Controller;
            if (!controller.AreCredentialsSet)
            {
                // The transmitter signed us out on startup, assume that the same credentials are going to work for a logged in user again
                EnsureCredentialsPresent();
            }

            // When credentials are still missing after the restore attempt, the method returns
            // NotAuthenticated without touching the device.
            if (controller.AreCredentialsSet)
            {
                // Both flags are cleared in the finally block, so every return inside the try
                // block resets them, including the early failure results.
                IsApplyInProgress = true;
                ChangeInProgress = true;

                try
                {
                    //  ******  CHECK FOR USER-INITIATED ERRORS THAT REQUIRE THE USER TO CORRECT BEFORE THE BASE APPLY CAN BE DONE  ******
                    var context = LatestSnapshot.Context;
                    if (context == null)
                    {
                        return new Extio3.Types.Result(Extio3.Types.ResultValue.Failed);
                    }
                    // A snapshot without privilege information is not rejected here. Only an
                    // explicit non-admin privilege set returns Insufficient_User_Privileges,
                    // tagged with the unit's Uuid.
                    if (LatestSnapshot != null && LatestSnapshot.UserPrivileges != null && !LatestSnapshot.UserPrivileges.IsAdmin)
                    {
                        return new Extio3.Types.Result(Extio3.Types.ResultValue.Insufficient_User_Privileges, LatestSnapshot.Uuid);
                    }
                    // The view model edits clones of the current device settings, so fields it
                    // does not manage keep their device values and the snapshot itself is not
                    // modified.
                    var commonSettings = context.CommonSettings.DeepClone() as Extio3.Types.CommonSettings;
                    var txSettings = context.TxSettings.DeepClone() as Extio3.Types.TxSettings;

                    //  ******  ASSIGN COMMON PARAMETERS TO THE SETTINGS OBJECTS ******
                    commonSettings.FriendlyName = CommonDeviceProperties.FriendlyName;
                    // Tracking data for the shared, first and second Ethernet interfaces. Each
                    // stays null unless its ChangeNetworkSettings call fills it, and all three are
                    // copied to the Apply* properties only when an interface changed.
                    Extio3SettingsViewModelBase.ApplyTracking netTrackingData = null;
                    Extio3SettingsViewModelBase.ApplyTracking netTrackingData1 = null;
                    Extio3SettingsViewModelBase.ApplyTracking netTrackingData2 = null;
                    bool ethernetInterfaceChanged = false;
                    // With bonding enabled, the interface in use is taken to be bond0. Otherwise
                    // it is the first interface reported as InUse, or null when none is; a null
                    // leaves ethernetInterfaceChanged false and skips all network comparisons.
                    var currentEthInterface = LatestSnapshot.Context.CommonSettings.EnableNetworkBonding
                        ? "bond0"
                        : LatestSnapshot.Context.CommonInformation.EthernetInterfaces.FirstOrDefault(ei => ei?.InUse == true)?.InterfaceID;
                    if (!string.IsNullOrWhiteSpace(currentEthInterface))
                    {
                        if (currentEthInterface == "bond0")
                        {
                            // With bond0, only the shared EthernetInterface settings are compared,
                            // using interface 1's view model.
                            ethernetInterfaceChanged = ChangeNetworkSettings(NetworkViewModel.EthernetInterface1ControlViewModel,
                                                                             context.CommonSettings.EthernetInterface,
                                                                             out netTrackingData);
                        }
                        else if (NetworkViewModel.EthernetInterface1ControlViewModel.InterfaceID == currentEthInterface)
                        {
                            // This comparison against the shared EthernetInterface settings keeps
                            // neither its result nor its tracking data. The change flag comes from
                            // the per-interface comparison that follows.
                            ChangeNetworkSettings(NetworkViewModel.EthernetInterface1ControlViewModel,
                                                  context.CommonSettings.EthernetInterface,
                                                  out var netTrackD);
                            ethernetInterfaceChanged = ChangeNetworkSettings(NetworkViewModel.EthernetInterface1ControlViewModel,
                                                                             context.CommonSettings.FirstEthernetInterface,
                                                                             out netTrackingData1);
                            if (Extio3.Types.DetailedDeviceTypeExtensions.IsAppliance(context.CommonInformation.DetailedDeviceType))
                            {
                                // On appliances the second interface is compared too, and its
                                // result is ORed in, so a change on either interface marks the
                                // network as changed.
                                ethernetInterfaceChanged |= ChangeNetworkSettings(NetworkViewModel.EthernetInterface2ControlViewModel,
                                                                                  context.CommonSettings.SecondEthernetInterface,
                                                                                  out netTrackingData2);
                            }
                        }
                        else if (NetworkViewModel.EthernetInterface2ControlViewModel.InterfaceID == currentEthInterface)
                        {
                            // The same steps as the branch above, with interface 2 in use: the
                            // shared and second-interface settings are compared against interface
                            // 2's view model, and an appliance also checks interface 1.
                            ChangeNetworkSettings(NetworkViewModel.EthernetInterface2ControlViewModel,
                                                  context.CommonSettings.EthernetInterface,
                                                  out var netTrackD);
                            ethernetInterfaceChanged = ChangeNetworkSettings(NetworkViewModel.EthernetInterface2ControlViewModel,
                                                                             context.CommonSettings.SecondEthernetInterface,
                                                                             out netTrackingData2);
                            if (Extio3.Types.DetailedDeviceTypeExtensions.IsAppliance(context.CommonInformation.DetailedDeviceType))
                            {
                                ethernetInterfaceChanged |= ChangeNetworkSettings(NetworkViewModel.EthernetInterface1ControlViewModel,
                                                                                  context.CommonSettings.FirstEthernetInterface,
                                                                                  out netTrackingData1);

                            }
                        }
                    }
                    // The child view models write their edited values into the cloned settings
                    // objects before the remaining fields are copied by hand.
                    NetworkViewModel.SetSettingsWithViewModel(commonSettings, null);
                    DateTimeViewModel.SetTimeSettingsWithViewModel(commonSettings.TimeSettings, false);
                    SyslogServerViewModel.SetSettingsWithViewModel(commonSettings.SyslogServerSettings);
                    StreamingSettingsViewModel.SetSettingsWithViewModel(txSettings, true, true);
                    commonSettings.DisablePowerButton = DisablePowerButton;
                    commonSettings.AllowForceReboot = AllowForceReboot;
                    commonSettings.PowerRecoveryPolicy = PowerRecoveryPolicy;
                    commonSettings.DisableAudio = DisableAudio;
                    commonSettings.EnableAuditLogs = EnableAuditLogs;
                    commonSettings.AuditLogMinLevel = AuditLogMinLevel;
                    // Wake-on-LAN and HDCP are written only when the unit reports the matching
                    // component flag. Units without them keep the cloned device values.
                    if (UnitComponents.HasFlag(Extio3.Types.UnitComponents.Network))
                    {
                        commonSettings.EnableWakeOnLan = EnableWakeOnLan;
                    }
                    if (UnitComponents.HasFlag(Extio3.Types.UnitComponents.HDCPEncryption))
                    {
                        commonSettings.EnableHdcp = EnableHdcp;
                    }
                    txSettings.ShowConnectedUser = ShowConnectedUserName;
                    txSettings.GuestConstraint = GuestConstraint;
                    txSettings.ShowPreviewsWhenUserConnected = ShowPreviewsWhenUserConnected;
                    txSettings.IsAdvancedDisplayModesEnabled = IsAdvancedDisplayModesEnabled;
                    txSettings.AllowLocalConsole = AllowLocalConsole;

                    //  ******  APPLY SETTINGS TO THE TRANSMITTER  ******
                    System.Tuple<Extio3.Types.Result, KVMClient.UnitSnapshot> response = null;
                    Extio3.Types.Result result = null;
                    try
                    {
                        var cancelToken = System.Threading.CancellationToken.None;
                        // Only a network change creates a cancellation source and stores the
                        // tracking data. Otherwise every call below runs with
                        // CancellationToken.None.
                        if (ethernetInterfaceChanged)
                        {
                            ApplyCancelSource = new System.Threading.CancellationTokenSource();
                            cancelToken = ApplyCancelSource.Token;
                            ApplyNetTrackingData = netTrackingData;
                            ApplyNetTrackingData1 = netTrackingData1;
                            ApplyNetTrackingData2 = netTrackingData2;
                        }

                        // Sends the common and transmitter settings in one call. Item1 is the
                        // result; Item2 is a snapshot that is later passed to the update handler.
                        response = await controller.SetSettingsAsync(CommonDeviceProperties.Uuid, CommonDeviceProperties.Uri, CommonDeviceProperties.Urn, commonSettings, null, txSettings, cancelToken);
                        result = response.Item1;

                        // The time change runs only after a successful settings apply and when the
                        // date-time operation is not KeepCurrent. Its result replaces the earlier
                        // one.
                        if (result.IsSuccess && DateTimeViewModel.DateTimeOperation != AppCommon.Util.TimeAdjustOperation.KeepCurrent)
                        {
                            result = await ChangeTimeAsync(controller, cancelToken);
                        }

                        // Example: the apply changes the address, the link drops and the
                        // controller reports LinkDown. With ethernetInterfaceChanged true this
                        // becomes Success; without a network change, LinkDown is returned
                        // unchanged.
                        if (ethernetInterfaceChanged &&
                            result.Value == Extio3.Types.ResultValue.LinkDown)
                        {
                            // Apply command killed the network connection, so the client did not get a result back from the device.
                            // But it succeeded.
                            result = new Extio3.Types.Result(Extio3.Types.ResultValue.Success);
                        }

                        // EDID is applied last, and only when the earlier steps succeeded and the
                        // EDID view model has unsaved changes.
                        if (result.IsSuccess && EdidManagementViewModel.IsDirty)
                        {
                            result = await EdidManagementViewModel.ApplyInternalAsync(CommonDeviceProperties.Uuid, CommonDeviceProperties.Uri, cancelToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancellation during any of the awaited steps is reported as Success.
                        result = new Extio3.Types.Result(Extio3.Types.ResultValue.Success);
                    }

                    // After a network change nothing is refreshed here; the tracking data and
                    // cancel source stay set until UnitSnapshotUpdateHandler clears them.
                    // Otherwise the view is resynchronised and the returned snapshot is passed as
                    // Failed, which forces the base handler path. A null response leaves nothing
                    // to pass, since the handler returns on a null snapshot.
                    if (!ethernetInterfaceChanged)
                    {
                        Synchronize();
                        UnitSnapshotUpdateHandler(response?.Item2, KVMClient.UnitSnapshotProgressType.Failed);
                    }

                    return result;
                }
                finally
                {
                    ChangeInProgress = false;
                    IsApplyInProgress = false;
                }
            }
            else
            {
                return new Extio3.Types.Result(Extio3.Types.ResultValue.NotAuthenticated, "ApplyAsync");
            }
        }

        public override async System.Threading.Tasks.Task<Extio3.Types.Result> ChangeOperationalModeAsync()
        {
            // Always completes synchronously with a NotSupported result.
            return await System.Threading.Tasks.Task.FromResult(new Extio3.Types.Result(Extio3.Types.ResultValue.NotSupported, "Transmitter does not support any operational mode change."));
        }

        public override void UpdateIsDirty()
        {
            // Skipped during internal updates. Code that batches assignments inside such a scope
            // calls this method again after the scope ends.
            if (IsInternalUpdateInProgress)
            {
                return;
            }

            // Without a snapshot context, all dirty flags keep their previous values.
            if (LatestSnapshot?.Context != null)
            {
                bool isDirty = AreSettingsDirty(LatestSnapshot,
                                                out bool isOtherSettingsDirty,
                                                out bool isNetworkSettingsDirty,
                                                out bool isDateTimeSettingsDirty,
                                                out bool isRS232SettingsDirty,
                                                out bool isStreamingSettingsDirty,
                                                out bool isHotKeysDirty,
                                                out bool isConnectionDirty);
                IsOtherSettingsDirty = isOtherSettingsDirty;
                IsNetworkSettingsDirty = isNetworkSettingsDirty;
                IsDateTimeSettingsDirty = isDateTimeSettingsDirty;
                IsRS232SettingsDirty = isRS232SettingsDirty;
                IsStreamingSettingsDirty = isStreamingSettingsDirty;
                IsHotKeysDirty = isHotKeysDirty;
                IsConnectionDirty = isConnectionDirty;
                // A pending reboot forces IsDirty to false even when settings differ, while the
                // per-group flags assigned above still report the differences.
                IsDirty = isDirty && !LatestSnapshot.Context.General.IsRebootPending;
            }
        }

        public async System.Threading.Tasks.Task<Extio3.Types.Result> EnableIdentifyBoardLed()
        {
            // Turns the unit's identification mode on through the controller.
            // EnableIdentificationMode is not changed here; it follows the unit through later
            // snapshots.
            return await KVMClient.UnitAccess.Instance.SV2Controller.EnableIdentificationModeAsync(this.CommonDeviceProperties.Uuid, this.CommonDeviceProperties.Uri, System.Threading.CancellationToken.None);
        }

        public async System.Threading.Tasks.Task<Extio3.Types.Result> DisableIdentifyBoardLed()
        {
            // The counterpart of EnableIdentifyBoardLed. The property likewise changes only when a
            // later snapshot reports the new mode.
            return await KVMClient.UnitAccess.Instance.SV2Controller.DisableIdentificationModeAsync(this.CommonDeviceProperties.Uuid, this.CommonDeviceProperties.Uri, System.Threading.CancellationToken.None);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Discards the per-group flags, for callers such as UnitSnapshotUpdateHandler that need
        /// only the overall answer.
        /// </summary>
        protected override bool AreSettingsDirty(KVMClient.UnitSnapshot snapshot)
        {
            return AreSettingsDirty(snapshot,
                                    out _,
                                    out _,
                                    out _,
                                    out _,
                                    out _,
                                    out _,
                                    out _);
        }

        protected bool AreSettingsDirty(KVMClient.UnitSnapshot snapshot,
                                        out bool isOtherSettingsDirty,
                                        out bool isNetworkSettingsDirty,
                                        out bool isDateTimeSettingsDirty,
                                        out bool isRS232SettingsDirty,
                                        out bool isStreamingSettingsDirty,
                                        out bool isHotKeysDirty,
                                        out bool isConnectionDirty)
        {
            // All outputs start false. A snapshot without TxSettings therefore returns false with
            // every group clean, without consulting the base comparison.
            isOtherSettingsDirty    = false;
            isNetworkSettingsDirty  = false;
            isDateTimeSettingsDirty = false;
            isRS232SettingsDirty    = false;
            isStreamingSettingsDirty= false;
            isHotKeysDirty          = false;
            isConnectionDirty       = false;
            var txSettings = snapshot?.Context?.TxSettings;
            if (txSettings != null)
            {
                bool isDirty = AreBaseSettingsDirty(snapshot,
                                                    out isOtherSettingsDirty,
                                                    out isNetworkSettingsDirty,
                                                    out isDateTimeSettingsDirty,
                                                    out isRS232SettingsDirty,
                                                    out isStreamingSettingsDirty,
                                                    out isHotKeysDirty);
                
                // The connection group compares the user-name display, guest constraint and
                // preview flag with the snapshot's transmitter settings.
                isConnectionDirty = ShowConnectedUserName != txSettings.ShowConnectedUser ||
                                    GuestConstraint != txSettings.GuestConstraint ||
                                    ShowPreviewsWhenUserConnected != txSettings.ShowPreviewsWhenUserConnected;

                // ORed into the base's Other flag, so differences on either side set it. Example:
                // the base reports Other as clean, AllowLocalConsole is true here and false on the
                // unit, so the flag becomes true and the method returns true.
                isOtherSettingsDirty |=       IsAdvancedDisplayModesEnabled != txSettings.IsAdvancedDisplayModesEnabled ||
                                              AllowLocalConsole != txSettings.AllowLocalConsole;

                // EDID dirtiness counts toward the overall result but has no out flag of its own.
                return isDirty || isConnectionDirty || isStreamingSettingsDirty || EdidManagementViewModel.IsDirty || isOtherSettingsDirty;
            }
            else
            {
                return false;
            }
        }

        protected async System.Threading.Tasks.Task ExecuteApply()
        {
            // The Result returned by ApplyAsync is not kept.
            await ApplyAsync();
        }

        protected async System.Threading.Tasks.Task ExecuteReboot()
        {
            // fake some async operation
            await System.Threading.Tasks.Task.Delay(0);
        }

        protected override void UnitSnapshotUpdateHandler(KVMClient.UnitSnapshot snapshot, KVMClient.UnitSnapshotProgressType progressType)
        {
            if (snapshot == null)
                return;

            // When IPAddressChangeHandler returns false, the snapshot is not processed further and
            // the tracking data and cancel source below stay as they are.
            if (!IPAddressChangeHandler(snapshot))
                return;

            // Every snapshot that gets this far ends a pending network apply: its tracking data is
            // dropped and its cancellation source disposed.
            ApplyNetTrackingData = null;
            ApplyNetTrackingData1 = null;
            ApplyNetTrackingData2 = null;
            ApplyCancelSource?.Dispose();
            ApplyCancelSource = null;
            var cSettings = LatestSnapshot?.Context?.CommonSettings;
            var snapCSettings = snapshot?.Context?.CommonSettings;
            var tSettings = LatestSnapshot?.Context?.TxSettings;
            var snapTSettings = snapshot?.Context?.TxSettings;
            // Settings are compared by reference: the same objects mean the snapshot carries no
            // new settings, so only the base handler runs, and a Failed progress type forces this
            // path too. Example: ResetBaselineAsync passes LatestSnapshot itself, so both pairs
            // match.
            if ((snapCSettings == cSettings && snapTSettings == tSettings) || (progressType == KVMClient.UnitSnapshotProgressType.Failed)) // force apply view if apply has failed (for its inner view models we dont do this logic in IPAddressChangeHandler)
            {
                base.UnitSnapshotUpdateHandler(snapshot, progressType);
            }
            else if (progressType == KVMClient.UnitSnapshotProgressType.Changed)
            {
                // A changed snapshot is taken over when nothing is edited, when the edits already
                // match the new device state, or while an apply is running. Otherwise it is held
                // in PendingNewSnapshot and the user is prompted. Other progress types with new
                // settings reach neither branch.
                if (!IsDirty || (IsDirty && !AreSettingsDirty(snapshot)) || IsApplyInProgress)
                {
                    base.UnitSnapshotUpdateHandler(snapshot, progressType);
                    Synchronize();
                    NotifyUserSettingsChanged();
                }
                else
                {
                    PendingNewSnapshot = snapshot;
                    PromptUserSettingsChanged();
                    MultiPromptChanged();
                }
            }
            
            // Runs for every snapshot that got past IPAddressChangeHandler, whichever branch was
            // taken above. It reads LatestSnapshot rather than the incoming snapshot, and sets
            // values inside an internal-update scope so they do not recompute dirtiness.
            var context = LatestSnapshot.Context;
            if (context != null)
            {
                using (InitiateInternalUpdate())
                {
                    EnableIdentificationMode = context.CommonInformation?.IsIdentificationModeEnabled ?? false;
                    ConnectedDeviceUuid = context.TxInformation?.ConnectedReceiverUuid;
                    // The receiver's friendly name is looked up in the distribution center. An
                    // unknown receiver or one without context keeps the previous name, while a
                    // blank Uuid clears it.
                    if (!string.IsNullOrWhiteSpace(ConnectedDeviceUuid))
                    {
                        var rxSnapshot = UnitDistributionCenter.Instance.GetUnit(ConnectedDeviceUuid);
                        if (rxSnapshot?.Context != null)
                        {
                            ConnectedDeviceFriendlyName = rxSnapshot.Context.CommonSettings?.FriendlyName ?? string.Empty;
                        }
                    }
                    else
                    {
                        ConnectedDeviceFriendlyName = string.Empty;
                    }

                    if (context.CommonInformation != null)
                    {
                        // Follows the unit's temporary mode, so once common information is present
                        // it overrides the value copied from the device tile at activation.
                        NetworkBandwidthTestInProgress = context.CommonInformation.TemporaryOperationalMode == Extio3.Types.TemporaryOperationalMode.NetworkBandwidthTest;
                    }
                }
            }
            // Dirty state and accessibility are refreshed after the scope has closed, so the dirty
            // comparison actually runs.
            UpdateIsDirty();
            UpdateAccessibility();
        }

        protected override void UpdateHasInvalidSettings()
        {
            base.UpdateHasInvalidSettings();

            // Adds EDID and streaming flags on top of the flags the base method set.
            if (!EdidManagementViewModel.IsValid)
            {
                InvalidProperties |= InvalidProperty.EDID_HasInvalidSettings;
            }

            // Example: HDCP enabled with stream encryption off sets Streaming_HasInvalidSettings,
            // so HasInvalidSettings becomes true.
            if (!StreamingSettingsViewModel.IsStreamEncrypted &&
                EnableHdcp)
                InvalidProperties |= InvalidProperty.Streaming_HasInvalidSettings;

            // Derived from every accumulated flag, the base's own included.
            HasInvalidSettings = (InvalidProperties != 0);

            UpdateHasMultiInvalidSettings();
        }

        protected override void UpdateHasMultiInvalidSettings()
        {
            // Adds nothing to the base behaviour.
            base.UpdateHasMultiInvalidSettings();
        }

        #endregion Protected Methods

        #region Private Methods

        private void ObservablePropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to this view model and three child view models; other senders are
            // ignored.
            if (sender == this ||
                sender == NetworkViewModel ||
                sender == EdidManagementViewModel ||
                sender == StreamingSettingsViewModel)
            {
                // The cases compare name strings only, so a child's property with the same name as
                // one of these matches as well.
                switch (e.PropertyName)
                {
                    case nameof(IsDirty):
                        UpdateIsDirty();
                        break;
                    case nameof(HasInvalidSettings):
                    case nameof(EdidManagementViewModel.IsValid):
                    case nameof(StreamingSettingsViewModel.IsStreamEncrypted):
                    case nameof(EnableHdcpRebootNeeded):
                        // HasInvalidSettings triggers a recomputation only when NetworkViewModel
                        // raises it. From this view model it is skipped, because
                        // UpdateHasInvalidSettings itself assigns that property.
                        if ((e.PropertyName != nameof(HasInvalidSettings)) || (sender == NetworkViewModel))
                        {
                            UpdateHasInvalidSettings();
                            UpdateHasMultiInvalidSettings();
                        }
                        break;
                }
            }
        }

        private void NetworkBandwidthTestViewModel_BandwidthTestCompleted(object sender, AppCommon.Util.NetworkBandwidthTestEventArgs e)
        {
            // The completion event is shared by all transmitters, so only a matching transmitter
            // Uuid clears this view's in-progress flag.
            if (e.TransmitterUuid == this.CommonDeviceProperties.Uuid)
            {
                NetworkBandwidthTestInProgress = false;
            }
        }

        #endregion
    }
}
