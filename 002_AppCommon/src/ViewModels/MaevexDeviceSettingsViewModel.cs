using System;
using System.ComponentModel;
using System.Threading.Tasks;
using AppCommon.Util;
using KVMClient;
using Maevex.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Base of the settings pages of the older encoder and decoder units. It holds what both have:
    /// the unit being edited and its latest snapshot, the name, the two Ethernet interfaces, the
    /// RS-232 mode, the local output switches, date and time, and the dirty, invalid and warning
    /// state. It runs apply on the UI thread (asking for the unit password first when none is
    /// set) and tells the view about settings changed from elsewhere.
    /// </summary>
    public abstract class MaevexDeviceSettingsViewModel : UnitSettingsViewModelBase
    {
        private string uuid;
        private UnitUri currentUri;
        private string friendlyName = string.Empty;
        private UnitSnapshot latestSnapshot;
        private Accessibility accessibility = Accessibility.Unknown;
        private bool isDirty;
        private bool isNetworkSettingsDirty;
        private bool isLocalOutputDirty;
        private bool isRs232Dirty;
        private bool hasInvalidSettings;
        private bool hasWarningSettings;
        private bool canStart;
        private bool canStop;
        private bool isMultiUnitMaster;
        private bool useSpecificMode;
        private RS232EnableMode rs232ModeInUse;

        protected MaevexDeviceSettingsViewModel()
        {
            EthernetInterface1 = new Sv2EthernetInterfaceViewModel();
            EthernetInterface2 = new Sv2EthernetInterfaceViewModel();
            DateTimeViewModel = new MaevexDateTimeViewModel();
        }

        #region Events

        /// <summary>
        /// Raised when the unit password is needed before an apply.
        /// </summary>
        public event EventHandler<CredentialsRequestedEventArgs> CredentialsRequested;

        public event EventHandler<EventArgs> ApplyBegins;

        public event EventHandler<UnitOperationResultEventArgs> ApplyEnds;

        /// <summary>
        /// The unit's settings were changed from elsewhere and taken over, as nothing was edited.
        /// </summary>
        public event EventHandler<EventArgs> NotifyExternalSettingsChanged;

        /// <summary>
        /// The unit's settings were changed from elsewhere while edits are pending; the user picks
        /// between them (UpdateExternalChanges).
        /// </summary>
        public event EventHandler<EventArgs> PromptExternalSettingsChanged;

        #endregion

        #region Properties

        public string Uuid
        {
            get { return uuid; }
            protected set
            {
                if (uuid != value)
                {
                    uuid = value;
                    SignalPropertyChanged(nameof(Uuid));
                }
            }
        }

        public UnitUri CurrentUri
        {
            get { return currentUri; }
            protected set
            {
                if (currentUri != value)
                {
                    currentUri = value;
                    SignalPropertyChanged(nameof(CurrentUri));
                }
            }
        }

        public string FriendlyName
        {
            get { return friendlyName; }
            set
            {
                if (friendlyName != value)
                {
                    friendlyName = value;
                    SignalPropertyChanged(nameof(FriendlyName));
                    UpdateDirtiness();
                }
            }
        }

        public Sv2EthernetInterfaceViewModel EthernetInterface1 { get; private set; }

        public Sv2EthernetInterfaceViewModel EthernetInterface2 { get; private set; }

        public MaevexDateTimeViewModel DateTimeViewModel { get; private set; }

        public Accessibility Accessibility
        {
            get { return accessibility; }
            private set
            {
                if (accessibility != value)
                {
                    accessibility = value;
                    SignalPropertyChanged(nameof(Accessibility));
                }
            }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            protected set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    SignalPropertyChanged(nameof(IsDirty));
                    UpdateMainWindowActionStates();
                }
            }
        }

        public bool IsNetworkSettingsDirty
        {
            get { return isNetworkSettingsDirty; }
            protected set
            {
                if (isNetworkSettingsDirty != value)
                {
                    isNetworkSettingsDirty = value;
                    SignalPropertyChanged(nameof(IsNetworkSettingsDirty));
                }
            }
        }

        public bool IsLocalOutputDirty
        {
            get { return isLocalOutputDirty; }
            protected set
            {
                if (isLocalOutputDirty != value)
                {
                    isLocalOutputDirty = value;
                    SignalPropertyChanged(nameof(IsLocalOutputDirty));
                }
            }
        }

        public bool IsRs232Dirty
        {
            get { return isRs232Dirty; }
            protected set
            {
                if (isRs232Dirty != value)
                {
                    isRs232Dirty = value;
                    SignalPropertyChanged(nameof(IsRs232Dirty));
                }
            }
        }

        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            protected set
            {
                if (hasInvalidSettings != value)
                {
                    hasInvalidSettings = value;
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                    UpdateMainWindowActionStates();
                }
            }
        }

        public bool HasWarningSettings
        {
            get { return hasWarningSettings; }
            protected set
            {
                if (hasWarningSettings != value)
                {
                    hasWarningSettings = value;
                    SignalPropertyChanged(nameof(HasWarningSettings));
                }
            }
        }

        public bool CanStart
        {
            get { return canStart; }
            protected set
            {
                if (canStart != value)
                {
                    canStart = value;
                    SignalPropertyChanged(nameof(CanStart));
                }
            }
        }

        public bool CanStop
        {
            get { return canStop; }
            protected set
            {
                if (canStop != value)
                {
                    canStop = value;
                    SignalPropertyChanged(nameof(CanStop));
                }
            }
        }

        /// <summary>
        /// Set on the unit whose values a multi-unit page shows.
        /// </summary>
        public bool IsMultiUnitMaster
        {
            get { return isMultiUnitMaster; }
            set
            {
                if (isMultiUnitMaster != value)
                {
                    isMultiUnitMaster = value;
                    SignalPropertyChanged(nameof(IsMultiUnitMaster));
                }
            }
        }

        /// <summary>
        /// What the RS-232 port is used for.
        /// </summary>
        public RS232EnableMode Rs232ModeInUse
        {
            get { return rs232ModeInUse; }
            set
            {
                if (rs232ModeInUse != value)
                {
                    rs232ModeInUse = value;
                    SignalPropertyChanged(nameof(Rs232ModeInUse));
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                }
            }
        }

        /// <summary>
        /// The local output uses the chosen video mode instead of following the source.
        /// </summary>
        public bool UseSpecificMode
        {
            get { return useSpecificMode; }
            set
            {
                if (useSpecificMode != value)
                {
                    useSpecificMode = value;
                    SignalPropertyChanged(nameof(UseSpecificMode));
                    UpdateDirtiness();
                }
            }
        }

        protected UnitSnapshot LatestSnapshot
        {
            get { return latestSnapshot; }
            set
            {
                latestSnapshot = value;
                if (value != null)
                {
                    Uuid = value.Uuid;
                    CurrentUri = value.UnitUri;
                }
            }
        }

        /// <summary>
        /// Settings received from the unit while edits were pending, kept until the user decides.
        /// </summary>
        protected UnitSnapshot PendingNewSnapshot { get; set; }

        protected IMainWindowControl MainWindowControl { get; private set; }

        /// <summary>
        /// Set while fields are loaded from the unit; dirtiness is not computed meanwhile.
        /// </summary>
        protected bool InternalUpdate { get; set; }

        protected bool SynchronizationDone { get; set; }

        protected bool ApplyInProgress { get; set; }

        protected bool MonitoringStarted { get; set; }

        #endregion

        #region Public methods

        public override void ActivateViewModel(UnitSnapshot initialSnapshot, IMainWindowControl windowControl, bool updateActionStates = true)
        {
            MainWindowControl = windowControl;
            LatestSnapshot = initialSnapshot;
            PendingNewSnapshot = null;
            DateTimeViewModel.UpdateSnapshot(initialSnapshot);

            if (initialSnapshot != null)
            {
                UpdateAccessibility(initialSnapshot.IsPresent, initialSnapshot.Responsiveness);
            }

            if (updateActionStates)
            {
                MainWindowControl?.EnableCancel(true);
            }
        }

        public override void DeactivateViewModel()
        {
            MainWindowControl = null;
        }

        /// <summary>
        /// Loads the name, network, RS-232 mode and local output switches of the latest snapshot.
        /// Leaves InternalUpdate set: the derived page loads its own fields and then clears it.
        /// </summary>
        public virtual void Synchronize()
        {
            InternalUpdate = true;
            PendingNewSnapshot = null;

            var settings = (LatestSnapshot?.Context as ContextData)?.Settings;
            if (settings == null)
            {
                return;
            }

            FriendlyName = settings.FriendlyName ?? string.Empty;
            LoadEthernetInterface(EthernetInterface1, settings.Network?.Ethernet1);
            LoadEthernetInterface(EthernetInterface2, settings.Network?.Ethernet2);
            Rs232ModeInUse = (RS232EnableMode)(settings.RS232Settings?.EnableMode ?? Rs232Mode.Disabled);
            UseSpecificMode = settings.LocalOutput?.UseSpecificMode ?? false;
            DateTimeViewModel.UpdateSnapshot(LatestSnapshot);

            EthernetInterface1.SettingsChanged -= SettingsChangedHandler;
            EthernetInterface1.SettingsChanged += SettingsChangedHandler;
            EthernetInterface2.SettingsChanged -= SettingsChangedHandler;
            EthernetInterface2.SettingsChanged += SettingsChangedHandler;
            DateTimeViewModel.PropertyChanged -= DateTimeViewModel_PropertyChanged;
            DateTimeViewModel.PropertyChanged += DateTimeViewModel_PropertyChanged;
        }

        public virtual void Reset()
        {
            DateTimeViewModel.PropertyChanged -= DateTimeViewModel_PropertyChanged;
            DateTimeViewModel.Reset();
            PendingNewSnapshot = null;
            IsDirty = false;
            IsNetworkSettingsDirty = false;
            IsLocalOutputDirty = false;
            IsRs232Dirty = false;
            HasInvalidSettings = false;
            HasWarningSettings = false;
        }

        public abstract Task<ResultCollection> ApplyAsync();

        /// <summary>
        /// Asks for the unit password when none is set, then applies and reports the outcome
        /// through ApplyEnds.
        /// </summary>
        public override async void ExecuteApplyOnUIThread()
        {
            if (!await EnsureCredentialsPresentAsync())
            {
                return;
            }

            ApplyBegins?.Invoke(this, EventArgs.Empty);

            try
            {
                ResultCollection results = await ApplyAsync();
                ApplyEnds?.Invoke(this, new UnitOperationResultEventArgs(results));
            }
            catch (Exception ex)
            {
                ApplyEnds?.Invoke(this, new UnitOperationResultEventArgs(ex));
            }
            finally
            {
                ApplyInProgress = false;
            }
        }

        /// <summary>
        /// These units have no operational mode to change.
        /// </summary>
        public override void ExecuteChangeOperationalModeOnUIThread()
        {
        }

        /// <summary>
        /// True when the unit password is known, asking for it first when it is not, or for a
        /// change when the unit refused the known one (false when the window left it as it was).
        /// </summary>
        public async Task<bool> EnsureCredentialsPresentAsync()
        {
            var controller = UnitAccess.Instance.MaevexController;
            bool refused = controller.AreCredentialsSet && LatestSnapshot?.UserPrivileges?.IsAuthorized == false;
            if (!controller.AreCredentialsSet || refused)
            {
                string knownPassword = UnitAccess.Instance.MaevexPassword;
                var credentialsViewModel = new CredentialsViewModel(UnitURN.QUALETRO, true, false, true) { IsFirstTime = !refused, Uuid = Uuid };
                var credentialsRequested = CredentialsRequested;
                if (credentialsRequested != null)
                {
                    credentialsRequested(this, new CredentialsRequestedEventArgs(credentialsViewModel));
                    await credentialsViewModel.TaskCompletion.Task.ConfigureAwait(true);
                }

                bool changed = controller.AreCredentialsSet && UnitAccess.Instance.MaevexPassword != knownPassword;
                if (changed)
                {
                    // The apply that follows reads the user's privileges from the unit as read
                    // again with the new password (a page with edits keeps its snapshot otherwise).
                    await Task.WhenAny(UnitAccess.Instance.MaevexPasswordRefresh).ConfigureAwait(true);
                    LatestSnapshot = Array.Find(UnitAccess.Instance.Monitor.Units, u => u.Uuid == Uuid) ?? LatestSnapshot;
                }

                return changed;
            }

            return true;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Runs a change (a Func&lt;Task&gt;) on the UI thread; anything else is ignored.
        /// </summary>
        protected override async void ExecuteChangeOnUIThread(object asyncFunc)
        {
            if (asyncFunc is Func<Task> change)
            {
                await change();
            }
        }

        protected abstract Task ExecuteApply();

        protected abstract Task ExecuteReboot();

        /// <summary>
        /// Follows where the unit is reached and whether it still answers.
        /// </summary>
        protected virtual void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            if (snapshot == null)
            {
                return;
            }

            CurrentUri = snapshot.UnitUri;
            UpdateAccessibility(snapshot.IsPresent, snapshot.Responsiveness);
        }

        protected abstract void UpdateDirtiness();

        protected abstract void UpdateHasInvalidSettings();

        protected abstract void UpdateHasWarningSettings();

        /// <summary>
        /// Compares the name, network, RS-232 mode and local output switches with the unit's.
        /// With updateDirtyFlags the network and RS-232 flags are updated.
        /// </summary>
        protected bool AreBaseSettingsDirty(UnitSnapshot snapshot, bool updateDirtyFlags, bool localOutputEnabled, bool hdmiOutput)
        {
            var settings = (snapshot?.Context as ContextData)?.Settings;
            if (settings == null)
            {
                return false;
            }

            bool nameDirty = FriendlyName != (settings.FriendlyName ?? string.Empty);
            bool networkDirty = IsEthernetInterfaceDirty(EthernetInterface1, settings.Network?.Ethernet1)
                                || IsEthernetInterfaceDirty(EthernetInterface2, settings.Network?.Ethernet2);
            bool rs232Dirty = settings.RS232Settings != null && (RS232EnableMode)settings.RS232Settings.EnableMode != Rs232ModeInUse;
            bool localOutputDirty = settings.LocalOutput != null
                                    && (settings.LocalOutput.Enable != localOutputEnabled
                                        || settings.LocalOutput.Hdmi != hdmiOutput
                                        || settings.LocalOutput.UseSpecificMode != UseSpecificMode);
            bool dateTimeDirty = DateTimeViewModel.IsDirty;

            if (updateDirtyFlags)
            {
                IsNetworkSettingsDirty = networkDirty;
                IsRs232Dirty = rs232Dirty;
                IsLocalOutputDirty = localOutputDirty;
            }

            return nameDirty || networkDirty || rs232Dirty || localOutputDirty || dateTimeDirty;
        }

        /// <summary>
        /// Writes the name, network, RS-232 mode and local output switches into the settings to
        /// send.
        /// </summary>
        protected void SetSettingsWithViewModel(SettingsData settings, bool localOutputEnabled, bool hdmiOutput, bool passThrough)
        {
            if (settings == null)
            {
                return;
            }

            settings.FriendlyName = FriendlyName;
            SaveEthernetInterface(EthernetInterface1, settings.Network?.Ethernet1);
            SaveEthernetInterface(EthernetInterface2, settings.Network?.Ethernet2);

            if (settings.RS232Settings != null)
            {
                settings.RS232Settings.EnableMode = (Rs232Mode)Rs232ModeInUse;
            }

            if (settings.LocalOutput != null)
            {
                settings.LocalOutput.Enable = localOutputEnabled;
                settings.LocalOutput.Hdmi = hdmiOutput;
                settings.LocalOutput.PassThrough = passThrough;
                settings.LocalOutput.UseSpecificMode = UseSpecificMode;
            }
        }

        protected void NotifyUserSettingsChanged()
        {
            NotifyExternalSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void PromptUserSettingsChanged()
        {
            PromptExternalSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only a responding or slow unit keeps the page open; any other state cancels it.
        /// </summary>
        protected void UpdateAccessibility(bool isPresent, UnitResponsiveness responsiveness)
        {
            Accessibility newAccessibility = CommonDeviceProperties.GetAccessibility(isPresent, responsiveness);

            if (newAccessibility != Accessibility.Accessible && newAccessibility != Accessibility.PresentSlowToRespond)
            {
                MainWindowControl?.InvokeCancel();
            }

            Accessibility = newAccessibility;
        }

        /// <summary>
        /// Apply and undo are offered while something valid is edited and no apply runs.
        /// </summary>
        protected void UpdateMainWindowActionStates()
        {
            if (MainWindowControl == null)
            {
                return;
            }

            MainWindowControl.IsApplyEnabled = IsDirty && !HasInvalidSettings && !ApplyInProgress;
            MainWindowControl.IsUndoChangesEnabled = IsDirty && !ApplyInProgress;
        }

        /// <summary>
        /// Called by the child editors on every user edit.
        /// </summary>
        protected void SettingsChangedHandler(object sender, EventArgs e)
        {
            UpdateDirtiness();
            UpdateHasInvalidSettings();
            UpdateHasWarningSettings();
        }

        #endregion

        #region Private methods

        private void DateTimeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SettingsChangedHandler(sender, e);
        }

        private static void LoadEthernetInterface(Sv2EthernetInterfaceViewModel viewModel, EthernetSettingsData data)
        {
            if (data == null)
            {
                return;
            }

            // Listeners are detached by the caller's order: values are loaded before SettingsChanged
            // is attached, so loading raises no edit.
            viewModel.IPv4UseDhcp = data.UseDhcp;
            viewModel.Ipv4Address = data.IPv4Address ?? string.Empty;
            viewModel.Ipv4NetMask = data.IPv4NetMask ?? string.Empty;
            viewModel.Ipv4Gateway = data.IPv4Gateway ?? string.Empty;
        }

        private static void SaveEthernetInterface(Sv2EthernetInterfaceViewModel viewModel, EthernetSettingsData data)
        {
            if (data == null)
            {
                return;
            }

            data.UseDhcp = viewModel.IPv4UseDhcp;
            if (!viewModel.IPv4UseDhcp)
            {
                data.IPv4Address = viewModel.Ipv4Address;
                data.IPv4NetMask = viewModel.Ipv4NetMask;
                data.IPv4Gateway = viewModel.Ipv4Gateway;
            }
        }

        private static bool IsEthernetInterfaceDirty(Sv2EthernetInterfaceViewModel viewModel, EthernetSettingsData data)
        {
            if (data == null)
            {
                return false;
            }

            return viewModel.IPv4UseDhcp != data.UseDhcp
                   || (!viewModel.IPv4UseDhcp
                       && (viewModel.Ipv4Address != (data.IPv4Address ?? string.Empty)
                           || viewModel.Ipv4NetMask != (data.IPv4NetMask ?? string.Empty)
                           || viewModel.Ipv4Gateway != (data.IPv4Gateway ?? string.Empty)));
        }

        #endregion
    }
}
