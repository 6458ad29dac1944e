/*
 * Manages the editing of a receiver's aggregation configurations. It keeps three source
 * collections: Aggregations is the working list the user changes, BaselineAggregations is the same
 * listing as last loaded from or applied to the unit, and Transmitters supplies stream details. An
 * edit works on EditingConfiguration, a separate view model built with a deep-cloned connection
 * mapping, which CommitEdit copies back into Aggregations. Tiling and region selection run as
 * sub-modes inside an edit; each first saves a CachedEditingConfiguration so that ending without
 * accepting can roll back. Unit snapshots arrive through UpdateUnitSnapshot and Synchronize. Most
 * changes end in UpdateDirtyAndInvalidStates, which recomputes IsDirty and HasInvalidSettings and
 * raises DirtyStateUpdated when either one changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.ComponentModel;

using AppAndDevice;

using Extio3.Types;
using KVMClient;
using System.Windows;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The class is not partial, so SignalPropertyChanged and the ObservablePropertyChanged event
    /// used throughout are inherited from ObservableObject. The property setters below raise a
    /// notification only when the value actually changes, unless a setter says otherwise.
    /// </summary>
    public class RxAggregationsViewModel : ObservableObject
    {
        /// <summary>
        /// Selects which of the three audio region-selection flags BeginTiledAudioSelection sets.
        /// RS-232 region selection has its own Begin and End pair and is not a member of this enum.
        /// </summary>
        public enum AudioType
        {
            Headphone,
            LineOut,
            BackChannelDestination
        }

        /// <summary>
        /// Base text for new aggregation names. GetNewAggregationName appends 1, 2 and so on to it
        /// until the result collides with no existing name.
        /// </summary>
        private readonly string defaultAggregationConfigName = StringProvider.LoadString("AggregationEditor_NewConfigName");
        private readonly Version minimumAggregationFirmwareVersion = new Version(3, 2, 0 , 0);

        /// <summary>
        /// A value of -1 means no tiling session is running. Any other value is a 1-based output
        /// index; BeginTiling subtracts 1 from it to get the port index.
        /// </summary>
        private int tilingOutputIndex = -1;
        /// <summary>
        /// Holds the names present in Aggregations at the moment BeginEdit ran. EndEdit and Reset
        /// clear it.
        /// </summary>
        private HashSet<string> aggregationConfigNames = new HashSet<string>();
        private ObservableCollection<DisplayOutputLayoutRegions> availableTiledLayouts = new ObservableCollection<DisplayOutputLayoutRegions>();
        /// <summary>
        /// Used only as a starting value. Once an edit begins, UpdateAvailableAudioOutputSources
        /// replaces the whole collection with a list that depends on whether the edited mapping is
        /// tiled.
        /// </summary>
        private ObservableCollection<AudioOutputSource> availableAudioOutputSources = new ObservableCollection<AudioOutputSource>(EnumHelper.GetValuesExcept(AudioOutputSource.MUTE));
        /// <summary>
        /// During tiling this holds one entry per region of TiledLayout. During audio region
        /// selection it holds one entry per region of each tiled output.
        /// </summary>
        private ObservableCollection<RxRegionAudioPlaybackSelection> availableTiledAudioSources = new ObservableCollection<RxRegionAudioPlaybackSelection>();
        private ObservableCollection<RxRS232Destination> availableRS232Destinations = new ObservableCollection<RxRS232Destination>();
        /// <summary>
        /// Holds the region view models of the output being tiled, in region order. UpdateEdit
        /// turns them into the stream list of that output's TILED layout.
        /// </summary>
        private ObservableCollection<RxThumbnailInfoViewModel> tiledViewModels = new ObservableCollection<RxThumbnailInfoViewModel>();
        /// <summary>
        /// Holds the read-only region view models of every tiled output during a region selection,
        /// keyed by the 1-based output index. The Reset*RegionSelection methods walk these entries
        /// to move the highlight.
        /// </summary>
        private Dictionary<int, ObservableCollection<RxThumbnailInfoViewModel>> tiledViewModelsByOutputIndex = new Dictionary<int, ObservableCollection<RxThumbnailInfoViewModel>>();
        /// <summary>
        /// Holds the layout definition of each tiled output during a region selection, using the
        /// same 1-based keys as tiledViewModelsByOutputIndex.
        /// </summary>
        private Dictionary<int, DisplayOutputLayoutRegions> displayOutputLayoutsByOutputIndex = new Dictionary<int, DisplayOutputLayoutRegions>();
        /// <summary>
        /// Filled by BeginRS232RegionSelection with one entry per region of every tiled output, and
        /// cleared by EndRS232RegionSelection.
        /// </summary>
        private ObservableCollection<RxRegionSelection> availableRS232DestinationRegions = new ObservableCollection<RxRegionSelection>();

        /// <summary>
        /// The event is static, so every subscriber hears it from any instance. It is raised after
        /// the edited aggregation is reloaded from the unit. The bool is true when no
        /// region-selection mode was resumed, which tells the listener to refresh or reopen the
        /// selection window itself.
        /// </summary>
        public static event EventHandler<AppAndDevice.EventArgs<bool>> RefreshSelectionWindowRequested;
        /// <summary>
        /// Raised only by UpdateDirtyAndInvalidStates, and only when IsDirty or HasInvalidSettings
        /// has actually changed.
        /// </summary>
        public event EventHandler<EventArgs> DirtyStateUpdated;

        /// <summary>
        /// Non-null exactly while an edit is open; EditInProgress tests this. Its connection
        /// mapping is a deep clone, so changes made here do not reach the matching entry in
        /// Aggregations until CommitEdit runs.
        /// </summary>
        public RxAggregationSourceViewModel EditingConfiguration { get; set; }
        /// <summary>
        /// Snapshot taken by BeginTiling, BeginTiledAudioSelection and BeginRS232RegionSelection.
        /// It holds copied thumbnails and a deep-cloned mapping. The matching End method restores
        /// from it when changes are rejected, then sets it back to null.
        /// </summary>
        public RxAggregationSourceViewModel CachedEditingConfiguration { get; set; }

        public bool EditInProgress => EditingConfiguration != null;
        /// <summary>
        /// Each of these four flags is set by a Begin* selection method and cleared by the matching
        /// End method. UpdateEdit reads them to decide whether the selected region is written into
        /// the mapping or the stored region is kept.
        /// </summary>
        public bool HeadphoneRegionSelectInProgress { get; set; }
        public bool LineOutRegionSelectInProgress { get; set; }
        public bool BackChannelRegionSelectInProgress { get; set; }
        public bool RS232DestinationRegionSelectInProgress { get; set; }

        /// <summary>
        /// Returns the first aggregation in the working list. It is null when the list is empty or
        /// when that first entry is not an RxAggregationSourceViewModel.
        /// </summary>
        public RxAggregationSourceViewModel DefaultItemToSelect
        {
            get
            {
                if (Aggregations.Sources.Count > 0)
                {
                    return Aggregations.Sources[0] as RxAggregationSourceViewModel;
                }
                return null;
            }
        }

        /// <summary>
        /// Set to true when ApplyInternalAsync starts. It is reset only by the
        /// LatestAggregationsMark setter, when the unit reports a different aggregations mark.
        /// </summary>
        public bool AggregationChangesInProgress { get; private set; }

        /// <summary>
        /// True from the end of ActivateViewModel until DeactivateViewModel. It controls whether
        /// snapshots are forwarded to the child collections and whether a layout change reloads
        /// Aggregations.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Set by the AggregationLoadingCompleted handler when BaselineAggregations reports that
        /// loading has finished.
        /// </summary>
        public bool BaselineAggregationsLoaded { get; private set; } = false;

        /// <summary>
        /// Set by the same handler for Aggregations. LoadingInProgress clears only after both flags
        /// are true.
        /// </summary>
        public bool AggregationsLoaded { get; private set; } = false;

        private bool loadingInProgress = false;
        /// <summary>
        /// While this is true, UpdateIsDirty and UpdateHasInvalidSettings return false without
        /// recomputing anything, and UpdateIsTilingInvalid forces its flag to false. This stops
        /// half-loaded lists from being reported as dirty.
        /// </summary>
        public bool LoadingInProgress
        {
            get { return loadingInProgress; }
            set
            {
                if (value != loadingInProgress)
                {
                    loadingInProgress = value;
                    SignalPropertyChanged("LoadingInProgress");
                }
            }
        }

        /// <summary>
        /// This setter has no equality check, so each rebuild in UpdateAvailableAudioOutputSources
        /// raises a notification even when the contents are the same.
        /// </summary>
        public ObservableCollection<AudioOutputSource> AvailableAudioOutputSources
        {
            get
            {
                return availableAudioOutputSources;
            }
            set
            {
                availableAudioOutputSources = value;
                SignalPropertyChanged("AvailableAudioOutputSources");
            }
        }

        private bool isDirty = false;
        /// <summary>
        /// Computed only by UpdateIsDirty. It compares the open edit with its source, and the
        /// working list with the baseline.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                if (value != isDirty)
                {
                    isDirty = value;
                    SignalPropertyChanged("IsDirty");
                }
            }
        }

        private bool tilingInProgress = false;
        public bool TilingInProgress
        {
            get { return tilingInProgress; }
            set
            {
                if (tilingInProgress != value)
                {
                    tilingInProgress = value;
                    SignalPropertyChanged("TilingInProgress");
                }
            }
        }

        private bool hasInvalidSettings = false;
        /// <summary>
        /// Computed by UpdateHasInvalidSettings. It is true only while an edit is open and that
        /// edit fails at least one check.
        /// </summary>
        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            set
            {
                if (hasInvalidSettings != value)
                {
                    hasInvalidSettings = value;
                    SignalPropertyChanged("HasInvalidSettings");
                }
            }
        }

        private bool isTilingInvalid = false;
        /// <summary>
        /// Computed by UpdateIsTilingInvalid. It is true during tiling when the output being tiled
        /// has no TILED layout in the edited mapping, for example before any region has been given
        /// a transmitter.
        /// </summary>
        public bool IsTilingInvalid
        {
            get { return isTilingInvalid; }
            set
            {
                if (isTilingInvalid != value)
                {
                    isTilingInvalid = value;
                    SignalPropertyChanged("IsTilingInvalid");
                }
            }
        }

        private PhysicalMonitorsLayout physicalMonitorsLayout;
        /// <summary>
        /// When this instance is active, a changed layout reloads the working aggregations.
        /// UpdatePhysicalLayout sets this property and then reloads both collections itself.
        /// </summary>
        public PhysicalMonitorsLayout PhysicalMonitorsLayout
        {
            get => physicalMonitorsLayout;
            set
            {
                if (value != physicalMonitorsLayout)
                {
                    physicalMonitorsLayout = value;
                    SignalPropertyChanged("PhysicalMonitorsLayout");

                    if (IsActive)
                    {
                        Aggregations.ReloadAggregations();
                    }
                }
            }
        }

        private bool localAggregationsExist = false;
        /// <summary>
        /// Set from the unit query in UpdateLocalAggregations. While it stays true, every
        /// UpdateUnitSnapshot call queries the unit again.
        /// </summary>
        public bool LocalAggregationsExist
        {
            get => localAggregationsExist;
            set
            {
                if (value != localAggregationsExist)
                {
                    localAggregationsExist = value;
                    SignalPropertyChanged("LocalAggregationsExist");
                }
            }
        }

        private bool duplicateName = false;
        /// <summary>
        /// Set by ValidateConfigurationName when another aggregation with a different ConnectionId
        /// already uses the edited name.
        /// </summary>
        public bool DuplicateName
        {
            get => duplicateName;
            set
            {
                if (value != duplicateName)
                {
                    duplicateName = value;
                    SignalPropertyChanged("DuplicateName");
                }
            }
        }

        private bool invalidName = false;
        /// <summary>
        /// Set by ValidateConfigurationName when the name is blank or contains a character that is
        /// invalid in a file name.
        /// </summary>
        public bool InvalidName
        {
            get => invalidName;
            set
            {
                if (value != invalidName)
                {
                    invalidName = value;
                    SignalPropertyChanged("InvalidName");
                }
            }
        }

        private bool invalidConfiguration = false;
        /// <summary>
        /// Set by ValidateEditingConfiguration when tiled outputs are mixed with transmitter or
        /// dynamic outputs.
        /// </summary>
        public bool InvalidConfiguration
        {
            get => invalidConfiguration;
            set
            {
                if (value != invalidConfiguration)
                {
                    invalidConfiguration = value;
                    SignalPropertyChanged("InvalidConfiguration");
                }
            }
        }

        private bool audioDisabledOnDevice = false;
        /// <summary>
        /// Copied from the snapshot's CommonSettings.DisableAudio in UpdateUnitSnapshot.
        /// </summary>
        public bool AudioDisabledOnDevice
        {
            get => audioDisabledOnDevice;
            set
            {
                if (audioDisabledOnDevice != value)
                {
                    audioDisabledOnDevice = value;
                    SignalPropertyChanged(nameof(this.AudioDisabledOnDevice));
                }
            }
        }

        private DisplayOutputLayoutRegions tiledLayout;
        /// <summary>
        /// The order in this setter matters. AdjustTiledViewModels runs first so that
        /// TiledViewModels matches the new region count before UpdateEdit rebuilds the stream list
        /// from it. Switching from a four-region layout to a two-region one drops the last two
        /// region view models, so the written TILED layout has two streams.
        /// </summary>
        public DisplayOutputLayoutRegions TiledLayout
        {
            get => tiledLayout;
            set
            {
                if (tiledLayout != value)
                {
                    tiledLayout = value;
                    AdjustTiledViewModels();
                    SignalPropertyChanged("TiledLayout");
                    UpdateEdit();
                }
            }
        }

        private RxRegionAudioPlaybackSelection tiledDisplayAudioSource;
        /// <summary>
        /// The region chosen as the audio source. During tiling, UpdateEdit stores its RegionId as
        /// AudioSourceIndex. During audio region selection, UpdateEdit copies it into the
        /// headphone, line-out or back-channel region. Setting it always runs UpdateEdit, which
        /// returns early while a Begin* method is initializing.
        /// </summary>
        public RxRegionAudioPlaybackSelection TiledDisplayAudioSource
        {
            get => tiledDisplayAudioSource;
            set
            {
                if (tiledDisplayAudioSource != value)
                {
                    tiledDisplayAudioSource = value;
                    SignalPropertyChanged("TiledDisplayAudioSource");
                    UpdateEdit();
                }
            }
        }

        private RxRegionSelection rs232DestinationRegion;

        /// <summary>
        /// The region chosen during RS-232 region selection. UpdateEdit writes it into the mapping
        /// only while RS232DestinationRegionSelectInProgress is set.
        /// </summary>
        public RxRegionSelection RS232DestinationRegion
        {
            get => rs232DestinationRegion;
            set
            {
                if (rs232DestinationRegion != value)
                {
                    rs232DestinationRegion = value;
                    SignalPropertyChanged("RS232DestinationRegion");
                    UpdateEdit();
                }
            }
        }

        /// <summary>
        /// Holds the non-default tiled layouts reported by the unit. ActivateViewModel appends to
        /// it without clearing it first, so Reset empties it before a new activation.
        /// </summary>
        public ObservableCollection<DisplayOutputLayoutRegions> AvailableTiledLayouts
        {
            get => availableTiledLayouts;
            set
            {
                if (availableTiledLayouts != value)
                {
                    availableTiledLayouts = value;
                    SignalPropertyChanged("AvailableTiledLayouts");
                }
            }
        }

        public ObservableCollection<RxRegionAudioPlaybackSelection> AvailableTiledAudioSources
        {
            get => availableTiledAudioSources;
            set
            {
                if (availableTiledAudioSources != value)
                {
                    availableTiledAudioSources = value;
                    SignalPropertyChanged("AvailableTiledAudioSources");
                }
            }
        }

        public ObservableCollection<RxRS232Destination> AvailableRS232Destinations
        {
            get => availableRS232Destinations;
            set
            {
                if (availableRS232Destinations != value)
                {
                    availableRS232Destinations = value;
                    SignalPropertyChanged("AvailableRS232Destinations");
                }
            }
        }

        public ObservableCollection<RxRegionSelection> AvailableRS232DestinationRegions
        {
            get => availableRS232DestinationRegions;
            set
            {
                if (availableRS232DestinationRegions != value)
                {
                    availableRS232DestinationRegions = value;
                    SignalPropertyChanged(nameof(this.AvailableRS232DestinationRegions));
                }
            }
        }

        private bool availableTiledLayoutsExist = false;
        /// <summary>
        /// Set once in ActivateViewModel, after the layout list has been filled, and cleared by
        /// Reset.
        /// </summary>
        public bool AvailableTiledLayoutsExist
        {
            get => availableTiledLayoutsExist;
            set
            {
                if (availableTiledLayoutsExist != value)
                {
                    availableTiledLayoutsExist = value;
                    SignalPropertyChanged("AvailableTiledLayoutsExist");
                }
            }
        }

        private bool isTilingSupported = true;
        /// <summary>
        /// Set from DetailedDeviceType.IsQuad() on every snapshot. It stays true until the first
        /// snapshot arrives.
        /// </summary>
        public bool IsTilingSupported
        {
            get => isTilingSupported;
            set
            {
                if (isTilingSupported != value)
                {
                    isTilingSupported = value;
                    SignalPropertyChanged("IsTilingSupported");
                }
            }
        }

        private bool isEditingAggregationTiled = false;

        /// <summary>
        /// True when the edited mapping has at least one TILED output. BeginEdit, UpdateEdit and
        /// the refresh handler recompute it.
        /// </summary>
        public bool IsEditingAggregationTiled
        {
            get { return isEditingAggregationTiled; }
            set
            {
                if (isEditingAggregationTiled != value)
                {
                    isEditingAggregationTiled = value;
                    SignalPropertyChanged("IsEditingAggregationTiled");
                }
            }
        }

        private bool isSupportedByFirmwareRevision = false;
        /// <summary>
        /// Set by UpdateUnitSnapshot from the firmware comparison described at
        /// minimumAggregationFirmwareVersion.
        /// </summary>
        public bool IsSupportedByFirmwareRevision
        {
            get => isSupportedByFirmwareRevision;
            set
            {
                if (isSupportedByFirmwareRevision != value)
                {
                    isSupportedByFirmwareRevision = value;
                    SignalPropertyChanged("IsSupportedByFirmwareRevision");
                }
            }
        }

        /// <summary>
        /// The most recent unit snapshot. BeginEdit, UpdateLocalAggregations and
        /// MigrateLocalConfigurationsAsync read its Uuid without a null check, so a snapshot must
        /// have arrived first.
        /// </summary>
        private KVMClient.UnitSnapshot latestSnapshot;

        /// <summary>
        /// True while BeginTiling is running. While it is set, the TiledLayout and
        /// TiledDisplayAudioSource assignments made inside BeginTiling neither resize the region
        /// list nor trigger an UpdateEdit rebuild from a half-built TiledViewModels.
        /// </summary>
        private bool tilingInitInProgress = false;
        /// <summary>
        /// Serves the same purpose for the region-selection Begin methods. Their assignments to
        /// TiledDisplayAudioSource or RS232DestinationRegion would otherwise run UpdateEdit before
        /// the selection lists are ready.
        /// </summary>
        private bool initializingRegionSelection = false;

        /// <summary>
        /// The value -1 means no mark has been received yet. The mark comes from
        /// RxInformation.AggregationsMark in each snapshot.
        /// </summary>
        private long latestAggregationsMark = -1;
        public long LatestAggregationsMark
        {
            get => latestAggregationsMark;
            // When a different mark is stored, the unit has processed a change, so
            // AggregationChangesInProgress is cleared here. This ends the flag that
            // ApplyInternalAsync set.
            private set
            {
                if (latestAggregationsMark != value)
                {
                    latestAggregationsMark = value;
                    // Mark processed, changes can be enabled.
                    AggregationChangesInProgress = false;
                    SignalPropertyChanged("LatestAggregationsMark");
                }
            }
        }

        public ObservableCollection<RxThumbnailInfoViewModel> TiledViewModels
        {
            get => tiledViewModels;
            set
            {
                if (tiledViewModels != value)
                {
                    tiledViewModels = value;
                    SignalPropertyChanged("TiledViewModels");
                }
            }
        }

        /// <summary>
        /// Replacing this dictionary raises a notification, but the Begin and End selection methods
        /// only clear and refill the existing instance.
        /// </summary>
        public Dictionary<int, ObservableCollection<RxThumbnailInfoViewModel>> TiledViewModelsByOutputIndex
        {
            get => tiledViewModelsByOutputIndex;
            set
            {
                if (tiledViewModelsByOutputIndex != value)
                {
                    tiledViewModelsByOutputIndex = value;
                    SignalPropertyChanged("TiledViewModelsByOutputIndex");
                }
            }
        }

        public Dictionary<int, DisplayOutputLayoutRegions> DisplayOutputLayoutsByOutputIndex
        {
            get => displayOutputLayoutsByOutputIndex;
            set
            {
                if (displayOutputLayoutsByOutputIndex != value)
                {
                    displayOutputLayoutsByOutputIndex = value;
                    SignalPropertyChanged("DisplayOutputLayoutsByOutputIndex");
                }
            }
        }

        public int TilingOutputIndex
        {
            get => tilingOutputIndex;
            set
            {
                if (tilingOutputIndex != value)
                {
                    tilingOutputIndex = value;
                    SignalPropertyChanged("TilingOutputIndex");
                }
            }
        }

        /// <summary>
        /// Aggregations is the list the user edits. BaselineAggregations is the reference that
        /// UpdateIsDirty compares it against. Transmitters provides the thumbnail details used to
        /// fill in region and output view models.
        /// </summary>
        public RxSourcesViewModel Aggregations { get; } = new RxSourcesViewModel(true);

        public RxSourcesViewModel Transmitters { get; } = new RxSourcesViewModel(false);

        public RxSourcesViewModel BaselineAggregations { get; private set; } = new RxSourcesViewModel(true);

        public AggregationInfoViewModel InfoViewModel { get; } = new AggregationInfoViewModel();

        /// <summary>
        /// This is async void, so the caller resumes at the first await and cannot tell when
        /// activation has finished. IsActive and the property-changed subscription are set only at
        /// the very end.
        /// </summary>
        public async void ActivateViewModel(IMainWindowControl windowControl, UnitSnapshot initialSnapshot)
        {
            // Set first so that the dirty and invalid checks triggered during setup return false
            // instead of judging half-loaded lists.
            LoadingInProgress = true;

            // These are static events. DeactivateViewModel must remove the same handlers,
            // otherwise this instance keeps receiving notifications raised by any
            // RxSourcesViewModel or any edit copy.
            RxSourcesViewModel.AggregationUpdated += RxSourcesViewModel_AggregationUpdated;
            RxSourcesViewModel.AggregationLoadingCompleted += RxSourcesViewModel_AggregationLoadingCompleted;
            RxAggregationSourceViewModel.RefreshEditionViewModelRequested += RxAggregationSourceViewModel_RefreshEditionViewModelRequested;

            var information = initialSnapshot?.Context?.RxInformation;
            var rxSettings = initialSnapshot?.Context?.RxSettings;
            // Only the RxInformation is null-checked here. Because IsActive is still false,
            // assigning PhysicalMonitorsLayout here does not reload the aggregations.
            if (information != null)
            {
                PhysicalMonitorsLayout = rxSettings.PhysicalMonitorsLayout;
                LatestAggregationsMark = information.AggregationsMark;
            }

            // The listing is used only to decide whether to wait for loading to finish. If the
            // list is null or empty, no load is expected and LoadingInProgress drops at once.
            // Otherwise it stays true until the loading-completed handler has seen both
            // aggregation collections finish.
            var aggregationConfigs = await UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(initialSnapshot?.Uuid, initialSnapshot?.UnitUri, CancellationToken.None);
            if (aggregationConfigs != null)
            {
                LoadingInProgress = aggregationConfigs.Count > 0;
            }
            else
            {
                LoadingInProgress = false;
            }

            // Both aggregation collections start from the same snapshot in AggregationsOnly mode,
            // which gives the baseline and the working list the same starting content.
            Aggregations.ActivateViewModel(windowControl, initialSnapshot, RxSourcesViewModel.SourcesMode.AggregationsOnly);
            BaselineAggregations.ActivateViewModel(windowControl, initialSnapshot, RxSourcesViewModel.SourcesMode.AggregationsOnly);
            Transmitters.ActivateViewModel(windowControl, initialSnapshot, RxSourcesViewModel.SourcesMode.TransmittersOnly);

            var getDisplayOutputLayoutListResult = await UnitAccess.Instance.SV2Controller.GetDisplayOutputLayoutRegionsAsync(initialSnapshot?.Uuid, initialSnapshot?.UnitUri, CancellationToken.None);
            // On a failed or null result the layout list is left unchanged. The default layout is
            // skipped, so only real tiled layouts can be offered.
            if (getDisplayOutputLayoutListResult?.Item1.IsSuccess == true)
            {
                foreach (var layout in getDisplayOutputLayoutListResult.Item2)
                {
                    if (layout.Id != DisplayOutputLayoutRegions.Default.Id)
                    {
                        this.AvailableTiledLayouts.Add(layout);
                    }
                }
            }

            AvailableTiledLayoutsExist = this.AvailableTiledLayouts.Count > 0;

            if (AvailableTiledLayouts.Count > 0)
            {
                // Selecting the first layout runs the TiledLayout setter. Its
                // AdjustTiledViewModels and UpdateEdit calls do nothing here because neither
                // tiling nor an edit is active.
                TiledLayout = this.AvailableTiledLayouts.First();
            }

            // UpdateUnitSnapshot sets latestSnapshot, which UpdateLocalAggregations then reads.
            // Because IsActive is still false, the snapshot is not forwarded again to the
            // collections activated above. UpdateLocalAggregations runs without being awaited.
            UpdateUnitSnapshot(initialSnapshot);
            UpdateLocalAggregations();

            IsActive = true;
            // Attached last, so the property changes made during activation do not trigger
            // validation.
            ObservablePropertyChanged += ObservablePropertyChangedHandler;
        }

        /// <summary>
        /// Reverses ActivateViewModel: it detaches the static and property-changed handlers and
        /// deactivates the three collections and both edit copies. Clearing EditingConfiguration
        /// makes EditInProgress false.
        /// </summary>
        public void DeactivateViewModel()
        {
            RxSourcesViewModel.AggregationUpdated -= RxSourcesViewModel_AggregationUpdated;
            RxSourcesViewModel.AggregationLoadingCompleted -= RxSourcesViewModel_AggregationLoadingCompleted;
            RxAggregationSourceViewModel.RefreshEditionViewModelRequested -= RxAggregationSourceViewModel_RefreshEditionViewModelRequested;
            ObservablePropertyChanged -= ObservablePropertyChangedHandler;

            Aggregations.DeactivateViewModel();
            BaselineAggregations.DeactivateViewModel();
            Transmitters.DeactivateViewModel();

            EditingConfiguration?.DeactivateViewModel();
            CachedEditingConfiguration?.DeactivateViewModel();

            EditingConfiguration = null;

            IsActive= false;
        }

        /// <summary>
        /// A null snapshot is ignored. latestSnapshot is stored before UpdateUnitSnapshot runs, so
        /// that method compares the snapshot with itself, finds no physical-layout change, and does
        /// not call UpdatePhysicalLayout.
        /// </summary>
        public void Synchronize(UnitSnapshot snapshot)
        {
            if (snapshot != null)
            {
                latestSnapshot = snapshot;

                UpdateUnitSnapshot(latestSnapshot);
            }
        }

        /// <summary>
        /// EndEdit runs first so the edit copy is deactivated and its TransmitterUpdated handler is
        /// removed before the flags are cleared. The working flags and collections return to their
        /// starting values. The three source collections, PhysicalMonitorsLayout and the stored
        /// snapshot are left as they are.
        /// </summary>
        public void Reset()
        {
            EndEdit(false);

            DuplicateName = false;
            InvalidName = false;
            InvalidConfiguration = false;
            LocalAggregationsExist = false;
            aggregationConfigNames.Clear();

            IsDirty = false;
            HasInvalidSettings = false;
            IsTilingInvalid = false;
            AvailableTiledLayoutsExist = false;
            TilingOutputIndex = -1;

            CachedEditingConfiguration = null;
            EditingConfiguration = null;
            TilingInProgress = false;
            IsEditingAggregationTiled = false;

            HeadphoneRegionSelectInProgress = false;
            LineOutRegionSelectInProgress = false;
            BackChannelRegionSelectInProgress = false;
            RS232DestinationRegionSelectInProgress = false;

            IsTilingSupported = true;
            AudioDisabledOnDevice = false;

            // Clearing AvailableTiledLayouts matters because ActivateViewModel appends layouts
            // without clearing first.
            AvailableTiledLayouts.Clear();
            TiledViewModels.Clear();
            TiledViewModelsByOutputIndex.Clear();
            DisplayOutputLayoutsByOutputIndex.Clear();

            BaselineAggregationsLoaded = false;
            AggregationsLoaded = false;
            LoadingInProgress = false;
        }

        /// <summary>
        /// Rebuilds the audio choices to fit the edited mapping and coerces current selections that
        /// no longer fit. It does nothing when no edit is open.
        /// </summary>
        public void UpdateAvailableAudioOutputSources()
        {
            if (EditInProgress)
            {
                // When any output is tiled, only mute, dynamic content and the two tiled-region
                // sources are offered.
                if (EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.Any(c => c.Value.Layout == DisplayOutputLayoutType.TILED))
                {
                    AvailableAudioOutputSources = new ObservableCollection<AudioOutputSource>()
                    {
                        AudioOutputSource.MUTE,
                        AudioOutputSource.RX_DYNAMIC_CONTENT,
                        AudioOutputSource.RX_TILEDLAYOUT_REGION_1,
                        AudioOutputSource.RX_TILEDLAYOUT_REGION_2,
                    };

                    // The membership test reads the mapping's values, while the fixes go through
                    // the view-model properties. A headphone source outside the tiled set becomes
                    // dynamic content, but a line-out source outside it becomes mute.
                    if (!AvailableAudioOutputSources.Contains(this.EditingConfiguration.ConnectionMapping.HeadphoneAudioSource))
                    {
                        this.EditingConfiguration.HeadphoneAudioSource = AudioOutputSource.RX_DYNAMIC_CONTENT;
                    }

                    if (!AvailableAudioOutputSources.Contains(this.EditingConfiguration.ConnectionMapping.LineoutAudioSource))
                    {
                        this.EditingConfiguration.LineOutAudioSource = AudioOutputSource.MUTE;
                    }
                }
                else
                {
                    // In the non-tiled case, the detailed device type Encore_2e4d_Tiled__Quad_
                    // adds the two audio-channel entries and the two extended-content entries. All
                    // other device types get the shorter list.
                    bool isQuad = latestSnapshot?.DetailedDeviceType == DetailedDeviceType.Encore_2e4d_Tiled__Quad_;
                    AvailableAudioOutputSources = new ObservableCollection<AudioOutputSource>()
                    {
                        AudioOutputSource.MUTE,
                        AudioOutputSource.OMIT,
                        AudioOutputSource.BREAK
                    };

                    if (isQuad)
                    {
                        AvailableAudioOutputSources.Add(AudioOutputSource.RX_AUDIO_CHANNEL_1);
                        AvailableAudioOutputSources.Add(AudioOutputSource.RX_AUDIO_CHANNEL_2);
                    }
                    AvailableAudioOutputSources.Add(AudioOutputSource.RX_DYNAMIC_CONTENT);
                    AvailableAudioOutputSources.Add(AudioOutputSource.RX_CONFIGURED_DISPLAY_BREAK_AWARE);
                    AvailableAudioOutputSources.Add(AudioOutputSource.RX_CONFIGURED_DISPLAY_BREAK);
                    if (isQuad)
                    {
                        AvailableAudioOutputSources.Add(AudioOutputSource.RX_EXTENDED_CONTENT_BREAK_AWARE);
                        AvailableAudioOutputSources.Add(AudioOutputSource.RX_EXTENDED_CONTENT_BREAK);
                    }

                    // Leaving tiling makes the tiled-region selections meaningless. Headphone
                    // falls back to dynamic content, line out to mute, and a tiled back-channel
                    // destination to dynamic content.
                    if (this.EditingConfiguration.ConnectionMapping.HeadphoneAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_2 ||
                        this.EditingConfiguration.ConnectionMapping.HeadphoneAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1)
                    {
                        this.EditingConfiguration.HeadphoneAudioSource = AudioOutputSource.RX_DYNAMIC_CONTENT;
                    }

                    if (this.EditingConfiguration.ConnectionMapping.LineoutAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_2 ||
                        this.EditingConfiguration.ConnectionMapping.LineoutAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1)
                    {
                        this.EditingConfiguration.LineOutAudioSource = AudioOutputSource.MUTE;
                    }

                    if (this.EditingConfiguration.ConnectionMapping.AudioBackChannelDestination == RxBackChannelAudioDestination.TILED_LAYOUT_REGION)
                    {
                        this.EditingConfiguration.BackChannelDestination = RxBackChannelAudioDestination.DYNAMIC_CONTENT;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the RS-232 destination choices in the same way as the audio choices. The tiled
        /// branch is taken when the first TILED output found has a key other than
        /// RxDisplayOutputId.NONE.
        /// </summary>
        public void UpdateAvailableRS232Destinations()
        {
            if (EditInProgress)
            {
                var tiledOutputLayout = this.EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.FirstOrDefault(c => c.Value.Layout == DisplayOutputLayoutType.TILED);
                if (tiledOutputLayout.Key != RxDisplayOutputId.NONE)
                {
                    AvailableRS232Destinations = new ObservableCollection<RxRS232Destination>()
                    {
                        RxRS232Destination.NONE,
                        RxRS232Destination.TILED_LAYOUT
                    };
                    // Destinations that follow a display or extended content are not offered while
                    // an output is tiled. The destination switches to TILED_LAYOUT, aimed at
                    // region 0 of the tiled output.
                    if (this.EditingConfiguration.Rs232Destination == RxRS232Destination.CONFIGURED_DISPLAY_OUTPUT_BREAK_AWARE ||
                        this.EditingConfiguration.Rs232Destination == RxRS232Destination.CONFIGURED_DISPLAY_OUTPUT_BREAK ||
                        this.EditingConfiguration.Rs232Destination == RxRS232Destination.EXTENDED_CONTENT_BREAK_AWARE ||
                        this.EditingConfiguration.Rs232Destination == RxRS232Destination.EXTENDED_CONTENT_BREAK)
                    {
                        this.EditingConfiguration.Rs232Destination = RxRS232Destination.TILED_LAYOUT;
                        var rs232DisplayLayout = tiledOutputLayout.Key;
                        var regionSelection = new RxRegionSelection
                        {
                            DisplayOutputId = rs232DisplayLayout,
                            RegionId = 0
                        };
                        this.EditingConfiguration.Rs232DestinationRegion = regionSelection;
                    }
                }
                else
                {
                    bool isQuad = latestSnapshot?.DetailedDeviceType == DetailedDeviceType.Encore_2e4d_Tiled__Quad_;
                    AvailableRS232Destinations = new ObservableCollection<RxRS232Destination>()
                    {
                        RxRS232Destination.NONE,
                        RxRS232Destination.CONFIGURED_DISPLAY_OUTPUT_BREAK_AWARE,
                        RxRS232Destination.CONFIGURED_DISPLAY_OUTPUT_BREAK
                    };

                    if (isQuad)
                    {
                        AvailableRS232Destinations.Add(RxRS232Destination.EXTENDED_CONTENT_BREAK_AWARE);
                        AvailableRS232Destinations.Add(RxRS232Destination.EXTENDED_CONTENT_BREAK);
                    }

                    // When tiling is gone, a TILED_LAYOUT destination is moved to the destination
                    // that matches the first FIXED output. If no output is FIXED, the destination
                    // stays as it is.
                    if (this.EditingConfiguration.Rs232Destination == RxRS232Destination.TILED_LAYOUT)
                    {
                        var displayOutputLayout = this.EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.FirstOrDefault(c => c.Value.Layout == DisplayOutputLayoutType.FIXED);
                        if (displayOutputLayout.Key != RxDisplayOutputId.NONE)
                        {
                            var rs232DisplayLayout = displayOutputLayout.Key;
                            this.EditingConfiguration.Rs232Destination = RxAggregationSourceViewModel.GetRs232DestinationFromDisplayOutputId(rs232DisplayLayout);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imported configurations go straight into the working list, so they count toward IsDirty
        /// against the unchanged baseline.
        /// </summary>
        public void Import(List<AggregationConfigDetails> configList)
        {
            Aggregations.Import(configList);
        }

        /// <summary>
        /// Opens an edit on a copy of sourceViewModel, or on a new aggregation when it is null. The
        /// thumbnails are rebuilt to match the current physical outputs. The option lists,
        /// validation and dirty state are all refreshed before the method returns.
        /// </summary>
        public void BeginEdit(RxAggregationSourceViewModel sourceViewModel)
        {
            // Takes a snapshot of the names in use at the moment the edit opens.
            aggregationConfigNames = new HashSet<string>(Aggregations.Sources.Select(c => c.Name));

            RxAggregationSourceViewModel editingConfig;
            if (sourceViewModel == null)
            {
                // A new aggregation gets a fresh GUID as its ConnectionId. CommitEdit uses that id
                // to recognise that the aggregation is not yet in the list and must be added.
                editingConfig = new RxAggregationSourceViewModel(latestSnapshot.Uuid, GetNewAggregationName(), Guid.NewGuid().ToString(), new ConnectionMapping(), new ObservableCollection<RxThumbnailInfoViewModel>(), true);
                
                if (PhysicalMonitorsLayout != null)
                {
                    foreach (var portMapping in PhysicalMonitorsLayout.OrderedOutputs)
                    {
                        if (portMapping != RxDisplayOutputId.NONE)
                        {
                            // Every physical output other than NONE gets an empty thumbnail. For
                            // example, port index 0 becomes OutputIndex 1, and UpdateEdit later
                            // subtracts 1 to find the port again.
                            editingConfig.ThumbnailInfo.Add(new RxThumbnailInfoViewModel(RxSourceType.NoSource)
                            {
                                // Ports are identified as 1-based index
                                OutputIndex = portMapping.ToIndex() + 1
                            });
                        }
                    }
                }

                editingConfig.IsViewModelActive = true;
            }
            else
            {
                ObservableCollection<RxThumbnailInfoViewModel> thumbnailInfo = new ObservableCollection<RxThumbnailInfoViewModel>();
                if (PhysicalMonitorsLayout != null)
                {
                    foreach (var portMapping in PhysicalMonitorsLayout.OrderedOutputs)
                    {
                        if (portMapping != RxDisplayOutputId.NONE)
                        {
                            // Ports are identified as 1-based index
                            var oneBasedOutputIndex = portMapping.ToIndex() + 1;
                            var existing = sourceViewModel.ThumbnailInfo.FirstOrDefault(t => t.OutputIndex == oneBasedOutputIndex);
                            // An existing thumbnail keeps its source only if it is Dynamic or
                            // Tiled, or if its transmitter Uuid is listed in the snapshot's
                            // AllowedUnits. A missing or NoSource thumbnail is not allowed.
                            var allowed = existing != null && existing.SourceType != RxSourceType.NoSource && (existing.SourceType == RxSourceType.Dynamic || existing.SourceType == RxSourceType.Tiled || (latestSnapshot?.Context?.CommonSettings?.AllowedUnits.Contains(existing.Uuid) ?? false));
                            var dropInfo = new RxThumbnailInfoViewModel()
                            {
                                IsEditable = true
                            };
                            dropInfo.Update(existing);
                            dropInfo.OutputIndex = oneBasedOutputIndex;

                            if (!allowed)
                            {
                                dropInfo.SourceType = RxSourceType.NoSource;
                            }
                            else
                            {
                                // An allowed output whose stored layout is DYNAMIC is forced to
                                // the Dynamic source type, whatever type was copied from the
                                // source thumbnail.
                                DisplayOutputLayout layout = null;
                                if (sourceViewModel.ConnectionMapping?.DisplayOutputLayoutById?.TryGetValue(portMapping, out layout) == true)
                                {
                                    if (layout != null && layout.Layout == DisplayOutputLayoutType.DYNAMIC)
                                    {
                                        dropInfo.SourceType = RxSourceType.Dynamic;
                                    }
                                }
                            }

                            thumbnailInfo.Add(dropInfo);
                        }
                    }
                }

                // The deep-cloned mapping keeps the source untouched until CommitEdit. The mark
                // comes from the source's last snapshot and is 0 when that snapshot or its
                // information is missing.
                editingConfig = new RxAggregationSourceViewModel(latestSnapshot.Uuid, sourceViewModel.Name, sourceViewModel.ConnectionId, sourceViewModel.ConnectionMapping?.DeepClone() as ConnectionMapping, thumbnailInfo, true, sourceViewModel.LatestRxSnapshot?.Context?.RxInformation?.AggregationsMark ?? 0);
                editingConfig.IsViewModelActive = true;
            }

            // TransmitterUpdated is static, and EndEdit removes this handler. Each BeginEdit is
            // expected to be paired with one EndEdit.
            RxTransmitterSourceViewModel.TransmitterUpdated += TransmitterSourceViewModel_TransmitterUpdated;
            // ToList gives the edit copy its own list, so later changes to AvailableTiledLayouts
            // do not reach it.
            editingConfig.AvailableTiledLayouts = availableTiledLayouts.ToList();
            EditingConfiguration = editingConfig;
            // This is based on the source aggregation rather than the copy, and is false for a new
            // aggregation.
            IsEditingAggregationTiled = sourceViewModel?.ConnectionMapping.DisplayOutputLayoutById.Any(c => c.Value.Layout == DisplayOutputLayoutType.TILED) ?? false;

            // A tiled back-channel destination with no region gets region 0 of the first tiled
            // output. The value is written to both the view model and its mapping so that the two
            // stay the same.
            if (this.EditingConfiguration.BackChannelDestination == RxBackChannelAudioDestination.TILED_LAYOUT_REGION &&
                this.EditingConfiguration.BackChannelDestinationRegion == null)
            {
                // The nullable pair lacks a value only when sourceViewModel is null. When no
                // output is tiled, FirstOrDefault returns a default pair instead.
                var displayOutputLayout = sourceViewModel?.ConnectionMapping.DisplayOutputLayoutById.FirstOrDefault(c => c.Value.Layout == DisplayOutputLayoutType.TILED);
                if (displayOutputLayout.HasValue)
                {
                    var regionSelection = displayOutputLayout.Value.Key;

                    var singleRegionAudioDestination = new RxRegionSelection
                    {
                        DisplayOutputId = regionSelection,
                        RegionId = 0
                    };

                    this.EditingConfiguration.BackChannelDestination = RxBackChannelAudioDestination.TILED_LAYOUT_REGION;
                    this.EditingConfiguration.ConnectionMapping.AudioBackChannelDestination = RxBackChannelAudioDestination.TILED_LAYOUT_REGION;
                    this.EditingConfiguration.BackChannelDestinationRegion = singleRegionAudioDestination;
                    this.EditingConfiguration.ConnectionMapping.AudioBackChannelDestinationRegion = singleRegionAudioDestination;
                }
            }

            if (this.EditingConfiguration.Rs232Destination == RxRS232Destination.TILED_LAYOUT && this.EditingConfiguration.Rs232DestinationRegion == null)
            {
                var displayOutputLayout = sourceViewModel?.ConnectionMapping.DisplayOutputLayoutById.FirstOrDefault(c => c.Value.Layout == DisplayOutputLayoutType.TILED);
                // A default pair, meaning no tiled output, is screened out here by the NONE check,
                // so RS-232 region 0 is set only on a real tiled output.
                if (displayOutputLayout.HasValue && displayOutputLayout.Value.Key != RxDisplayOutputId.NONE)
                {
                    var regionSelection = displayOutputLayout.Value.Key;
                    RxRegionSelection singleRegionAudioDestination = new RxRegionSelection
                    {
                        DisplayOutputId = regionSelection,
                        RegionId = 0
                    };

                    this.EditingConfiguration.Rs232DestinationRegion = singleRegionAudioDestination;
                }
            }

            // The option lists are refreshed before validation because refreshing can coerce audio
            // and RS-232 selections, and validation and dirty checks should see the coerced
            // values.
            UpdateAvailableAudioOutputSources();
            UpdateAvailableRS232Destinations();
            ValidateEditingConfiguration();
            UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// Handles a reload of the edited aggregation from the unit. It ends any open sub-mode
        /// without accepting, reactivates the edit copy with the new details, and then resumes
        /// tiling and whichever region selection still targets a tiled region. The handler is async
        /// void, so the event raiser does not wait for it.
        /// </summary>
        private async void RxAggregationSourceViewModel_RefreshEditionViewModelRequested(object sender, AppAndDevice.EventArgs<AggregationConfigDetails> e)
        {
            if (EditInProgress)
            {
                // Captured before any End call, because the End methods reset these flags and
                // TilingOutputIndex to -1.
                var tilingOutputIndex = TilingOutputIndex;
                // This reads the backing field, which holds the same value as TilingInProgress.
                var tilingInProgress = this.tilingInProgress;
                var headphoneRegionSelectInProgress = this.HeadphoneRegionSelectInProgress;
                var lineOutRegionSelectInProgress = this.LineOutRegionSelectInProgress;
                var backchannelRegionSelectInProgress = this.BackChannelRegionSelectInProgress;
                var rs323DestinationRegionSelectInProgress = RS232DestinationRegionSelectInProgress;

                if (tilingInProgress)
                {
                    EndTiling(acceptChanges: false);
                }

                if (headphoneRegionSelectInProgress || lineOutRegionSelectInProgress || backchannelRegionSelectInProgress)
                {
                    EndTiledAudioSelection(acceptChanges: false);
                }

                if (rs323DestinationRegionSelectInProgress)
                {
                    EndRS232RegionSelection(acceptChanges: false);
                }

                // Recorded so that the option lists are rebuilt only when the configuration
                // switches between tiled and non-tiled.
                var oldIsEditingTiled = EditingConfiguration.ConnectionMapping?.DisplayOutputLayoutById?.Any(c => c.Value.Layout == DisplayOutputLayoutType.TILED) == true;

                EditingConfiguration.DeactivateViewModel();
                // The edit copy is reactivated in place with the incoming details, so
                // EditingConfiguration keeps the same instance.
                await EditingConfiguration.ActivateViewModel(e.Value);

                IsEditingAggregationTiled = EditingConfiguration.ConnectionMapping?.DisplayOutputLayoutById?.Any(c => c.Value.Layout == DisplayOutputLayoutType.TILED) == true;

                // Resuming tiling on the saved output takes a fresh CachedEditingConfiguration
                // from the reloaded mapping, so a later rejection returns to the unit's version.
                if (tilingInProgress)
                {
                    BeginTiling(tilingOutputIndex);
                }

                // The checks run as an else-if chain, so at most one selection mode is resumed.
                // When the configuration is no longer tiled, or its selection no longer targets a
                // region, the flag stays true and the listener is told to handle the window
                // itself.
                var openRegionSelectionDialog = true;
                if (IsEditingAggregationTiled)
                {
                    if (headphoneRegionSelectInProgress)
                    {
                        if (EditingConfiguration.HeadphoneAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_2 ||
                            EditingConfiguration.HeadphoneAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1)
                        {
                            BeginTiledAudioSelection(AudioType.Headphone);
                            openRegionSelectionDialog = false;
                        }
                    }
                    else if (lineOutRegionSelectInProgress)
                    {
                        if (EditingConfiguration.LineOutAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_2 ||
                            EditingConfiguration.LineOutAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1)
                        {
                            BeginTiledAudioSelection(AudioType.LineOut);
                            openRegionSelectionDialog = false;
                        }
                    }
                    else if (backchannelRegionSelectInProgress)
                    {
                        // A back-channel selection resumes only if a back-channel source is still
                        // set. A tiled destination with NO_BACK_CHANNEL_SOURCE is not resumed.
                        if (EditingConfiguration.BackChannelDestination == RxBackChannelAudioDestination.TILED_LAYOUT_REGION && EditingConfiguration.BackChannelSource != RxBackChannelAudioSource.NO_BACK_CHANNEL_SOURCE)
                        {
                            BeginTiledAudioSelection(AudioType.BackChannelDestination);
                            openRegionSelectionDialog = false;
                        }
                    }
                    else if (rs323DestinationRegionSelectInProgress)
                    {
                        if (EditingConfiguration.Rs232Destination == RxRS232Destination.TILED_LAYOUT)
                        {
                            BeginRS232RegionSelection();
                            openRegionSelectionDialog = false;
                        }
                    }
                }

                if (IsEditingAggregationTiled != oldIsEditingTiled)
                {
                    UpdateAvailableAudioOutputSources();
                    UpdateAvailableRS232Destinations();
                }

                RefreshSelectionWindowRequested?.Invoke(this, new AppAndDevice.EventArgs<bool>(openRegionSelectionDialog));
            }
        }

        /// <summary>
        /// Closes the edit. When changes are accepted, they are committed first. The handler is
        /// removed and the copy deactivated and cleared, then the states are recomputed without an
        /// edit. With no edit open, UpdateHasInvalidSettings yields false no matter what the name
        /// flags cleared afterwards hold.
        /// </summary>
        public void EndEdit(bool acceptChanges = false)
        {
            if (EditInProgress)
            {
                if (acceptChanges)
                {
                    CommitEdit();
                }

                UpdateInfoViewModel();
                RxTransmitterSourceViewModel.TransmitterUpdated -= TransmitterSourceViewModel_TransmitterUpdated;

                EditingConfiguration?.DeactivateViewModel();
                EditingConfiguration = null;

                UpdateDirtyAndInvalidStates();
                aggregationConfigNames.Clear();

                DuplicateName = false;
                InvalidName = false;
                InvalidConfiguration = false;
                IsEditingAggregationTiled = false;
            }
        }

        /// <summary>
        /// Copies the edit into the working list without closing the edit. A source with the same
        /// ConnectionId gets the new mapping, its thumbnails updated by OutputIndex, and the new
        /// name. If no source matches, a new aggregation is added. The list is re-sorted either
        /// way.
        /// </summary>
        public void CommitEdit()
        {
            if (EditInProgress)
            {
                var sourceViewModel = this.Aggregations.Sources.FirstOrDefault(s => s.ConnectionId == EditingConfiguration.ConnectionId) as RxAggregationSourceViewModel;
                if (sourceViewModel != null)
                {
                    sourceViewModel.UpdateConnectionMapping(this.EditingConfiguration.ConnectionMapping);
                    foreach (var item in sourceViewModel.ThumbnailInfo)
                    {
                        // Thumbnails are matched by 1-based OutputIndex. A source thumbnail with
                        // no counterpart in the edit is left unchanged.
                        var info = this.EditingConfiguration.ThumbnailInfo.FirstOrDefault(c => c.OutputIndex == item.OutputIndex);
                        if (info != null)
                        {
                            item.Update(info);
                        }
                    }
                    sourceViewModel.Name = EditingConfiguration.Name;
                }
                else
                {
                    AggregationConfigDetails newAggregationConfig = new AggregationConfigDetails(EditingConfiguration.Name, EditingConfiguration.ConnectionId, EditingConfiguration.ConnectionMapping);
                    Aggregations.AddNewAggregationSource(newAggregationConfig);
                }

                Aggregations.UpdateSorting();

                UpdateInfoViewModel();
                UpdateDirtyAndInvalidStates();
            }
        }

        /// <summary>
        /// Rebuilds the whole ConnectionMapping from the edit's thumbnails and from the open tiling
        /// or selection session, then writes it back and refreshes options, validation and dirty
        /// state. It returns early when no edit is open or a Begin* method is still initializing.
        /// </summary>
        public void UpdateEdit()
        {
            if (!EditInProgress || tilingInitInProgress || initializingRegionSelection)
            {
                return;
            }

            var connectionMapping = new ConnectionMapping();
            foreach (var thumbnailViewModel in EditingConfiguration.ThumbnailInfo)
            {
                // OutputIndex is 1-based and port indexes are 0-based. For example, OutputIndex 2
                // becomes FromPortIndex(1).
                var displayOutputId = RxDisplayOutputIdHelper.FromPortIndex(thumbnailViewModel.OutputIndex - 1);
                // For the output being tiled, one stream is written per region, in order: the
                // transmitter stream for TxAppliance and TxBoard regions and Unused for all
                // others. Four regions holding TxBoard A, none, TxAppliance B and none give the
                // streams [A, Unused, B, Unused].
                if (TilingInProgress && TilingOutputIndex == thumbnailViewModel.OutputIndex)
                {
                    // TiledLayout and TiledDisplayAudioSource are read without null checks, so
                    // both must be set while tiling. BeginTiling sets the audio source whenever
                    // the layout has regions.
                    var layout = new DisplayOutputLayout
                    {
                        Layout = DisplayOutputLayoutType.TILED,
                        LayoutId = TiledLayout.Id,
                        AudioSourceIndex = TiledDisplayAudioSource.RegionId
                    };

                    foreach (var viewModel in TiledViewModels)
                    {
                        if (viewModel.SourceType == RxSourceType.TxAppliance || viewModel.SourceType == RxSourceType.TxBoard)
                        {
                            layout.Streams.Add(new StreamId(viewModel.Uuid, viewModel.PortIndex));
                        }
                        else
                        {
                            layout.Streams.Add(StreamId.Unused);
                        }
                    }

                    // If every stream is Unused, the output is left out of the mapping and shown
                    // as NoSource. UpdateIsTilingInvalid then reports the tiling as invalid.
                    if (layout.Streams.Any(s => s != StreamId.Unused))
                    {
                        connectionMapping.DisplayOutputLayoutById.Add(displayOutputId, layout);
                        thumbnailViewModel.SourceType = RxSourceType.Tiled;
                    }
                    else
                    {
                        thumbnailViewModel.SourceType = RxSourceType.NoSource;
                    }

                    // All audio markers are cleared and the view model at position
                    // AudioSourceIndex is marked. An index of 1 with four regions marks the second
                    // one; an index past the end marks none.
                    foreach (var viewModel in TiledViewModels)
                    {
                        viewModel.IsDisplayAudioSource = false;
                        if (TiledViewModels.Count > layout.AudioSourceIndex)
                        {
                            var displaySourceViewModel = TiledViewModels[layout.AudioSourceIndex];
                            if (displaySourceViewModel != null)
                            {
                                displaySourceViewModel.IsDisplayAudioSource = true;
                            }
                        }
                    }
                    if (TiledLayout != null)
                    {
                        if (thumbnailViewModel.SourceType == RxSourceType.Tiled)
                        {
                            thumbnailViewModel.TiledLayout = TiledLayout;
                        }
                    }
                }
                else if (thumbnailViewModel.SourceType == RxSourceType.Tiled)
                {
                    DisplayOutputLayout layout;
                    if (EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.TryGetValue(displayOutputId, out layout))
                    {
                        connectionMapping.DisplayOutputLayoutById.Add(displayOutputId, layout);
                    }
                }
                else if (thumbnailViewModel.SourceType == RxSourceType.Dynamic)
                {
                    // A dynamic output carries no stream; only the DYNAMIC layout type is written.
                    DisplayOutputLayout layout = new DisplayOutputLayout
                    {
                        Layout = DisplayOutputLayoutType.DYNAMIC,
                    };

                    connectionMapping.DisplayOutputLayoutById.Add(displayOutputId, layout);
                }
                else if (thumbnailViewModel.SourceType != RxSourceType.NoSource)
                {
                    DisplayOutputLayout layout = new DisplayOutputLayout
                    {
                        Layout = DisplayOutputLayoutType.FIXED
                    };
                    layout.Streams.Add(new StreamId(thumbnailViewModel.Uuid, thumbnailViewModel.PortIndex));

                    connectionMapping.DisplayOutputLayoutById.Add(displayOutputId, layout);
                }
            }

            // Whenever any output is tiled, the back-channel destination is forced to a tiled
            // region. Missing headphone, line-out and back-channel regions default to region 0 of
            // the first tiled output found.
            if (connectionMapping.DisplayOutputLayoutById.Any(c => c.Value.Layout == DisplayOutputLayoutType.TILED))
            {
                connectionMapping.AudioBackChannelDestination = RxBackChannelAudioDestination.TILED_LAYOUT_REGION;
                var tiledDisplayKPV = connectionMapping.DisplayOutputLayoutById.First(c => c.Value.Layout == DisplayOutputLayoutType.TILED);
                var tiledDisplayId = tiledDisplayKPV.Key;

                // When we just switch on a tiled source, we set default values for headphone and lineout region selection
                if (this.EditingConfiguration.HeadphoneSourceRegion == null)
                {
                    var regionSelection = new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = tiledDisplayId,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.HEADPHONE
                    };

                    EditingConfiguration.HeadphoneSourceRegion = regionSelection;
                }

                if (this.EditingConfiguration.LineOutSourceRegion == null)
                {
                    var regionSelection = new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = tiledDisplayId,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.LINEOUT
                    };

                    EditingConfiguration.LineOutSourceRegion = regionSelection;
                }

                if (this.EditingConfiguration.BackChannelDestinationRegion == null)
                {
                    var regionSelection = new RxRegionSelection
                    {
                        DisplayOutputId = tiledDisplayId,
                        RegionId = 0
                    };

                    EditingConfiguration.BackChannelDestinationRegion = regionSelection;
                }
            }
            else
            {
                // Without tiling, the back-channel destination is taken from the view model.
                connectionMapping.AudioBackChannelDestination = this.EditingConfiguration.BackChannelDestination;
            }

            connectionMapping.AudioBackChannelSource = this.EditingConfiguration.BackChannelSource;
            connectionMapping.HeadphoneAudioSource = this.EditingConfiguration.HeadphoneAudioSource;
            connectionMapping.LineoutAudioSource = this.EditingConfiguration.LineOutAudioSource;
            connectionMapping.Rs232DestinationRegion = this.EditingConfiguration.Rs232DestinationRegion;


            // While choosing the headphone region, if the headphone source is a tiled region and a
            // region is selected, a new selection object copied from TiledDisplayAudioSource goes
            // into both the view model and the mapping, and the highlight moves to it. Otherwise
            // the stored region is kept.
            if (HeadphoneRegionSelectInProgress)
            {
                if ((EditingConfiguration.HeadphoneAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_2 ||
                     EditingConfiguration.HeadphoneAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1) && this.TiledDisplayAudioSource != null)
                {
                    RxRegionAudioPlaybackSelection headphoneSourceRegion = new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = this.TiledDisplayAudioSource.DisplayOutputId,
                        RegionId = this.TiledDisplayAudioSource.RegionId,
                        AudioPlayback = this.TiledDisplayAudioSource.AudioPlayback
                    };

                    EditingConfiguration.HeadphoneSourceRegion = headphoneSourceRegion;
                    connectionMapping.HeadphoneSourceRegion = headphoneSourceRegion;

                    // ToIndex() + 1 turns the display id back into the 1-based key used by
                    // TiledViewModelsByOutputIndex.
                    ResetTiledAudioRegionSelection(this.TiledDisplayAudioSource.DisplayOutputId.ToIndex() + 1, this.TiledDisplayAudioSource.RegionId);
                }
            }
            else
            {
                connectionMapping.HeadphoneSourceRegion = EditingConfiguration.HeadphoneSourceRegion;
            }

            // The line-out region follows the same pattern as the headphone region.
            if (LineOutRegionSelectInProgress)
            {
                if ((EditingConfiguration.LineOutAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_2 ||
                     EditingConfiguration.LineOutAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1) && this.TiledDisplayAudioSource != null)
                {
                    RxRegionAudioPlaybackSelection lineOutSourceRegion = new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = this.TiledDisplayAudioSource.DisplayOutputId,
                        RegionId = this.TiledDisplayAudioSource.RegionId,
                        AudioPlayback = this.TiledDisplayAudioSource.AudioPlayback
                    };

                    EditingConfiguration.LineOutSourceRegion = lineOutSourceRegion;
                    connectionMapping.LineoutSourceRegion = lineOutSourceRegion;

                    ResetTiledAudioRegionSelection(this.TiledDisplayAudioSource.DisplayOutputId.ToIndex() + 1, this.TiledDisplayAudioSource.RegionId);
                }
            }
            else
            {
                connectionMapping.LineoutSourceRegion = EditingConfiguration.LineOutSourceRegion;
            }

            // The back-channel destination region follows the same pattern, but it copies only the
            // display id and region id.
            if (BackChannelRegionSelectInProgress)
            {
                if (EditingConfiguration.BackChannelDestination == RxBackChannelAudioDestination.TILED_LAYOUT_REGION && this.TiledDisplayAudioSource != null)
                {
                    RxRegionSelection backChannelDestinationRegion = new RxRegionSelection
                    {
                        DisplayOutputId = this.TiledDisplayAudioSource.DisplayOutputId,
                        RegionId = this.TiledDisplayAudioSource.RegionId,
                    };

                    EditingConfiguration.BackChannelDestinationRegion = backChannelDestinationRegion;
                    connectionMapping.AudioBackChannelDestinationRegion = backChannelDestinationRegion;

                    ResetTiledAudioRegionSelection(this.TiledDisplayAudioSource.DisplayOutputId.ToIndex() + 1, this.TiledDisplayAudioSource.RegionId);
                }
            }
            else
            {
                connectionMapping.AudioBackChannelDestinationRegion = EditingConfiguration.BackChannelDestinationRegion;
            }

            // RS232DestinationRegion is read without a null check, so it must be set while RS-232
            // selection is open. BeginRS232RegionSelection sets it when the destination is
            // TILED_LAYOUT.
            if (RS232DestinationRegionSelectInProgress)
            {
                connectionMapping.Rs232DestinationRegion = RS232DestinationRegion;
                ResetTiledRS232RegionSelection(this.RS232DestinationRegion.DisplayOutputId.ToIndex() + 1, this.RS232DestinationRegion.RegionId);
            }
            else
            {
                connectionMapping.Rs232DestinationRegion = EditingConfiguration.Rs232DestinationRegion;
            }

            // The rebuilt mapping replaces the old one. The tiled flag is then recomputed from it,
            // because the option refresh that follows depends on it.
            EditingConfiguration.UpdateConnectionMapping(connectionMapping);
            this.IsEditingAggregationTiled = this.EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.Any(c => c.Value.Layout == DisplayOutputLayoutType.TILED);

            UpdateAvailableAudioOutputSources();
            UpdateAvailableRS232Destinations();
            ValidateEditingConfiguration();
            UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// Commits an open edit without closing it, so the returned list includes the edit in
        /// progress.
        /// </summary>
        public List<RxSourceViewModel> GetAggregationSources()
        {
            if (EditInProgress)
            {
                CommitEdit();
            }

            return Aggregations.Sources.ToList();
        }

        /// <summary>
        /// Starts tiling on the given 1-based output of the open edit. It takes a rollback
        /// snapshot, loads that output's existing TILED layout (or empty regions for the current
        /// TiledLayout), builds the audio-region choices and picks the selected one. The tiling
        /// flag shields the setters from UpdateEdit while this runs.
        /// </summary>
        public void BeginTiling(int outputIndex)
        {
            tilingInitInProgress = true;
            if (EditInProgress)
            {
                TilingInProgress = true;
                TilingOutputIndex = outputIndex;

                var portIndex = outputIndex - 1;
                int selectedAudioSource = -1;

                var resetViewModels = new ObservableCollection<RxThumbnailInfoViewModel>();
                var viewModels = new ObservableCollection<RxThumbnailInfoViewModel>();

                foreach (var item in EditingConfiguration.ThumbnailInfo)
                {
                    var dropInfo = new RxThumbnailInfoViewModel();
                    dropInfo.Update(item);
                    dropInfo.OutputIndex = item.OutputIndex;
                    resetViewModels.Add(dropInfo);
                }
                // EndTiling(false) restores the thumbnails and mapping from this copy.
                CachedEditingConfiguration = new RxAggregationSourceViewModel(EditingConfiguration.ReceiverUuid, EditingConfiguration.Name, EditingConfiguration.ConnectionId, EditingConfiguration.ConnectionMapping.DeepClone() as ConnectionMapping, resetViewModels, true);

                // If the output is already tiled, TiledLayout switches to the stored layout id
                // when that layout is still offered. The stored audio index is kept, and one view
                // model is built per stored stream.
                if (EditingConfiguration.ConnectionMapping != null && EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.TryGetValue(RxDisplayOutputIdHelper.FromPortIndex(portIndex), out var layout) && layout.Layout == DisplayOutputLayoutType.TILED)
                {
                    var defaultTiledLayout = this.AvailableTiledLayouts.FirstOrDefault(l => l.Id == layout.LayoutId);
                    if (defaultTiledLayout != null)
                    {
                        TiledLayout = defaultTiledLayout;
                    }

                    selectedAudioSource = layout.AudioSourceIndex;
                    foreach (var streamId in layout.Streams)
                    {
                        RxSourceType sourceType = RxSourceType.Unknown;
                        string txName = string.Empty;
                        // Streams are classified as follows: Unused becomes NoSource; a known
                        // transmitter becomes TxAppliance or TxBoard, named by its friendly name
                        // or else its Uuid; any other valid stream becomes GenericTx, named by its
                        // Uuid. An invalid stream that is not Unused stays Unknown with an empty
                        // name.
                        if (streamId == StreamId.Unused)
                        {
                            sourceType = RxSourceType.NoSource;
                        }
                        else if (streamId.IsValid())
                        {
                            var txSnapshot = UnitDistributionCenter.Instance.GetUnit(streamId.Uuid);
                            if (txSnapshot != null && txSnapshot.DeviceType == DeviceType.Transmitter)
                            {
                                if (txSnapshot.DetailedDeviceType.IsAppliance())
                                {
                                    sourceType = RxSourceType.TxAppliance;
                                }
                                else
                                {
                                    sourceType = RxSourceType.TxBoard;
                                }

                                if (string.IsNullOrEmpty(txSnapshot.LastKnownFriendlyName))
                                {
                                    txName = txSnapshot.Uuid;
                                }
                                else
                                {
                                    txName = txSnapshot.LastKnownFriendlyName;
                                }
                            }
                            else
                            {
                                sourceType = RxSourceType.GenericTx;
                                txName = streamId.Uuid;
                            }
                        }

                        var viewModel = new RxThumbnailInfoViewModel(sourceType)
                        {
                            PortIndex = streamId.PortIndex,
                            Uuid = streamId.Uuid,
                            OutputIndex = TilingOutputIndex,
                            TxName = txName

                        };
                        viewModels.Add(viewModel);
                    }

                    // The region at the stored AudioSourceIndex is flagged as the audio source. An
                    // index past the end flags none.
                    if (viewModels.Count > layout.AudioSourceIndex)
                    {
                        var regionViewModel = viewModels[layout.AudioSourceIndex];
                        if (regionViewModel != null)
                        {
                            regionViewModel.IsDisplayAudioSource = true;
                        }                            
                    }
                }
                else
                {
                    // On an output that is not yet tiled, one empty region is created per region
                    // of the current TiledLayout; a four-region layout gives four NoSource
                    // entries.
                    if (TiledLayout?.RegionsByIndex != null)
                    {
                        foreach (var item in TiledLayout.RegionsByIndex)
                        {
                            RxThumbnailInfoViewModel viewModel = new RxThumbnailInfoViewModel(RxSourceType.NoSource)
                            {
                                OutputIndex = TilingOutputIndex
                            };
                            viewModels.Add(viewModel);
                        }
                    }
                }

                // One audio choice is offered per region of TiledLayout, all on this output's
                // display and all with HEADPHONE playback. The region key becomes the RegionId.
                AvailableTiledAudioSources.Clear();
                if (TiledLayout?.RegionsByIndex != null)
                {
                    foreach (var regionLayout in TiledLayout.RegionsByIndex)
                    {
                        AvailableTiledAudioSources.Add(new RxRegionAudioPlaybackSelection
                        {
                            AudioPlayback = RxRegionAudioPlayback.HEADPHONE,
                            DisplayOutputId = RxDisplayOutputIdHelper.FromPortIndex(portIndex),
                            RegionId = regionLayout.Key
                        });
                    }
                }

                // selectedAudioSource is -1 unless a stored layout supplied AudioSourceIndex. If
                // no region matches, the first choice is used. With no choices at all,
                // TiledDisplayAudioSource keeps its previous value.
                var foundTiledDisplaySource = AvailableTiledAudioSources.FirstOrDefault(s => s.RegionId == selectedAudioSource);
                if (foundTiledDisplaySource != null)
                {
                    TiledDisplayAudioSource = foundTiledDisplaySource;
                }
                else if (AvailableTiledAudioSources.Count > 0)
                {
                    TiledDisplayAudioSource = AvailableTiledAudioSources.First();
                }

                // Names and details are filled in from the Transmitters thumbnail with the same
                // Uuid and 1-based port. NoSource regions are skipped.
                foreach (var item in viewModels)
                {
                    var vm = Transmitters.Sources.FirstOrDefault(s => s.CommonDeviceProperties.Uuid == item.Uuid);
                    if (vm != null && item.SourceType != RxSourceType.NoSource)
                    {
                        var thumbnailViewModel = vm.ThumbnailInfo.FirstOrDefault(c => c.PortIndex1Based == item.PortIndex1Based);
                        if (thumbnailViewModel != null)
                        {
                            item.Update(thumbnailViewModel);
                        }
                    }
                }

                TiledViewModels = viewModels;
            }

            // UpdateEdit is not called here, so the mapping stays unchanged until the user changes
            // a region or the layout.
            tilingInitInProgress = false;
            UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// Ends tiling. It has no edit guard, and when rejecting it reads
        /// CachedEditingConfiguration, so it must follow a BeginTiling inside an open edit.
        /// Accepting keeps the mapping as it is, because UpdateEdit has already written the changes
        /// into the edit copy.
        /// </summary>
        public void EndTiling(bool acceptChanges = false)
        {
            if (!acceptChanges)
            {
                foreach (var item in CachedEditingConfiguration.ThumbnailInfo)
                {
                    var info = this.EditingConfiguration.ThumbnailInfo.FirstOrDefault(i => i.OutputIndex == item.OutputIndex);
                    if (info != null)
                    {
                        info.Update(item);
                    }
                }
                EditingConfiguration.UpdateConnectionMapping(CachedEditingConfiguration.ConnectionMapping);
            }

            // The existing collection is cleared in place rather than replaced.
            TiledViewModels.Clear();
            TilingInProgress = false;
            TilingOutputIndex = -1;

            CachedEditingConfiguration = null;
            ValidateEditingConfiguration();
            UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// Resizes TiledViewModels at the end to match the region count of the new layout. Going
        /// from 2 to 4 regions appends two NoSource entries; going from 4 to 2 removes the last
        /// two. If TiledLayout is null, the lifted comparisons are false and nothing changes.
        /// </summary>
        private void AdjustTiledViewModels()
        {
            if (TilingInProgress && !tilingInitInProgress)
            {

                int? regionCount = TiledLayout?.RegionsByIndex.Count;
                int? viewModelsCount = TiledViewModels?.Count;

                if (regionCount > viewModelsCount)
                {
                    int? setsToAdd = regionCount - viewModelsCount;
                    for (int i = 0; i < setsToAdd; i++)
                    {
                        TiledViewModels.Add(new RxThumbnailInfoViewModel(RxSourceType.NoSource)
                        {
                            OutputIndex = TilingOutputIndex
                        });
                    }
                }
                else if (regionCount < viewModelsCount)
                {
                    int? setsToRemove = viewModelsCount - regionCount;
                    for (int i = 0; i < setsToRemove; i++)
                    {
                        var lastIndex = TiledViewModels.Count - 1;
                        TiledViewModels.RemoveAt(lastIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Opens audio region selection for the given audio type. Read-only region view models and
        /// region choices are built for every tiled output, and the stored region is preselected
        /// and highlighted. It does nothing when no edit is open.
        /// </summary>
        public void BeginTiledAudioSelection(AudioType audioType)
        {
            if (!EditInProgress)
            {
                return;
            }

            initializingRegionSelection = true;

            switch (audioType)
            {
                case AudioType.Headphone:
                    HeadphoneRegionSelectInProgress = true;
                    break;
                case AudioType.LineOut:
                    LineOutRegionSelectInProgress = true;
                    break;
                case AudioType.BackChannelDestination:
                    BackChannelRegionSelectInProgress = true;
                    break;
            }

            // The rollback copies are marked not editable, like the region view models built
            // below.
            var resetViewModels = new ObservableCollection<RxThumbnailInfoViewModel>();
            foreach (var item in EditingConfiguration.ThumbnailInfo)
            {
                var dropInfo = new RxThumbnailInfoViewModel()
                {
                    IsEditable = false
                };
                dropInfo.Update(item);
                dropInfo.OutputIndex = item.OutputIndex;
                resetViewModels.Add(dropInfo);
            }
            CachedEditingConfiguration = new RxAggregationSourceViewModel(EditingConfiguration.ReceiverUuid, EditingConfiguration.Name, EditingConfiguration.ConnectionId, EditingConfiguration.ConnectionMapping.DeepClone() as ConnectionMapping, resetViewModels, true);

            // The dictionaries are cleared first because Dictionary.Add throws on a duplicate key
            // left from an earlier session.
            TiledViewModelsByOutputIndex.Clear();
            DisplayOutputLayoutsByOutputIndex.Clear();
            AvailableTiledAudioSources.Clear();
            var displayOutputs = EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.Where(c => c.Value.Layout == DisplayOutputLayoutType.TILED);
            foreach (var kpv in displayOutputs)
            {
                var viewModels = new ObservableCollection<RxThumbnailInfoViewModel>();
                var layout = kpv.Value;
                // The region layout comes from AvailableTiledLayouts by the stored layout id, and
                // its regions are used to build the choices.
                var defaultTiledLayout = this.AvailableTiledLayouts.FirstOrDefault(l => l.Id == layout.LayoutId);
                var outputIndex = kpv.Key.ToIndex() + 1;
                foreach (var region in defaultTiledLayout.RegionsByIndex)
                {
                    var rs = new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = kpv.Key,
                        RegionId = region.Key
                    };

                    if (HeadphoneRegionSelectInProgress)
                    {
                        // Playback is derived from the chosen source. RX_TILEDLAYOUT_REGION_1
                        // gives HEADPHONE, and any other source, such as RX_TILEDLAYOUT_REGION_2,
                        // gives LINEOUT. Back-channel choices always use LINEOUT.
                        rs.AudioPlayback = EditingConfiguration.HeadphoneAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1 ? RxRegionAudioPlayback.HEADPHONE : RxRegionAudioPlayback.LINEOUT;
                    }
                    else if (LineOutRegionSelectInProgress)
                    {
                        rs.AudioPlayback = EditingConfiguration.LineOutAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1 ? RxRegionAudioPlayback.HEADPHONE : RxRegionAudioPlayback.LINEOUT;
                    }
                    else if (BackChannelRegionSelectInProgress)
                    {
                        rs.AudioPlayback = RxRegionAudioPlayback.LINEOUT;
                    }

                    AvailableTiledAudioSources.Add(rs);
                }

                // Streams are classified in the same way as in BeginTiling, but no transmitter
                // names are set here.
                foreach (var streamId in layout.Streams)
                {
                    RxSourceType sourceType = RxSourceType.Unknown;
                    if (streamId == StreamId.Unused)
                    {
                        sourceType = RxSourceType.NoSource;
                    }
                    else if (streamId.IsValid())
                    {
                        var txSnapshot = UnitDistributionCenter.Instance.GetUnit(streamId.Uuid);
                        if (txSnapshot != null && txSnapshot.DeviceType == DeviceType.Transmitter)
                        {
                            if (txSnapshot.DetailedDeviceType.IsAppliance())
                            {
                                sourceType = RxSourceType.TxAppliance;
                            }
                            else
                            {
                                sourceType = RxSourceType.TxBoard;
                            }
                        }
                        else
                        {
                            sourceType = RxSourceType.GenericTx;
                        }
                    }

                    var viewModel = new RxThumbnailInfoViewModel(sourceType)
                    {
                        PortIndex = streamId.PortIndex,
                        Uuid = streamId.Uuid,
                        OutputIndex = outputIndex,
                        IsEditable = false
                    };
                    viewModels.Add(viewModel);
                }

                foreach (var vm in viewModels)
                {
                    var vmTx = Transmitters.Sources.FirstOrDefault(s => s.CommonDeviceProperties.Uuid == vm.Uuid);
                    if (vmTx != null && vm.SourceType != RxSourceType.NoSource)
                    {
                        var thumbnailViewModel = vmTx.ThumbnailInfo.FirstOrDefault(c => c.PortIndex1Based == vm.PortIndex1Based);
                        if (thumbnailViewModel != null)
                        {
                            vm.Update(thumbnailViewModel);
                        }
                    }
                }

                TiledViewModelsByOutputIndex.Add(outputIndex, viewModels);
                DisplayOutputLayoutsByOutputIndex.Add(outputIndex, defaultTiledLayout);
            }

            // HeadphoneSourceRegion is read without a null check. UpdateEdit fills in a default
            // region whenever an output is tiled. ResetTiledAudioRegionSelection highlights the
            // stored region even if no matching choice was found.
            if (HeadphoneRegionSelectInProgress)
            {
                if (EditingConfiguration.HeadphoneAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_2 || EditingConfiguration.HeadphoneAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1)
                {
                    var outputIndex = this.EditingConfiguration.HeadphoneSourceRegion.DisplayOutputId.ToIndex() + 1;
                    var rs = this.AvailableTiledAudioSources.FirstOrDefault(s => s.RegionId == EditingConfiguration.HeadphoneSourceRegion.RegionId && s.DisplayOutputId == EditingConfiguration.HeadphoneSourceRegion.DisplayOutputId);
                    if (rs != null)
                    {
                        TiledDisplayAudioSource = rs;
                    }

                    ResetTiledAudioRegionSelection(outputIndex, EditingConfiguration.HeadphoneSourceRegion.RegionId);
                }
            }
            else if (LineOutRegionSelectInProgress)
            {
                if (EditingConfiguration.LineOutAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_2 || EditingConfiguration.LineOutAudioSource == AudioOutputSource.RX_TILEDLAYOUT_REGION_1)
                {
                    var outputIndex = this.EditingConfiguration.LineOutSourceRegion.DisplayOutputId.ToIndex() + 1;
                    var rs = this.AvailableTiledAudioSources.FirstOrDefault(s => s.RegionId == EditingConfiguration.LineOutSourceRegion.RegionId && s.DisplayOutputId == EditingConfiguration.LineOutSourceRegion.DisplayOutputId);
                    if (rs != null)
                    {
                        this.TiledDisplayAudioSource = rs;
                    }

                    this.ResetTiledAudioRegionSelection(outputIndex, EditingConfiguration.LineOutSourceRegion.RegionId);
                }
            }
            else if (BackChannelRegionSelectInProgress)
            {
                if (this.EditingConfiguration.BackChannelDestination == RxBackChannelAudioDestination.TILED_LAYOUT_REGION)
                {
                    var outputIndex = this.EditingConfiguration.BackChannelDestinationRegion.DisplayOutputId.ToIndex() + 1;
                    var rs = this.AvailableTiledAudioSources.FirstOrDefault(s => s.RegionId == EditingConfiguration.BackChannelDestinationRegion.RegionId && s.DisplayOutputId == EditingConfiguration.BackChannelDestinationRegion.DisplayOutputId);
                    if (rs != null)
                    {
                        this.TiledDisplayAudioSource = rs;
                    }

                    this.ResetTiledAudioRegionSelection(outputIndex, EditingConfiguration.BackChannelDestinationRegion.RegionId);
                }
            }

            // UpdateEdit is not called here, so the mapping changes only when UpdateSourceRegion
            // reports a pick.
            initializingRegionSelection = false;
        }

        /// <summary>
        /// Closes audio region selection. When rejecting, it restores the thumbnails, the mapping
        /// and every audio and RS-232 setting from the cache. It does nothing if no audio selection
        /// flag is set.
        /// </summary>
        public void EndTiledAudioSelection(bool acceptChanges = false)
        {
            if (!EditInProgress || (!HeadphoneRegionSelectInProgress && !LineOutRegionSelectInProgress && !BackChannelRegionSelectInProgress))
            {
                return;
            }

            if (!acceptChanges)
            {
                foreach(var item in CachedEditingConfiguration.ThumbnailInfo)
                {
                    var info = this.EditingConfiguration.ThumbnailInfo.FirstOrDefault(i => i.OutputIndex == item.OutputIndex);
                    if (info != null)
                    {
                        info.Update(item);
                    }
                }
                EditingConfiguration.UpdateConnectionMapping(CachedEditingConfiguration.ConnectionMapping);
                this.EditingConfiguration.HeadphoneAudioSource = this.CachedEditingConfiguration.ConnectionMapping.HeadphoneAudioSource;
                this.EditingConfiguration.HeadphoneSourceRegion = this.CachedEditingConfiguration.ConnectionMapping.HeadphoneSourceRegion;
                this.EditingConfiguration.LineOutAudioSource = this.CachedEditingConfiguration.ConnectionMapping.LineoutAudioSource;
                this.EditingConfiguration.LineOutSourceRegion = this.CachedEditingConfiguration.ConnectionMapping.LineoutSourceRegion;
                this.EditingConfiguration.BackChannelSource = this.CachedEditingConfiguration.ConnectionMapping.AudioBackChannelSource;
                this.EditingConfiguration.BackChannelDestination = this.CachedEditingConfiguration.ConnectionMapping.AudioBackChannelDestination;
                this.EditingConfiguration.BackChannelDestinationRegion = this.CachedEditingConfiguration.ConnectionMapping.AudioBackChannelDestinationRegion;
                this.EditingConfiguration.Rs232DestinationRegion = this.CachedEditingConfiguration.ConnectionMapping.Rs232DestinationRegion;
            }

            HeadphoneRegionSelectInProgress = false;
            LineOutRegionSelectInProgress = false;
            BackChannelRegionSelectInProgress = false;

            TiledViewModelsByOutputIndex.Clear();
            DisplayOutputLayoutsByOutputIndex.Clear();
            CachedEditingConfiguration = null;
            UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// Opens RS-232 region selection. It mirrors BeginTiledAudioSelection, but fills
        /// AvailableRS232DestinationRegions and sets RS232DestinationRegion instead of the audio
        /// source.
        /// </summary>
        public void BeginRS232RegionSelection()
        {
            if (!EditInProgress)
            {
                return;
            }

            initializingRegionSelection = true;

            RS232DestinationRegionSelectInProgress = true;

            var resetViewModels = new ObservableCollection<RxThumbnailInfoViewModel>();
            foreach (var item in EditingConfiguration.ThumbnailInfo)
            {
                var dropInfo = new RxThumbnailInfoViewModel()
                {
                    IsEditable = false
                };
                dropInfo.Update(item);
                dropInfo.OutputIndex = item.OutputIndex;
                resetViewModels.Add(dropInfo);
            }
            CachedEditingConfiguration = new RxAggregationSourceViewModel(EditingConfiguration.ReceiverUuid, EditingConfiguration.Name, EditingConfiguration.ConnectionId, EditingConfiguration.ConnectionMapping.DeepClone() as ConnectionMapping, resetViewModels, true);

            TiledViewModelsByOutputIndex.Clear();
            DisplayOutputLayoutsByOutputIndex.Clear();
            AvailableRS232DestinationRegions.Clear();
            var displayOutputs = EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.Where(c => c.Value.Layout == DisplayOutputLayoutType.TILED);
            foreach (var kpv in displayOutputs)
            {
                var viewModels = new ObservableCollection<RxThumbnailInfoViewModel>();
                var layout = kpv.Value;
                var defaultTiledLayout = this.AvailableTiledLayouts.FirstOrDefault(l => l.Id == layout.LayoutId);
                var outputIndex = kpv.Key.ToIndex() + 1;
                foreach (var region in defaultTiledLayout.RegionsByIndex)
                {
                    var rs = new RxRegionSelection()
                    {                        
                        DisplayOutputId = kpv.Key,
                        RegionId = region.Key
                    };

                    AvailableRS232DestinationRegions.Add(rs);
                }

                foreach (var streamId in layout.Streams)
                {
                    RxSourceType sourceType = RxSourceType.Unknown;
                    if (streamId == StreamId.Unused)
                    {
                        sourceType = RxSourceType.NoSource;
                    }
                    else if (streamId.IsValid())
                    {
                        var txSnapshot = UnitDistributionCenter.Instance.GetUnit(streamId.Uuid);
                        if (txSnapshot != null && txSnapshot.DeviceType == DeviceType.Transmitter)
                        {
                            if (txSnapshot.DetailedDeviceType.IsAppliance())
                            {
                                sourceType = RxSourceType.TxAppliance;
                            }
                            else
                            {
                                sourceType = RxSourceType.TxBoard;
                            }
                        }
                        else
                        {
                            sourceType = RxSourceType.GenericTx;
                        }
                    }

                    var viewModel = new RxThumbnailInfoViewModel(sourceType)
                    {
                        PortIndex = streamId.PortIndex,
                        Uuid = streamId.Uuid,
                        OutputIndex = outputIndex,
                        IsEditable = false
                    };
                    viewModels.Add(viewModel);
                }

                foreach (var vm in viewModels)
                {
                    var vmTx = Transmitters.Sources.FirstOrDefault(s => s.CommonDeviceProperties.Uuid == vm.Uuid);
                    if (vmTx != null && vm.SourceType != RxSourceType.NoSource)
                    {
                        var thumbnailViewModel = vmTx.ThumbnailInfo.FirstOrDefault(c => c.PortIndex1Based == vm.PortIndex1Based);
                        if (thumbnailViewModel != null)
                        {
                            vm.Update(thumbnailViewModel);
                        }
                    }
                }

                TiledViewModelsByOutputIndex.Add(outputIndex, viewModels);
                DisplayOutputLayoutsByOutputIndex.Add(outputIndex, defaultTiledLayout);
            }

            // Falls back to the first region offered when the stored region is not among them. The
            // highlight still uses the stored region ids.
            if (EditingConfiguration.Rs232Destination == RxRS232Destination.TILED_LAYOUT)
            {
                var outputIndex = this.EditingConfiguration.Rs232DestinationRegion.DisplayOutputId.ToIndex() + 1;
                var rs = this.AvailableRS232DestinationRegions.FirstOrDefault(s => s.RegionId == EditingConfiguration.Rs232DestinationRegion.RegionId && s.DisplayOutputId == EditingConfiguration.Rs232DestinationRegion.DisplayOutputId);
                if (rs != null)
                {
                    RS232DestinationRegion = rs;
                }
                else
                {
                    RS232DestinationRegion = this.AvailableRS232DestinationRegions.First();
                }

                this.ResetTiledRS232RegionSelection(outputIndex, EditingConfiguration.Rs232DestinationRegion.RegionId);
            }

            initializingRegionSelection = false;

        }

        /// <summary>
        /// Closes RS-232 region selection and restores from the cache when rejecting. If the
        /// restored RS232DestinationRegion differs, its setter runs UpdateEdit while the selection
        /// flag is still set, so the mapping is rebuilt with the restored region before the flag
        /// clears.
        /// </summary>
        public void EndRS232RegionSelection(bool acceptChanges = false)
        {
            if (!EditInProgress || !RS232DestinationRegionSelectInProgress)
            {
                return;
            }

            if (!acceptChanges)
            {
                foreach (var item in CachedEditingConfiguration.ThumbnailInfo)
                {
                    var info = this.EditingConfiguration.ThumbnailInfo.FirstOrDefault(i => i.OutputIndex == item.OutputIndex);
                    if (info != null)
                    {
                        info.Update(item);
                    }
                }
                EditingConfiguration.UpdateConnectionMapping(CachedEditingConfiguration.ConnectionMapping);
                this.EditingConfiguration.HeadphoneAudioSource = this.CachedEditingConfiguration.ConnectionMapping.HeadphoneAudioSource;
                this.EditingConfiguration.HeadphoneSourceRegion = this.CachedEditingConfiguration.ConnectionMapping.HeadphoneSourceRegion;
                this.EditingConfiguration.LineOutAudioSource = this.CachedEditingConfiguration.ConnectionMapping.LineoutAudioSource;
                this.EditingConfiguration.LineOutSourceRegion = this.CachedEditingConfiguration.ConnectionMapping.LineoutSourceRegion;
                this.EditingConfiguration.BackChannelSource = this.CachedEditingConfiguration.ConnectionMapping.AudioBackChannelSource;
                this.EditingConfiguration.BackChannelDestination = this.CachedEditingConfiguration.ConnectionMapping.AudioBackChannelDestination;
                this.EditingConfiguration.BackChannelDestinationRegion = this.CachedEditingConfiguration.ConnectionMapping.AudioBackChannelDestinationRegion;
                this.EditingConfiguration.Rs232DestinationRegion = this.CachedEditingConfiguration.ConnectionMapping.Rs232DestinationRegion;
                this.RS232DestinationRegion = this.CachedEditingConfiguration.ConnectionMapping.Rs232DestinationRegion;
            }

            RS232DestinationRegionSelectInProgress = false;

            this.TiledViewModelsByOutputIndex.Clear();
            this.DisplayOutputLayoutsByOutputIndex.Clear();
            this.AvailableRS232DestinationRegions.Clear();
            CachedEditingConfiguration = null;
            UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// Handles a region pick, given as a 1-based output and a region key. For example, output 2
        /// with region 1 looks up FromPortIndex(1) with RegionId 1. The explicit UpdateEdit still
        /// rebuilds the mapping when the same region is picked again and the setter does nothing.
        /// </summary>
        public void UpdateSourceRegion(int outputIndex, int regionIndex)
        {
            if (!EditInProgress)
            {
                return;
            }

            var rxDisplayOutputId = RxDisplayOutputIdHelper.FromPortIndex(outputIndex - 1);
            if (RS232DestinationRegionSelectInProgress)
            {
                var regionSource = AvailableRS232DestinationRegions.FirstOrDefault(s => s.RegionId == regionIndex && s.DisplayOutputId == rxDisplayOutputId);
                if (regionSource != null)
                {
                    RS232DestinationRegion = regionSource;
                    UpdateEdit();

                    ResetTiledRS232RegionSelection(outputIndex, regionIndex);
                }
            }
            else
            {
                var regionSource = AvailableTiledAudioSources.FirstOrDefault(s => s.RegionId == regionIndex && s.DisplayOutputId == rxDisplayOutputId);
                if (regionSource != null)
                {
                    TiledDisplayAudioSource = regionSource;
                    UpdateEdit();

                    ResetTiledAudioRegionSelection(outputIndex, regionIndex);
                }
            }
        }

        /// <summary>
        /// Clears the audio highlight on every tiled output, then marks position regionIndex in the
        /// list for outputIndex. The region key is used as a position in the stream-ordered list.
        /// </summary>
        public void ResetTiledAudioRegionSelection(int outputIndex, int regionIndex)
        {
            foreach (var kpv in TiledViewModelsByOutputIndex)
            {
                foreach (var viewModel in kpv.Value)
                {
                    viewModel.IsDisplayAudioSource = false;
                }
            }
            if (TiledViewModelsByOutputIndex.TryGetValue(outputIndex, out var viewModels))
            {
                var regionViewModel = viewModels[regionIndex];
                if (regionViewModel != null)
                {
                    regionViewModel.IsDisplayAudioSource = true;
                }
            }
        }

        /// <summary>
        /// Works the same way as ResetTiledAudioRegionSelection, but moves the RS-232 destination
        /// marker.
        /// </summary>
        public void ResetTiledRS232RegionSelection(int outputIndex, int regionIndex)
        {
            foreach (var kpv in TiledViewModelsByOutputIndex)
            {
                foreach (var viewModel in kpv.Value)
                {
                    viewModel.IsRS232Destination = false;
                }
            }
            if (TiledViewModelsByOutputIndex.TryGetValue(outputIndex, out var viewModels))
            {
                var regionViewModel = viewModels[regionIndex];
                if (regionViewModel != null)
                {
                    regionViewModel.IsRS232Destination = true;
                }
            }
        }

        /// <summary>
        /// Selects a choice by region id. If no choice matches, nothing changes; a match runs
        /// UpdateEdit through the setter.
        /// </summary>
        public void SetTiledDisplayAudioSource(int index)
        {
            var foundTiledDisplaySource = AvailableTiledAudioSources.FirstOrDefault(s => s.RegionId == index);
            if (foundTiledDisplaySource != null)
            {
                TiledDisplayAudioSource = foundTiledDisplaySource;
            }
        }

        /// <summary>
        /// The duplicate test uses ordinal, case-sensitive string equality and ignores the edited
        /// aggregation itself, so "Room A" and "room a" do not clash. A name such as "A/B" is
        /// invalid because '/' is among Path.GetInvalidFileNameChars.
        /// </summary>
        public void ValidateConfigurationName()
        {
            if (EditInProgress)
            {
                DuplicateName = Aggregations.Sources.Any(s => s.ConnectionId != EditingConfiguration.ConnectionId && s.Name == EditingConfiguration.Name);
                InvalidName = string.IsNullOrWhiteSpace(this.EditingConfiguration.Name) || this.EditingConfiguration.Name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1;
                UpdateDirtyAndInvalidStates();
            }
        }

        /// <summary>
        /// Flags a configuration that mixes Tiled outputs with TxBoard, TxAppliance or Dynamic
        /// outputs. GenericTx, Unknown and NoSource count as neither. A Tiled output with a
        /// NoSource output is valid; a Tiled output with a Dynamic one is not.
        /// </summary>
        public void ValidateEditingConfiguration()
        {
            if (EditInProgress)
            {
                bool foundTiled = false;
                bool foundNonTiled = false;
                foreach(var drag in this.EditingConfiguration.ThumbnailInfo)
                {
                    switch(drag.SourceType)
                    {
                        case RxSourceType.Tiled:
                            foundTiled = true;
                            break;
                        case RxSourceType.TxBoard:
                        case RxSourceType.TxAppliance:
                        case RxSourceType.Dynamic:
                            foundNonTiled = true;
                            break;
                    }

                    if (foundTiled && foundNonTiled)
                    {
                        break;
                    }
                }

                this.InvalidConfiguration = foundTiled && foundNonTiled;

                ValidateConfigurationName();
                UpdateDirtyAndInvalidStates();
            }
        }

        /// <summary>
        /// Recomputes IsDirty and returns whether it changed. The open edit counts as dirty when
        /// its source is missing or unequal. Otherwise the working list is dirty if its size
        /// differs from the baseline, or if any aggregation lacks an equal baseline entry with the
        /// same ConnectionId. While loading, it returns false and leaves IsDirty alone.
        /// </summary>
        public bool UpdateIsDirty()
        {
            if (LoadingInProgress)
            {
                return false;
            }

            var isDirty = false;
            if (EditInProgress)
            {
                var currentRxSource = Aggregations.Sources.FirstOrDefault(s => s.ConnectionId == EditingConfiguration.ConnectionId) as RxAggregationSourceViewModel;
                isDirty = currentRxSource == null || !currentRxSource.Equals(EditingConfiguration);
            }

            if (!isDirty)
            {
                // For example, a baseline of 3 aggregations with 2 in the working list after a
                // delete is dirty without any entry being compared.
                isDirty = Aggregations.Sources.Count != BaselineAggregations.Sources.Count;
                if (!isDirty)
                {
                    foreach (var aggregationSource in Aggregations.Sources.OfType<RxAggregationSourceViewModel>())
                    {
                        var baseSource = BaselineAggregations.Sources.FirstOrDefault(s => s.ConnectionId == aggregationSource.ConnectionId) as RxAggregationSourceViewModel;
                        if (baseSource != null)
                        {
                            isDirty = !aggregationSource.Equals(baseSource);
                        }
                        else
                        {
                            isDirty = true;
                        }

                        if (isDirty)
                        {
                            break;
                        }
                    }
                }
            }

            var dirtyStateChanged = IsDirty != isDirty;
            IsDirty = isDirty;

            return dirtyStateChanged;
        }

        /// <summary>
        /// Only the last added item matters. The info panel is deactivated first and reactivated
        /// only when that item is an aggregation found by reference in the working list. A change
        /// that only removes items leaves the panel as it is.
        /// </summary>
        public void UpdateSelection(IList itemsToRemove, IList itemsToAdd)
        {
            int addedCount = itemsToAdd?.Count ?? 0;
            if (addedCount > 0)
            {
                InfoViewModel.DeactivateViewModel();
                var aggregationSource = itemsToAdd[addedCount - 1] as RxAggregationSourceViewModel;
                if (aggregationSource != null)
                {
                    var selectedSource = this.Aggregations.Sources.FirstOrDefault(a => a == aggregationSource) as RxAggregationSourceViewModel;
                    if (selectedSource != null)
                    {
                        InfoViewModel.ActivateViewModel(selectedSource);
                    }
                }
            }
        }

        /// <summary>
        /// The last added item is passed to the info panel only when it is an
        /// AggregationTransmitterComponent.
        /// </summary>
        public void UpdateComponentSelection(IList itemsToRemove, IList itemsToAdd)
        {
            int addedCount = itemsToAdd?.Count ?? 0;
            if (addedCount > 0)
            {
                var component = itemsToAdd[addedCount - 1] as AggregationTransmitterComponent;
                if (component != null)
                {
                    InfoViewModel.UpdateTransmitterComponent(component);
                }
            }
        }

        /// <summary>
        /// Returns whether HasInvalidSettings changed. Settings are invalid only during an edit:
        /// when the mapping is missing or empty, the name is blank, or any of the name,
        /// configuration or tiling flags is set. A new aggregation whose outputs are all NoSource
        /// has an empty mapping, so it is invalid.
        /// </summary>
        private bool UpdateHasInvalidSettings()
        {
            if (LoadingInProgress)
            {
                return false;
            }

            var hasInvalidSettings = EditInProgress && (EditingConfiguration == null ||
                                                        EditingConfiguration.ConnectionMapping == null ||
                                                        EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.Count == 0 ||
                                                        string.IsNullOrWhiteSpace(EditingConfiguration.Name) ||
                                                        DuplicateName ||
                                                        InvalidName ||
                                                        InvalidConfiguration ||
                                                        IsTilingInvalid);
            
            var invalidStateChanged = HasInvalidSettings != hasInvalidSettings;
            HasInvalidSettings = hasInvalidSettings;

            return invalidStateChanged;
        }

        /// <summary>
        /// During tiling, the tiling counts as invalid until the tiled output has a TILED layout in
        /// the mapping. A fresh output stays invalid until UpdateEdit writes at least one
        /// transmitter stream for it.
        /// </summary>
        private void UpdateIsTilingInvalid()
        {
            if (LoadingInProgress || !TilingInProgress)
            {
                IsTilingInvalid = false;
                return;
            }

            var isEditingTiling = false;
            if (EditingConfiguration != null)
            {
                var displayId = RxDisplayOutputIdHelper.FromPortIndex(TilingOutputIndex - 1);

                if (displayId != RxDisplayOutputId.NONE && EditingConfiguration.ConnectionMapping.DisplayOutputLayoutById.TryGetValue(displayId, out var layout))
                {
                    isEditingTiling = layout.Layout == DisplayOutputLayoutType.TILED;
                }
            }

            IsTilingInvalid = !isEditingTiling;
        }

        /// <summary>
        /// Any aggregation update refreshes the info panel and the dirty and invalid states.
        /// </summary>
        private void RxSourcesViewModel_AggregationUpdated(object sender, EventArgs e)
        {
            UpdateInfoViewModel();
            UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// Refreshes the info panel from the aggregation it shows, found by ConnectionId. If that
        /// id is gone but other aggregations remain, the panel is left unchanged; if none remain,
        /// it is deactivated.
        /// </summary>
        private void UpdateInfoViewModel()
        {
            var selectedId = InfoViewModel.AggregationId;
            RxSourceViewModel foundTx = this.Aggregations.Sources.FirstOrDefault(a => a.ConnectionId == selectedId) as RxAggregationSourceViewModel;
            if (foundTx != null)
            {
                InfoViewModel.Update(foundTx as RxAggregationSourceViewModel);
            }

            if (this.Aggregations.Sources.Count == 0)
            {
                this.InfoViewModel.DeactivateViewModel();
            }
        }

        /// <summary>
        /// Reacts only to EventArgs&lt;string&gt;, whose value is taken as a transmitter Uuid, and
        /// only while an edit is open.
        /// </summary>
        private void TransmitterSourceViewModel_TransmitterUpdated(object sender, EventArgs e)
        {
            AppAndDevice.EventArgs<string> ea = e as AppAndDevice.EventArgs<string>;
            if (ea != null && EditInProgress)
            {
                foreach (var dv in EditingConfiguration.ThumbnailInfo)
                {
                    UpdateIfRequired(dv, ea.Value);
                }
            }
        }

        /// <summary>
        /// Updates the edit thumbnails, the tiling regions and the selection regions that show the
        /// given transmitter from the matching Transmitters thumbnail. The edit thumbnails are
        /// matched by Uuid and 1-based port.
        /// </summary>
        private void UpdateIfRequired(RxThumbnailInfoViewModel dropInfoViewModel, string txUuid)
        {
            if (dropInfoViewModel != null && !string.IsNullOrWhiteSpace(dropInfoViewModel.Uuid))
            {
                if (txUuid == dropInfoViewModel.Uuid)
                {
                    var vm = this.Transmitters.Sources.FirstOrDefault(s => s.CommonDeviceProperties.Uuid == dropInfoViewModel.Uuid);
                    if (vm != null)
                    {
                        var thumbnailViewModel = vm.ThumbnailInfo.FirstOrDefault(c => c.PortIndex1Based == dropInfoViewModel.PortIndex1Based);
                        if (thumbnailViewModel != null)
                        {
                            // In case we have a tx as a tiling region we would override it's configuration. We need to make sure it is not the case.
                            if (dropInfoViewModel.SourceType != RxSourceType.Tiled)
                            {
                                dropInfoViewModel.Update(thumbnailViewModel);
                            }
                        }
                    }
                }
            }

            foreach (var item in TiledViewModels)
            {
                if (item.Uuid == txUuid)
                {
                    var vm = this.Transmitters.Sources.FirstOrDefault(s => s.CommonDeviceProperties.Uuid == txUuid);
                    if (vm != null && item.SourceType != RxSourceType.NoSource)
                    {
                        var thumbnailViewModel = vm.ThumbnailInfo.FirstOrDefault(c => c.PortIndex1Based == item.PortIndex1Based);
                        if (thumbnailViewModel != null)
                        {
                            item.Update(thumbnailViewModel);
                        }
                    }
                }
            }

            foreach (var item in TiledViewModelsByOutputIndex.Values)
            {
                foreach (var thumbnailsItem in item)
                {
                    if (thumbnailsItem.Uuid == txUuid)
                    {
                        var vm = this.Transmitters.Sources.FirstOrDefault(s => s.CommonDeviceProperties.Uuid == txUuid);
                        if (vm != null && thumbnailsItem.SourceType != RxSourceType.NoSource)
                        {
                            var thumbnailViewModel = vm.ThumbnailInfo.FirstOrDefault(c => c.PortIndex1Based == thumbnailsItem.PortIndex1Based);
                            if (thumbnailViewModel != null)
                            {
                                thumbnailsItem.Update(thumbnailViewModel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first free name. If the base name is N and both N and N1 are taken, the loop
        /// tries N, then N1, and returns N2.
        /// </summary>
        private string GetNewAggregationName()
        {
            var nameSet = new HashSet<string>(Aggregations.Sources.Select(c => c.Name));
            int i = 1;
            var nameToTest = defaultAggregationConfigName;
            while (nameSet.Contains(nameToTest))
            {
                nameToTest = defaultAggregationConfigName + i.ToString();
                i++;
            }

            return nameToTest;
        }

        /// <summary>
        /// This is async void and reads latestSnapshot without a null check. The result is true
        /// when any list in the returned dictionary is non-empty, and false when the dictionary is
        /// null.
        /// </summary>
        private async void UpdateLocalAggregations()
        {
            var result = await UnitAccess.Instance.SV2Controller.GetLocalAggregationsAsync(latestSnapshot.Uuid, latestSnapshot.UnitUri, CancellationToken.None);
            LocalAggregationsExist = result.Item2?.Values.Any(list => list.Count > 0) == true;
        }

        /// <summary>
        /// The event is static, so the sender is identified by reference. Only this instance's two
        /// aggregation collections set a loaded flag; any other sender changes no flag but still
        /// triggers the recomputation.
        /// </summary>
        private void RxSourcesViewModel_AggregationLoadingCompleted(object sender, EventArgs e)
        {
            var rxSources = sender as RxSourcesViewModel;
            if (rxSources != null)
            {
                if (rxSources == this.BaselineAggregations)
                {
                    this.BaselineAggregationsLoaded = true;
                }
                else if (rxSources == this.Aggregations)
                {
                    this.AggregationsLoaded = true;
                }

                LoadingInProgress = !(BaselineAggregationsLoaded && AggregationsLoaded);
            }

            this.UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// Applies a unit snapshot. The steps run in order: detect a layout change against the
        /// previous snapshot, store the new one, take the mark, forward to the collections if
        /// active, update the audio, firmware and tiling-support flags, refresh the edit copy,
        /// reload on a layout change, settle loading and local aggregations, and recompute the
        /// states.
        /// </summary>
        public void UpdateUnitSnapshot(UnitSnapshot snapshot, bool skipSynchronizationFromExternalUpdate = false)
        {
            if (snapshot == null)
            {
                return;
            }

            // The previous layout is read before latestSnapshot is overwritten. With no earlier
            // snapshot, any non-null layout counts as a change.
            var physicalMonitorLayoutChanged = latestSnapshot?.Context?.RxSettings?.PhysicalMonitorsLayout != snapshot.Context?.RxSettings?.PhysicalMonitorsLayout;
            latestSnapshot = snapshot;

            if (snapshot.Context?.RxInformation != null)
            {
                LatestAggregationsMark = snapshot.Context.RxInformation.AggregationsMark;
            }

            if (IsActive)
            {
                Aggregations.UpdateUnitSnapshot(snapshot, skipSynchronizationFromExternalUpdate);
                BaselineAggregations.UpdateUnitSnapshot(snapshot, skipSynchronizationFromExternalUpdate);
                // The skip flag is passed on to the aggregation collections, while Transmitters
                // always gets false.
                Transmitters.UpdateUnitSnapshot(snapshot, false);
            }

            if (latestSnapshot?.Context?.CommonSettings != null)
            {
                AudioDisabledOnDevice = latestSnapshot.Context.CommonSettings.DisableAudio;
            }            

            if (latestSnapshot?.Context?.CommonInformation != null)
            {
                var parseResult = Version.TryParse(latestSnapshot.Context.CommonInformation.FirmwareRevision, out var version);

                IsSupportedByFirmwareRevision = parseResult && version >= minimumAggregationFirmwareVersion;
            }

            if (EditInProgress)
            {
                EditingConfiguration.SkipAggregationChangesOnUpdate = skipSynchronizationFromExternalUpdate;
                EditingConfiguration.UpdateRxUnitSnapshot(snapshot);
            }

            // latestSnapshot was assigned from the non-null argument above, so no null check is
            // needed here.
            IsTilingSupported = latestSnapshot.DetailedDeviceType.IsQuad();

            if (physicalMonitorLayoutChanged)
            {
                UpdatePhysicalLayout(latestSnapshot?.Context?.RxSettings?.PhysicalMonitorsLayout);
            }

            // This can only clear LoadingInProgress, and it uses the collections' own loaded flags
            // rather than this class's.
            if (LoadingInProgress)
            {
                LoadingInProgress = !(BaselineAggregations.AggregationsLoaded && Aggregations.AggregationsLoaded);
            }

            // The unit is queried again only while local aggregations are known to exist, so the
            // queries stop after the first result that finds none.
            if (LocalAggregationsExist)
            {
                UpdateLocalAggregations();
            }

            UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// Returns true when the unit's current listing equals the working list, in order, once the
        /// streams of every DYNAMIC output have been blanked in both. That means any difference
        /// lies only in dynamic stream content. It returns false when inactive, when the listing is
        /// null, or when the counts differ.
        /// </summary>
        public async Task<bool> AreChangesDueToDynamicStream()
        {
            if (!IsActive)
            {
                return false;
            }

            bool changesDueToDynamicSource = false;
            var aggregationList = await UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(latestSnapshot?.Uuid, latestSnapshot?.UnitUri, CancellationToken.None);
            if (aggregationList != null && aggregationList.Count == Aggregations.AggregationsList.Count)
            {
                // Test if thumbnail changed due to dynamic stream
                static List<AggregationConfigDetails> newListWithoutDynamicStreams(List<AggregationConfigDetails> listAggregations)
                {
                    List<AggregationConfigDetails> toReturn = new List<AggregationConfigDetails>();
                    foreach (var item in listAggregations)
                    {
                        // Working on deep clones keeps the clearing of Streams from changing the
                        // caller's configurations.
                        if (item.DeepClone() is AggregationConfigDetails aggregationConfigDetails)
                        {
                            var dynamicSources = aggregationConfigDetails.ConnectionMapping.DisplayOutputLayoutById.Where(d => d.Value.Layout == DisplayOutputLayoutType.DYNAMIC);
                            if (dynamicSources.Any())
                            {
                                foreach (var kpv in dynamicSources)
                                {
                                    kpv.Value.Streams.Clear();
                                    toReturn.Add(aggregationConfigDetails);
                                }
                            }
                            else
                            {
                                toReturn.Add(aggregationConfigDetails);
                            }
                        }
                    }

                    return toReturn;
                }


                var newList = newListWithoutDynamicStreams(aggregationList);

                var aggregationsWithoutDynamicStreams = newListWithoutDynamicStreams(this.Aggregations.AggregationsList);

                // SequenceEqual compares positionally, using the default equality of
                // AggregationConfigDetails.
                if (aggregationsWithoutDynamicStreams.SequenceEqual(newList))
                {
                    changesDueToDynamicSource = true;
                }
            }

            return changesDueToDynamicSource;
        }

        /// <summary>
        /// Unlike UpdateUnitSnapshot, this stores only the snapshot and its mark. Nothing is
        /// forwarded to the collections and no states are recomputed.
        /// </summary>
        public void UpdateExternalChanges(UnitSnapshot snapshot)
        {
            if (snapshot != null)
            {
                latestSnapshot = snapshot;

                var information = snapshot.Context?.RxInformation;
                if (information != null)
                {
                    LatestAggregationsMark = information.AggregationsMark;
                }
            }
        }

        /// <summary>
        /// Setting the property already reloads Aggregations when active; both collections are then
        /// reloaded here as well.
        /// </summary>
        public void UpdatePhysicalLayout(PhysicalMonitorsLayout monitorsLayout)
        {
            PhysicalMonitorsLayout = monitorsLayout;
            Aggregations.ReloadAggregations();
            BaselineAggregations.ReloadAggregations();
        }

        /// <summary>
        /// Sends the complete working list to the unit. On success both collections are reloaded
        /// from the same list, so they match the baseline and IsDirty settles to false once loading
        /// ends. AggregationChangesInProgress stays true until a new mark arrives, even after a
        /// failed request.
        /// </summary>
        public async Task<Result> ApplyInternalAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            AggregationChangesInProgress = true;
            if (EditInProgress)
            {
                // Commits any open edit first so the values being edited are included in the
                // upload.
                CommitEdit();
            }

            List<AggregationConfigDetails> aggregationConfigurationsList = new List<AggregationConfigDetails>();
            foreach (var source in Aggregations.Sources)
            {
                aggregationConfigurationsList.Add(new AggregationConfigDetails(source.Name, source.ConnectionId, source.ConnectionMapping));
            }

            var result = await UnitAccess.Instance.SV2Controller.SetAllAggregationAsync(uuid, uri, aggregationConfigurationsList, cancelToken);
            if (result.IsSuccess)
            {
                // A non-empty upload pauses the dirty and invalid checks until both collections
                // report that loading has finished.
                LoadingInProgress = aggregationConfigurationsList.Count > 0;
                await this.BaselineAggregations.UpdateAggregations(aggregationConfigurationsList);
                await this.Aggregations.UpdateAggregations(aggregationConfigurationsList);

                var snapshot = UnitDistributionCenter.Instance.GetUnit(uuid);
                if (snapshot != null)
                {
                    UpdateUnitSnapshot(snapshot);
                }

                UpdateDirtyAndInvalidStates(); 
            }

            return result;
        }

        /// <summary>
        /// Each single delete also recomputes the states; a final recomputation follows the loop.
        /// </summary>
        public void DeleteAggregations(List<string> aggregationIdsToDelete)
        {
            foreach (var id in aggregationIdsToDelete)
            {
                DeleteAggregation(id);
            }

            UpdateDirtyAndInvalidStates();
        }

        /// <summary>
        /// An unknown ConnectionId is ignored. The source is deactivated before it is removed, and
        /// its details are passed to RemoveAggregationSource.
        /// </summary>
        public void DeleteAggregation(string connectionId)
        {
            var source = this.Aggregations.Sources.FirstOrDefault(s => s.ConnectionId == connectionId);
            if (source != null)
            {
                var aggregationConfig = new AggregationConfigDetails(source.Name, source.ConnectionId, source.ConnectionMapping);
                source.DeactivateViewModel();
                this.Aggregations.RemoveAggregationSource(aggregationConfig);
                UpdateDirtyAndInvalidStates();
                UpdateInfoViewModel();
            }
        }

        /// <summary>
        /// On success, the local aggregations are queried again so LocalAggregationsExist can drop
        /// to false.
        /// </summary>
        public async Task<Result> MigrateLocalConfigurationsAsync()
        {
            var result = await UnitAccess.Instance.SV2Controller.MigrateLocalAggregationsAsync(this.latestSnapshot.Uuid, this.latestSnapshot.UnitUri, CancellationToken.None);
            if (result.IsSuccess)
            {
                this.UpdateLocalAggregations();
            }

            return result;
        }

        /// <summary>
        /// Reacts only to changes reported under the names of these RxAggregationSourceViewModel
        /// properties and ignores any other property name. The state recomputation runs first, then
        /// name validation, which recomputes the states again.
        /// </summary>
        private void ObservablePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(RxAggregationSourceViewModel.Name):
                case nameof(RxAggregationSourceViewModel.HeadphoneAudioSource):
                case nameof(RxAggregationSourceViewModel.LineOutAudioSource):
                case nameof(RxAggregationSourceViewModel.BackChannelDestination):
                case nameof(RxAggregationSourceViewModel.BackChannelSource):
                case nameof(RxAggregationSourceViewModel.Rs232Destination):
                    UpdateDirtyAndInvalidStates();
                    ValidateConfigurationName();
                    break;
            }
        }

        /// <summary>
        /// Tiling validity is computed first because UpdateHasInvalidSettings reads
        /// IsTilingInvalid. Both changes are gathered before the event fires, so a single
        /// DirtyStateUpdated covers them both.
        /// </summary>
        private void UpdateDirtyAndInvalidStates()
        {
            UpdateIsTilingInvalid();

            var dirtyStateChanged = UpdateIsDirty();
            var hasInvalidSettingsChanged = UpdateHasInvalidSettings();

            if (dirtyStateChanged || hasInvalidSettingsChanged)
            {
                DirtyStateUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
