/*
 * Backs an editor that applies one set of settings to several selected decoder units at once. Five
 * section view models hold the edited values. Synchronize seeds them from the master tile's last
 * snapshot, and their change events are relayed here into per-section and overall dirty and
 * invalid flags, which turn the window's Apply button on or off. A section is compared and written
 * only while its Modifiable flag is set. ApplyMulti writes the enabled sections into a clone of
 * each unit's settings and starts one asynchronous set call for each unit whose settings really
 * change, and a new snapshot from a unit cancels its pending network-change call.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppCommon.Util;
using AppCommon.ViewModels.Utils;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.ContextDetails;
using KVMClient;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using QUALETRO.Types.Extensions;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;

namespace AppCommon.ViewModels
{
    public class Sv2DecoderMultiSettingsViewModel : ObservableObject/*INPC*/, IUnitSettingsViewModel, ISv2DecoderSettingsViewModel
    {
        #region  Event

        /// <summary>
        /// Raised just before the per-unit set calls are started, once the credential and privilege
        /// checks have passed.
        /// </summary>
        public event EventHandler<EventArgs> ApplyBegins;
        /// <summary>
        /// Carries one of three things: the exception thrown while starting the calls, a failed
        /// result, or the dictionary of per-unit tasks, which may still be running.
        /// </summary>
        public event EventHandler<MultiUnitOperationResultEventArgs> ApplyEnds;

        #endregion

        #region Fields

        /// <summary>
        /// One delegate instance is shared by all five sections so that the finalizer can remove
        /// exactly the handler that was added.
        /// </summary>
        private readonly PropertyChangedEventHandler onSubViewModelPropertyChanged;
        /// <summary>
        /// Kept in a field so ActivateViewModel and DeactivateViewModel add and remove the same
        /// delegate on this object's own PropertyChanged.
        /// </summary>
        private readonly PropertyChangedEventHandler selfPropertyChanged;
        private IMainWindowControl mainWindowControl;

        #endregion

        #region Constructor

        public Sv2DecoderMultiSettingsViewModel()
        {
            Rs232SettingsViewModel = new Sv2DecRs232SettingsViewModel(this);
            DateTimeViewModel = new Sv2DecDateTimeViewModel(this);
            Sv2DecNetworkSettingsViewModel = new Sv2DecoderMultiNetworkSettings(this);
            Sv2DecOtherSettingsViewModel = new Sv2DecOtherSettingsViewModel(this);
            Sv2DecEmergencyNotificationsViewModel = new Sv2DecENSViewModel(this);

            // Ignores the property name and looks only at which section raised the event, so any
            // change in a section re-raises the overall flags and that section's own dirty and
            // invalid pair.
            onSubViewModelPropertyChanged = (s, e) =>
            {
                if (s == Sv2DecNetworkSettingsViewModel)
                {
                    SignalPropertyChanged(nameof(IsDirty));
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                    SignalPropertyChanged(nameof(IsNetworkSettingsDirty));
                    SignalPropertyChanged(nameof(IsNetworkSettingsInvalid));
                }
                if (s == Rs232SettingsViewModel)
                {
                    SignalPropertyChanged(nameof(IsDirty));
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                    SignalPropertyChanged(nameof(IsRs232SettingsDirty));
                    SignalPropertyChanged(nameof(IsRs232SettingsInvalid));
                }
                if (s == DateTimeViewModel)
                {
                    SignalPropertyChanged(nameof(IsDirty));
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                    SignalPropertyChanged(nameof(IsDateTimeSettingsDirty));
                    SignalPropertyChanged(nameof(IsDateTimeSettingsInvalid));
                }
                if (s == Sv2DecOtherSettingsViewModel)
                {
                    SignalPropertyChanged(nameof(IsDirty));
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                    SignalPropertyChanged(nameof(IsOtherSettingsDirty));
                    SignalPropertyChanged(nameof(IsOtherSettingsInvalid));
                }
                if (s == Sv2DecEmergencyNotificationsViewModel)
                {
                    SignalPropertyChanged(nameof(IsDirty));
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                    SignalPropertyChanged(nameof(IsENSSettingsDirty));
                    SignalPropertyChanged(nameof(IsENSSettingsInvalid));
                }
            };
            Sv2DecNetworkSettingsViewModel.PropertyChanged += onSubViewModelPropertyChanged;
            Rs232SettingsViewModel.PropertyChanged += onSubViewModelPropertyChanged;
            DateTimeViewModel.PropertyChanged += onSubViewModelPropertyChanged;
            Sv2DecOtherSettingsViewModel.PropertyChanged += onSubViewModelPropertyChanged;
            Sv2DecEmergencyNotificationsViewModel.PropertyChanged += onSubViewModelPropertyChanged;

            // Only IsDirty and HasInvalidSettings changes on this object toggle Apply. Apply is
            // enabled when at least one unit differs from the edited values and no section reports
            // invalid input.
            selfPropertyChanged = (s, e) =>
            {
                if (s == this)
                    if (e.PropertyName == nameof(IsDirty) || e.PropertyName == nameof(HasInvalidSettings))
                        mainWindowControl?.EnableApply(IsDirty && !HasInvalidSettings);
            };
        }

        /// <summary>
        /// Detaches the shared handler from every section view model.
        /// </summary>
        ~Sv2DecoderMultiSettingsViewModel()
        {
            Sv2DecNetworkSettingsViewModel.PropertyChanged -= onSubViewModelPropertyChanged;
            Rs232SettingsViewModel.PropertyChanged -= onSubViewModelPropertyChanged;
            DateTimeViewModel.PropertyChanged -= onSubViewModelPropertyChanged;
            Sv2DecOtherSettingsViewModel.PropertyChanged -= onSubViewModelPropertyChanged;
            Sv2DecEmergencyNotificationsViewModel.PropertyChanged -= onSubViewModelPropertyChanged;
        }

        #endregion
        #region Native Properties

        public bool IsMultiUnit => true;

        /// <summary>
        /// Keyed by unit Uuid. ApplyMulti adds an entry only when the network section changes a
        /// unit's settings, a new snapshot for that unit cancels it, and ApplyAsync removes and
        /// disposes it when its call ends.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> applyCancellationTokenSources = new ConcurrentDictionary<string, CancellationTokenSource>();

        [ObservableProperty]
        public UnitComponents UnitComponents
        {
            get => unitComponents;
            private set => SetField(ref unitComponents, value);
        }
        private UnitComponents unitComponents;

        [ObservableProperty]
        public bool RequestFriendlyNameAsHostname
        {
            get
            {
                return requestFriendlyNameAsHostname;
            }
            private set
            {
                SetField(ref requestFriendlyNameAsHostname, value);
            }
        }
        private bool requestFriendlyNameAsHostname;

        /// <summary>
        /// True when other settings are editable and at least one unit whose snapshot carries a
        /// Context holds an HDCP value different from the edited one. Units without a Context are
        /// skipped.
        /// </summary>
        public bool IsHDCPDirty => IsOtherSettingsModifiable && DeviceTiles.Any(p => (p.LastSnapshot.Context is Context c) && c.Settings.EnableHDCP != Sv2DecOtherSettingsViewModel.EnableHDCP);
        public bool IsHDCPChecked => Sv2DecOtherSettingsViewModel.EnableHDCP;

        /// <summary>
        /// Looks only at the master tile. It is true when any of the master's outputs carries
        /// digital video with audio but is not HDCP capable, and false when the snapshot, context,
        /// info or pipeline information is missing.
        /// </summary>
        public bool HasUnsafeMonitor
        {
            get
            {
                var ctx = SelectedDeviceLastSnapshot?.Context as Context;
                return ctx?.Info?.PipelineInformation?.OutputsInformation.Where(p => p.AVSupport.HasFlag(AVCombination.DigitalVideoAndAudio) && !p.IsHDCPCapable)
                    .Any() == true;
            }
        }

        [ObservableProperty]
        public bool HasCredentials
        {
            get
            {
                return hasCredentials;
            }
            set
            {
                SetField(ref hasCredentials, value);
            }
        }
        private bool hasCredentials;

        [ObservableProperty]
        public bool HasDoBasicEditPrivilege
        {
            get
            {
                return hasDoBasicEditPrivilege;
            }
            set
            {
                SetField(ref hasDoBasicEditPrivilege, value);
            }
        }
        private bool hasDoBasicEditPrivilege;

        [ObservableProperty]
        public bool IsNetworkSettingsModifiable
        {
            get
            {
                return isNetworkSettingsModifiable;
            }
            set
            {
                // The extra names also notify IsDirty and the network dirty flag, because both
                // getters read this flag.
                SetField(ref isNetworkSettingsModifiable, value, null, null, new[] { nameof(IsDirty), nameof(IsNetworkSettingsDirty) });
            }
        }
        private bool isNetworkSettingsModifiable;

        [ObservableProperty]
        public bool IsRs232SettingsModifiable
        {
            get
            {
                return isRs232SettingsModifiable;
            }
            set
            {
                SetField(ref isRs232SettingsModifiable, value, null, null, new[] { nameof(IsDirty), nameof(IsRs232SettingsDirty) });
            }
        }
        private bool isRs232SettingsModifiable;

        [ObservableProperty]
        public bool IsDateTimeModifiable
        {
            get
            {
                return isDateTimeModifiable;
            }
            set
            {
                SetField(ref isDateTimeModifiable, value, null, null, new[] { nameof(IsDirty), nameof(IsDateTimeSettingsDirty) });
            }
        }
        private bool isDateTimeModifiable;

        [ObservableProperty]
        public bool IsOtherSettingsModifiable
        {
            get
            {
                return isOtherSettingsModifiable;
            }
            set
            {
                SetField(ref isOtherSettingsModifiable, value, null, null, new[] { nameof(IsDirty), nameof(IsOtherSettingsDirty) });
            }
        }
        private bool isOtherSettingsModifiable;

        [ObservableProperty]
        public bool IsENSSettingsModifiable
        {
            get
            {
                return isENSSettingsModifiable;
            }
            set
            {
                SetField(ref isENSSettingsModifiable, value, null, null, new[] { nameof(IsDirty), nameof(IsENSSettingsDirty) });
            }
        }
        private bool isENSSettingsModifiable;


        #endregion

        #region Dependent Properties

        /// <summary>
        /// Null when no master tile is selected.
        /// </summary>
        public UnitSnapshot SelectedDeviceLastSnapshot => SelectedDeviceTile?.LastSnapshot;

        public ObservableCollection<DeviceTileViewModel> DeviceTiles { get; } = new ObservableCollection<DeviceTileViewModel>();

        public DeviceTileViewModel SelectedDeviceTile
        {
            get
            {
                return selectedDeviceTile;
            }
            set
            {
                SetField(ref selectedDeviceTile, value);
            }
        }
        private DeviceTileViewModel selectedDeviceTile;

        [ObservableProperty]
        public string SourceName
        {
            get
            {
                return sourceName;
            }
            set
            {
                SetField(ref sourceName, value);
            }
        }
        private string sourceName;

        public bool IsDirty => IsNetworkSettingsDirty || IsRs232SettingsDirty || IsDateTimeSettingsDirty || IsOtherSettingsDirty || IsENSSettingsDirty;

        public bool IsNetworkSettingsDirty
        {
            get
            {
                // Asks the network section whether its values differ from each unit's settings.
                // Each read also writes the answer into the section's reboot-needed flag, so that
                // flag follows the last read of this property.
                var b = IsNetworkSettingsModifiable && DeviceTiles.Any(p => Sv2DecNetworkSettingsViewModel.IsNetworkSettingsDirty(GetDeviceSettings(p.LastSnapshot)));
                Sv2DecNetworkSettingsViewModel.ChangeIPConfigRebootNeeded = b;
                return b;
            }
        }

        public bool IsRs232SettingsDirty => IsRs232SettingsModifiable && DeviceTiles.Any(p => Rs232SettingsViewModel.IsDirty(GetDeviceSettings(p.LastSnapshot)));

        public bool IsDateTimeSettingsDirty => IsDateTimeModifiable && DeviceTiles.Any(p => DateTimeViewModel.IsDirty(GetDeviceSettings(p.LastSnapshot)));

        /// <summary>
        /// Reads the backing field directly, which holds the same value IsOtherSettingsModifiable
        /// returns.
        /// </summary>
        public bool IsOtherSettingsDirty => isOtherSettingsModifiable && DeviceTiles.Any(p => Sv2DecOtherSettingsViewModel.IsDirty(GetDeviceSettings(p.LastSnapshot)));

        public bool IsENSSettingsDirty => isENSSettingsModifiable && DeviceTiles.Any(p => Sv2DecEmergencyNotificationsViewModel.IsDirty(GetDeviceSettings(p.LastSnapshot)));

        /// <summary>
        /// Uses the non-short-circuit | so that every section's validity getter is evaluated on
        /// each read.
        /// </summary>
        public bool HasInvalidSettings => IsNetworkSettingsInvalid | IsRs232SettingsInvalid | IsDateTimeSettingsInvalid | IsOtherSettingsInvalid | IsENSSettingsInvalid;

        public bool IsNetworkSettingsInvalid => false; // No need to support this in the multiple units editor.

        public bool IsRs232SettingsInvalid => Rs232SettingsViewModel.HasInvalidSettings;

        public bool IsDateTimeSettingsInvalid => DateTimeViewModel.HasInvalidSettings;

        public bool IsOtherSettingsInvalid => Sv2DecOtherSettingsViewModel.HasInvalidSettings;

        public bool IsENSSettingsInvalid => Sv2DecEmergencyNotificationsViewModel.HasInvalidSettings;

        public Sv2DecoderMultiNetworkSettings Sv2DecNetworkSettingsViewModel { get; set; }

        public Sv2DecRs232SettingsViewModel Rs232SettingsViewModel { get; private set; }

        public Sv2DecDateTimeViewModel DateTimeViewModel { get; private set; }

        public Sv2DecOtherSettingsViewModel Sv2DecOtherSettingsViewModel { get; private set; }

        public Sv2DecENSViewModel Sv2DecEmergencyNotificationsViewModel { get; private set; }

        /// <summary>
        /// Built with a null pipeline. Synchronize later gives it a deep clone of the master's
        /// pipeline.
        /// </summary>
        public PipelineBuilder EditablePipelineBuilder { get; set; } = new PipelineBuilder(null);

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when the snapshot is null or its context is not a Context. The section
        /// IsDirty checks receive that null as is.
        /// </summary>
        private static Settings GetDeviceSettings(UnitSnapshot snapshot)
            => (snapshot?.Context as Context)?.Settings;

        public void ActivateViewModel(IEnumerable<DeviceTileViewModel> selectedUnits, IMainWindowControl windowControl, string uuidMaster)
        {
            mainWindowControl = windowControl;
            // The window control is stored before anything else, so later dirty changes have a
            // target for EnableApply.
            mainWindowControl.EnableCancel(true);

            // Reset runs before selfPropertyChanged is subscribed, so clearing the Modifiable
            // flags here does not call EnableApply.
            Reset();

            // Detaches from the tiles held before, so their later snapshots no longer cancel
            // applies or trigger a resync here.
            DeviceTiles.ForEach(p => p.PropertyChanged -= DeviceTilePropertyChangedEvent);
            DeviceTiles.Clear();
            foreach (var x in selectedUnits)
            {
                // Every tile's master flag is cleared, and only the tile matching uuidMaster gets
                // it back below.
                x.IsMasterInMultiSelection = false;
                x.PropertyChanged += DeviceTilePropertyChangedEvent;
                DeviceTiles.Add(x);
            }

            // With no matching Uuid, SelectedDeviceTile stays null, Synchronize does nothing, and
            // the sections keep the values Reset left.
            SelectedDeviceTile = DeviceTiles.FirstOrDefault(p => p.Uuid == uuidMaster);
            if (SelectedDeviceTile != null)
            {
                // Falls back to the Uuid when the master has no name.
                SourceName = string.IsNullOrEmpty(SelectedDeviceTile.Name) ? SelectedDeviceTile.Uuid : SelectedDeviceTile.Name;
                SelectedDeviceTile.IsMasterInMultiSelection = true;
            }

            PropertyChanged += selfPropertyChanged;

            Synchronize();
            UpdatePermissions();
        }

        public void DeactivateViewModel()
        {
            Reset();

            DeviceTiles.ForEach(p => p.PropertyChanged -= DeviceTilePropertyChangedEvent);
            DeviceTiles.Clear();

            // Removing the self handler stops Apply toggling while the editor is inactive.
            PropertyChanged -= selfPropertyChanged;
        }

        public void ExecuteApplyOnUIThread()
        {
            // Returns silently, with no events raised, unless every unit reported privileges
            // including basic edit and the controller holds credentials.
            if (!HasCredentials || !HasDoBasicEditPrivilege)
                return;

            var accessInstance = UnitAccess.Instance;
            if (!accessInstance.SV2DecController.AreCredentialsSet)
                return;

            //send event for UI states
            ApplyBegins?.Invoke(this, EventArgs.Empty);

            Result result = null;
            var applyTaskDictionary = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
            try
            {
                // Exceptions from ApplyMulti only come from starting the calls. Failures inside a
                // unit's call are reported through its task instead.
                result = ApplyMulti(applyTaskDictionary);
            }
            catch (Exception ex)
            {
                ApplyEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(ex));
                return;
            }

            // ApplyMulti returns as soon as the calls are started, so on success the listener gets
            // the per-unit tasks, which may still be running.
            if (result != null && result.IsSuccess)
                ApplyEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(applyTaskDictionary));
            else
                ApplyEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(result));
        }

        public void Synchronize()
        {
            if (SelectedDeviceTile != null)
            {
                var ctx = SelectedDeviceTile.LastSnapshot?.Context as Context;

                // Replaces the builder's pipeline with a deep clone only when it does not already
                // hold that exact object, so edits in the builder never reach the snapshot's
                // settings. Prune then runs on the clone.
                if (ctx != null && EditablePipelineBuilder.Pipeline != ctx.Settings.Pipeline)
                {
                    EditablePipelineBuilder.Pipeline = ctx.Settings.Pipeline.DeepCloneInferred();
                    EditablePipelineBuilder.Prune();
                }

                // Computes the shared components before the sections are refreshed.
                SynchronizeUnitComponent();

                // Network values are pulled from the master only while the network section is not
                // being edited, so a new snapshot does not overwrite values being entered. The
                // other four sections are always refreshed.
                if (!IsNetworkSettingsModifiable)
                    Sv2DecNetworkSettingsViewModel.Synchronize(SelectedDeviceTile.LastSnapshot);

                Rs232SettingsViewModel.Synchronize(SelectedDeviceTile.LastSnapshot);
                DateTimeViewModel.Synchronize(SelectedDeviceTile.LastSnapshot);
                Sv2DecOtherSettingsViewModel.Synchronize(SelectedDeviceTile.LastSnapshot);
                Sv2DecEmergencyNotificationsViewModel.Synchronize(SelectedDeviceTile.LastSnapshot);
            }
        }

        /// <summary>
        /// Starts one background download per accessible tile and adds its task to the caller's
        /// dictionary. Tiles in any other accessibility state get no entry. A task reports success
        /// only when progress ended at exactly 100, and its label is the unit's friendly name, or
        /// null when the snapshot has no Context.
        /// </summary>
        public void InitiateLogsDownload(string folder, Dictionary<Task<TaskCompletionInfo>, TaskInfo> completionInfoByTasks, string fileSuffix)
        {
            foreach (var deviceTile in DeviceTiles)
            {
                if (deviceTile.Accessibility == Accessibility.Accessible)
                {
                    var logsFileDownloadViewModel = new LogFileDownloadViewModel(LogFileType.Device);
                    logsFileDownloadViewModel.Uuid = deviceTile.Uuid;
                    logsFileDownloadViewModel.CurrentUri = deviceTile.Uri;
                    logsFileDownloadViewModel.LocalPath = folder;

                    var task = Task.Run(async () =>
                    {
                        await logsFileDownloadViewModel.StartDownloadAsync();
                        return new TaskCompletionInfo()
                        {
                            IsSuccess = logsFileDownloadViewModel.FileTransferProgress == 100,
                            Details = string.Empty
                        };
                    });
                    completionInfoByTasks.Add(task, new TaskInfo(GetDeviceSettings(deviceTile.LastSnapshot)?.FriendlyName));
                }
            }
        }

        /// <summary>
        /// Works like InitiateLogsDownload but fetches audit packages using the given password. It
        /// returns once the tasks are started and does not wait for them.
        /// </summary>
        public void DownloadAuditsAsync(string folder, string auditLogPassword, Dictionary<Task<TaskCompletionInfo>, TaskInfo> completionInfoByTasks, string fileSuffix)
        {
            foreach (var deviceTile in DeviceTiles)
            {
                if (deviceTile.Accessibility == Accessibility.Accessible)
                {
                    var auditsFileDownloadViewModel = new LogFileDownloadViewModel(LogFileType.Audit);
                    auditsFileDownloadViewModel.Uuid = deviceTile.Uuid;
                    auditsFileDownloadViewModel.CurrentUri = deviceTile.Uri;
                    auditsFileDownloadViewModel.LocalPath = folder;
                    auditsFileDownloadViewModel.PackageFilePassword = auditLogPassword;

                    var task = Task.Run(async () =>
                    {
                        await auditsFileDownloadViewModel.StartDownloadAsync();
                        return new TaskCompletionInfo()
                        {
                            IsSuccess = auditsFileDownloadViewModel.FileTransferProgress == 100,
                            Details = string.Empty
                        };
                        });
                    completionInfoByTasks.Add(task, new TaskInfo(GetDeviceSettings(deviceTile.LastSnapshot)?.FriendlyName));
                }
            }
        }

        public void Reset()
        {
            // With every flag false, no section counts as dirty and ApplyMulti writes nothing
            // until a flag is set again.
            IsNetworkSettingsModifiable = false;
            IsRs232SettingsModifiable = false;
            IsDateTimeModifiable = false;
            IsOtherSettingsModifiable = false;
            IsENSSettingsModifiable= false;

            // Only the network, RS-232 and date-time sections are reset here. The other-settings
            // and emergency notification sections keep their values.
            Sv2DecNetworkSettingsViewModel.Reset();
            Rs232SettingsViewModel.Reset();
            DateTimeViewModel.Reset();
        }

        private void SynchronizeUnitComponent()
        {
            // Treats a tile whose snapshot lacks context, info or static information as having
            // none of the components.
            bool pc(DeviceTileViewModel device, UnitComponents flag)
                => (device.LastSnapshot?.Context as Context)?.Info?.StaticInformation?.Components.HasFlag(flag) == true;

            // Starts from no flags and adds each component only when every tile has it. For
            // example, if tile A has Network1 and RS232 and tile B has only Network1, the result
            // is Network1. With no tiles, All is true and all five flags are set.
            UnitComponents = 0;

            if (DeviceTiles.All(p => pc(p, UnitComponents.Network1)))
                UnitComponents |= UnitComponents.Network1;

            if (DeviceTiles.All(p => pc(p, UnitComponents.Network2)))
                UnitComponents |= UnitComponents.Network2;

            if (DeviceTiles.All(p => pc(p, UnitComponents.RS232)))
                UnitComponents |= UnitComponents.RS232;

            if (DeviceTiles.All(p => pc(p, UnitComponents.AV)))
                UnitComponents |= UnitComponents.AV;

            if (DeviceTiles.All(p => pc(p, UnitComponents.CEC)))
                UnitComponents |= UnitComponents.CEC;
        }

        private void UpdatePermissions()
        {
            // A unit with no privilege object counts as having no credentials, and a missing
            // privilege object also makes basic edit false. With no tiles, both results are true.
            var hasCreds = DeviceTiles.All(p => p.LastSnapshot.UserPrivileges != null);
            var hasBasicPrivilege = DeviceTiles.All(p => p.LastSnapshot.UserPrivileges?.CanDoBasicEdit ?? false);

            HasCredentials = hasCreds;
            HasDoBasicEditPrivilege = hasBasicPrivilege;
        }

        private void DeviceTilePropertyChangedEvent(object sender, PropertyChangedEventArgs e)
        {
            // Only a new snapshot matters here. Other tile property changes are ignored.
            if (e.PropertyName.Equals(nameof(DeviceTileViewModel.LastSnapshot)))
            {
                if (sender is DeviceTileViewModel sendingDevice)
                {
                    if (applyCancellationTokenSources.TryGetValue(sendingDevice.Uuid, out var applycts))
                    {
                        // Cancels that unit's pending network-change call, and ApplyAsync then
                        // reports the cancellation as success.
                        applycts.Cancel();
                    }

                    if (sendingDevice.Uuid == SelectedDeviceTile?.Uuid)
                    {
                        // True only when every tile's settings request it. A tile without a
                        // Context or settings counts as false.
                        RequestFriendlyNameAsHostname = DeviceTiles.All(p => (p.LastSnapshot.Context as Context)?.Settings?.RequestFriendlyNameAsHostname == true);

                        // Resyncs only while nothing is edited, so a snapshot that arrives
                        // mid-edit does not overwrite edited values.
                        if (!IsDirty)
                            Synchronize();
                    }
                }
            }
        }

        /// <summary>
        /// Builds new settings for each unit and starts a set call only where they differ from what
        /// the unit reported. The method does not wait for any call to finish.
        /// </summary>
        private Result ApplyMulti(Dictionary<Task<TaskCompletionInfo>, TaskInfo> applyTaskDictionary)
        {
            foreach (var tile in DeviceTiles)
            {
                var snapshot = tile.LastSnapshot;

                // Tiles whose snapshot has no Context are skipped and get no dictionary entry.
                var ctx = snapshot.Context as Context;
                if (ctx != null)
                {
                    // Working on a clone keeps the snapshot's settings untouched, so they can be
                    // compared with the clone below.
                    var deviceSettingsClone = ctx.Settings.DeepCloneInferred();

                    if (IsNetworkSettingsModifiable)
                    {
                        // The before-and-after comparison detects whether the network section
                        // actually changed this unit.
                        var networkBefore = deviceSettingsClone.DeepClone();
                        Sv2DecNetworkSettingsViewModel.CopyToNetworkSettings(deviceSettingsClone);
                        if (!networkBefore.Equals(deviceSettingsClone))
                        {
                            // The token source is stored before ApplyAsync starts below, so that
                            // call picks up the token. The indexer replaces any entry already held
                            // for this Uuid.
                            applyCancellationTokenSources[snapshot.Uuid] = new CancellationTokenSource();
                        }
                    }

                    if (isRs232SettingsModifiable)
                        Rs232SettingsViewModel.CopyToRs232Settings(deviceSettingsClone);

                    if (IsDateTimeModifiable)
                        DateTimeViewModel.CopyToTimeSettings(deviceSettingsClone.TimeSettings);

                    if (IsOtherSettingsModifiable)
                    {
                        // Six individual fields are copied from the other-settings section. The
                        // clone's other properties keep the unit's own values.
                        deviceSettingsClone.PowerRecoveryPolicy = Sv2DecOtherSettingsViewModel.PowerRecoveryPolicy;
                        deviceSettingsClone.DisablePowerButton = Sv2DecOtherSettingsViewModel.DisablePowerButton;
                        deviceSettingsClone.EnableWakeOnLan = Sv2DecOtherSettingsViewModel.EnableWakeOnLan;
                        deviceSettingsClone.EnableHDCP = Sv2DecOtherSettingsViewModel.EnableHDCP;
                        deviceSettingsClone.AllowForceReboot = Sv2DecOtherSettingsViewModel.AllowForceReboot;
                        deviceSettingsClone.RequestFriendlyNameAsHostname = Sv2DecOtherSettingsViewModel.RequestFriendlyNameAsHostname;
                    }

                    if (IsENSSettingsModifiable)
                        Sv2DecEmergencyNotificationsViewModel.CopyENSSettings(deviceSettingsClone.Pipeline);

                    // Units for which the enabled sections change nothing get no call and no
                    // entry. For example, with only RS-232 enabled and a unit already at the
                    // edited RS-232 values, the clone equals ctx.Settings and that unit is
                    // skipped.
                    if (!deviceSettingsClone.Equals(ctx.Settings))
                    {
                        var task = ApplyAsync(snapshot, deviceSettingsClone);
                        // The label falls back to the Uuid when no friendly name is known.
                        applyTaskDictionary.Add(task, new TaskInfo(snapshot.LastKnownFriendlyName ?? snapshot.Uuid));
                    }
                }
            }

            // Once all apply tasks are done, refresh the dirty and validity states.
            var uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // Waiting runs on the thread pool so the UI thread is not blocked. The dispatcher must
            // therefore be captured first, on the calling thread. With no tasks, WaitAll returns
            // at once and the notifications fire right away.
            Task.Run(() =>
            {
                var unfinished = applyTaskDictionary.Select(kvp => kvp.Key).ToArray();

                Task.WaitAll(unfinished);
                // The dispatcher was taken on the calling UI thread before this lambda started.
                uiDispatcher.Invoke(() =>
                {
                    // Every flag is raised so bindings and the Apply toggle re-evaluate against
                    // the tiles' current snapshots.
                    SignalPropertyChanged(nameof(IsDirty));
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                    SignalPropertyChanged(nameof(IsNetworkSettingsDirty));
                    SignalPropertyChanged(nameof(IsNetworkSettingsInvalid));
                    SignalPropertyChanged(nameof(IsRs232SettingsDirty));
                    SignalPropertyChanged(nameof(IsRs232SettingsInvalid));
                    SignalPropertyChanged(nameof(IsDateTimeSettingsDirty));
                    SignalPropertyChanged(nameof(IsDateTimeSettingsInvalid));
                    SignalPropertyChanged(nameof(IsOtherSettingsDirty));
                    SignalPropertyChanged(nameof(IsOtherSettingsInvalid));
                    SignalPropertyChanged(nameof(IsENSSettingsDirty));
                    SignalPropertyChanged(nameof(IsENSSettingsInvalid));
                });
            });

            // Success here only means the calls were started. Each unit's outcome comes from its
            // task.
            return new Result(ResultValue.Success);
        }
        /// <summary>
        /// Sends one unit its new settings and turns every outcome into a TaskCompletionInfo
        /// instead of throwing, so a caller waiting on the task sees a result, not an exception.
        /// </summary>
        private async Task<TaskCompletionInfo> ApplyAsync(UnitSnapshot snapshot, Settings settings)
        {
            TaskCompletionInfo completionInfo = new TaskCompletionInfo();
            try
            {
                // Let's apply to one.
                var ctx = snapshot.Context as Context;
                if (ctx != null)
                {
                    // let's grab the cancellation token for this thread.
                    CancellationToken ct;
                    // A unit with no stored token source gets a token that never cancels, so only
                    // calls that carry a network change can be cancelled.
                    ct = applyCancellationTokenSources.ContainsKey(snapshot.Uuid) ? applyCancellationTokenSources[snapshot.Uuid].Token : default(CancellationToken);
                    // ConfigureAwait(false) lets the rest run off the UI thread, and nothing after
                    // it touches UI state.
                    var result = await UnitAccess.Instance.SV2DecController
                        .SetSettingsAsync(snapshot.Uuid, snapshot.UnitUri, ctx?.MarkMap, settings, ct)
                                    .ConfigureAwait(false);

                    if (applyCancellationTokenSources.ContainsKey(snapshot.Uuid) && result.Item1.Value == ResultValue.TaskOperationCancelled)
                    {
                        // this measure taken to differentiate cancellation from E910C which seg faults. 
                        completionInfo.IsSuccess = true;
                        completionInfo.Details = string.Empty;
                        return completionInfo;
                    }
                    else
                    {
                        // Any other outcome, including a cancellation result for a unit without a
                        // token source, takes the controller's own success flag and details.
                        completionInfo.IsSuccess = result.Item1.IsSuccess;
                        completionInfo.Details = result.Item1.Details;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A thrown cancellation is treated the same as a returned cancellation result.
                completionInfo.IsSuccess = true;
                completionInfo.Details = string.Empty;
            }
            catch (Exception ex)
            {
                completionInfo.IsSuccess = false;
                // The full exception text goes into Details so the listener can show why this unit
                // failed.
                completionInfo.Details = $"Failed {nameof(Sv2DecoderMultiSettingsViewModel)}.{nameof(ApplyAsync)} with this exception: {ex.ToString()}";
            }
            finally
            {
                // remove the tokrsource
                if (applyCancellationTokenSources.TryRemove(snapshot.Uuid, out var outParam))
                {
                    // Removing and disposing the source here ends its life with this call, so a
                    // later snapshot for this unit finds nothing to cancel.
                    if (outParam != null)
                        outParam.Dispose();
                }
            }
            // When the snapshot has no Context, the freshly constructed info is returned without a
            // call being made.
            return completionInfo;
        }

        #endregion
    }
}
