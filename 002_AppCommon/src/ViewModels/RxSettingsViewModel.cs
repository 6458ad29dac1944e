/*
 * Holds the editable settings of one receiver unit and keeps them in step with the unit snapshots
 * published by UnitDistributionCenter. ActivateViewModel wires child view models, event handlers
 * and option lists, and Synchronize copies device values into bindable properties without marking
 * anything dirty. Each property setter calls UpdateIsDirty, which compares the current values with
 * the latest snapshot through AreSettingsDirty. ApplyAsync writes deep clones of the device
 * settings back through the SV2 controller, and UnitSnapshotUpdateHandler decides whether an
 * incoming snapshot replaces local edits or waits behind a prompt. Monitor reordering uses three
 * output lists, ActualOrderedOutputs, ReorderOrderedOutputs and NewOrderedOutputs, which must be
 * driven in a begin, edit and end order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Extio3.Types;
using DeviceType = Extio3.Types.DeviceType;
using App.Common;
using AppAndDevice;
using AppCommon.Util;
using KVMClient;
using NLog;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Receiver-specific settings page built on Extio3SettingsViewModelBase. The base class
    /// supplies the snapshot, the common settings, the child view models for network, RS232, USB
    /// and hot keys, and the dirty and invalid flags that this class fills in.
    /// </summary>
    public class RxSettingsViewModel : Extio3SettingsViewModelBase
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Option lists shared by every instance. The None and Uninitialized sentinel values are
        /// left out so a user cannot pick them, and the lists are never changed after type
        /// initialization.
        /// </summary>
        private static readonly List<RxUnmappedDisplayOutputBehaviour> StaticAvailableUnmappedDisplayOutputBehaviours =
            new List<RxUnmappedDisplayOutputBehaviour>(EnumHelper.GetValuesExcept(RxUnmappedDisplayOutputBehaviour.None));
        private static readonly List<OSDControl> StaticAvailableOSDControlSettings = new List<OSDControl>(EnumHelper.GetValuesExcept(OSDControl.Uninitialized));
        private static readonly List<FilterSourcesList> StaticAvailableSourcesFilterSettings = new List<FilterSourcesList>((FilterSourcesList[]) Enum.GetValues(typeof(FilterSourcesList)));
        /// <summary>
        /// Starting value, and the value after Reset, of both MonitorPowerSavingDelay and
        /// AutoLogOutWhenIdleDuration.
        /// </summary>
        private const int DefaultTimerDuration = 15;

        /// <summary>
        /// Firmware at or above this revision sets IsMonitorLayoutSupportedByFirmwareRevision.
        /// Below it, AreSettingsDirty ignores monitor layout differences.
        /// </summary>
        private readonly Version minimumFirmwareVersion = new Version(3, 2, 0, 0);
        private readonly ObservableCollection<MonitorConnectionViewModel> monitorConnections = new ObservableCollection<MonitorConnectionViewModel>();
        private ObservableCollection<AudioOutputSourceViewModel> availableAudioOutputSources;
        private ObservableCollection<RxBackChannelAudioDestination> availableBackChannelDestinations;
        /// <summary>
        /// Set at the end of Synchronize and cleared by Reset. It gates Reset itself and
        /// UpdateMonitorLayoutChanged, so neither acts before the first full synchronization.
        /// </summary>
        private bool synchronizationDone;
        private string connectedTxAddress = string.Empty;
        private string connectedUser = string.Empty;
        private string monitorName0 = string.Empty;
        private string monitorName1 = string.Empty;
        private string monitorName2 = string.Empty;
        private string monitorName3 = string.Empty;
        private bool isAggregratedConnection = false;
        private int videoOutputCount = 0;
        private RxBackChannelAudioSource backChannelAudioSource;
        private RxBackChannelAudioDestination backChannelAudioDestination = RxBackChannelAudioDestination.HighestOutput;
        private bool maximizeMonitorCompatibility = true;
        private bool enableMonitorPowerSaving = true;
        private int monitorPowerSavingDelay = DefaultTimerDuration;
        private AudioOutputSourceViewModel headphoneAudioSource;
        private AudioOutputSourceViewModel lineoutAudioSource;
        private bool isUserLoggedIn = false;
        private bool isStabilizedLatencySupported = false;
        private bool disableOSDAudioConfiguration;
        private bool muteDigitalAudioOutWhenHeadphoneConnected = false;
        private RxUnmappedDisplayOutputBehaviour unmappedDisplayOutputBehaviour;
        /// <summary>
        /// Deep clone of the last applied connection mapping seen in a snapshot. When a new
        /// snapshot's mapping compares unequal to it, every tile view model in RxConnectionMapping
        /// is reset before UpdateRxConnectionInfo refills it.
        /// </summary>
        private ConnectionMapping appliedConnectionMapping;
        private OSDControl oSDControl;
        private FilterSourcesList filterSources = FilterSourcesList.AllSources;
        private LocaleDetails defaultOSDLanguage = LocaleDetails.DefaultLocale;
        private ObservableCollection<LocaleDetails> availableOSDLanguages;
        private ObservableCollection<KeyboardLayoutDetails> availableOSDKeyboardLayouts;
        private KeyboardLayoutDetails defaultOSDKeyboardLayout;
        private bool disableAudioDirty = default;
        private bool keepOverlayMessagesHidden = false;
        private bool autoReconnect;
        private bool retrieveTransmitterPreviews = true;
        private PhysicalMonitorsLayout physicalMonitorsLayout;
        private ObservableCollection<MonitorsLayout> availableMonitorsLayout = new ObservableCollection<MonitorsLayout>();
        private MonitorsLayout monitorsLayout;
        /// <summary>
        /// Three lists used for monitor ordering. ActualOrderedOutputs mirrors the committed
        /// PhysicalMonitorsLayout. ReorderOrderedOutputs is the pool of outputs not yet placed
        /// while reordering. NewOrderedOutputs holds the slots being filled during a reorder.
        /// </summary>
        private ObservableCollection<MonitorConnectionViewModel> actualOrderedOutputs = new ObservableCollection<MonitorConnectionViewModel>();
        private ObservableCollection<MonitorConnectionViewModel> reorderOrderedOutputs = new ObservableCollection<MonitorConnectionViewModel>();
        private ObservableCollection<MonitorConnectionViewModel> newOrderedOutputs = new ObservableCollection<MonitorConnectionViewModel>();
        private bool monitorReorderInProgress = default;
        private bool isPhysicalMonitorsLayoutValid = default;
        private bool isMonitorLayoutSupportedByFirmwareRevision = false;
        private bool monitorsLayoutDiffers = default;
        /// <summary>
        /// Set briefly while EndMonitorsReordering cancels changes. When it restores
        /// MonitorsLayout, UpdateMonitorLayoutChanged then does not start a new reorder.
        /// </summary>
        private bool revertingMonitorLayoutChanges;
        /// <summary>
        /// True only while SelectConfiguration runs. It stops UpdateMonitorLayoutChanged from
        /// opening a reorder session when an imported layout is assigned.
        /// </summary>
        private bool settingsImportInProgress;
        private MonitorConnectionViewModel defaultMonitorConnection;
        private bool useGenericPreview;
        private bool loadingConnectionSourcesInProgress;
        private bool isLanguageSetByRxUser = false;
        private bool isKeyboardSetByRxUser = false;
        private bool showUsbFocusBorderIndicator;
        private ArgbPixel usbFocusBorderColor;
        private bool suppressNoKeyboardLedBlinking;
        private bool networkModeChangeInProgress = false;
        /// <summary>
        /// Fallback for ChangeOperationalModeAsync. If no snapshot shows the operational mode
        /// changing before this timer elapses, NetworkChangeTimeoutHandler clears
        /// NetworkModeChangeInProgress.
        /// </summary>
        private PortableTimer networkModeChangeTimer = new PortableTimer(30 * 1000);
        private bool enableAutoLogOutWhenIdle = default;
        private int autoLogOutWhenIdleDuration = DefaultTimerDuration;
        private bool showConnectedVideoSourceName = false;

        /// <summary>
        /// One tile view model per video output, numbered from 1. ActivateViewModel creates them,
        /// UpdateRxConnectionInfo fills them and DeactivateViewModel empties the list.
        /// </summary>
        public ObservableCollection<RxConnectionInfoViewModel> RxConnectionMapping { get; private set; } = new ObservableCollection<RxConnectionInfoViewModel>();
        public ManualTransmittersDiscoveryViewModel ManualTransmittersDiscoveryViewModel { get; } = new ManualTransmittersDiscoveryViewModel();

        /// <summary>
        /// multiUnit sets IsMultiUnit. DeactivateViewModel uses it to decide whether the shared
        /// thumbnail distribution center is cleared.
        /// </summary>
        public RxSettingsViewModel(bool multiUnit = false)
        {
            IsMultiUnit = multiUnit;
            SourcesViewModel = new RxSourcesViewModel(false);
            AggregationsViewModel = new RxAggregationsViewModel();
            OsdDisplaySelectionViewModel = new RxOsdDisplaySelectionViewModel();
        }

        public RxAggregationsViewModel AggregationsViewModel { get; }
        public RxSourcesViewModel SourcesViewModel { get; }
        public RxOsdDisplaySelectionViewModel OsdDisplaySelectionViewModel { get; }

        public ObservableCollection<AudioOutputSourceViewModel> AvailableAudioOutputSources
        {
            get => availableAudioOutputSources;
            set
            {
                availableAudioOutputSources = value;
                SignalPropertyChanged(nameof(AvailableAudioOutputSources));
            }
        }

        public ObservableCollection<RxBackChannelAudioDestination> AvailableBackChannelDestinations
        {
            get => availableBackChannelDestinations;
            set
            {
                availableBackChannelDestinations = value;
                SignalPropertyChanged("AvailableBackChannelDestinations");
            }
        }

        public List<RxUnmappedDisplayOutputBehaviour> AvailableUnmappedDisplayOutputBehaviours
        {
            get
            {
                return StaticAvailableUnmappedDisplayOutputBehaviours;
            }
        }

        public List<OSDControl> AvailableOSDControlSettings
        {
            get
            {
                return StaticAvailableOSDControlSettings;
            }
        }

        public List<FilterSourcesList> AvailableSourcesFilterSettings
        {
            get
            {
                return StaticAvailableSourcesFilterSettings;
            }
        }

        public ObservableCollection<MonitorConnectionViewModel> MonitorConnections => monitorConnections;
        /// <summary>
        /// True when every connected monitor is HDCP capable. Disconnected monitors are ignored, so
        /// an empty list also gives true. Because the value is computed, the snapshot handler
        /// raises its change notification explicitly after updating MonitorConnections.
        /// </summary>
        public bool AllMonitorSupportsHdcp => MonitorConnections.All(vm => !vm.IsConnected || vm.IsHdcpCapable);

        public string ConnectedTxAddress
        {
            get => connectedTxAddress;
            set
            {
                if (value != connectedTxAddress)
                {
                    connectedTxAddress = value;
                    SignalPropertyChanged("ConnectedTxAddress");
                }
            }
        }

        /// <summary>
        /// Set only by the snapshot handler: true when the current connection id passes
        /// RxAggregationSourceViewModel.IsValidGUID.
        /// </summary>
        public bool IsAggregratedConnection
        {
            get
            {
                return isAggregratedConnection;
            }

            private set
            {
                if (value != isAggregratedConnection)
                {
                    isAggregratedConnection = value;
                    SignalPropertyChanged("IsAggregratedConnection");
                }
            }
        }

        /// <summary>
        /// Mirrors the isDisableAudioDirty output of AreSettingsDirty. It is written by
        /// UpdateIsDirty and never directly by the user.
        /// </summary>
        public bool DisableAudioDirty
        {
            get { return disableAudioDirty; }
            private set
            {
                if (value != disableAudioDirty)
                {
                    disableAudioDirty = value;
                    SignalPropertyChanged(nameof(DisableAudioDirty));
                }
            }
        }

        public string ConnectedUser
        {
            get => connectedUser;
            set
            {
                if (value != connectedUser)
                {
                    connectedUser = value;
                    SignalPropertyChanged("ConnectedUser");
                }
            }
        }

        public int VideoOutputCount
        {
            get => videoOutputCount;
            set
            {
                if (value != videoOutputCount)
                {
                    videoOutputCount = value;
                    SignalPropertyChanged("VideoOutputCount");
                }
            }
        }

        public string MonitorName0
        {
            get => monitorName0;
            set
            {
                if (value != monitorName0)
                {
                    monitorName0 = value;
                    SignalPropertyChanged("MonitorName0");
                }
            }
        }

        public string MonitorName1
        {
            get => monitorName1;
            set
            {
                if (value != monitorName1)
                {
                    monitorName1 = value;
                    SignalPropertyChanged("MonitorName1");
                }
            }
        }

        public string MonitorName2
        {
            get => monitorName2;
            set
            {
                if (value != monitorName2)
                {
                    monitorName2 = value;
                    SignalPropertyChanged("MonitorName2");
                }
            }
        }

        public string MonitorName3
        {
            get => monitorName3;
            set
            {
                if (value != monitorName3)
                {
                    monitorName3 = value;
                    SignalPropertyChanged("MonitorName3");
                }
            }
        }

        /// <summary>
        /// The device-backed setters below share one pattern: store the value only when it differs,
        /// raise the change notification, then call UpdateIsDirty so the dirty flags track the
        /// edit. Setters that skip UpdateIsDirty hold display-only state taken from the snapshot.
        /// </summary>
        public RxBackChannelAudioSource BackChannelAudioSource
        {
            get => backChannelAudioSource;
            set
            {
                if (value != backChannelAudioSource)
                {
                    backChannelAudioSource = value;
                    SignalPropertyChanged("BackChannelAudioSource");
                    UpdateIsDirty();
                }
            }
        }

        public RxBackChannelAudioDestination BackChannelAudioDestination
        {
            get => backChannelAudioDestination;
            set
            {
                if (value != backChannelAudioDestination)
                {
                    backChannelAudioDestination = value;
                    SignalPropertyChanged("BackChannelAudioDestination");
                    UpdateIsDirty();
                }
            }
        }

        public bool MaximizeMonitorCompatibility
        {
            get => maximizeMonitorCompatibility;
            set
            {
                if (value != maximizeMonitorCompatibility)
                {
                    maximizeMonitorCompatibility = value;
                    SignalPropertyChanged("MaximizeMonitorCompatibility");
                    UpdateIsDirty();
                }
            }
        }

        public bool IsStabilizedLatencySupported
        {
            get => isStabilizedLatencySupported;
            set
            {
                if (value != isStabilizedLatencySupported)
                {
                    isStabilizedLatencySupported = value;
                    SignalPropertyChanged("IsStabilizedLatencySupported");
                    UpdateIsDirty();
                }
            }
        }

        public AudioOutputSourceViewModel HeadphoneAudioSource
        {
            get => headphoneAudioSource;
            set
            {
                if (value != headphoneAudioSource)
                {
                    headphoneAudioSource = value;
                    SignalPropertyChanged("HeadphoneAudioSource");
                    UpdateIsDirty();
                }
            }
        }

        public AudioOutputSourceViewModel LineoutAudioSource
        {
            get => lineoutAudioSource;
            set
            {
                if (value != lineoutAudioSource)
                {
                    lineoutAudioSource = value;
                    SignalPropertyChanged("LineoutAudioSource");
                    UpdateIsDirty();
                }
            }
        }

        public bool IsUserLoggedIn
        {
            get => isUserLoggedIn;
            set
            {
                if (value != isUserLoggedIn)
                {
                    isUserLoggedIn = value;
                    SignalPropertyChanged("IsUserLoggedIn");
                }
            }
        }

        public OSDControl OSDControl
        {
            get => oSDControl;
            set
            {
                if (value != oSDControl)
                {
                    oSDControl = value;
                    SignalPropertyChanged(nameof(OSDControl));
                    UpdateIsDirty();
                }
            }
        }

        public FilterSourcesList FilterSources
        {
            get => filterSources;
            set
            {
                if (value != filterSources)
                {
                    filterSources = value;
                    SignalPropertyChanged(nameof(FilterSources));
                    UpdateIsDirty();
                }
            }
        }

        public bool EnableMonitorPowerSaving
        {
            get { return enableMonitorPowerSaving; }
            set
            {
                if (value != enableMonitorPowerSaving)
                {
                    enableMonitorPowerSaving = value;
                    SignalPropertyChanged(nameof(EnableMonitorPowerSaving));
                    UpdateIsDirty();
                }
            }
        }

        public int MonitorPowerSavingDelay
        {
            get { return monitorPowerSavingDelay; }
            set
            {
                if (value != monitorPowerSavingDelay)
                {
                    monitorPowerSavingDelay = value;
                    SignalPropertyChanged(nameof(MonitorPowerSavingDelay));
                    UpdateIsDirty();
                }
            }
        }

        /// <summary>
        /// Besides the usual dirty update, turning this option off remaps audio routing.
        /// Synchronize assigns the headphone and line-out sources before this property, so the
        /// remap also applies to values just read from the device when the flag changes to false.
        /// </summary>
        public bool DisableOSDAudioConfiguration
        {
            get { return disableOSDAudioConfiguration; }
            set
            {
                if (value != disableOSDAudioConfiguration)
                {
                    disableOSDAudioConfiguration = value;
                    SignalPropertyChanged(nameof(DisableOSDAudioConfiguration));
                    UpdateIsDirty();

                    // The four routes that are screen based or tied to a specific Tx line-in
                    // channel. When OSD audio configuration is allowed again, outputs using one of
                    // these routes are moved to the automatic line-in route.
                    var analogOutRouting = new List<AudioOutputSource>() { AudioOutputSource.LineInFromTx_ScreenBased_ChannelAssignedAutomatically, AudioOutputSource.LineInFromTx_Audio1, AudioOutputSource.LineInFromTx_Audio2, AudioOutputSource.LineInFromTx_Audio3 };
                    // The remap runs only on a change to false, because it sits inside the
                    // inequality guard. Setting false when the value is already false changes
                    // nothing.
                    if (!value)
                    {
                        if (HeadphoneAudioSource != null)
                        {
                            if (analogOutRouting.Contains(HeadphoneAudioSource.AudioOutputSourceEnum))
                            {
                                // If AvailableAudioOutputSources is null or has no automatic
                                // line-in entry, FirstOrDefault returns null and the headphone
                                // source becomes null. AreSettingsDirty then compares a null enum
                                // with the device value.
                                HeadphoneAudioSource = AvailableAudioOutputSources?.FirstOrDefault(c => c.AudioOutputSourceEnum == AudioOutputSource.LineInFromTx_ChannelAssignedAutomatically);
                            }
                        }
                        if (LineoutAudioSource != null)
                        {
                            if (analogOutRouting.Contains(LineoutAudioSource.AudioOutputSourceEnum))
                            {
                                LineoutAudioSource = AvailableAudioOutputSources?.FirstOrDefault(c => c.AudioOutputSourceEnum == AudioOutputSource.LineInFromTx_ChannelAssignedAutomatically);
                            }
                        }
                    }
                }
            }
        }

        public bool MuteDigitalAudioOutWhenHeadphoneConnected
        {
            get { return muteDigitalAudioOutWhenHeadphoneConnected; }
            set
            {
                if (value != muteDigitalAudioOutWhenHeadphoneConnected)
                {
                    muteDigitalAudioOutWhenHeadphoneConnected = value;
                    SignalPropertyChanged(nameof(MuteDigitalAudioOutWhenHeadphoneConnected));
                    UpdateIsDirty();
                }
            }
        }

        public RxUnmappedDisplayOutputBehaviour UnmappedDisplayOutputBehaviour
        {
            get => unmappedDisplayOutputBehaviour;
            set
            {
                if (value != unmappedDisplayOutputBehaviour)
                {
                    unmappedDisplayOutputBehaviour = value;
                    SignalPropertyChanged(nameof(UnmappedDisplayOutputBehaviour));
                    UpdateIsDirty();
                }
            }
        }

        public int AutoLogOutWhenIdleDuration
        {
            get { return autoLogOutWhenIdleDuration; }
            set
            {
                if (value != autoLogOutWhenIdleDuration)
                {
                    autoLogOutWhenIdleDuration = value;
                    SignalPropertyChanged(nameof(AutoLogOutWhenIdleDuration));
                    UpdateIsDirty();
                }
            }
        }

        public bool EnableAutoLogOutWhenIdle
        {
            get { return enableAutoLogOutWhenIdle; }
            set
            {
                if (value != enableAutoLogOutWhenIdle)
                {
                    enableAutoLogOutWhenIdle = value;
                    SignalPropertyChanged(nameof(EnableAutoLogOutWhenIdle));
                    UpdateIsDirty();
                }
            }
        }

        public ObservableCollection<LocaleDetails> AvailableOSDLanguages
        {
            get => availableOSDLanguages;
            set
            {
                availableOSDLanguages = value;
                SignalPropertyChanged(nameof(AvailableOSDLanguages));
            }
        }

        /// <summary>
        /// Null is ignored, so the language can never be cleared through this setter.
        /// UpdateAvailableOSDLanguages relies on this when it falls back to the first available
        /// entry.
        /// </summary>
        public LocaleDetails DefaultOSDLanguage
        {
            get { return defaultOSDLanguage; }
            set
            {
                if (value != defaultOSDLanguage && value != null)
                {
                    defaultOSDLanguage = value;
                    SignalPropertyChanged(nameof(DefaultOSDLanguage));
                    UpdateIsDirty();
                }
            }
        }

        public ObservableCollection<KeyboardLayoutDetails> AvailableOSDKeyboardLayouts
        {
            get => availableOSDKeyboardLayouts;
            set
            {
                availableOSDKeyboardLayouts = value;
                SignalPropertyChanged(nameof(AvailableOSDKeyboardLayouts));
            }
        }

        /// <summary>
        /// Null is ignored here as well. Reset clears the layout by writing the backing field
        /// directly, which raises no change notification.
        /// </summary>
        public KeyboardLayoutDetails DefaultOSDKeyboardLayout
        {
            get => defaultOSDKeyboardLayout;
            set
            {
                if (value != defaultOSDKeyboardLayout && value != null)
                {
                    defaultOSDKeyboardLayout = value;
                    SignalPropertyChanged(nameof(DefaultOSDKeyboardLayout));
                    UpdateIsDirty();
                }
            }
        }

        public bool KeepOverlayMessagesHidden
        {
            get => keepOverlayMessagesHidden;
            set
            {
                if (value != keepOverlayMessagesHidden)
                {
                    keepOverlayMessagesHidden = value;
                    SignalPropertyChanged(nameof(KeepOverlayMessagesHidden));
                    UpdateIsDirty();
                }
            }
        }

        public bool AutoReconnect
        {
            get => autoReconnect;
            set
            {
                if (value != autoReconnect)
                {
                    autoReconnect = value;
                    SignalPropertyChanged(nameof(AutoReconnect));
                    UpdateIsDirty();
                }
            }
        }

        /// <summary>
        /// Also forwarded to SourcesViewModel, so the sources list starts or stops fetching
        /// previews as soon as the user toggles it, before any apply.
        /// </summary>
        public bool RetrieveTransmitterPreviews
        {
            get => retrieveTransmitterPreviews;
            set
            {
                if (value != retrieveTransmitterPreviews)
                {
                    retrieveTransmitterPreviews = value;
                    SignalPropertyChanged(nameof(RetrieveTransmitterPreviews));
                    UpdateIsDirty();
                    // Runs after UpdateIsDirty, so the child view model sees the new value only
                    // after dirty tracking has recorded the edit.
                    SourcesViewModel.RetrieveTransmitterPreviews = value;
                }
            }
        }

        /// <summary>
        /// A new layout reloads aggregations through UpdatePhysicalLayoutChanged before dirty
        /// tracking runs. The reload is skipped during internal updates such as Synchronize.
        /// </summary>
        public PhysicalMonitorsLayout PhysicalMonitorsLayout
        {
            get => physicalMonitorsLayout;
            set
            {
                if (value != physicalMonitorsLayout)
                {
                    physicalMonitorsLayout = value;
                    SignalPropertyChanged(nameof(PhysicalMonitorsLayout));
                    UpdatePhysicalLayoutChanged();
                    UpdateIsDirty();
                }
            }
        }


        /// <summary>
        /// Changing the layout type can start a new reorder session through
        /// UpdateMonitorLayoutChanged. Assign PhysicalMonitorsLayout first if both change, as
        /// Synchronize and SelectConfiguration do.
        /// </summary>
        public MonitorsLayout MonitorsLayout
        {
            get => monitorsLayout;
            set
            {
                if (value != monitorsLayout)
                {
                    monitorsLayout = value;
                    SignalPropertyChanged(nameof(MonitorsLayout));
                    UpdateMonitorLayoutChanged();
                    UpdateIsDirty();
                }
            }
        }

        public ObservableCollection<MonitorsLayout> AvailableMonitorsLayout
        {
            get => availableMonitorsLayout;
            set
            {
                availableMonitorsLayout = value;
                SignalPropertyChanged(nameof(AvailableMonitorsLayout));
            }
        }

        /// <summary>
        /// Committed order shown to the user. It is rebuilt in Synchronize, SelectConfiguration and
        /// EndMonitorsReordering, and only its connected flags are updated by the snapshot handler.
        /// </summary>
        public ObservableCollection<MonitorConnectionViewModel> ActualOrderedOutputs
        {
            get => actualOrderedOutputs;
            set
            {
                actualOrderedOutputs = value;
                SignalPropertyChanged(nameof(ActualOrderedOutputs));
            }
        }

        /// <summary>
        /// Outputs still available to place while reordering, kept sorted by port through
        /// MonitorConnectionComparer. ResetOutputReorderingCollection refills it with one entry per
        /// video output.
        /// </summary>
        public ObservableCollection<MonitorConnectionViewModel> ReorderOrderedOutputs
        {
            get => reorderOrderedOutputs;
            set
            {
                reorderOrderedOutputs = value;
                SignalPropertyChanged(nameof(ReorderOrderedOutputs));
            }
        }

        /// <summary>
        /// Target slots of a reorder session. BeginMonitorsReordering fills them with placeholders
        /// using port -1, and EndMonitorsReordering turns them into the new PhysicalMonitorsLayout.
        /// </summary>
        public ObservableCollection<MonitorConnectionViewModel> NewOrderedOutputs
        {
            get => newOrderedOutputs;
            set
            {
                newOrderedOutputs = value;
                SignalPropertyChanged(nameof(NewOrderedOutputs));
            }
        }

        /// <summary>
        /// No equality guard: every assignment raises a change notification, even when the value is
        /// the same.
        /// </summary>
        public bool MonitorReorderInProgress
        {
            get => monitorReorderInProgress;
            set
            {
                monitorReorderInProgress = value;
                SignalPropertyChanged(nameof(MonitorReorderInProgress));
            }
        }

        public bool IsPhysicalMonitorsLayoutValid
        {
            get => isPhysicalMonitorsLayoutValid;
            set
            {
                isPhysicalMonitorsLayoutValid = value;
                SignalPropertyChanged(nameof(IsPhysicalMonitorsLayoutValid));
            }
        }

        /// <summary>
        /// Set from the firmware revision on each snapshot and forced to true by Reset. When false,
        /// layout differences are not counted as dirty.
        /// </summary>
        public bool IsMonitorLayoutSupportedByFirmwareRevision
        {
            get => isMonitorLayoutSupportedByFirmwareRevision;
            set
            {
                if (isMonitorLayoutSupportedByFirmwareRevision != value)
                {
                    isMonitorLayoutSupportedByFirmwareRevision = value;
                    SignalPropertyChanged(nameof(IsMonitorLayoutSupportedByFirmwareRevision));
                }
            }
        }

        /// <summary>
        /// Set by the snapshot handler when the device layout is not the default for its output
        /// count. It is display state and does not affect dirty tracking.
        /// </summary>
        public bool MonitorsLayoutDiffers
        {
            get => monitorsLayoutDiffers;
            set
            {
                if (value != monitorsLayoutDiffers)
                {
                    monitorsLayoutDiffers = value;
                    SignalPropertyChanged(nameof(MonitorsLayoutDiffers));
                }
            }
        }

        /// <summary>
        /// First entry of MonitorConnections, or null when there is none. Synchronize sets it, and
        /// the snapshot handler sets it only while it is still null.
        /// </summary>
        public MonitorConnectionViewModel DefaultMonitorConnection
        {
            get => defaultMonitorConnection;
            set
            {
                defaultMonitorConnection = value;
                SignalPropertyChanged(nameof(DefaultMonitorConnection));
            }
        }

        public bool UseGenericPreview
        {
            get => useGenericPreview;
            set
            {
                if (value != useGenericPreview)
                {
                    useGenericPreview = value;
                    SignalPropertyChanged(nameof(UseGenericPreview));
                    UpdateIsDirty();
                }
            }
        }

        public bool LoadingConnectionSourcesInProgress
        {
            get
            {
                return loadingConnectionSourcesInProgress;
            }
            set
            {
                if (value != loadingConnectionSourcesInProgress)
                {
                    loadingConnectionSourcesInProgress = value;
                    SignalPropertyChanged(nameof(LoadingConnectionSourcesInProgress));
                }
            }
        }

        public bool IsLanguageSetByRxUser
        {
            get
            {
                return isLanguageSetByRxUser;
            }
            set
            {
                if (value != isLanguageSetByRxUser)
                {
                    isLanguageSetByRxUser = value;
                    SignalPropertyChanged(nameof(IsLanguageSetByRxUser));
                }
            }
        }

        public bool IsKeyboardSetByRxUser
        {
            get
            {
                return isKeyboardSetByRxUser;
            }
            set
            {
                if (value != isKeyboardSetByRxUser)
                {
                    isKeyboardSetByRxUser = value;
                    SignalPropertyChanged(nameof(IsKeyboardSetByRxUser));
                }
            }
        }

        public bool ShowUsbFocusBorderIndicator
        {
            get { return showUsbFocusBorderIndicator; }
            set
            {
                if (value != showUsbFocusBorderIndicator)
                {
                    showUsbFocusBorderIndicator = value;
                    SignalPropertyChanged(nameof(ShowUsbFocusBorderIndicator));
                    UpdateIsDirty();
                }
            }
        }

        public ArgbPixel UsbFocusBorderIndicatorColor
        {
            get { return usbFocusBorderColor; }
            set
            {
                if (value != usbFocusBorderColor)
                {
                    usbFocusBorderColor = value;
                    SignalPropertyChanged(nameof(UsbFocusBorderIndicatorColor));
                    UpdateIsDirty();
                }
            }
        }

        public bool SuppressNoKeyboardLedBlinking
        {
            get => suppressNoKeyboardLedBlinking;
            set
            {
                if (value != suppressNoKeyboardLedBlinking)
                {
                    suppressNoKeyboardLedBlinking = value;
                    SignalPropertyChanged(nameof(SuppressNoKeyboardLedBlinking));
                    UpdateIsDirty();
                }
            }
        }

        /// <summary>
        /// Raised by ChangeOperationalModeAsync and cleared either by a snapshot whose operational
        /// mode differs or by the timeout handler.
        /// </summary>
        public bool NetworkModeChangeInProgress
        {
            get => networkModeChangeInProgress;
            set
            {
                if (value != networkModeChangeInProgress)
                {
                    networkModeChangeInProgress = value;
                    SignalPropertyChanged(nameof(NetworkModeChangeInProgress));
                }
            }
        }

        public bool ShowConnectedVideoSourceName
        {
            get { return showConnectedVideoSourceName; }
            set
            {
                if (value != showConnectedVideoSourceName)
                {
                    showConnectedVideoSourceName = value;
                    SignalPropertyChanged(nameof(ShowConnectedVideoSourceName));
                    UpdateIsDirty();
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Everything before the first await runs
        /// synchronously, which includes the base activation. The option lists are built first
        /// because they set VideoOutputCount, which the tile loop below needs.
        /// </summary>
        public override async void ActivateViewModel(UnitSnapshot initialSnapshot, IMainWindowControl windowControl, bool updateActionStates = true)
        {
            // Shows loading until the aggregation listing returns. It is then narrowed to whether
            // any aggregations exist, and cleared by
            // RxSourcesViewModel_AggregationLoadingCompleted or by the snapshot handler.
            LoadingConnectionSourcesInProgress = true;
            LatestSnapshot = initialSnapshot;
            Rs232ViewModel.ActivateViewModel(initialSnapshot);
            AggregationsViewModel.ActivateViewModel(MainWindowControl, initialSnapshot);
            // A static event, shared by all source view models. The handler therefore checks that
            // the sender is this instance's SourcesViewModel.
            RxSourcesViewModel.AggregationLoadingCompleted += RxSourcesViewModel_AggregationLoadingCompleted;
            networkModeChangeTimer.Elapsed += NetworkChangeTimeoutHandler;

            // Both methods read the output count from the initial snapshot and set
            // VideoOutputCount. Example: four video outputs give ten audio sources and five
            // back-channel destinations.
            UpdateAvailableAudioOutputSources();
            UpdateAvailableMonitorLayouts();

            UsbSettingsViewModel.Activate(initialSnapshot);
            ManualTransmittersDiscoveryViewModel.ActivateViewModel(initialSnapshot);
            OsdDisplaySelectionViewModel.ActivateViewModel(initialSnapshot);
            AggregationsViewModel.DirtyStateUpdated += AggregationsViewModel_DirtyStateUpdated;

            // MainWindowControl is set only by the base activation below.
            if (windowControl is MainWindowViewModel mainWindowVM)
            {
                mainWindowVM.AddingNewDevice += AddingNewDeviceHandler;
            }

            // Tiles are numbered 1 to VideoOutputCount. UpdateRxConnectionInfo maps a display
            // output id to its tile by adding 1 to the output index.
            for (int i = 1; i <= VideoOutputCount; i++)
            {
                var vm = new RxConnectionInfoViewModel(i, initialSnapshot.Uuid);
                RxConnectionMapping.Add(vm);
                vm.ActivateViewModel();
            }

            // From here on MainWindowControl refers to the window passed in, so the later checks
            // against MainWindowViewModel use it.
            base.ActivateViewModel(initialSnapshot, windowControl, updateActionStates);

            // Awaited with no cancellation, so the rest of activation runs whenever the listing
            // arrives. The view model may already be deactivated by then.
            List<AggregationConfigDetails> aggregationsList = await UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(initialSnapshot.Uuid, initialSnapshot.UnitUri, CancellationToken.None);
            // Loading stays on only when at least one aggregation exists to load. A null or empty
            // listing clears it at once.
            LoadingConnectionSourcesInProgress = aggregationsList != null && aggregationsList.Count > 0;

            // A static event raised by any observable object. ObservablePropertyChangedHandler
            // filters by property name and sender type, and DeactivateViewModel must detach it
            // because the static event would otherwise keep this instance alive.
            ObservableObject.ObservablePropertyChanged += ObservablePropertyChangedHandler;
            UpdateAvailableOSDLanguagesAndKeyboards();
            MonitoringStarted = true;

            UpdateMainWindowActionStates();

            // Copies the unit's bandwidth test state from the main window's device list and
            // listens for completion. The completion handler ignores results for other receivers.
            if (MainWindowControl is MainWindowViewModel mainWinVM)
            {
                var unit = mainWinVM.Devices.FirstOrDefault(c => c.CommonDeviceProperties.Uuid == initialSnapshot.Uuid);
                if (unit != null)
                {
                    NetworkBandwidthTestInProgress = unit.NetworkBandwidthTestInProgress;
                    mainWinVM.NetworkBandwidthTestViewModel.NetworkBandwidthTestCompleted += NetworkBandwidthTestViewModel_BandwidthTestCompleted;
                }
            }
        }

        /// <summary>
        /// Handlers are detached unconditionally, since ActivateViewModel may have attached them
        /// before MonitoringStarted was set. Everything else is torn down only if monitoring
        /// actually started.
        /// </summary>
        public override void DeactivateViewModel()
        {
            ObservableObject.ObservablePropertyChanged -= ObservablePropertyChangedHandler;
            RxSourcesViewModel.AggregationLoadingCompleted -= RxSourcesViewModel_AggregationLoadingCompleted;
            networkModeChangeTimer.Elapsed -= NetworkChangeTimeoutHandler;
            if (MainWindowControl is MainWindowViewModel mainWindowVM)
            {
                mainWindowVM.AddingNewDevice -= AddingNewDeviceHandler;
            }

            // Guards against a second deactivation. MonitoringStarted is cleared at the end of
            // this block, so a repeated call does only the detaches above.
            if (MonitoringStarted)
            {
                base.DeactivateViewModel();

                Rs232ViewModel.DeactivateViewModel();
                UsbSettingsViewModel.Deactivate();

                UnitDistributionCenter.Instance.UnregisterUpdate(LatestSnapshot.Uuid, UnitSnapshotUpdateHandler);
                AggregationsViewModel.DirtyStateUpdated -= AggregationsViewModel_DirtyStateUpdated;

                foreach (var vm in RxConnectionMapping)
                {
                    vm.DeactivateViewModel();
                }

                SourcesViewModel.DeactivateViewModel();
                ManualTransmittersDiscoveryViewModel.DeactivateViewModel();
                AggregationsViewModel.DeactivateViewModel();

                // Clearing these lists and the stored mapping means the next activation rebuilds
                // them from scratch instead of updating stale entries.
                MonitorConnections.Clear();
                RxConnectionMapping.Clear();
                appliedConnectionMapping = null;
                AvailableOSDKeyboardLayouts?.Clear();
                AvailableOSDLanguages?.Clear();
                AvailableAudioOutputSources?.Clear();

                OsdDisplaySelectionViewModel.DeactivateViewModel();

                if (MainWindowControl is MainWindowViewModel mainWinVM)
                {
                    mainWinVM.NetworkBandwidthTestViewModel.NetworkBandwidthTestCompleted -= NetworkBandwidthTestViewModel_BandwidthTestCompleted;
                }

                MonitoringStarted = false;

                // In single-unit mode this view owns the shared thumbnail distribution center, so
                // all transmitters and listeners are removed. A multi-unit view leaves them for
                // the other units.
                if (!IsMultiUnit)
                {
                    ThumbnailsDistributionCenter.Instance.RemoveAllTransmitters();
                    ThumbnailsDistributionCenter.Instance.Updated.UnregisterAll();
                }
            }
        }

        /// <summary>
        /// Copies device settings from LatestSnapshot into the properties. Order matters: audio
        /// sources come before DisableOSDAudioConfiguration so its remap sees them, and
        /// PhysicalMonitorsLayout comes before MonitorsLayout.
        /// </summary>
        public override void Synchronize()
        {
            // Setters invoked inside this scope call UpdateIsDirty and the layout hooks, which
            // return early while IsInternalUpdateInProgress is set. The dirty, invalid and warning
            // state is recomputed once after the block.
            using (InitiateInternalUpdate())
            {
                ManualTransmittersDiscoveryViewModel.Synchronize(LatestSnapshot);

                var context = LatestSnapshot?.Context;
                var receiverSettings = context?.RxSettings;
                // Only outputs that carry both audio and video are used. They supply the HDCP flag
                // of each committed output below.
                var outputsInformation = context?.CommonInformation?.OutputsInformation?.Where(i => i.AVSupport == AVCombination.AudioVideo);
                if (receiverSettings != null)
                {
                    // Skipped entirely when the snapshot has no receiver settings, so the
                    // properties keep their previous values.
                    BackChannelAudioSource = receiverSettings.AudioBackChannel;
                    BackChannelAudioDestination = receiverSettings.AudioBackChannelDestination;
                    MaximizeMonitorCompatibility = receiverSettings.MaximizeMonitorCompatibility;
                    EnableMonitorPowerSaving = receiverSettings.EnableMonitorPowerSaving;
                    MonitorPowerSavingDelay = receiverSettings.MonitorPowerSavingDelay;
                    // The device stores only the enum, so it is matched to an entry of
                    // AvailableAudioOutputSources. An unknown value gives null.
                    HeadphoneAudioSource = AvailableAudioOutputSources?.FirstOrDefault(c => c.AudioOutputSourceEnum == receiverSettings.HeadphoneAudioSource);
                    LineoutAudioSource = AvailableAudioOutputSources?.FirstOrDefault(c => c.AudioOutputSourceEnum == receiverSettings.LineoutAudioSource);
                    // Assigned after the audio sources. A change to false remaps any screen-based
                    // or Tx line-in route read above to the automatic line-in route.
                    DisableOSDAudioConfiguration = receiverSettings.DisableOSDAudioConfiguration;
                    MuteDigitalAudioOutWhenHeadphoneConnected = receiverSettings.MuteDigitalAudioOutWhenHeadphoneConnected;
                    UnmappedDisplayOutputBehaviour = receiverSettings.UnmappedDisplayOutputBehaviour;
                    DefaultOSDLanguage = receiverSettings.DefaultOSDLanguage;
                    DefaultOSDKeyboardLayout = receiverSettings.DefaultOSDKeyboard;
                    KeepOverlayMessagesHidden = receiverSettings.KeepOverlayMessagesHidden;
                    AutoReconnect = receiverSettings.AutoReconnect;
                    FilterSources = receiverSettings.FilterSourcesList;
                    PhysicalMonitorsLayout = receiverSettings.PhysicalMonitorsLayout;
                    // A device without a physical layout gives MonitorsLayout.None.
                    MonitorsLayout = receiverSettings.PhysicalMonitorsLayout?.MonitorsLayout ?? MonitorsLayout.None;
                    UseGenericPreview = receiverSettings.UseGenericPreview;
                    ShowUsbFocusBorderIndicator = receiverSettings.ShowUsbFocusBorderIndicator;
                    UsbFocusBorderIndicatorColor = receiverSettings.UsbFocusBorderIndicatorColor;
                    SuppressNoKeyboardLedBlinking = receiverSettings.SuppressNoKeyboardLedBlinking;
                    EnableAutoLogOutWhenIdle = receiverSettings.EnableAutoLogOutWhenIdle;
                    AutoLogOutWhenIdleDuration = receiverSettings.AutoLogOutWhenIdleDuration;
                    ShowConnectedVideoSourceName = receiverSettings.ShowConnectedVideoSourceName;

                    // Each committed output is shown as connected with an empty name. HDCP is
                    // taken from the audio-video output whose port matches; a missing match counts
                    // as not capable.
                    ActualOrderedOutputs.Clear();
                    if (PhysicalMonitorsLayout != null)
                    {
                        foreach (var output in PhysicalMonitorsLayout.OrderedOutputs)
                        {
                            ActualOrderedOutputs.Add(new MonitorConnectionViewModel(
                                index: output.ToIndex(),
                                isConnected: true,
                                $"",
                                isHdcpCapable: outputsInformation?.FirstOrDefault(i => i.PortIndex == output.ToIndex())?.Video?.IsHdcpCapable == true));
                        }
                    }

                    // Refills the reorder pool with one entry per video output, so a later reorder
                    // starts from every port.
                    ResetOutputReorderingCollection();

                    // Two device flags map onto one option. RemoteTransmitterSelectionOnly wins
                    // and gives Disabled, otherwise MinimizeOSDDetails gives
                    // FullWithMinimizedDetails, otherwise Full. UpdateOSDSettingsWithViewModel is
                    // the inverse mapping.
                    if (receiverSettings.RemoteTransmitterSelectionOnly)
                    {
                        OSDControl = OSDControl.Disabled;
                    }
                    else if (receiverSettings.MinimizeOSDDetails)
                    {
                        OSDControl = OSDControl.FullWithMinimizedDetails;
                    }
                    else
                    {
                        OSDControl = OSDControl.Full;
                    }
                }

                // False only when the PCB number equals this literal. A missing context or number
                // yields true, because null differs from the string.
                IsStabilizedLatencySupported = context?.CommonInformation?.PCBNumber != "7517-00";

                OsdDisplaySelectionViewModel.Synchronize(LatestSnapshot);
                AggregationsViewModel.Synchronize(LatestSnapshot);
                // The default monitor is the first entry of MonitorConnections, or null when the
                // handler has not filled the list yet.
                DefaultMonitorConnection = MonitorConnections.Count > 0 ? MonitorConnections[0] : null;
                base.Synchronize();
            }

            // Recomputed here, outside the internal-update scope, so the flags reflect the freshly
            // synchronized state in a single pass.
            UpdateIsDirty();
            UpdateHasInvalidSettings();
            UpdateHasWarningSettings();
            // From now on UpdateMonitorLayoutChanged may start reorder sessions, and Reset will
            // act.
            synchronizationDone = true;
        }

        /// <summary>
        /// Restores defaults only after a completed Synchronize, and clears synchronizationDone so
        /// a second call does nothing. It runs inside an internal update, so the many setters do
        /// not trigger dirty checks or aggregation reloads.
        /// </summary>
        public override void Reset()
        {
            using (InitiateInternalUpdate())
            {
                // Without a prior synchronization nothing is changed, which avoids resetting child
                // view models that were never filled.
                if (synchronizationDone)
                {
                    base.Reset();
                    SourcesViewModel.Reset();
                    ManualTransmittersDiscoveryViewModel.Reset();
                    AggregationsViewModel.Reset();
                    OsdDisplaySelectionViewModel.Reset();
                    BackChannelAudioSource = RxBackChannelAudioSource.None;
                    BackChannelAudioDestination = RxBackChannelAudioDestination.HighestOutput;
                    // Both audio outputs return to the Disabled entry. When that entry is absent,
                    // they become null.
                    LineoutAudioSource = AvailableAudioOutputSources?.FirstOrDefault(c => c.AudioOutputSourceEnum == AudioOutputSource.Disabled);
                    HeadphoneAudioSource = AvailableAudioOutputSources?.FirstOrDefault(c => c.AudioOutputSourceEnum == AudioOutputSource.Disabled);
                    VideoOutputCount = 0;
                    MonitorName0 = string.Empty;
                    MonitorName1 = string.Empty;
                    MonitorName2 = string.Empty;
                    MonitorName3 = string.Empty;
                    MaximizeMonitorCompatibility = true;
                    EnableMonitorPowerSaving = true;
                    MonitorPowerSavingDelay = DefaultTimerDuration;
                    DisableOSDAudioConfiguration = false;
                    MuteDigitalAudioOutWhenHeadphoneConnected = false;
                    IsAggregratedConnection = false;
                    DefaultOSDLanguage = LocaleDetails.DefaultLocale;
                    // Written through the field because the public setter ignores null.
                    defaultOSDKeyboardLayout = null;
                    ActualOrderedOutputs.Clear();
                    ReorderOrderedOutputs.Clear();
                    MonitorReorderInProgress = false;
                    PhysicalMonitorsLayout = null;
                    IsMonitorLayoutSupportedByFirmwareRevision = true;
                    EnableAutoLogOutWhenIdle = false;
                    AutoLogOutWhenIdleDuration = DefaultTimerDuration;
                    // Uninitialized matches no case in AreSettingsDirty or
                    // UpdateOSDSettingsWithViewModel, so no OSD difference is reported until the
                    // next Synchronize.
                    OSDControl = OSDControl.Uninitialized;
                    KeepOverlayMessagesHidden = false;
                    FilterSources = FilterSourcesList.AllSources;
                    UseGenericPreview = false;
                    ShowUsbFocusBorderIndicator = false;
                    UsbFocusBorderIndicatorColor = new ArgbPixel();
                    SuppressNoKeyboardLedBlinking = false;
                    IsUserLoggedIn = false;
                    EnableWakeOnLan = false;
                    synchronizationDone = false;
                    IsLanguageSetByRxUser = false;
                    IsKeyboardSetByRxUser = false;
                    ShowConnectedVideoSourceName = false;
                    NetworkModeChangeInProgress = false;
                    // Stops any pending timeout from an operational mode change, so it cannot
                    // clear the flag of a later run.
                    networkModeChangeTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Starts a reorder session: marks reordering active and fills NewOrderedOutputs with one
        /// placeholder slot per monitor of the current MonitorsLayout. The placeholders have port
        /// -1 and count as unfilled until assigned.
        /// </summary>
        public void BeginMonitorsReordering()
        {
            MonitorReorderInProgress = true;
            UpdatePhysicalMonitorsLayoutValidity();

            NewOrderedOutputs.Clear();
            // Example: a layout whose GetMonitorCount is 2 yields two placeholders, and the layout
            // stays invalid until both have a VisiblePortIndex of 1 or more.
            for (int i = 0; i < MonitorsLayout.GetMonitorCount(); i++)
            {
                NewOrderedOutputs.Add(new MonitorConnectionViewModel(-1, false, string.Empty, false));
            }
        }

        /// <summary>
        /// Ends a reorder session. With cancelChanges the slots are discarded and, optionally,
        /// MonitorsLayout returns to the committed layout. Without it the slots become the new
        /// PhysicalMonitorsLayout. ApplyAsync calls it with false to commit pending work.
        /// </summary>
        public void EndMonitorsReordering(bool cancelChanges = false, bool cancelMonitorLayoutChanges = false)
        {
            // Called first in both paths, so the pool again holds every output when the session
            // closes.
            ResetOutputReorderingCollection();
            MonitorReorderInProgress = false;

            if (cancelChanges)
            {
                // Raised before MonitorsLayout may be restored below, so
                // UpdateMonitorLayoutChanged does not immediately begin another session. It is
                // cleared again before returning.
                revertingMonitorLayoutChanges = cancelChanges;

                if (cancelMonitorLayoutChanges)
                {
                    // Reads the committed layout type from PhysicalMonitorsLayout, so this option
                    // needs a committed layout to exist.
                    MonitorsLayout = PhysicalMonitorsLayout.MonitorsLayout;
                }

                UpdateHasInvalidSettings();
                UpdateIsDirty();
                revertingMonitorLayoutChanges = false;
                return;
            }

            // Each slot's port index is converted to a display output id in slot order, and a copy
            // of the slot goes into ActualOrderedOutputs. Placeholders left at -1 are converted as
            // well.
            var outputs = new List<RxDisplayOutputId>();
            ActualOrderedOutputs.Clear();
            foreach (var output in NewOrderedOutputs)
            {
                outputs.Add(output.PortIndex.FromPortIndex());
                ActualOrderedOutputs.Add(new MonitorConnectionViewModel(output.PortIndex, output.IsConnected, output.Name, output.IsHdcpCapable));
            }

            // The setter reloads aggregations unless an internal update is running, and then
            // updates the dirty flags.
            PhysicalMonitorsLayout = new PhysicalMonitorsLayout(MonitorsLayout, outputs);
            NewOrderedOutputs.Clear();

            UpdatePhysicalMonitorsLayoutValidity();
            UpdateIsDirty();
            UpdateHasInvalidSettings();
        }

        /// <summary>
        /// Takes a port out of the reorder pool once it has been placed in a slot. An unknown port
        /// leaves the pool unchanged, but validity and dirty state are still recomputed.
        /// </summary>
        public void RemoveAvailableOrderedOutputs(int portIndex)
        {
            var outputToRemove = ReorderOrderedOutputs.FirstOrDefault(o => o.PortIndex == portIndex);
            if (outputToRemove != null)
            {
                ReorderOrderedOutputs.Remove(outputToRemove);
            }

            UpdatePhysicalMonitorsLayoutValidity();
            UpdateIsDirty();
            UpdateHasInvalidSettings();
        }

        /// <summary>
        /// Returns a port to the pool. Ports already present are ignored, so the pool never holds
        /// duplicates.
        /// </summary>
        public void AddAvailableOrderedOutputs(MonitorConnectionViewModel monitorViewModel)
        {
            if (!ReorderOrderedOutputs.Any(o => o.PortIndex == monitorViewModel.PortIndex))
            {
                // A copy is inserted, not the caller's instance, and its position comes from
                // MonitorConnectionComparer, which orders ports numerically.
                ReorderOrderedOutputs.AddSorted(new MonitorConnectionViewModel(monitorViewModel.PortIndex, monitorViewModel.IsConnected, monitorViewModel.Name, monitorViewModel.IsHdcpCapable), new MonitorConnectionComparer());
            }

            UpdatePhysicalMonitorsLayoutValidity();
            UpdateIsDirty();
            UpdateHasInvalidSettings();
        }

        /// <summary>
        /// Outside a reorder session the layout is always valid. During a session it is valid only
        /// when the number of filled slots equals the monitor count of MonitorsLayout.
        /// </summary>
        public void UpdatePhysicalMonitorsLayoutValidity()
        {
            if (MonitorReorderInProgress)
            {
                // Placeholders carry port -1 and do not count. Example: two of four slots filled
                // gives 2, which differs from 4, so the layout is invalid.
                int count = NewOrderedOutputs.Count(o => o.VisiblePortIndex >= 1);
                IsPhysicalMonitorsLayoutValid = MonitorsLayout.GetMonitorCount() == count;
            }
            else
            {
                IsPhysicalMonitorsLayoutValid = true;
            }
        }

        /// <summary>
        /// Re-reads the unit from UnitDistributionCenter and processes it as a Changed snapshot, so
        /// local values are replaced only when the handler's rules allow it.
        /// </summary>
        public override async Task ResetBaselineAsync()
        {
            await Task.Delay(0);
            LatestSnapshot = UnitDistributionCenter.Instance.GetUnit(CommonDeviceProperties.Uuid);
            UnitSnapshotUpdateHandler(LatestSnapshot, UnitSnapshotProgressType.Changed);
            UpdateIsDirty();
        }

        /// <summary>
        /// Imports the chosen groups of an exported configuration. Nothing happens when the
        /// configuration has no receiver settings. Each SettingsSelection flag copies only its own
        /// group, and values not in the selection keep their current state.
        /// </summary>
        public override void SelectConfiguration(ExportedConfiguration configuration, SettingsSelection selectedSettings)
        {
            if (configuration?.SavedRxSettings != null)
            {
                // Blocks UpdateMonitorLayoutChanged while layouts are assigned below, so importing
                // does not open a reorder session.
                settingsImportInProgress = true;
                var settings = configuration.SavedRxSettings;
                // The base import runs first, so the common settings are in place before the
                // receiver groups.
                base.SelectConfiguration(configuration, selectedSettings);

                if (selectedSettings.HasFlag(SettingsSelection.Connection))
                {
                    AutoReconnect = settings.AutoReconnect;
                }

                if (selectedSettings.HasFlag(SettingsSelection.Aggregations))
                {
                    AggregationsViewModel.Import(configuration.AggregationsList);
                }

                if (selectedSettings.HasFlag(SettingsSelection.Monitors))
                {
                    MaximizeMonitorCompatibility = settings.MaximizeMonitorCompatibility;
                    EnableMonitorPowerSaving = settings.EnableMonitorPowerSaving;
                    MonitorPowerSavingDelay = settings.MonitorPowerSavingDelay;
                    UnmappedDisplayOutputBehaviour = settings.UnmappedDisplayOutputBehaviour;

                    // This device type takes the imported layout as is. Other receivers rebuild
                    // the layout from the imported output list.
                    if (LatestSnapshot.DetailedDeviceType == DetailedDeviceType.SysVista2RXQuadMixVideo)
                    {
                        PhysicalMonitorsLayout = settings.PhysicalMonitorsLayout;
                        MonitorsLayout = settings.PhysicalMonitorsLayout.MonitorsLayout;
                    }
                    else
                    {
                        var isOrderedOutputValid = true;

                        // If any imported output index exceeds the highest port in the reorder
                        // pool (1 when the pool is empty), every output whose enum value is above
                        // Top_Right is dropped. The list is changed in place, so the imported
                        // configuration object is altered as well.
                        if (settings.PhysicalMonitorsLayout.OrderedOutputs.Any(m => m.ToIndex() > (ReorderOrderedOutputs.LastOrDefault()?.PortIndex ?? 1)))
                        {
                            settings.PhysicalMonitorsLayout.OrderedOutputs.RemoveAll(m => (int)m > (int)RxDisplayOutputId.Top_Right);
                        }

                        // The layout type follows the remaining output count: none keeps the
                        // current layout, one gives Single and two or more give On_Screens.
                        switch (settings.PhysicalMonitorsLayout.OrderedOutputs.Count)
                        {
                            case 0: { isOrderedOutputValid = false; break; }
                            case 1: { MonitorsLayout = MonitorsLayout.Single; break; }
                            default: { MonitorsLayout = MonitorsLayout.On_Screens; break; }
                        }

                        // The new layout is built from the filtered outputs. When none were left,
                        // the current PhysicalMonitorsLayout is kept.
                        PhysicalMonitorsLayout = isOrderedOutputValid ? new PhysicalMonitorsLayout(MonitorsLayout, settings.PhysicalMonitorsLayout.OrderedOutputs) : PhysicalMonitorsLayout;
                    }

                    ActualOrderedOutputs.Clear();
                    if (PhysicalMonitorsLayout != null)
                    {
                        foreach (var output in PhysicalMonitorsLayout.OrderedOutputs)
                        {
                            // The HDCP flag comes from the reorder list entry with the same port.
                            // An imported port with no such entry is treated as not HDCP capable.
                            ActualOrderedOutputs.Add(new MonitorConnectionViewModel(output.ToIndex(), true, $"", ReorderOrderedOutputs.FirstOrDefault(r => r.PortIndex == output.ToIndex())?.IsHdcpCapable == true));
                        }
                    }
                }

                if (selectedSettings.HasFlag(SettingsSelection.OSD))
                {
                    if (settings.RemoteTransmitterSelectionOnly)
                    {
                        OSDControl = OSDControl.Disabled;
                    }
                    else if (settings.MinimizeOSDDetails)
                    {
                        OSDControl = OSDControl.FullWithMinimizedDetails;
                    }
                    else
                    {
                        OSDControl = OSDControl.Full;
                    }

                    EnableAutoLogOutWhenIdle = settings.EnableAutoLogOutWhenIdle;
                    AutoLogOutWhenIdleDuration = settings.AutoLogOutWhenIdleDuration;
                    DefaultOSDLanguage = settings.DefaultOSDLanguage;
                    DefaultOSDKeyboardLayout = settings.DefaultOSDKeyboard;
                    KeepOverlayMessagesHidden = settings.KeepOverlayMessagesHidden;
                    FilterSources = settings.FilterSourcesList;
                    UseGenericPreview = settings.UseGenericPreview;
                    OsdDisplaySelectionViewModel.SetSettings(settings);
                    ShowUsbFocusBorderIndicator = settings.ShowUsbFocusBorderIndicator;
                    UsbFocusBorderIndicatorColor = settings.UsbFocusBorderIndicatorColor;
                    ShowConnectedVideoSourceName = settings.ShowConnectedVideoSourceName;
                }

                if (selectedSettings.HasFlag(SettingsSelection.USB))
                {
                    UsbSettingsViewModel.SetSettings(settings);
                }

                if (selectedSettings.HasFlag(SettingsSelection.Audio))
                {
                    DisableOSDAudioConfiguration = settings.DisableOSDAudioConfiguration;
                    MuteDigitalAudioOutWhenHeadphoneConnected = settings.MuteDigitalAudioOutWhenHeadphoneConnected;
                    BackChannelAudioSource = settings.AudioBackChannel;
                    BackChannelAudioDestination = settings.AudioBackChannelDestination;
                    // Unlike Synchronize, an imported source with no matching entry keeps the
                    // current selection instead of becoming null.
                    HeadphoneAudioSource = AvailableAudioOutputSources?.FirstOrDefault(c => c.AudioOutputSourceEnum == settings.HeadphoneAudioSource) ?? HeadphoneAudioSource;
                    LineoutAudioSource = AvailableAudioOutputSources?.FirstOrDefault(c => c.AudioOutputSourceEnum == settings.LineoutAudioSource) ?? LineoutAudioSource;
                }

                if (selectedSettings.HasFlag(SettingsSelection.RS232))
                {
                    Rs232ViewModel.SetSettings(settings.Rs232);
                }

                if (selectedSettings.HasFlag(SettingsSelection.KeyboardShortcuts))
                {
                    HotKeysViewModel.SetSettings(settings.HotKeys);
                }

                if (selectedSettings.HasFlag(SettingsSelection.Other))
                {
                    SuppressNoKeyboardLedBlinking = settings.SuppressNoKeyboardLedBlinking;
                }

                if (selectedSettings.HasFlag(SettingsSelection.ManualDiscovery))
                {
                    ManualTransmittersDiscoveryViewModel.SetSettings(settings);
                }

                // Dirty state is recomputed once after all groups are applied, and the main window
                // actions follow it. settingsImportInProgress is cleared afterwards.
                UpdateIsDirty();
                UpdateMainWindowActionStates();
                settingsImportInProgress = false;
            }
        }

        /// <summary>
        /// Builds an export from the current view model values, not from the device snapshot, so
        /// unapplied edits are included. Returns null when the snapshot has no context.
        /// </summary>
        public override ExportedConfiguration CreateConfigurationToExport(bool defaultConfiguration)
        {
            if (LatestSnapshot.Context == null)
            {
                return null;
            }

            var currentCommonSettings = GetCommonSettings(defaultConfiguration);
            var currentRxSettings = new RxSettings();

            var settings = new ExportedConfiguration(currentCommonSettings, currentRxSettings, AggregationsViewModel.Aggregations.AggregationsList);
            settings.SavedRxSettings.AudioBackChannel = BackChannelAudioSource;
            settings.SavedRxSettings.AudioBackChannelDestination = BackChannelAudioDestination;
            // Dereferences the selected audio sources, so both must be set.
            // UpdateAvailableAudioOutputSources makes them non-null during activation.
            settings.SavedRxSettings.HeadphoneAudioSource = HeadphoneAudioSource.AudioOutputSourceEnum;
            settings.SavedRxSettings.LineoutAudioSource = LineoutAudioSource.AudioOutputSourceEnum;
            settings.SavedRxSettings.MaximizeMonitorCompatibility = MaximizeMonitorCompatibility;
            settings.SavedRxSettings.EnableMonitorPowerSaving = EnableMonitorPowerSaving;
            settings.SavedRxSettings.MonitorPowerSavingDelay = MonitorPowerSavingDelay;
            settings.SavedRxSettings.PhysicalMonitorsLayout = PhysicalMonitorsLayout;
            settings.SavedRxSettings.EnableAutoLogOutWhenIdle = EnableAutoLogOutWhenIdle;
            settings.SavedRxSettings.AutoLogOutWhenIdleDuration = AutoLogOutWhenIdleDuration;
            // Turns OSDControl back into the two device flags. When the value is Uninitialized,
            // both flags keep their RxSettings defaults.
            UpdateOSDSettingsWithViewModel(settings.SavedRxSettings);
            settings.SavedRxSettings.DisableOSDAudioConfiguration = DisableOSDAudioConfiguration;
            settings.SavedRxSettings.MuteDigitalAudioOutWhenHeadphoneConnected = MuteDigitalAudioOutWhenHeadphoneConnected;
            settings.SavedRxSettings.UnmappedDisplayOutputBehaviour = UnmappedDisplayOutputBehaviour;
            settings.SavedRxSettings.DefaultOSDLanguage = DefaultOSDLanguage;
            settings.SavedRxSettings.DefaultOSDKeyboard = DefaultOSDKeyboardLayout;
            settings.SavedRxSettings.KeepOverlayMessagesHidden = KeepOverlayMessagesHidden;
            settings.SavedRxSettings.FilterSourcesList = FilterSources;
            settings.SavedRxSettings.AutoReconnect = AutoReconnect;
            settings.SavedRxSettings.UseGenericPreview = UseGenericPreview;
            settings.SavedRxSettings.ShowUsbFocusBorderIndicator = ShowUsbFocusBorderIndicator;
            settings.SavedRxSettings.UsbFocusBorderIndicatorColor = UsbFocusBorderIndicatorColor;
            settings.SavedRxSettings.SuppressNoKeyboardLedBlinking = SuppressNoKeyboardLedBlinking;
            settings.SavedRxSettings.ShowConnectedVideoSourceName = ShowConnectedVideoSourceName;
            UsbSettingsViewModel.SetSettingsWithViewModel(settings.SavedRxSettings);
            Rs232ViewModel.SetSettingsWithViewModel(settings.SavedRxSettings.Rs232, false);
            HotKeysViewModel.SetSettingsWithViewModel(settings.SavedRxSettings.HotKeys, CommonDeviceProperties.Uuid, AggregationsViewModel.Aggregations.AggregationsList, false);
            ManualTransmittersDiscoveryViewModel.SetSettingsWithViewModel(settings.SavedRxSettings);
            // The OSD display selection is written without updating the physical layout, since
            // PhysicalMonitorsLayout is already copied above.
            OsdDisplaySelectionViewModel.SetSettingsWithViewModel(settings.SavedRxSettings, updatePhysicalLayout: false);
            NetworkViewModel.SetSettingsWithViewModel(settings.SavedCommonSettings, settings.SavedRxSettings);

            return settings;
        }

        /// <summary>
        /// Writes the local settings to the unit. Device settings are deep cloned from the snapshot
        /// and overwritten with view model values, sent in one SetSettingsAsync call, then followed
        /// by an optional time change and an aggregation apply. A network interface change makes
        /// the call cancellable and skips resynchronization.
        /// </summary>
        public override async Task<Result> ApplyAsync()
        {
            var controller = UnitAccess.Instance.SV2Controller;
            // May prompt for or load credentials. The check below is repeated because this call
            // may still leave them unset, in which case the result is Operation_Denied.
            if (!controller.AreCredentialsSet)
            {
                EnsureCredentialsPresent();
            }

            if (controller.AreCredentialsSet)
            {
                IsApplyInProgress = true;
                ChangeInProgress = true;

                try
                {
                    // Both early returns below happen inside the try, so the finally clears
                    // IsApplyInProgress and ChangeInProgress for them too.
                    Context uCPortContext = LatestSnapshot.Context;
                    if (uCPortContext == null)
                    {
                        return new Result(ResultValue.OperationFailed);
                    }

                    if ((LatestSnapshot.UserPrivileges != null) && !LatestSnapshot.UserPrivileges.IsAdmin)
                    {
                        return new Result(ResultValue.Insufficient_User_Privileges, LatestSnapshot.Uuid);
                    }

                    Result resp;
                    Tuple<Result, UnitSnapshot> response = null;

                    var ethernetInterfaceChanged = false;

                    try
                    {
                        // Cloning keeps every device field that the view model does not own. Only
                        // the fields assigned below differ from the device's current settings.
                        var newBaseSettings = uCPortContext.CommonSettings.DeepClone() as CommonSettings;
                        var receiverSettings = uCPortContext.RxSettings.DeepClone() as RxSettings;

                        newBaseSettings.FriendlyName = CommonDeviceProperties.FriendlyName;

                        ApplyTracking netTrackingData = null, netTrackingData1 = null, netTrackingData2 = null;
                        // With bonding enabled the active interface is the literal bond0.
                        // Otherwise it is the id of the first interface marked in use, or null
                        // when none is.
                        string activeInterface =
                            LatestSnapshot.Context.CommonSettings.EnableNetworkBonding ? "bond0" : LatestSnapshot.Context.CommonInformation.EthernetInterfaces.FirstOrDefault(ei => ei?.InUse ?? false)?.InterfaceID;
                        if (!string.IsNullOrWhiteSpace(activeInterface))
                        {
                            if (activeInterface == "bond0")
                            {
                                // For bonding only the first interface view model is compared with
                                // the general interface settings, and its result alone decides
                                // whether the network changed.
                                ethernetInterfaceChanged = ChangeNetworkSettings(NetworkViewModel.EthernetInterface1ControlViewModel, uCPortContext.CommonSettings.EthernetInterface, out netTrackingData);
                            }
                            else
                            {
                                ApplyTracking netTD;
                                if (NetworkViewModel.EthernetInterface1ControlViewModel.InterfaceID == activeInterface)
                                {
                                    // The general interface settings are updated from the active
                                    // view model, but only the per-port comparison on the next
                                    // call sets ethernetInterfaceChanged.
                                    ChangeNetworkSettings(NetworkViewModel.EthernetInterface1ControlViewModel, uCPortContext.CommonSettings.EthernetInterface, out netTD);
                                    ethernetInterfaceChanged = ChangeNetworkSettings(NetworkViewModel.EthernetInterface1ControlViewModel, uCPortContext.CommonSettings.FirstEthernetInterface, out netTrackingData1);
                                    if (uCPortContext.CommonInformation.DetailedDeviceType.IsAppliance())
                                    {
                                        // Appliances also apply the other port, and a change there
                                        // is ORed into the flag.
                                        ethernetInterfaceChanged |= ChangeNetworkSettings(NetworkViewModel.EthernetInterface2ControlViewModel, uCPortContext.CommonSettings.SecondEthernetInterface, out netTrackingData2);
                                    }
                                }
                                else if (NetworkViewModel.EthernetInterface2ControlViewModel.InterfaceID == activeInterface)
                                {
                                    ChangeNetworkSettings(NetworkViewModel.EthernetInterface2ControlViewModel, uCPortContext.CommonSettings.EthernetInterface, out netTD);
                                    ethernetInterfaceChanged = ChangeNetworkSettings(NetworkViewModel.EthernetInterface2ControlViewModel, uCPortContext.CommonSettings.SecondEthernetInterface, out netTrackingData2);
                                    if (uCPortContext.CommonInformation.DetailedDeviceType.IsAppliance())
                                    {
                                        ethernetInterfaceChanged |= ChangeNetworkSettings(NetworkViewModel.EthernetInterface1ControlViewModel, uCPortContext.CommonSettings.FirstEthernetInterface, out netTrackingData1);
                                    }
                                }
                            }
                        }

                        // Each child view model writes its part into the cloned settings. The
                        // later direct assignments then overwrite their own fields.
                        NetworkViewModel.SetSettingsWithViewModel(newBaseSettings, receiverSettings);

                        DateTimeViewModel.SetTimeSettingsWithViewModel(newBaseSettings.TimeSettings, false);

                        SyslogServerViewModel.SetSettingsWithViewModel(newBaseSettings.SyslogServerSettings);

                        Rs232ViewModel.SetSettingsWithViewModel(receiverSettings.Rs232, false);

                        HotKeysViewModel.SetSettingsWithViewModel(receiverSettings.HotKeys, CommonDeviceProperties.Uuid, AggregationsViewModel.Aggregations.AggregationsList, false);
                        UsbSettingsViewModel.SetSettingsWithViewModel(receiverSettings);
                        ManualTransmittersDiscoveryViewModel.SetSettingsWithViewModel(receiverSettings);

                        OsdDisplaySelectionViewModel.SetSettingsWithViewModel(receiverSettings, false);

                        newBaseSettings.DisablePowerButton = DisablePowerButton;
                        newBaseSettings.AllowForceReboot = AllowForceReboot;
                        newBaseSettings.EnableWakeOnLan = EnableWakeOnLan;
                        newBaseSettings.PowerRecoveryPolicy = PowerRecoveryPolicy;
                        newBaseSettings.DisableAudio = DisableAudio;
                        newBaseSettings.EnableAuditLogs = EnableAuditLogs;
                        newBaseSettings.AuditLogMinLevel = AuditLogMinLevel;

                        // HDCP is written only when the unit has the HDCPEncryption component, so
                        // units without it keep their stored value.
                        if (UnitComponents.HasFlag(Extio3.Types.UnitComponents.HDCPEncryption))
                        {
                            newBaseSettings.EnableHdcp = EnableHdcp;
                        }

                        receiverSettings.AudioBackChannel = BackChannelAudioSource;
                        receiverSettings.AudioBackChannelDestination = BackChannelAudioDestination;
                        receiverSettings.MaximizeMonitorCompatibility = MaximizeMonitorCompatibility;
                        receiverSettings.EnableMonitorPowerSaving = EnableMonitorPowerSaving;
                        receiverSettings.MonitorPowerSavingDelay = MonitorPowerSavingDelay;
                        receiverSettings.HeadphoneAudioSource = HeadphoneAudioSource.AudioOutputSourceEnum;
                        receiverSettings.LineoutAudioSource = LineoutAudioSource.AudioOutputSourceEnum;
                        receiverSettings.DisableOSDAudioConfiguration = DisableOSDAudioConfiguration;
                        receiverSettings.MuteDigitalAudioOutWhenHeadphoneConnected = MuteDigitalAudioOutWhenHeadphoneConnected;
                        receiverSettings.UnmappedDisplayOutputBehaviour = UnmappedDisplayOutputBehaviour;
                        receiverSettings.EnableAutoLogOutWhenIdle = EnableAutoLogOutWhenIdle;
                        receiverSettings.AutoLogOutWhenIdleDuration = AutoLogOutWhenIdleDuration;
                        receiverSettings.DefaultOSDLanguage = DefaultOSDLanguage;
                        receiverSettings.DefaultOSDKeyboard = DefaultOSDKeyboardLayout;
                        receiverSettings.KeepOverlayMessagesHidden = KeepOverlayMessagesHidden;
                        receiverSettings.FilterSourcesList = FilterSources;
                        receiverSettings.AutoReconnect = AutoReconnect;
                        receiverSettings.UseGenericPreview = UseGenericPreview;
                        receiverSettings.ShowUsbFocusBorderIndicator = ShowUsbFocusBorderIndicator;
                        receiverSettings.UsbFocusBorderIndicatorColor = UsbFocusBorderIndicatorColor;
                        receiverSettings.SuppressNoKeyboardLedBlinking = SuppressNoKeyboardLedBlinking;
                        receiverSettings.ShowConnectedVideoSourceName = ShowConnectedVideoSourceName;
                        // Applied after the direct assignments, so the OSD flags come from
                        // OSDControl and not from the clone.
                        UpdateOSDSettingsWithViewModel(receiverSettings);

                        // An open reorder session is committed first, so PhysicalMonitorsLayout
                        // includes the user's pending order.
                        if (MonitorReorderInProgress)
                        {
                            EndMonitorsReordering(false);
                        }

                        // Compared before the overwrite, because the clone still holds the device
                        // layout here. A change later reloads aggregation layouts after success.
                        bool physicalLayoutChanged = receiverSettings.PhysicalMonitorsLayout != PhysicalMonitorsLayout;
                        receiverSettings.PhysicalMonitorsLayout = PhysicalMonitorsLayout;

                        // When aggregations changed, the hot key map is reduced to allowed units
                        // and aggregation ids, and each aggregation id without a key is added with
                        // KeyCombination.None. Example: allowed {A,B}, aggregations {G} and keys
                        // {A,C} give keys {A,G}.
                        if (AggregationsViewModel.IsDirty)
                        {
                            List<string> partsOfAPresets = newBaseSettings.AllowedUnits.ToList();
                            var presetIds = AggregationsViewModel.GetAggregationSources().Select(c => c.ConnectionId).ToList();
                            presetIds.ForEach(item => partsOfAPresets.Add(item));

                            // The removal list is materialized first, so the dictionary is not
                            // changed while it is being enumerated.
                            receiverSettings.HotKeys.TransmitterInvokesByUuid.Keys.Except(partsOfAPresets).ToList().ForEach(hk => receiverSettings.HotKeys.TransmitterInvokesByUuid.Remove(hk));
                            foreach (var presetId in presetIds)
                            {
                                if (!receiverSettings.HotKeys.TransmitterInvokesByUuid.ContainsKey(presetId))
                                {
                                    receiverSettings.HotKeys.TransmitterInvokesByUuid.Add(presetId, KeyCombination.None);
                                }
                            }
                        }

                        var cancelToken = CancellationToken.None;

                        // Only a network change creates a cancellation source. The tracking data
                        // is stored for the base class, which the snapshot handler later clears
                        // together with the source.
                        if (ethernetInterfaceChanged)
                        {
                            ApplyCancelSource = new CancellationTokenSource();
                            cancelToken = ApplyCancelSource.Token;
                            ApplyNetTrackingData = netTrackingData;
                            ApplyNetTrackingData1 = netTrackingData1;
                            ApplyNetTrackingData2 = netTrackingData2;
                        }

                        // Item1 carries the result, and Item2 a snapshot that is passed to the
                        // handler below when the network did not change.
                        response = await controller.SetSettingsAsync(CommonDeviceProperties.Uuid, CommonDeviceProperties.Uri, CommonDeviceProperties.Urn, newBaseSettings, receiverSettings, null, cancelToken);
                        resp = response.Item1;

                        if (resp.IsSuccess)
                        {
                            // The clock is adjusted only after the settings were accepted, and its
                            // result replaces the settings result.
                            if (DateTimeViewModel.DateTimeOperation != TimeAdjustOperation.KeepCurrent)
                            {
                                resp = await ChangeTimeAsync(controller, cancelToken);
                            }
                        }

                        // A changed interface can close the connection during the call. That
                        // specific result is then treated as success.
                        if (ethernetInterfaceChanged && ((int)resp.Value == (int)ResultValue.Torn_Down_By_The_Other_End))
                        {
                            resp = new Result(ResultValue.Success);
                        }

                        if (resp.IsSuccess && AggregationsViewModel.IsDirty)
                        {
                            resp = await AggregationsViewModel.ApplyInternalAsync(CommonDeviceProperties.Uuid, CommonDeviceProperties.Uri, cancelToken);
                        }

                        // Aggregations are told about the new layout only after every step
                        // succeeded, and only when the layout actually changed.
                        if (resp.IsSuccess && physicalLayoutChanged)
                        {
                            UpdatePhysicalLayoutChanged();
                            AggregationsViewModel.UpdatePhysicalLayout(PhysicalMonitorsLayout);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancelled apply counts as success. The cancellation comes from
                        // ApplyCancelSource, which exists only when the network changed.
                        resp = new Result(ResultValue.Success);
                    }

                    // With a changed network the unit is reached through new settings, so
                    // synchronization waits for later snapshots. Otherwise the view is refreshed
                    // at once, and a null snapshot makes the handler return early.
                    if (!ethernetInterfaceChanged)
                    {
                        Synchronize();
                        UnitSnapshotUpdateHandler(response?.Item2, UnitSnapshotProgressType.Completed);
                    }

                    return resp;
                }
                finally
                {
                    // Runs for every return above, including the early failures, so the UI is
                    // never left showing an apply in progress.
                    ChangeInProgress = false;
                    IsApplyInProgress = false;
                }
            }
            else
            {
                // Reached only when credentials are still missing after EnsureCredentialsPresent.
                return new Result(ResultValue.Operation_Denied, nameof(ApplyAsync));
            }
        }

        /// <summary>
        /// Toggles WAN mode on the unit. Progress stays visible through NetworkModeChangeInProgress
        /// until a snapshot shows a new operational mode or the timer elapses. ChangeInProgress is
        /// cleared on return, whatever the result.
        /// </summary>
        public override async Task<Result> ChangeOperationalModeAsync()
        {
            var controller = UnitAccess.Instance.SV2Controller;
            var uCPortContext = LatestSnapshot.Context;
            if (uCPortContext == null)
            {
                return new Result(ResultValue.OperationFailed);
            }

            if ((LatestSnapshot.UserPrivileges != null) && !LatestSnapshot.UserPrivileges.IsAdmin)
            {
                return new Result(ResultValue.Insufficient_User_Privileges, LatestSnapshot.Uuid);
            }

            // ChangeInProgress makes the snapshot handler ignore non-final snapshots during the
            // request.
            ChangeInProgress = true;
            NetworkModeChangeInProgress = true;
            // Started without awaiting. Failures are logged through Log instead of being raised
            // here.
            networkModeChangeTimer.StartAsync().FireAndForgetSafeAsync(Log);

            try
            {
                var currentBaseSettings = CommonDeviceProperties;
                var originalOpMode = uCPortContext?.CommonInformation?.OperationalMode;
                var resp = new Result(ResultValue.Device_Did_Not_Respond);
                ApplyCancelSource = new CancellationTokenSource();
                var cancelToken = ApplyCancelSource.Token;

                // The tracking MTU depends on the current mode: 1500 when WAN mode is enabled now,
                // 1400 otherwise. All three tracking entries get the same value.
                var mtu = NetworkViewModel.IsWanModeEnabled ? 1500 : 1400;
                ApplyNetTrackingData = new ApplyTracking { NewMTU = mtu };
                ApplyNetTrackingData1 = new ApplyTracking { NewMTU = mtu };
                ApplyNetTrackingData2 = new ApplyTracking { NewMTU = mtu };

                // Only the WAN modes, the LAN modes and the receiver modes (as the multi-unit change
                // switches) can be toggled. For any other mode the method returns
                // Device_Did_Not_Respond without contacting the unit.
                if (originalOpMode == OperationalMode.SingleWan || originalOpMode == OperationalMode.DualWan ||
                    originalOpMode == OperationalMode.WAN_Side_Receives_LAN_Side_Transmits || originalOpMode == OperationalMode.LAN_Over_WAN ||
                    originalOpMode == OperationalMode.Receiver || originalOpMode == OperationalMode.CasterReceiver)
                {
                    try
                    {
                        // Sends the inverse of the current WAN setting, so each call flips the
                        // mode.
                        resp = await controller.UpdateWanMode(currentBaseSettings.Uuid, currentBaseSettings.Uri, !NetworkViewModel.IsWanModeEnabled, cancelToken);
                    }
                    catch (Exception e)
                    {
                        // Any exception from the controller becomes an Unexpected_Exception result
                        // carrying its text. An OperationCanceledException is caught here as well,
                        // before the outer handler.
                        resp = new Result(ResultValue.Unexpected_Exception, nameof(ApplyAsync), e.ToString()?.Trim());
                    }
                }

                return resp;
            }
            catch (OperationCanceledException)
            {
                // Cancellation counts as success, as in ApplyAsync.
                return new Result(ResultValue.Success);
            }
            finally
            {
                // NetworkModeChangeInProgress is left set on purpose, so the snapshot handler or
                // NetworkChangeTimeoutHandler clears it.
                ChangeInProgress = false;
            }
        }

        /// <summary>
        /// Returns a copy of the EDID of the video output with this port index. The result is false
        /// for a negative port, a missing context or output, or a disconnected monitor.
        /// </summary>
        public bool GetEdidFromPortIndex(int portIndex, out byte[] edidBuffer)
        {
            bool retVal = false;
            edidBuffer = null;

            if (portIndex < 0)
            {
                return false;
            }

            var mainContext = LatestSnapshot.Context;
            if (mainContext != null)
            {
                // Only outputs with the Video flag are searched, so audio-only outputs with the
                // same port index are skipped.
                var outputInfo = mainContext.CommonInformation.OutputsInformation.FirstOrDefault(c => c.AVSupport.HasFlag(AVCombination.Video) && c.PortIndex == portIndex);
                if (outputInfo?.IsConnected == true)
                {
                    // A connected output without EDID data returns true with an empty array.
                    // Because a copy is returned, callers can change it freely.
                    edidBuffer = new byte[outputInfo.Video?.Edid?.Length ?? 0];
                    outputInfo.Video?.Edid?.CopyTo(edidBuffer, 0);
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Copies the per-category results of AreSettingsDirty into the flags the UI binds to.
        /// </summary>
        public override void UpdateIsDirty()
        {
            // Skipped during internal updates, which recompute dirty state themselves once they
            // finish.
            if (IsInternalUpdateInProgress)
            {
                return;
            }

            if (LatestSnapshot?.Context != null)
            {
                var areDirty = AreSettingsDirty(LatestSnapshot,
                   out var isOtherSettingsDirty,
                   out var isNetworkSettingsDirty,
                   out var isDateTimeSettingsDirty,
                   out var isRS232SettingsDirty,
                   out var isStreamingSettingsDirty,
                   out var isHotKeysDirty,
                   out var isAudioDirty,
                   out var isConnectionDirty,
                   out var isMonitorConnectionsDirty,
                   out var isOsdDirty,
                   out var isUsbSettingsDirty,
                   out var isDisableAudioDirty,
                   out var isManualTransmittersDiscoveryDirty,
                   out var isAggregationsDirty);

                IsOtherSettingsDirty = isOtherSettingsDirty;
                IsNetworkSettingsDirty = isNetworkSettingsDirty;
                IsDateTimeSettingsDirty = isDateTimeSettingsDirty;
                IsRS232SettingsDirty = isRS232SettingsDirty;
                IsStreamingSettingsDirty = isStreamingSettingsDirty;
                IsHotKeysDirty = isHotKeysDirty;
                DisableAudioDirty = isDisableAudioDirty;
                IsAudioDirty = isAudioDirty;
                IsConnectionDirty = isConnectionDirty;
                IsAggregationsDirty = isAggregationsDirty;
                IsMonitorConnectionsDirty = isMonitorConnectionsDirty;
                IsOsdDirty = isOsdDirty;
                IsUsbSettingsDirty = isUsbSettingsDirty;
                IsManualTransmittersDiscoveryDirty = isManualTransmittersDiscoveryDirty;
                // While a reboot is pending IsDirty stays false, even though the per-category
                // flags above still show differences.
                IsDirty = areDirty && !LatestSnapshot.Context.General.IsRebootPending;
            }
        }

        /// <summary>
        /// Switches when already connected and connects otherwise, so callers need not know the
        /// current state.
        /// </summary>
        public async Task<Result> ConnectAsync(string connectionId)
        {
            if (IsConnectedToDevice)
            {
                return await UnitAccess.Instance.SV2Controller.SwitchAsync(CommonDeviceProperties.Uuid, CommonDeviceProperties.Uri, connectionId, CancellationToken.None);
            }

            return await UnitAccess.Instance.SV2Controller.ConnectAsync(CommonDeviceProperties.Uuid, CommonDeviceProperties.Uri, connectionId, CancellationToken.None);
        }

        /// <summary>
        /// Without a connection id there is nothing to disconnect, and an Unknown result is
        /// returned without contacting the unit.
        /// </summary>
        public async Task<Result> DisconnectAsync()
        {
            if (LatestSnapshot?.Context?.RxInformation?.ConnectionId == null)
            {
                return new Result(ResultValue.Unknown, nameof(DisconnectAsync), "Connection ID is null.");
            }

            return await UnitAccess.Instance.SV2Controller.DisconnectAsync(CommonDeviceProperties.Uuid, CommonDeviceProperties.Uri, LatestSnapshot?.Context?.RxInformation?.ConnectionId, CancellationToken.None);
        }

        /// <summary>
        /// Replaces the language list only for a unit that is present and responding. The list must
        /// not be empty when the current default is absent, because First then has nothing to
        /// return.
        /// </summary>
        public void UpdateAvailableOSDLanguages(List<LocaleDetails> languageLocales)
        {
            if (LatestSnapshot.IsPresent && LatestSnapshot.Responsiveness == UnitResponsiveness.Responding)
            {
                AvailableOSDLanguages = new ObservableCollection<LocaleDetails>(languageLocales);
                if (!AvailableOSDLanguages.Contains(DefaultOSDLanguage))
                {
                    // Falls back to the first language when the current default is missing from
                    // the new list. The null guard in the setter never applies here, because First
                    // never returns null.
                    DefaultOSDLanguage = AvailableOSDLanguages.First();
                }
            }
        }

        /// <summary>
        /// Same rules as UpdateAvailableOSDLanguages, applied to keyboard layouts.
        /// </summary>
        public void UpdateAvailableOSDKeyboards(List<KeyboardLayoutDetails> keyboardLayoutList)
        {
            if (LatestSnapshot.IsPresent && LatestSnapshot.Responsiveness == UnitResponsiveness.Responding)
            {
                AvailableOSDKeyboardLayouts = new ObservableCollection<KeyboardLayoutDetails>(keyboardLayoutList);
                if (!AvailableOSDKeyboardLayouts.Contains(DefaultOSDKeyboardLayout))
                {
                    DefaultOSDKeyboardLayout = AvailableOSDKeyboardLayouts.First();
                }
            }
        }

        /// <summary>
        /// Collects the stream UUIDs of every display output in the applied connection mapping,
        /// with duplicates removed. An aggregation using one transmitter on two outputs yields one
        /// entry. Returns an empty list, never null, when not connected.
        /// </summary>
        public List<string> GetConnectedTransmitterUuids()
        {
            List<string> retVal = null;
            if (IsConnectedToDevice && !string.IsNullOrWhiteSpace(ConnectedDeviceUuid))
            {
                var uuids = new HashSet<string>();
                var rxInformation = LatestSnapshot?.Context?.RxInformation;
                if (rxInformation?.AppliedConnectionMapping != null)
                {
                    foreach (var layout in rxInformation.AppliedConnectionMapping.DisplayOutputLayoutById)
                    {
                        var layoutStreams = layout.Value?.Streams;
                        if (layoutStreams != null)
                        {
                            foreach (var stream in layoutStreams)
                            {
                                uuids.Add(stream.Uuid);
                            }
                        }
                    }
                }

                retVal = uuids.ToList();
            }

            return retVal ?? new List<string>();
        }

        /// <summary>
        /// The base class applies the pending snapshot. Aggregations are then updated from
        /// LatestSnapshot only when a pending snapshot exists.
        /// </summary>
        public override void UpdateExternalChanges(bool synchronize)
        {
            base.UpdateExternalChanges(synchronize);

            if (PendingNewSnapshot != null)
            {
                AggregationsViewModel.UpdateExternalChanges(LatestSnapshot);
            }
        }

        /// <summary>
        /// Overload used by the base class and the snapshot handler when only the overall answer is
        /// needed.
        /// </summary>
        protected override bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            return AreSettingsDirty(snapshot,
                   out var isOtherSettingsDirty,
                   out var isNetworkSettingsDirty,
                   out var isDateTimeSettingsDirty,
                   out var isRS232SettingsDirty,
                   out var isStreamingSettingsDirty,
                   out var isHotKeysDirty,
                   out var isAudioDirty,
                   out var isConnectionDirty,
                   out var isMonitorConnectionsDirty,
                   out var isOsdDirty,
                   out var isUsbSettingsDirty,
                   out var isDisableAudioDirty,
                   out var isManualTransmittersDiscoveryDirty,
                   out var isAggregationsDirty);
        }

        /// <summary>
        /// Compares the current property values with a snapshot's settings and reports each
        /// category. Every output is set to false first, so a snapshot without receiver settings
        /// returns false with all categories clean.
        /// </summary>
        protected bool AreSettingsDirty(
           UnitSnapshot snapshot,
           out bool isOtherSettingsDirty,
           out bool isNetworkSettingsDirty,
           out bool isDateTimeSettingsDirty,
           out bool isRS232SettingsDirty,
           out bool isStreamingSettingsDirty,
           out bool isHotKeysDirty,
           out bool isAudioDirty,
           out bool isConnectionDirty,
           out bool isMonitorConnectionsDirty,
           out bool isOsdDirty,
           out bool isUsbSettingsDirty,
           out bool isDisableAudioDirty,
           out bool isManualTransmittersDiscoveryDirty,
           out bool isAggregationsDirty)
        {
            isOtherSettingsDirty = false;
            isNetworkSettingsDirty = false;
            isDateTimeSettingsDirty = false;
            isRS232SettingsDirty = false;
            isStreamingSettingsDirty = false;
            isHotKeysDirty = false;
            isAudioDirty = false;
            isConnectionDirty = false;
            isMonitorConnectionsDirty = false;
            isOsdDirty = false;
            isUsbSettingsDirty = false;
            isDisableAudioDirty = false;
            isManualTransmittersDiscoveryDirty = false;
            isAggregationsDirty = false;

            var rxSettings = snapshot?.Context?.RxSettings;
            if (rxSettings != null)
            {
                // The base settings fill six of the outputs, and the receiver checks below add to
                // them.
                var baseDirty = AreBaseSettingsDirty(snapshot, out isOtherSettingsDirty, out isNetworkSettingsDirty, out isDateTimeSettingsDirty, out isRS232SettingsDirty, out isStreamingSettingsDirty, out isHotKeysDirty);

                isDisableAudioDirty =
                    DisableOSDAudioConfiguration != rxSettings.DisableOSDAudioConfiguration;

                // Changing DisableOSDAudioConfiguration also makes the audio category dirty,
                // through the last term.
                isAudioDirty = MuteDigitalAudioOutWhenHeadphoneConnected != rxSettings.MuteDigitalAudioOutWhenHeadphoneConnected
                            || BackChannelAudioSource != rxSettings.AudioBackChannel
                            || BackChannelAudioDestination != rxSettings.AudioBackChannelDestination
                            || ((HeadphoneAudioSource?.AudioOutputSourceEnum != rxSettings.HeadphoneAudioSource)
                            || (LineoutAudioSource?.AudioOutputSourceEnum != rxSettings.LineoutAudioSource))
                            || isDisableAudioDirty;

                isConnectionDirty = rxSettings.AutoReconnect != AutoReconnect;

                isAggregationsDirty = AggregationsViewModel.IsDirty;

                // The power saving delay counts only while saving is enabled locally. The layout
                // counts only when the firmware supports it. Example: saving off locally and on
                // the device is dirty through the enable term, whatever the delays are.
                isMonitorConnectionsDirty = MaximizeMonitorCompatibility != rxSettings.MaximizeMonitorCompatibility
                            || EnableMonitorPowerSaving != rxSettings.EnableMonitorPowerSaving
                            || (EnableMonitorPowerSaving && MonitorPowerSavingDelay != rxSettings.MonitorPowerSavingDelay)
                            || UnmappedDisplayOutputBehaviour != rxSettings.UnmappedDisplayOutputBehaviour
                            || (IsMonitorLayoutSupportedByFirmwareRevision && (PhysicalMonitorsLayout != rxSettings.PhysicalMonitorsLayout || MonitorsLayout != rxSettings.PhysicalMonitorsLayout?.MonitorsLayout));

                // Each option is checked against the flag pair that UpdateOSDSettingsWithViewModel
                // would write. Uninitialized matches no case and adds nothing.
                switch (OSDControl)
                {
                    case OSDControl.Full:
                    {
                        isOsdDirty |= rxSettings.RemoteTransmitterSelectionOnly
                                      || rxSettings.MinimizeOSDDetails;
                        break;
                    }

                    case OSDControl.FullWithMinimizedDetails:
                    {
                        isOsdDirty |= rxSettings.RemoteTransmitterSelectionOnly
                                      || !rxSettings.MinimizeOSDDetails;
                        break;
                    }

                    case OSDControl.Disabled:
                    {
                        // Disabled expects both device flags set, so any other combination is
                        // dirty.
                        isOsdDirty |= !rxSettings.RemoteTransmitterSelectionOnly
                                      || !rxSettings.MinimizeOSDDetails;
                        break;
                    }
                }

                var isDefaultOSDLanguageDirty = rxSettings.DefaultOSDLanguage != DefaultOSDLanguage;
                var isDefaultOSDKeyboardDirty = rxSettings.DefaultOSDKeyboard != DefaultOSDKeyboardLayout;
                var isKeepOverlayMessagesHiddenDirty = rxSettings.KeepOverlayMessagesHidden != KeepOverlayMessagesHidden;
                var isFilterSourcesDirty = rxSettings.FilterSourcesList != FilterSources;
                var isUseGenericPreviewDirty = rxSettings.UseGenericPreview != UseGenericPreview;
                var isShowUSBFocusBorderIndicatorDirty = rxSettings.ShowUsbFocusBorderIndicator != ShowUsbFocusBorderIndicator;
                // The border color counts only while the device shows the border indicator, so
                // color edits with the indicator off on the device are not dirty.
                var isUSBFocusBorderColorDirty = rxSettings.ShowUsbFocusBorderIndicator &&
                                                 rxSettings.UsbFocusBorderIndicatorColor != UsbFocusBorderIndicatorColor;
                var isAutoDisconnectOnIdleDirty = rxSettings.AutoLogOutWhenIdleDuration != AutoLogOutWhenIdleDuration ||
                                                  rxSettings.EnableAutoLogOutWhenIdle != EnableAutoLogOutWhenIdle;
                var isShowConnectedVideoSourceNameDirty = rxSettings.ShowConnectedVideoSourceName != ShowConnectedVideoSourceName;

                isOsdDirty |= isDefaultOSDLanguageDirty || isDefaultOSDKeyboardDirty || isKeepOverlayMessagesHiddenDirty
                   || isFilterSourcesDirty || isUseGenericPreviewDirty || isShowUSBFocusBorderIndicatorDirty
                   || isUSBFocusBorderColorDirty || isAutoDisconnectOnIdleDirty || isShowConnectedVideoSourceNameDirty
                   || OsdDisplaySelectionViewModel.AreSettingsDirty(snapshot);

                isUsbSettingsDirty = UsbSettingsViewModel.AreSettingsDirty(snapshot);

                isManualTransmittersDiscoveryDirty = ManualTransmittersDiscoveryViewModel.AreSettingsDirty(snapshot);

                // The LED blinking option is reported under other settings, on top of what the
                // base comparison found.
                isOtherSettingsDirty |= rxSettings.SuppressNoKeyboardLedBlinking != SuppressNoKeyboardLedBlinking;

                return baseDirty
                  || isAudioDirty
                  || isConnectionDirty
                  || isMonitorConnectionsDirty
                  || isUsbSettingsDirty
                  || isOtherSettingsDirty
                  || isManualTransmittersDiscoveryDirty
                  || isAggregationsDirty
                  || isOsdDirty;
            }

            return false;
        }

        /// <summary>
        /// Applies through ApplyAsync and discards the result.
        /// </summary>
        protected async Task ExecuteApply()
        {
            await ApplyAsync();
        }

        protected async Task ExecuteReboot()
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// Handles each snapshot published for this unit. Own or final snapshots are passed to the
        /// children directly. A changed snapshot either synchronizes at once or, when it would
        /// overwrite local edits, is parked in PendingNewSnapshot behind a prompt. Display state is
        /// then refreshed from the snapshot. Exceptions are caught and logged, because an async
        /// void method has no task to carry them.
        /// </summary>
        protected override async void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            try
            {
                if (snapshot == null)
                {
                    return;
                }

                if (!IPAddressChangeHandler(snapshot))
                {
                    return;
                }

                // While an apply or mode change runs, only the final snapshot is processed.
                // Intermediate ones are dropped.
                if (ChangeInProgress && (progressType != UnitSnapshotProgressType.Completed))
                {
                    return;
                }

                // A snapshot whose operational mode differs from the latest one ends a mode change
                // early and stops its timer.
                if (NetworkModeChangeInProgress && (snapshot.Context.CommonInformation.OperationalMode != LatestSnapshot.Context.CommonInformation.OperationalMode))
                {
                    NetworkModeChangeInProgress = false;
                    networkModeChangeTimer.Stop();
                }

                // Every processed snapshot releases the apply tracking data and cancellation
                // source, ending any network-change wait.
                ApplyNetTrackingData = null;
                ApplyNetTrackingData1 = null;
                ApplyNetTrackingData2 = null;

                ApplyCancelSource?.Dispose();
                ApplyCancelSource = null;

                var oldContext = LatestSnapshot?.Context;
                var newContext = snapshot?.Context;

                var currentBaseSettings = oldContext?.CommonSettings;
                var newBaseSettings = newContext?.CommonSettings;
                var currentSettings = oldContext?.RxSettings;
                var newSettings = newContext?.RxSettings;

                ManualTransmittersDiscoveryViewModel.UnitSnapshotUpdateHandler(snapshot, progressType);

                // Checking aggregations mark to see if they chagned due to Dynamic Layout change
                long currentAggregationsMark = AggregationsViewModel.LatestAggregationsMark;
                // When the snapshot carries no mark, the current mark is used, so the comparison
                // below treats it as unchanged.
                long receivedAggregationsMark = newContext?.RxInformation?.AggregationsMark ?? currentAggregationsMark;
                // Own changes means an aggregation change is in progress locally, or the marks are
                // equal. Example: current mark 5, received 5 and nothing in progress counts as
                // own. Received 6 does not.
                var areOwnChanges = (!AggregationsViewModel.AggregationChangesInProgress && (receivedAggregationsMark == currentAggregationsMark) || AggregationsViewModel.AggregationChangesInProgress);
                // A higher mark that is not own may still come from a dynamic stream. That is
                // checked asynchronously, so later code can run after other snapshots have
                // arrived.
                if (receivedAggregationsMark > currentAggregationsMark && !areOwnChanges)
                {
                    areOwnChanges = await AggregationsViewModel.AreChangesDueToDynamicStream();
                }

                // Identical settings with own or inactive aggregation changes, or any Completed
                // snapshot, only update the children. Synchronize is skipped, so local edits stay.
                if ((newBaseSettings == currentBaseSettings && newSettings == currentSettings && (areOwnChanges || !AggregationsViewModel.IsActive)) || progressType == UnitSnapshotProgressType.Completed)
                {
                    base.UnitSnapshotUpdateHandler(snapshot, progressType);
                    SourcesViewModel.UpdateUnitSnapshot(snapshot, false);
                    UsbSettingsViewModel.UpdateUnitSnapshot(snapshot);
                    AggregationsViewModel.UpdateUnitSnapshot(snapshot, SkipSynchronizationFromExternalUpdate);
                    OsdDisplaySelectionViewModel.UpdateUnitSnapshot(snapshot, IsMultiMixOfDualsAndQuads);
                }
                else
                {
                    if (progressType == UnitSnapshotProgressType.Changed)
                    {
                        // Accept the snapshot when nothing is dirty, when the local edits already
                        // equal the new device values, or during an apply. Otherwise keep it
                        // pending.
                        if (!IsDirty || (IsDirty && !AreSettingsDirty(snapshot)) || IsApplyInProgress)
                        {
                            base.UnitSnapshotUpdateHandler(snapshot, progressType);
                            SourcesViewModel.UpdateUnitSnapshot(snapshot, false);
                            UsbSettingsViewModel.UpdateUnitSnapshot(snapshot);
                            AggregationsViewModel.UpdateUnitSnapshot(snapshot, false);
                            OsdDisplaySelectionViewModel.UpdateUnitSnapshot(snapshot, IsMultiMixOfDualsAndQuads);

                            Synchronize();
                            NotifyUserSettingsChanged();
                        }
                        else
                        {
                            // The snapshot waits until the user answers the prompt, and
                            // UpdateExternalChanges applies it later.
                            PendingNewSnapshot = snapshot;
                            PromptUserSettingsChanged();
                            MultiPromptChanged();
                        }
                    }
                }

                var context = LatestSnapshot.Context;
                if (context != null)
                {
                    var ci = context.CommonInformation;
                    if (ci != null)
                    {
                        // Version throws on a revision string it cannot parse. The outer catch
                        // then logs a warning and the rest of this refresh is skipped.
                        var clientVersion = new Version(ci.FirmwareRevision);
                        IsMonitorLayoutSupportedByFirmwareRevision = clientVersion >= minimumFirmwareVersion;
                        NetworkBandwidthTestInProgress = ci.TemporaryOperationalMode == TemporaryOperationalMode.NetworkBandwidthTest;
                    }

                    var rxInformation = context.RxInformation;
                    var rxSettings = context.RxSettings;

                    // An aggregated connection is recognised only by its connection id passing the
                    // GUID check. A null id is never aggregated.
                    IsAggregratedConnection = (rxInformation?.ConnectionId != null) && RxAggregationSourceViewModel.IsValidGUID(rxInformation?.ConnectionId);

                    ConnectedDeviceUuid = rxInformation?.ConnectionId;

                    // A changed mapping is cloned so later comparisons use this view's own copy,
                    // and every tile is reset so outputs missing from the new mapping do not keep
                    // old data.
                    if (appliedConnectionMapping != rxInformation?.AppliedConnectionMapping)
                    {
                        appliedConnectionMapping = rxInformation.AppliedConnectionMapping?.DeepClone() as ConnectionMapping;
                        foreach (var vm in RxConnectionMapping)
                        {
                            vm.Reset();
                        }
                    }

                    // Runs on every snapshot, after the connection flags above, because tile
                    // visibility depends on IsAggregratedConnection.
                    UpdateRxConnectionInfo();

                    if (IsConnectedToDevice)
                    {
                        if (IsAggregratedConnection)
                        {
                            ConnectionName = rxInformation.ConnectionName;
                        }
                        else
                        {
                            var txUnit = UnitDistributionCenter.Instance.GetUnit(ConnectedDeviceUuid);
                            if (txUnit != null)
                            {
                                ConnectionName = txUnit.Context?.CommonSettings?.FriendlyName;
                            }
                        }
                    }
                    else
                    {
                        ConnectionName = string.Empty;
                    }

                    // Loading ends as soon as the sources view model reports its aggregations
                    // loaded. It is never turned back on here.
                    if (LoadingConnectionSourcesInProgress)
                    {
                        LoadingConnectionSourcesInProgress = !SourcesViewModel.AggregationsLoaded;
                    }

                    if (!string.IsNullOrWhiteSpace(ConnectedDeviceUuid))
                    {
                        // Sets are used so a transmitter feeding several outputs is named once.
                        var connectedDevices = new HashSet<string>();
                        var connectedDevicesNames = new HashSet<string>();
                        var connectedDevicesUsers = new HashSet<string>();

                        if (rxInformation?.AppliedConnectionMapping != null)
                        {
                            foreach (var layout in rxInformation.AppliedConnectionMapping.DisplayOutputLayoutById)
                            {
                                var layoutStreams = layout.Value?.Streams;
                                if (layoutStreams != null)
                                {
                                    foreach (var uuid in layoutStreams.Select(s => s.Uuid))
                                    {
                                        connectedDevices.Add(uuid);
                                        var txUnit = UnitDistributionCenter.Instance.GetUnit(uuid);
                                        if (txUnit != null)
                                        {
                                            connectedDevicesNames.Add(txUnit.Context?.CommonSettings?.FriendlyName ?? uuid);

                                            // A transmitter that hides its user adds an empty
                                            // entry, which later clears ConnectedUser for the
                                            // whole connection.
                                            if (txUnit.Context?.TxSettings?.ShowConnectedUser == true)
                                            {
                                                var txInfo = txUnit.Context?.TxInformation;
                                                string txGuestUserName = txInfo?.ConnectedUsername;
                                                // Domain user names are lowercased, so two
                                                // transmitters reporting the same account in
                                                // different case give one entry.
                                                if (ADUtils.IsDomainUser(txInfo?.ConnectedUsername))
                                                {
                                                    txGuestUserName = txInfo?.ConnectedUsername?.ToLowerInvariant();
                                                }

                                                connectedDevicesUsers.Add(txGuestUserName);
                                            }
                                            else
                                            {
                                                connectedDevicesUsers.Add(string.Empty);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(ConnectedDeviceUuid))
                        {
                            if (IsAggregratedConnection)
                            {
                                ConnectedDeviceFriendlyName = string.Join(", ", connectedDevicesNames);
                            }
                            else
                            {
                                var txUnit = UnitDistributionCenter.Instance.GetUnit(ConnectedDeviceUuid);
                                if (txUnit?.Context != null)
                                {
                                    ConnectedDeviceFriendlyName = txUnit.Context.CommonSettings?.FriendlyName ?? string.Empty;
                                    ConnectedTxAddress = txUnit?.UnitUri?.Primary?.Host;
                                }
                            }
                        }
                        else
                        {
                            ConnectedDeviceFriendlyName = string.Empty;
                        }

                        // Any transmitter without a visible user blanks the field. Example: users
                        // {"u1", ""} give an empty string, while {"u1", "u2"} give "u1, u2".
                        if (connectedDevicesUsers.Any(un => string.IsNullOrWhiteSpace(un)))
                        {
                            ConnectedUser = string.Empty;
                        }
                        else
                        {
                            ConnectedUser = string.Join(", ", connectedDevicesUsers.Where(un => !string.IsNullOrWhiteSpace(un)));
                        }
                    }
                    else
                    {
                        if (!IsAggregratedConnection)
                        {
                            ConnectedDeviceFriendlyName = string.Empty;
                        }
                    }

                    // Missing receiver information reads as false for all three flags.
                    IsUserLoggedIn = context.RxInformation?.IsUserLoggedIn ?? false;

                    IsLanguageSetByRxUser = context.RxInformation?.IsLanguageSetByRxUser ?? false;

                    IsKeyboardSetByRxUser = context.RxInformation?.IsKeyboardSetByRxUser ?? false;

                    // Only outputs with the Video flag count, and VideoOutputCount is updated from
                    // them on every snapshot.
                    var outputsInformation = context.CommonInformation.OutputsInformation?.Where(c => c.AVSupport.HasFlag(AVCombination.Video)).ToArray();
                    if (outputsInformation != null)
                    {
                        VideoOutputCount = outputsInformation.Count();
                        foreach (var digitalOutputInfo in outputsInformation)
                        {
                            var videoOutputInfo = digitalOutputInfo.Video;
                            var monitorName = string.Format("{0} {1}", videoOutputInfo.MonitorManufacturer, videoOutputInfo.MonitorModel);
                            var isConnected = digitalOutputInfo.IsConnected;
                            var isHdcpCapable = videoOutputInfo.IsHdcpCapable;

                            // Only ports 0 to 3 have named monitor properties. Higher ports still
                            // appear in MonitorConnections below.
                            switch (digitalOutputInfo.PortIndex)
                            {
                                case 0:
                                    MonitorName0 = monitorName;
                                    break;

                                case 1:
                                    MonitorName1 = monitorName;
                                    break;

                                case 2:
                                    MonitorName2 = monitorName;
                                    break;

                                case 3:
                                    MonitorName3 = monitorName;
                                    break;
                            }

                            // Existing entries are updated in place, so bindings keep the same
                            // objects. Unknown ports are appended, and ports that disappear are
                            // never removed here.
                            var monitorViewModel = MonitorConnections.FirstOrDefault(c => c.PortIndex == digitalOutputInfo.PortIndex);
                            if (monitorViewModel == null)
                            {
                                MonitorConnections.Add(new MonitorConnectionViewModel(digitalOutputInfo.PortIndex, isConnected, monitorName, isHdcpCapable));
                            }
                            else
                            {
                                monitorViewModel.IsConnected = isConnected;
                                monitorViewModel.Name = monitorName;
                                monitorViewModel.IsHdcpCapable = isHdcpCapable;
                            }

                            // The committed and reorder lists take only the connection state from
                            // the snapshot, because their names and HDCP flags come from
                            // elsewhere.
                            var outputVm = ActualOrderedOutputs.FirstOrDefault(o => o.PortIndex == digitalOutputInfo.PortIndex);
                            if (outputVm != null)
                            {
                                outputVm.IsConnected = isConnected;
                            }

                            var reorderOutput = ReorderOrderedOutputs.FirstOrDefault(o => o.PortIndex == digitalOutputInfo.PortIndex);
                            if (reorderOutput != null)
                            {
                                reorderOutput.IsConnected = isConnected;
                            }
                        }

                        if (DefaultMonitorConnection == null)
                        {
                            DefaultMonitorConnection = MonitorConnections.Count > 0 ? MonitorConnections[0] : null;
                        }

                        // Raised by hand because the property is computed from MonitorConnections.
                        SignalPropertyChanged(nameof(AllMonitorSupportsHdcp));
                    }

                    // The reference order is Top_Left then Top_Right with On_Screens for two
                    // outputs. Every other count is checked against Quad with all four corners. A
                    // device without a stored layout never differs.
                    if (VideoOutputCount == 2)
                    {
                        var twoScreenOrderedOutputs = new List<RxDisplayOutputId> { RxDisplayOutputId.Top_Left, RxDisplayOutputId.Top_Right };
                        if (rxSettings.PhysicalMonitorsLayout != null)
                        {
                            MonitorsLayoutDiffers = rxSettings.PhysicalMonitorsLayout.MonitorsLayout != MonitorsLayout.On_Screens
                                                    || !rxSettings.PhysicalMonitorsLayout.OrderedOutputs.SequenceEqual(twoScreenOrderedOutputs);
                        }
                        else
                        {
                            MonitorsLayoutDiffers = false;
                        }
                    }
                    else
                    {
                        var fourScreenOrderedOutputs = new List<RxDisplayOutputId> { RxDisplayOutputId.Top_Left, RxDisplayOutputId.Top_Right, RxDisplayOutputId.Bottom_Left, RxDisplayOutputId.Bottom_Right };
                        if (rxSettings.PhysicalMonitorsLayout != null)
                        {
                            MonitorsLayoutDiffers = rxSettings.PhysicalMonitorsLayout.MonitorsLayout != MonitorsLayout.Quad
                                                    || !rxSettings.PhysicalMonitorsLayout.OrderedOutputs.SequenceEqual(fourScreenOrderedOutputs);
                        }
                        else
                        {
                            MonitorsLayoutDiffers = false;
                        }
                    }
                }

                // Called again after the local refresh. UpdateIsDirty and UpdateAccessibility then
                // use the final values.
                base.UnitSnapshotUpdateHandler(snapshot, progressType);
                UpdateIsDirty();
                UpdateAccessibility();
            }
            catch (Exception e)
            {
                // Any failure above is logged as a warning and not rethrown.
                Log.Warn(e, nameof(UnitSnapshotUpdateHandler));
            }
        }

        /// <summary>
        /// Fills the tiles from the connection mapping of the source that matches the current
        /// connection id. With no such source, every tile is reset and marked inactive.
        /// </summary>
        protected void UpdateRxConnectionInfo()
        {
            var rxInformation = LatestSnapshot?.Context?.RxInformation;
            // The mapping is taken from SourcesViewModel, not from the snapshot, so it is
            // available only once the sources list contains the connected source.
            var connectionMapping = SourcesViewModel.Sources.FirstOrDefault(a => a.ConnectionId == rxInformation?.ConnectionId)?.ConnectionMapping;

            if (connectionMapping != null)
            {
                foreach (var connectionInfoVm in RxConnectionMapping)
                {
                    connectionInfoVm.IsActiveConnection = connectionMapping != null;
                    // Tiles are 1-based, so 1 is subtracted before converting to a display output
                    // id. Example: tile 2 checks output index 1.
                    connectionInfoVm.IsPartOfPhysicalMonitorsLayout = PhysicalMonitorsLayout?.OrderedOutputs.Contains((connectionInfoVm.OutputIndex - 1).FromPortIndex()) ?? false;
                }

                foreach (var outputConnection in connectionMapping.DisplayOutputLayoutById)
                {
                    // The reverse conversion: display output index 0 maps to tile 1.
                    int outputPortIndex1Based = outputConnection.Key.ToIndex() + 1;
                    var connectionInfo = RxConnectionMapping.FirstOrDefault(c => c.OutputIndex == outputPortIndex1Based);

                    var commonSettings = LatestSnapshot?.Context?.CommonSettings;
                    if (outputConnection.Value != null && connectionInfo != null)
                    {
                        // Without an aggregation every output is visible. With one, only outputs
                        // in the committed layout are.
                        var isVisibleOutput = (PhysicalMonitorsLayout?.OrderedOutputs.Contains(outputConnection.Key) ?? false) || !IsAggregratedConnection;

                        var layoutStreams = outputConnection.Value.Streams;

                        if (layoutStreams.Count > 0)
                        {
                            foreach (var layoutStream in layoutStreams)
                            {
                                if (layoutStream?.IsValid() == true)
                                {
                                    var txUnit = UnitDistributionCenter.Instance.GetUnit(layoutStream.Uuid);
                                    if (txUnit != null)
                                    {
                                        var txFriendlyName = txUnit.Context?.CommonSettings?.FriendlyName;
                                        var txIPAddress = txUnit.UnitUri?.Primary?.Host;
                                        if (string.IsNullOrWhiteSpace(txFriendlyName))
                                        {
                                            txFriendlyName = txUnit.Uuid;
                                        }

                                        var txInformation = txUnit.Context?.TxInformation;
                                        var txSettings = txUnit.Context?.TxSettings;

                                        // A tiled layout marks the tile Tiled whatever the
                                        // transmitter is. Otherwise the type comes from the
                                        // transmitter's IsAppliance flag.
                                        if(outputConnection.Value.Layout == DisplayOutputLayoutType.TILED)
                                        {
                                            connectionInfo.SourceType = RxSourceType.Tiled;
                                        }
                                        else
                                        {
                                            var commonInfo = txUnit.Context?.CommonInformation;
                                            if (commonInfo != null)
                                            {
                                                if (commonInfo.IsAppliance == true)
                                                {
                                                    connectionInfo.SourceType = RxSourceType.TxAppliance;
                                                }
                                                else
                                                {
                                                    connectionInfo.SourceType = RxSourceType.TxBoard;
                                                }
                                            }
                                            else if (txUnit.Responsiveness != UnitResponsiveness.Responding && txUnit.DeviceType == DeviceType.UCPort)
                                            {
                                                // A UCPort transmitter with no common information
                                                // that is not responding is still shown as an
                                                // appliance. In any other case the source type keeps
                                                // its previous value.
                                                connectionInfo.SourceType = RxSourceType.TxAppliance;
                                            }
                                        }

                                        ulong snapshotRevision = default;
                                        // Stays 0 when the transmitter reports no thumbnail
                                        // revision for this input.
                                        txInformation?.ThumbnailRevisionByInput?.TryGetValue(layoutStream.PortIndex, out snapshotRevision);

                                        // True when this receiver's UUID appears in the
                                        // transmitter's guest receiver list.
                                        var guestConnection = (txInformation?.ConnectedGuestReceiverUuids?.Contains(CommonDeviceProperties.Uuid)) == true;
                                        bool connected = txUnit.IsPresent && txUnit.Responsiveness == UnitResponsiveness.Responding;

                                        // With several valid streams on one output, each one
                                        // overwrites the tile, so the last stream's data remains.
                                        connectionInfo.Update(
                                           txFriendlyName,
                                           txIPAddress,
                                           layoutStream.PortIndex,
                                           true,
                                           layoutStream.Uuid,
                                           snapshotRevision,
                                           txInformation?.ConnectedReceiverUuid ?? string.Empty,
                                           txSettings?.GuestConstraint ?? GuestConnectionConstraint.None,
                                           guestConnection,
                                           commonSettings.AllowedUnits.Contains(layoutStream.Uuid),
                                           connected,
                                           rxInformation.AppliedConnectionMapping != null,
                                           isVisibleOutput);
                                    }
                                }
                            }
                        }
                        else if (outputConnection.Value.Layout == DisplayOutputLayoutType.BlueScreenForInactive)
                        {
                            // An output shown as blue screen while inactive is still reported as
                            // connected and active. Its source type then comes from the
                            // aggregation's thumbnail information.
                            connectionInfo.IsConnected = true;
                            connectionInfo.IsActiveConnection = true;

                            if (SourcesViewModel.AggregationsLoaded && rxInformation != null && commonSettings != null)
                            {
                                RxAggregationSourceViewModel rxAggregation = SourcesViewModel.Sources.FirstOrDefault(a => a.ConnectionId == rxInformation.ConnectionId) as RxAggregationSourceViewModel;
                                if (rxAggregation != null)
                                {
                                    var thumbnailInfo = rxAggregation.ThumbnailInfo.FirstOrDefault(s => s.OutputIndex == connectionInfo.OutputIndex);

                                    // Dynamic sources are never flagged as disallowed. Other
                                    // sources are flagged when their UUID is not in the allowed
                                    // units.
                                    connectionInfo.StreamDisallowed = !commonSettings.AllowedUnits.Contains(connectionInfo.Uuid) && thumbnailInfo?.SourceType != RxSourceType.Dynamic;
                                    if (thumbnailInfo != null)
                                    {
                                        connectionInfo.SourceType = thumbnailInfo.SourceType;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached when no source matches the current connection, for example after
                // disconnecting.
                foreach (var connectionInfo in RxConnectionMapping)
                {
                    connectionInfo.Reset();
                    connectionInfo.IsActiveConnection = false;
                }
            }
        }

        /// <summary>
        /// Adds the receiver's invalid conditions to those found by the base class.
        /// HasInvalidSettings is set true when any flag is present.
        /// </summary>
        protected override void UpdateHasInvalidSettings()
        {
            base.UpdateHasInvalidSettings();
            if (AggregationsViewModel.HasInvalidSettings)
            {
                InvalidProperties |= InvalidProperty.Aggregations_HasInvalidSettings;
            }

            // Validity is refreshed before it is read, so an open reorder session with unfilled
            // slots marks the monitor settings invalid.
            UpdatePhysicalMonitorsLayoutValidity();
            if (!IsPhysicalMonitorsLayoutValid)
            {
                InvalidProperties |= InvalidProperty.Monitors_HasInvalidSettings;
            }

            if (!OsdDisplaySelectionViewModel.IsValid)
            {
                InvalidProperties |= InvalidProperty.OSD_HasInvalidSettings;
            }

            HasInvalidSettings = InvalidProperties != InvalidProperty.None;
            UpdateHasMultiInvalidSettings();
        }

        protected override void UpdateHasMultiInvalidSettings()
        {
            base.UpdateHasMultiInvalidSettings();
        }

        /// <summary>
        /// Rebuilds the audio output and back-channel option lists from the output count and
        /// selects Disabled for both audio outputs. With exactly two video outputs, channels 2 and
        /// 3 are left out: six audio entries and three destinations, against ten and five
        /// otherwise.
        /// </summary>
        private void UpdateAvailableAudioOutputSources()
        {
            bool isDualScreenMode = false;
            var context = LatestSnapshot?.Context;

            if (context != null)
            {
                var digitalOutputs = context.CommonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(AVCombination.Video))?.ToArray();
                if (digitalOutputs != null)
                {
                    VideoOutputCount = digitalOutputs.Length;
                }

                // Without a context the output count is not refreshed and the full list is built.
                isDualScreenMode = VideoOutputCount == 2;
            }

            var disabledString = StringProvider.LoadString("AudioOutputSource_Disabled");
            var lineInMultipleScreensString = StringProvider.LoadString("AudioOutputSource_LineInFromTx_SingleConnection");
            var audioInputSingleScreenString = StringProvider.LoadString("AudioOutputSource_AVStream_SingleConnection_Format");
            var audioInputAggregationSingleScreenString = StringProvider.LoadString("AudioOutputSource_AVStream_AggregatedConnection_Format");
            var lineInSingleScreenString = StringProvider.LoadString("AudioOutputSource_LineInFromTxOnMonitor_AggregatedConnection_Format");

            AvailableAudioOutputSources = new ObservableCollection<AudioOutputSourceViewModel>
            {
                new AudioOutputSourceViewModel(AudioOutputSource.Disabled, disabledString, disabledString, visibleScreenIndex: 0),
                new AudioOutputSourceViewModel(AudioOutputSource.AVStream_SingleConnection, audioInputSingleScreenString, audioInputAggregationSingleScreenString, visibleScreenIndex: 1),
                new AudioOutputSourceViewModel(AudioOutputSource.AVStream_SingleConnection_Audio1, audioInputSingleScreenString, audioInputAggregationSingleScreenString, visibleScreenIndex: 2)
            };
            // The stream channel entries 2 and 3 exist only when the unit does not have exactly
            // two video outputs.
            if (!isDualScreenMode)
            {
                AvailableAudioOutputSources.Add(new AudioOutputSourceViewModel(AudioOutputSource.AVStream_SingleConnection_Audio2, audioInputSingleScreenString, audioInputAggregationSingleScreenString, visibleScreenIndex: 3));
                AvailableAudioOutputSources.Add(new AudioOutputSourceViewModel(AudioOutputSource.AVStream_SingleConnection_Audio3, audioInputSingleScreenString, audioInputAggregationSingleScreenString, visibleScreenIndex: 4));
            }

            AvailableAudioOutputSources.Add(new AudioOutputSourceViewModel(AudioOutputSource.LineInFromTx_ScreenBased_ChannelAssignedAutomatically, lineInMultipleScreensString, lineInSingleScreenString, visibleScreenIndex: 1));
            AvailableAudioOutputSources.Add(new AudioOutputSourceViewModel(AudioOutputSource.LineInFromTx_Audio1, lineInMultipleScreensString, lineInSingleScreenString, visibleScreenIndex: 2));
            if (!isDualScreenMode)
            {
                AvailableAudioOutputSources.Add(new AudioOutputSourceViewModel(AudioOutputSource.LineInFromTx_Audio2, lineInMultipleScreensString, lineInSingleScreenString, visibleScreenIndex: 3));
                AvailableAudioOutputSources.Add(new AudioOutputSourceViewModel(AudioOutputSource.LineInFromTx_Audio3, lineInMultipleScreensString, lineInSingleScreenString, visibleScreenIndex: 4));
            }

            // The automatic line-in entry is added last in all modes. DisableOSDAudioConfiguration
            // remaps to it, so it must always be present.
            AvailableAudioOutputSources.Add(new AudioOutputSourceViewModel(AudioOutputSource.LineInFromTx_ChannelAssignedAutomatically, lineInMultipleScreensString, StringProvider.LoadString("AudioOutputSource_LineInFromTx_AggregatedConnection"), visibleScreenIndex: 0));

            // Rebuilding the list discards the previous selections. Both outputs restart at the
            // Disabled entry until Synchronize sets the device values.
            HeadphoneAudioSource = AvailableAudioOutputSources.First();
            LineoutAudioSource = AvailableAudioOutputSources.First();

            // The two resolution-mode destinations are offered only when the unit does not have
            // exactly two video outputs.
            AvailableBackChannelDestinations = new ObservableCollection<RxBackChannelAudioDestination> { RxBackChannelAudioDestination.LowestOutput, RxBackChannelAudioDestination.HighestOutput, RxBackChannelAudioDestination.OnboardMic };
            if (!isDualScreenMode)
            {
                AvailableBackChannelDestinations.Add(RxBackChannelAudioDestination.DynamicToActiveResolutionMode);
                AvailableBackChannelDestinations.Add(RxBackChannelAudioDestination.FixedToHighestResolutionMode);
            }
        }

        /// <summary>
        /// Rebuilds the layout choices from the MonitorsLayout flags that overlap the mask for the
        /// current output count. Four outputs use AllScreenLayouts and any other count uses
        /// AllTwoScreenLayouts. Without a context the list stays empty.
        /// </summary>
        private void UpdateAvailableMonitorLayouts()
        {
            AvailableMonitorsLayout.Clear();

            var context = LatestSnapshot?.Context;
            if (context != null)
            {
                var digitalOutputs = context.CommonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(AVCombination.Video))?.ToArray();
                if (digitalOutputs != null)
                {
                    VideoOutputCount = digitalOutputs.Length;
                }

                // The mask chosen here limits which enum values the loop can offer.
                MonitorsLayout currentMonitorLayout = VideoOutputCount == 4 ? MonitorsLayout.AllScreenLayouts : MonitorsLayout.AllTwoScreenLayouts;

                foreach (var value in Enum.GetValues(typeof(MonitorsLayout)))
                {
                    var layout = (MonitorsLayout)value;

                    // A value is offered only when it is not the mask itself, shares bits with it,
                    // and its intersection with the mask equals neither the value 240 nor
                    // AllTwoScreenLayouts.
                    if (layout != currentMonitorLayout && (layout & currentMonitorLayout) != MonitorsLayout.None && (int)(layout & currentMonitorLayout) != 240 && (layout & currentMonitorLayout) != MonitorsLayout.AllTwoScreenLayouts)
                    {
                        AvailableMonitorsLayout.Add(layout);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the supported languages and keyboard layouts off the calling thread and
        /// publishes them through its dispatcher. Units that are not present or not responding are
        /// skipped.
        /// </summary>
        private void UpdateAvailableOSDLanguagesAndKeyboards()
        {
            Dispatcher dispatcher;
            if (LatestSnapshot.IsPresent && LatestSnapshot.Responsiveness == UnitResponsiveness.Responding)
            {
                // Captured before Task.Run, because inside the task Dispatcher.CurrentDispatcher
                // would belong to a thread-pool thread.
                dispatcher = Dispatcher.CurrentDispatcher;

                Task.Run(async () =>
                {
                    var supportedLanguageAndKeyboards = await UnitAccess.Instance.SV2Controller.GetAvailableLanguagesAndKeyboardsAsync(LatestSnapshot.Uuid, LatestSnapshot.UnitUri, CancellationToken.None)
                                                                        .ConfigureAwait(false);
                    if (supportedLanguageAndKeyboards != null)
                    {
                        // The collections are replaced on the captured dispatcher, because bound
                        // collections must change on their owning thread. A null result leaves the
                        // existing lists unchanged.
                        dispatcher.Invoke(() =>
                        {
                            AvailableOSDLanguages = new ObservableCollection<LocaleDetails>(supportedLanguageAndKeyboards.Item1);
                            AvailableOSDKeyboardLayouts = new ObservableCollection<KeyboardLayoutDetails>(supportedLanguageAndKeyboards.Item2);
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Reloads aggregations so their previews follow the new physical layout. The reload is
        /// skipped during internal updates such as Synchronize and Reset.
        /// </summary>
        private void UpdatePhysicalLayoutChanged()
        {
            if (!IsInternalUpdateInProgress)
            {
                SourcesViewModel.ReloadAggregations();
            }
        }

        /// <summary>
        /// Receives property changes from every observable object through the static event.
        /// Anything reporting IsDirty triggers a dirty check, and invalid-state changes are
        /// followed only for the OSD selection and network view models.
        /// </summary>
        private void ObservablePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Dirty changes from any sender, including other units' view models, recompute
                // this unit's dirty state. Only the OSD selection also refreshes validity.
                case "IsDirty":
                {
                    UpdateIsDirty();
                    if (sender is RxOsdDisplaySelectionViewModel)
                    {
                        UpdateHasInvalidSettings();
                    }

                    break;
                }

                case "IsValid":
                {
                    if (sender is RxOsdDisplaySelectionViewModel)
                    {
                        UpdateHasInvalidSettings();
                    }

                    break;
                }

                // Network validity changes refresh both the single-unit and multi-unit invalid
                // flags.
                case "HasInvalidSettings":
                {
                    if (sender is NetworkViewModel)
                    {
                        UpdateHasInvalidSettings();
                        UpdateHasMultiInvalidSettings();
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// A newly added device is offered to the hot keys view model, provided its snapshot is
        /// already known to the distribution center.
        /// </summary>
        private void AddingNewDeviceHandler(object sender, EventArgs<string> e)
        {
            UnitSnapshot snapshot = UnitDistributionCenter.Instance.GetUnit(e.Value);
            if (snapshot != null)
            {
                HotKeysViewModel.AddUnit(snapshot);
            }
        }

        /// <summary>
        /// Timeout path of ChangeOperationalModeAsync: ends the progress state when no snapshot
        /// showed the mode change in time.
        /// </summary>
        private void NetworkChangeTimeoutHandler(object sender, EventArgs e)
        {
            NetworkModeChangeInProgress = false;
            networkModeChangeTimer.Stop();
        }

        /// <summary>
        /// Inverse of the OSD mapping in Synchronize. Uninitialized leaves both flags untouched.
        /// </summary>
        private void UpdateOSDSettingsWithViewModel(RxSettings settings)
        {
            switch (OSDControl)
            {
                case OSDControl.Full:
                {
                    settings.RemoteTransmitterSelectionOnly = false;
                    settings.MinimizeOSDDetails = false;
                    break;
                }

                case OSDControl.FullWithMinimizedDetails:
                {
                    settings.RemoteTransmitterSelectionOnly = false;
                    settings.MinimizeOSDDetails = true;
                    break;
                }

                case OSDControl.Disabled:
                {
                    settings.RemoteTransmitterSelectionOnly = true;
                    settings.MinimizeOSDDetails = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Aggregation edits are not property setters here, so dirty and invalid state are
        /// refreshed when the aggregations view model reports a change.
        /// </summary>
        private void AggregationsViewModel_DirtyStateUpdated(object sender, EventArgs e)
        {
            UpdateIsDirty();
            UpdateHasInvalidSettings();
        }

        /// <summary>
        /// Reacts to a user change of MonitorsLayout by restarting the reorder session for the new
        /// monitor count. It does nothing before the first synchronization, during an import or
        /// during internal updates.
        /// </summary>
        private void UpdateMonitorLayoutChanged()
        {
            // These guards keep Synchronize, Reset and SelectConfiguration from opening a reorder
            // session when they assign the layout.
            if (!synchronizationDone || settingsImportInProgress || IsInternalUpdateInProgress)
            {
                return;
            }

            // An open session is cancelled first. Its slots were sized for the old layout.
            if (MonitorReorderInProgress)
            {
                EndMonitorsReordering(true);
            }

            // Skipped while a cancel is restoring the layout. After the cancel above the flag is
            // false again, so a new session starts.
            if (!revertingMonitorLayoutChanges)
            {
                BeginMonitorsReordering();
            }

            UpdateHasInvalidSettings();
            UpdateIsDirty();
        }

        /// <summary>
        /// Refills the reorder pool with one connected, unnamed entry per video output, port 0 to
        /// VideoOutputCount minus 1. HDCP is false and the snapshot handler later updates the
        /// connection state.
        /// </summary>
        private void ResetOutputReorderingCollection()
        {
            ReorderOrderedOutputs.Clear();
            for (int i = 0; i < VideoOutputCount; i++)
            {
                ReorderOrderedOutputs.Add(new MonitorConnectionViewModel(i, true, string.Empty, false));
            }
        }

        /// <summary>
        /// The event is static, so only completions from this instance's SourcesViewModel clear the
        /// loading flag.
        /// </summary>
        private void RxSourcesViewModel_AggregationLoadingCompleted(object sender, EventArgs e)
        {
            if (sender is RxSourcesViewModel aggregationModel && aggregationModel == SourcesViewModel)
            {
                LoadingConnectionSourcesInProgress = false;
            }
        }

        /// <summary>
        /// Orders monitor entries by port index in natural order: the text is split into runs of
        /// digits or non-digits, digit runs are compared as numbers and other runs as text.
        /// Example: ports 2 and 10 give 2 before 10, where plain string order would put "10" first.
        /// </summary>
        private sealed class MonitorConnectionComparer : IComparer<MonitorConnectionViewModel>
        {
            public int Compare(MonitorConnectionViewModel x, MonitorConnectionViewModel y)
            {
                // Two entries compare as equal when either one is null.
                string a = x?.PortIndex.ToString();
                if (a == null)
                {
                    return 0;
                }

                string b = y?.PortIndex.ToString();
                if (b == null)
                {
                    return 0;
                }

                int lenA = a.Length;
                int lenB = b.Length;
                int indexA = 0;
                int indexB = 0;

                // Each pass reads one run from each string and compares them, and the first
                // unequal pair decides the result.
                while (indexA < lenA && indexB < lenB)
                {
                    char charA = a[indexA];
                    char charB = b[indexB];
                    char[] numA = new char[lenA];
                    int countA = 0;
                    char[] numB = new char[lenB];
                    int countB = 0;

                    // Collects characters while each one has the same digit or non-digit kind as
                    // the first character of the run.
                    do
                    {
                        numA[countA++] = charA;
                        indexA++;

                        if (indexA >= lenA)
                        {
                            break;
                        }

                        charA = a[indexA];
                    }
                    while (char.IsDigit(charA) == char.IsDigit(numA[0]));

                    do
                    {
                        numB[countB++] = charB;
                        indexB++;

                        if (indexB >= lenB)
                        {
                            break;
                        }

                        charB = b[indexB];
                    }
                    while (char.IsDigit(charB) == char.IsDigit(numB[0]));

                    string numStrA = new string(numA);
                    string numStrB = new string(numB);

                    int result;
                    // Numeric comparison is used only when both runs are digit runs. Mixed runs
                    // fall back to string comparison.
                    if (char.IsDigit(numA[0]) && char.IsDigit(numB[0]))
                    {
                        int thisNumA = int.Parse(numStrA);
                        int thisNumB = int.Parse(numStrB);
                        result = thisNumA.CompareTo(thisNumB);
                    }
                    else
                    {
                        result = numStrA.CompareTo(numStrB);
                    }

                    if (result != 0)
                    {
                        return result;
                    }
                }

                // When every compared run was equal, the shorter string sorts first.
                return lenA - lenB;
            }
        }

        /// <summary>
        /// The event is shared by all receivers, so only the completion for this unit's UUID clears
        /// its in-progress flag.
        /// </summary>
        private void NetworkBandwidthTestViewModel_BandwidthTestCompleted(object sender, NetworkBandwidthTestEventArgs e)
        {
            if (e.ReceiverUuid == CommonDeviceProperties.Uuid)
            {
                NetworkBandwidthTestInProgress = false;
            }
        }
    }
}
