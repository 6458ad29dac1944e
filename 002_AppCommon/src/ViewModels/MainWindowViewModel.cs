using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AppCommon.Util;
using KVMClient;
using NLog;
using DeviceType = Extio3.Types.DeviceType;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of the main window: the list of units, the settings page of the selected
    /// unit(s), the white list and user management pages, and the state of the Apply, Undo and
    /// Cancel buttons.
    /// </summary>
    public class MainWindowViewModel : ObservableObject, IMainWindowControl
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #region Fields

        private readonly TxSettingsViewModel txSettingsViewModel;
        private readonly RxSettingsViewModel rxSettingsViewModel;
        private readonly MultiExtio3SettingsViewModel multiTxSettingsViewModel;
        private readonly MultiExtio3SettingsViewModel multiRxSettingsViewModel;
        private readonly ObservableCollection<UnitPersistedInfo> unitPersistedInfo;
        private readonly string version;
        private readonly ClientSettings clientSettings;
        private readonly Progress<UnitProgressSnapshot> addRemoveProgress;
        private readonly Sv2DecoderSettingsViewModel sv2DecoderSettingsViewModel = new Sv2DecoderSettingsViewModel();
        private readonly Sv2EncoderSettingsViewModel sv2EncoderSettingsViewModel = new Sv2EncoderSettingsViewModel();
        private readonly Sv2MultiEncoderSettingsViewModel sv2MultiEncoderSettingsViewModel = new Sv2MultiEncoderSettingsViewModel();
        private readonly MaevexEncoderSettingsViewModel maevexEncoderSettingsViewModel = new MaevexEncoderSettingsViewModel();
        private readonly MaevexDecoderSettingsViewModel maevexDecoderSettingsViewModel = new MaevexDecoderSettingsViewModel();
        private readonly MaevexMultiEncoderSettingsViewModel maevexMultiEncoderSettingsViewModel = new MaevexMultiEncoderSettingsViewModel();
        private readonly MaevexMultiDecoderSettingsViewModel maevexMultiDecoderSettingsViewModel = new MaevexMultiDecoderSettingsViewModel();
        private readonly Sv2DecoderMultiSettingsViewModel sv2DecoderMultiSettingsViewModel = new Sv2DecoderMultiSettingsViewModel();

        private readonly TxDetailsViewModel txDetailsViewModel = new TxDetailsViewModel();
        private readonly RxDetailsViewModel rxDetailsViewModel = new RxDetailsViewModel();
        private readonly Sv2DecoderDetailsViewModel sv2DecoderDetailsViewModel = new Sv2DecoderDetailsViewModel();
        private readonly GarvevikUnknownDetailsViewModel unknownDetailsViewModel = new GarvevikUnknownDetailsViewModel();

        private IList<DeviceTileViewModel> selectedDevices = new List<DeviceTileViewModel>();
        private List<string> orderedGroups = new List<string>();
        private object currentSettingsViewModel;
        private object currentDetailsViewModel;
        private bool isApplyEnabled;
        private bool isUndoChangesEnabled;
        private bool isCancelEnabled;
        private SettingPageCategory currentlyDisplayedSettingPage;
        private bool areSv2CredentialsSet;
        private bool isSv2UserLocal = true;
        private string warningMessage = string.Empty;
        private string applicationTitle = string.Empty;
        private bool isWhiteListActive;
        private bool isRequestingCredentials;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the main window view model and starts listing the units found. The units listed
        /// are kept in <paramref name="clientSettings"/>' known units, and their groups in its
        /// group order.
        /// </summary>
        public MainWindowViewModel(Sv2UsersManagementViewModel sv2UsersManagementViewModel,
                                   TxSettingsViewModel txSettingsViewModel,
                                   RxSettingsViewModel rxSettingsViewModel,
                                   MultiExtio3SettingsViewModel multiTxSettingsViewModel,
                                   MultiExtio3SettingsViewModel multiRxSettingsViewModel,
                                   WhiteListViewModel whiteListViewModel,
                                   ObservableCollection<UnitPersistedInfo> unitPersistedInfo,
                                   string version,
                                   ClientSettings clientSettings = null)
        {
            this.clientSettings = clientSettings;
            Sv2UsersManagementViewModel = sv2UsersManagementViewModel;
            this.txSettingsViewModel = txSettingsViewModel;
            this.rxSettingsViewModel = rxSettingsViewModel;
            this.multiTxSettingsViewModel = multiTxSettingsViewModel;
            this.multiRxSettingsViewModel = multiRxSettingsViewModel;
            WhiteListManagementViewModel = whiteListViewModel;
            this.unitPersistedInfo = unitPersistedInfo ?? new ObservableCollection<UnitPersistedInfo>();
            this.version = version ?? string.Empty;

            NetworkBandwidthTestViewModel = new NetworkBandwidthTestViewModel(Devices);

            // Made before any unit is listed, so it holds no group criterion (the list filters by
            // text, state and permissions only); AddDevice has it filter again when a value it reads changes.
            DevicesFilter = new UnitsFilter(Devices);

            UnitDistributionCenter.Instance.StartDiscovery();
            foreach (UnitSnapshot snapshot in UnitDistributionCenter.Instance.Units)
            {
                AddDevice(snapshot, false);
            }

            Devices.Sort();

            addRemoveProgress = new Progress<UnitProgressSnapshot>(OnUnitAddedOrRemoved);
            if (!UnitDistributionCenter.Instance.RegisterUniqueAddRemove(addRemoveProgress))
            {
                Log.Warn("Another listener already receives the units added and removed.");
            }

            // The controller asks for this from any thread when a request needs credentials and
            // none are set; the check runs on the thread that created this view model. Requests
            // made while the password window is open (it runs what is posted meanwhile) ask nothing more.
            var validateCredentialsProgress = new Progress<EventArgs>(e =>
            {
                if (!isRequestingCredentials)
                {
                    ValidateCredentials();
                }
            });
            UnitAccess.Instance.SV2Controller.ValidateCredentialsRequested += (sender, e) => ((IProgress<EventArgs>)validateCredentialsProgress).Report(e);

            UpdateApplicationTitle();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when a unit is added to <see cref="Devices"/>; the value is its uuid.
        /// </summary>
        public event EventHandler<AppAndDevice.EventArgs<string>> AddingNewDevice;

        /// <summary>
        /// Raised when a unit is removed from <see cref="Devices"/>; the value is its uuid.
        /// </summary>
        public event EventHandler<AppAndDevice.EventArgs<string>> DeviceRemoved;

        /// <summary>
        /// Raised when the user must enter credentials; the window shows the password window for
        /// the view model carried.
        /// </summary>
        public event EventHandler<AppAndDevice.EventArgs<CredentialsViewModel>> CredentialsRequested;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the units listed, sorted by group.
        /// </summary>
        public GroupSortedObservableCollection<DeviceTileViewModel> Devices { get; } =
            new GroupSortedObservableCollection<DeviceTileViewModel>();

        /// <summary>
        /// Gets the network bandwidth test view model.
        /// </summary>
        public NetworkBandwidthTestViewModel NetworkBandwidthTestViewModel { get; }

        /// <summary>
        /// Gets the filter of the device list: its search text and its state and permission toggles.
        /// </summary>
        public UnitsFilter DevicesFilter { get; }

        /// <summary>
        /// Gets the white list view model.
        /// </summary>
        public WhiteListViewModel WhiteListManagementViewModel { get; }

        /// <summary>
        /// Gets the user management view model.
        /// </summary>
        public Sv2UsersManagementViewModel Sv2UsersManagementViewModel { get; }

        /// <summary>
        /// Gets the view model of the settings page shown for the selected units, or null.
        /// </summary>
        public object CurrentSettingsViewModel
        {
            get => currentSettingsViewModel;
            private set
            {
                if (!ReferenceEquals(currentSettingsViewModel, value))
                {
                    currentSettingsViewModel = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the view model of the details pane: the live status of the one unit selected, or
        /// null.
        /// </summary>
        public object CurrentDetailsViewModel
        {
            get => currentDetailsViewModel;
            private set
            {
                if (!ReferenceEquals(currentDetailsViewModel, value))
                {
                    currentDetailsViewModel = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the apply button is enabled.
        /// </summary>
        public bool IsApplyEnabled
        {
            get => isApplyEnabled;
            set => SetField(ref isApplyEnabled, value, nameof(IsApplyEnabled));
        }

        /// <summary>
        /// Gets or sets a value indicating whether the undo button is enabled.
        /// </summary>
        public bool IsUndoChangesEnabled
        {
            get => isUndoChangesEnabled;
            set => SetField(ref isUndoChangesEnabled, value, nameof(IsUndoChangesEnabled));
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cancel button is enabled.
        /// </summary>
        public bool IsCancelEnabled
        {
            get => isCancelEnabled;
            set => SetField(ref isCancelEnabled, value, nameof(IsCancelEnabled));
        }

        /// <summary>
        /// Gets or sets which kind of page is shown.
        /// </summary>
        public SettingPageCategory CurrentlyDisplayedSettingPage
        {
            get => currentlyDisplayedSettingPage;
            set => SetField(ref currentlyDisplayedSettingPage, value, nameof(CurrentlyDisplayedSettingPage));
        }

        /// <summary>
        /// Gets or sets a value indicating whether credentials for the units are set.
        /// </summary>
        public bool AreSv2CredentialsSet
        {
            get => areSv2CredentialsSet;
            set => SetField(ref areSv2CredentialsSet, value, nameof(AreSv2CredentialsSet));
        }

        /// <summary>
        /// Gets or sets a value indicating whether the logged-in user is a local (not domain) user.
        /// </summary>
        public bool IsSv2UserLocal
        {
            get => isSv2UserLocal;
            set => SetField(ref isSv2UserLocal, value, nameof(IsSv2UserLocal));
        }

        /// <summary>
        /// Gets or sets the warning shown in the main window.
        /// </summary>
        public string WarningMessage
        {
            get => warningMessage;
            set => SetField(ref warningMessage, value ?? string.Empty, nameof(WarningMessage));
        }

        /// <summary>
        /// Gets or sets a value indicating whether the getting-started checklist's steps are all
        /// done; kept in the client settings, and the checklist opens at start while it is false.
        /// </summary>
        public bool IsFirstBootConfigurationDone
        {
            get => clientSettings?.IsFirstBootConfigurationDone ?? false;
            set
            {
                if (clientSettings != null)
                {
                    clientSettings.IsFirstBootConfigurationDone = value;
                }
            }
        }

        /// <summary>
        /// Gets the title of the main window.
        /// </summary>
        public string ApplicationTitle
        {
            get => applicationTitle;
            private set => SetField(ref applicationTitle, value, nameof(ApplicationTitle));
        }

        #endregion

        #region IMainWindowControl

        /// <summary>
        /// Leaves the page shown: its view model is deactivated and no page is shown.
        /// </summary>
        public void InvokeCancel()
        {
            DeactivateCurrent();
            selectedDevices = new List<DeviceTileViewModel>();
            IsApplyEnabled = false;
            IsUndoChangesEnabled = false;
            IsCancelEnabled = false;
            CurrentlyDisplayedSettingPage = SettingPageCategory.None;
        }

        /// <summary>
        /// Enables or disables the apply button.
        /// </summary>
        public void EnableApply(bool enable)
        {
            IsApplyEnabled = enable;
            IsUndoChangesEnabled = enable;
        }

        /// <summary>
        /// Enables or disables the cancel button.
        /// </summary>
        public void EnableCancel(bool enable)
        {
            IsCancelEnabled = enable;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the settings of the selected units: one Extio 3 unit gets its transmitter or
        /// receiver page, several units of the same kind the multi-unit page; anything else shows
        /// no page.
        /// </summary>
        /// <param name="devices">Units selected in the list.</param>
        public void SelectDevices(IList<DeviceTileViewModel> devices)
        {
            DeactivateCurrent();
            StopDetails();
            selectedDevices = devices?.ToList() ?? new List<DeviceTileViewModel>();
            ActivateSelection();
            StartDetails();
        }

        /// <summary>
        /// Applies the changes of the page shown.
        /// </summary>
        public void ExecuteApplyOnUIThread()
        {
            switch (CurrentSettingsViewModel)
            {
                case UnitSettingsViewModelBase unitSettings:
                    unitSettings.ExecuteApplyOnUIThread();
                    break;
                case Sv2DecoderMultiSettingsViewModel multiDecoders:
                    multiDecoders.ExecuteApplyOnUIThread();
                    break;
                default:
                    if (CurrentlyDisplayedSettingPage == SettingPageCategory.WhiteList)
                    {
                        WhiteListManagementViewModel.Apply();
                    }
                    else if (CurrentlyDisplayedSettingPage == SettingPageCategory.UserManagement)
                    {
                        Sv2UsersManagementViewModel.Apply();
                    }

                    break;
            }
        }

        /// <summary>
        /// Drops the changes of the page shown by loading it again from the units.
        /// </summary>
        public void UndoChanges()
        {
            if (CurrentlyDisplayedSettingPage == SettingPageCategory.WhiteList)
            {
                ActivateWhiteListManagement(orderedGroups, true);
                return;
            }

            if (CurrentlyDisplayedSettingPage == SettingPageCategory.UserManagement)
            {
                _ = StartSV2UsersManagementMonitorAsync(true);
                return;
            }

            DeactivateCurrent();
            ActivateSelection();
        }

        /// <summary>
        /// Checks that credentials are set for the units and asks for them otherwise.
        /// </summary>
        public void ValidateCredentials()
        {
            AreSv2CredentialsSet = UnitAccess.Instance.SV2Controller.AreCredentialsSet;
            string userName = UnitAccess.Instance.SV2Credentials?.UserName;
            if (!string.IsNullOrEmpty(userName))
            {
                IsSv2UserLocal = !Utilities.Internal.Shared.ADUtils.IsDomainUser(userName);
            }

            if (!AreSv2CredentialsSet)
            {
                RequestCredentials();
            }

            UpdateApplicationTitle();
        }

        /// <summary>
        /// Asks the window to request credentials from the user.
        /// </summary>
        public void RequestCredentials()
        {
            // With no credentials set the view model is a first login; otherwise the user's
            // password is changed (and pushed to the units) or another user logs in.
            var credentialsViewModel = new CredentialsViewModel(UnitURN.Extio3Tx, true, true);
            bool wasRequesting = isRequestingCredentials;
            isRequestingCredentials = true;
            try
            {
                CredentialsRequested?.Invoke(this, new AppAndDevice.EventArgs<CredentialsViewModel>(credentialsViewModel));
            }
            finally
            {
                isRequestingCredentials = wasRequesting;
            }
        }

        /// <summary>
        /// Builds the window title from the software name, its version and the user logged in.
        /// </summary>
        public void UpdateApplicationTitle()
        {
            string title = string.IsNullOrEmpty(version)
                ? StringProvider.SoftwareName
                : $"{StringProvider.SoftwareName} {version}";

            string userName = UnitAccess.Instance.SV2Credentials?.UserName;
            if (!string.IsNullOrEmpty(userName))
            {
                title = $"{title} - {userName}";
            }

            ApplicationTitle = title;
        }

        /// <summary>
        /// Shows the white list page.
        /// </summary>
        /// <param name="orderedGroupsList">Groups in the order the list shows them.</param>
        /// <param name="useAllDetectedUnits">true to include every unit found.</param>
        public void ActivateWhiteListManagement(List<string> orderedGroupsList, bool useAllDetectedUnits)
        {
            DeactivateCurrent();
            selectedDevices = new List<DeviceTileViewModel>();
            orderedGroups = orderedGroupsList ?? new List<string>();

            CurrentlyDisplayedSettingPage = SettingPageCategory.WhiteList;
            WhiteListManagementViewModel.Activate(this, orderedGroups, useAllDetectedUnits);
            isWhiteListActive = true;
            IsCancelEnabled = true;
        }

        /// <summary>
        /// Stops following the users of the units.
        /// </summary>
        /// <param name="updatePage">true when the user management page is left.</param>
        public void StopSV2UserManagementMonitor(bool updatePage)
        {
            Sv2UsersManagementViewModel.StopMonitoring();
            if (updatePage && CurrentlyDisplayedSettingPage == SettingPageCategory.UserManagement)
            {
                CurrentlyDisplayedSettingPage = SettingPageCategory.None;
            }
        }

        /// <summary>
        /// Starts following the users of the units.
        /// </summary>
        /// <param name="updatePage">true when the user management page is shown.</param>
        public async Task StartSV2UsersManagementMonitorAsync(bool updatePage)
        {
            if (updatePage)
            {
                DeactivateCurrent();
                selectedDevices = new List<DeviceTileViewModel>();
                CurrentlyDisplayedSettingPage = SettingPageCategory.UserManagement;
                IsCancelEnabled = true;
            }

            await Sv2UsersManagementViewModel.StartMonitoringAsync(this, Devices).ConfigureAwait(true);
        }

        private void ActivateSelection()
        {
            List<DeviceTileViewModel> devices = selectedDevices
                .Where(d => d.LastSnapshot != null)
                .ToList();

            if (devices.Count == 0)
            {
                CurrentlyDisplayedSettingPage = SettingPageCategory.None;
                return;
            }

            bool allTx = devices.All(d => d.LastSnapshot.Urn == UnitURN.Extio3Tx);
            bool allRx = devices.All(d => d.LastSnapshot.Urn == UnitURN.Extio3Rx);
            bool allMaevexEncoders = devices.All(d => d.LastSnapshot.Urn == UnitURN.MaevexEncoder);
            bool allMaevexDecoders = devices.All(d => d.LastSnapshot.Urn == UnitURN.MaevexDecoder);
            bool allSv2Encoders = devices.All(d => d.LastSnapshot.Urn == UnitURN.Sv2Encoder);
            bool allSv2Decoders = devices.All(d => d.LastSnapshot.Urn == UnitURN.Sv2Decoder);

            if (devices.Count == 1 && (allTx || allRx))
            {
                Extio3SettingsViewModelBase viewModel = allTx
                    ? txSettingsViewModel
                    : rxSettingsViewModel;
                CurrentlyDisplayedSettingPage = SettingPageCategory.SingleDevice;
                CurrentSettingsViewModel = viewModel;
                FollowTransmitterPreviewsSetting(viewModel as RxSettingsViewModel);
                viewModel.ActivateViewModel(devices[0].LastSnapshot, this);
                viewModel.Synchronize();
            }
            else if (allTx || allRx)
            {
                MultiExtio3SettingsViewModel viewModel = allTx ? multiTxSettingsViewModel : multiRxSettingsViewModel;
                CurrentlyDisplayedSettingPage = SettingPageCategory.MultipleDevice;
                CurrentSettingsViewModel = viewModel;
                viewModel.ActivateViewModel(new ObservableCollection<DeviceTileViewModel>(devices),
                                            this,
                                            devices[0].CommonDeviceProperties.Uuid,
                                            allTx ? DeviceType.Transmitter : DeviceType.Receiver,
                                            Devices.Select(d => d.Group).Distinct().ToList());
                FollowTransmitterPreviewsSetting(viewModel.ActiveViewModel as RxSettingsViewModel);
            }
            else if (devices.Count == 1 && GetUnitSettingsViewModel(devices[0].LastSnapshot.Urn) is UnitSettingsViewModelBase unitSettings)
            {
                CurrentlyDisplayedSettingPage = SettingPageCategory.SingleDevice;
                CurrentSettingsViewModel = unitSettings;
                unitSettings.ActivateViewModel(devices[0].LastSnapshot, this);
            }
            else if (allSv2Encoders)
            {
                CurrentlyDisplayedSettingPage = SettingPageCategory.MultipleDevice;
                CurrentSettingsViewModel = sv2MultiEncoderSettingsViewModel;
                sv2MultiEncoderSettingsViewModel.ActivateViewModel(devices.Select(d => d.LastSnapshot), this, devices[0].Uuid);
            }
            else if (allSv2Decoders)
            {
                CurrentlyDisplayedSettingPage = SettingPageCategory.MultipleDevice;
                CurrentSettingsViewModel = sv2DecoderMultiSettingsViewModel;
                sv2DecoderMultiSettingsViewModel.ActivateViewModel(devices, this, devices[0].Uuid);
            }
            else if (allMaevexEncoders)
            {
                CurrentlyDisplayedSettingPage = SettingPageCategory.MultipleDevice;
                CurrentSettingsViewModel = maevexMultiEncoderSettingsViewModel;
                maevexMultiEncoderSettingsViewModel.ActivateViewModel(devices.Select(d => d.LastSnapshot), this, devices[0].Uuid);
            }
            else if (allMaevexDecoders)
            {
                CurrentlyDisplayedSettingPage = SettingPageCategory.MultipleDevice;
                CurrentSettingsViewModel = maevexMultiDecoderSettingsViewModel;
                maevexMultiDecoderSettingsViewModel.ActivateViewModel(devices.Select(d => d.LastSnapshot), this, devices[0].Uuid);
            }
            else
            {
                CurrentlyDisplayedSettingPage = SettingPageCategory.None;
            }
        }

        /// <summary>
        /// Follows the one unit selected in the details pane, with the details view model of its kind.
        /// </summary>
        private void StartDetails()
        {
            UnitSnapshot snapshot = selectedDevices.Count == 1 ? selectedDevices[0].LastSnapshot : null;
            if (snapshot == null)
            {
                return;
            }

            if (snapshot.Urn == UnitURN.Extio3Tx)
            {
                txDetailsViewModel.StartMonitoring(snapshot);
                CurrentDetailsViewModel = txDetailsViewModel;
            }
            else if (snapshot.Urn == UnitURN.Extio3Rx)
            {
                rxDetailsViewModel.StartMonitoring(snapshot);
                CurrentDetailsViewModel = rxDetailsViewModel;
            }
            else if (snapshot.Urn == UnitURN.Sv2Decoder)
            {
                sv2DecoderDetailsViewModel.StartMonitoring(snapshot, Devices);
                CurrentDetailsViewModel = sv2DecoderDetailsViewModel;
            }
            else if (unknownDetailsViewModel.StartMonitoring(snapshot))
            {
                CurrentDetailsViewModel = unknownDetailsViewModel;
            }
        }

        private void StopDetails()
        {
            switch (CurrentDetailsViewModel)
            {
                case TxDetailsViewModel tx:
                    tx.StopMonitoring();
                    break;
                case RxDetailsViewModel rx:
                    rx.StopMonitoring();
                    break;
                case Sv2DecoderDetailsViewModel decoder:
                    decoder.StopMonitoring();
                    break;
                case GarvevikUnknownDetailsViewModel unknown:
                    unknown.StopMonitoring();
                    break;
            }

            CurrentDetailsViewModel = null;
        }

        /// <summary>
        /// Gets the settings page of one encoder or decoder unit of the kind <paramref name="urn"/>, or null.
        /// </summary>
        private UnitSettingsViewModelBase GetUnitSettingsViewModel(string urn)
        {
            if (urn == UnitURN.Sv2Decoder)
            {
                return sv2DecoderSettingsViewModel;
            }

            if (urn == UnitURN.Sv2Encoder)
            {
                return sv2EncoderSettingsViewModel;
            }

            if (urn == UnitURN.MaevexEncoder)
            {
                return maevexEncoderSettingsViewModel;
            }

            return urn == UnitURN.MaevexDecoder ? maevexDecoderSettingsViewModel : null;
        }

        private void DeactivateCurrent()
        {
            switch (CurrentSettingsViewModel)
            {
                case MultiExtio3SettingsViewModel multi:
                    multi.DeactivateViewModel();
                    break;
                case Extio3SettingsViewModelBase single:
                    single.DeactivateViewModel();
                    single.Reset();
                    break;
                case UnitSettingsViewModelBase other:
                    other.DeactivateViewModel();
                    break;
                case Sv2DecoderMultiSettingsViewModel multiDecoders:
                    multiDecoders.DeactivateViewModel();
                    break;
            }

            CurrentSettingsViewModel = null;

            if (isWhiteListActive)
            {
                WhiteListManagementViewModel.Deactivate();
                isWhiteListActive = false;
            }

            if (CurrentlyDisplayedSettingPage == SettingPageCategory.UserManagement)
            {
                Sv2UsersManagementViewModel.StopMonitoring();
            }

            IsApplyEnabled = false;
            IsUndoChangesEnabled = false;
        }

        private void OnUnitAddedOrRemoved(UnitProgressSnapshot progress)
        {
            UnitSnapshot snapshot = progress?.Snapshot;
            if (snapshot == null)
            {
                return;
            }

            switch (progress.ProgressType)
            {
                case UnitSnapshotProgressType.Added:
                    if (AddDevice(snapshot, true))
                    {
                        AddingNewDevice?.Invoke(this, new AppAndDevice.EventArgs<string>(snapshot.Uuid));
                    }

                    break;

                case UnitSnapshotProgressType.Removed:
                    DeviceTileViewModel tile = Devices.FirstOrDefault(d => d.Uuid == snapshot.Uuid);
                    KnownUnit knownUnit = clientSettings?.KnownUnits.FirstOrDefault(k => k.Uuid == snapshot.Uuid);
                    if (knownUnit != null)
                    {
                        clientSettings.KnownUnits.Remove(knownUnit);
                    }

                    if (tile != null)
                    {
                        UnitDistributionCenter.Instance.UnregisterUpdate(snapshot.Uuid, tile.UpdateFromDistribution);
                        Devices.Remove(tile);
                        DevicesFilter.FilterDevices(true);
                        DeviceRemoved?.Invoke(this, new AppAndDevice.EventArgs<string>(snapshot.Uuid));
                    }

                    break;
            }
        }

        /// <summary>
        /// Adds a tile for a unit, in the group saved for it, and follows its updates.
        /// </summary>
        private bool AddDevice(UnitSnapshot snapshot, bool sort)
        {
            if (snapshot == null || Devices.Any(d => d.Uuid == snapshot.Uuid))
            {
                return false;
            }

            UnitPersistedInfo info = unitPersistedInfo.FirstOrDefault(i => i.Uuid == snapshot.Uuid);
            if (info == null)
            {
                info = new UnitPersistedInfo(snapshot.Uuid, DeviceTileViewModel.NewUnitGroupName, unitPersistedInfo.Count);
                unitPersistedInfo.Add(info);
            }

            // The next start adds the unit again from the known units.
            if (clientSettings != null && !clientSettings.KnownUnits.Any(k => k.Uuid == snapshot.Uuid))
            {
                clientSettings.KnownUnits.Add(new KnownUnit(snapshot));
            }

            KeepGroupOrder(info.Group);

            var tile = new DeviceTileViewModel(snapshot, info.Group);
            tile.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(DeviceTileViewModel.Group))
                {
                    info.Group = tile.Group;
                    // A change inside an item of UIUnitPersistedInfo, which the settings' counter
                    // does not see.
                    clientSettings?.NotifyChange();
                    KeepGroupOrder(tile.Group);
                }
                else if (e.PropertyName == nameof(DeviceTileViewModel.IsConnectedToDevice))
                {
                    DevicesFilter.FilterDevices(true);
                }
            };
            tile.CommonDeviceProperties.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName is nameof(CommonDeviceProperties.FriendlyName) or nameof(CommonDeviceProperties.Accessibility) or nameof(CommonDeviceProperties.Permissions))
                {
                    DevicesFilter.FilterDevices(true);
                }
            };

            Devices.Add(tile);
            UnitDistributionCenter.Instance.RegisterUpdate(snapshot.Uuid, tile.UpdateFromDistribution);

            if (sort)
            {
                Devices.Sort();
            }

            DevicesFilter.FilterDevices(true);
            return true;
        }

        /// <summary>
        /// Starts <paramref name="receiver"/> with the client settings' transmitter previews choice
        /// each time its page is opened and keeps there the changes of its "Show previews" box
        /// (one handler per receiver view model).
        /// </summary>
        private void FollowTransmitterPreviewsSetting(RxSettingsViewModel receiver)
        {
            if (receiver == null || clientSettings == null)
            {
                return;
            }

            receiver.RetrieveTransmitterPreviews = !clientSettings.HideTransmitterPreviews;
            receiver.PropertyChanged -= ReceiverPropertyChanged;
            receiver.PropertyChanged += ReceiverPropertyChanged;
        }

        private void ReceiverPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RxSettingsViewModel.RetrieveTransmitterPreviews))
            {
                clientSettings.HideTransmitterPreviews = !((RxSettingsViewModel)sender).RetrieveTransmitterPreviews;
            }
        }

        /// <summary>
        /// Adds a group that is new to the saved group order, after the groups already there.
        /// </summary>
        private void KeepGroupOrder(string group)
        {
            if (clientSettings != null && !clientSettings.UIGroupOrder.Contains(group))
            {
                clientSettings.UIGroupOrder.Add(group);
            }
        }

        #endregion
    }
}
