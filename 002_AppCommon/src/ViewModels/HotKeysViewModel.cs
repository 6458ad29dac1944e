/*
 * Keeps a receiver unit's editable hotkey settings in step with the device and with user edits.
 * These are two OSD hotkeys, four per-display-output USB focus hotkeys, a USB focus switch flag,
 * and one hotkey row for each allowed transmitter or aggregation. ActivateViewModel must run
 * first: it stores the receiver snapshot, builds the filter, fills ConnectionSourceInvokes and
 * subscribes to snapshot updates and property changes, and DeactivateViewModel undoes this. Device
 * data comes in through Synchronize and UnitSnapshotUpdateHandlerAsync, and saved data through
 * SetSettings. User edits go out through SetSettingsWithViewModel. Every key-combination change is
 * diffed against latestSnapshot and checked for clashes across all visible hotkeys.
 */
using AppCommon.Util;
using Extio3;
using Extio3.Types;
using DeviceType = Extio3.Types.DeviceType;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Relies on ViewModelBase for SignalPropertyChanged, InitiateInternalUpdate and
    /// IsInternalUpdateInProgress, which the setters and recompute helpers below use throughout.
    /// </summary>
    public class HotKeysViewModel : ViewModelBase
    {
        /// <summary>
        /// Flags, so both bits can be set at once: a value of 3 means both the connection-source
        /// rows and the system hotkeys hold an invalid entry. UpdateHasInvalidSettings rebuilds
        /// this value from scratch on each run.
        /// </summary>
        [Flags]
        public enum InvalidProperty
        {
            None = 0,
            ConnectionSourceInvokes = 1 << 0,
            SystemInvokes = 1 << 1,
        }

        private bool useHotkeysToSwitchUsbFocus;
        /// <summary>
        /// Set in Synchronize when the receiver reports exactly two audio-video outputs. While
        /// true, outputs 2 and 3 are skipped when reading, writing, diffing and validating USB
        /// focus hotkeys.
        /// </summary>
        private bool isUsbFocusDisplay2And3Hidden;
        /// <summary>
        /// Backing list of the rows shown in the table. UpdateVisibleConnectionSourcesToSearch
        /// clears and refills this same instance rather than replacing it.
        /// </summary>
        private ObservableCollection<HotKeyViewModelBase> filteredConnectionSourceViewModels = new ObservableCollection<HotKeyViewModelBase>();
        private UnitsFilter filter;
        private string filterDescription;
        private bool isDirty;
        private InvalidProperty invalidProperties;
        private bool hasInvalidSettings;
        private bool canAcceptGroupFilterOptions = true;
        /// <summary>
        /// Allowed-unit set as last seen. UnitSnapshotUpdateHandlerAsync diffs each new snapshot's
        /// set against it to add or remove transmitter rows.
        /// </summary>
        private HashSet<string> allowedTransmitters = new HashSet<string>();
        /// <summary>
        /// One comparer instance is shared by every AddSorted call, so transmitter and aggregation
        /// rows are all ordered by name the same way.
        /// </summary>
        private ComparerHotKeyViewModel comparer = new ComparerHotKeyViewModel();
        /// <summary>
        /// Receiver snapshot that dirtiness, validity and new rows are judged against.
        /// ActivateViewModel, Synchronize and every non-null snapshot update replace it.
        /// </summary>
        private UnitSnapshot latestSnapshot;
        /// <summary>
        /// Set by ActivateViewModel and cleared by DeactivateViewModel. It gates the
        /// property-change handler and the deactivation cleanup, so that cleanup runs at most once
        /// per activation.
        /// </summary>
        private bool monitoringStarted;
        /// <summary>
        /// Highest aggregations mark seen so far. The aggregation listing is fetched again only
        /// when a snapshot reports a larger mark.
        /// </summary>
        private long latestAggregationMark;

        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        #region The QUALETRO default hotkeys.

        /// <summary>
        /// OSD hotkey setting.
        /// </summary>
        public SystemHotKeyViewModel OSDInvoke { get; } = new SystemHotKeyViewModel();

        /// <summary>
        /// OSD Quick Switch hotkey setting.
        /// </summary>
        public SystemHotKeyViewModel OSDQuickInvoke { get; } = new SystemHotKeyViewModel();

        /// <summary>
        /// Output0 USB hotkey setting.
        /// </summary>
        public SystemHotKeyViewModel UsbFocusDisplay0Invoke { get; } = new SystemHotKeyViewModel();

        /// <summary>
        /// Output1 USB hotkey setting.
        /// </summary>
        public SystemHotKeyViewModel UsbFocusDisplay1Invoke { get; } = new SystemHotKeyViewModel();

        /// <summary>
        /// Output2 USB hotkey setting.
        /// </summary>
        public SystemHotKeyViewModel UsbFocusDisplay2Invoke { get; } = new SystemHotKeyViewModel();

        /// <summary>
        /// Output3 USB hotkey setting.
        /// </summary>
        public SystemHotKeyViewModel UsbFocusDisplay3Invoke { get; } = new SystemHotKeyViewModel();

        #endregion

        /// <summary>
        /// Flag indicating if we use hotkeys to switch input of the USB channel.
        /// </summary>
        public bool UseHotkeysToSwitchUsbFocus
        {
            get { return useHotkeysToSwitchUsbFocus; }
            set
            {
                if (useHotkeysToSwitchUsbFocus != value)
                {
                    useHotkeysToSwitchUsbFocus = value;
                    // Dirtiness and validity are recomputed before PropertyChanged and
                    // SettingsChanged are raised, so listeners read up-to-date IsDirty and
                    // HasInvalidSettings values.
                    UpdateDirtiness();
                    UpdateHasInvalidSettings();
                    SignalPropertyChanged(nameof(UseHotkeysToSwitchUsbFocus));
                    SignalSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Indicate if output 2 and 3 are ignored when deciding which USB hotkeys to show.
        /// </summary>
        public bool IsUsbFocusDisplay2And3Hidden
        {
            get { return isUsbFocusDisplay2And3Hidden; }
            set
            {
                // Unlike UseHotkeysToSwitchUsbFocus, changing this only raises PropertyChanged.
                // IsDirty and HasInvalidSettings stay as they were until the next UpdateDirtiness
                // or UpdateHasInvalidSettings call.
                if (isUsbFocusDisplay2And3Hidden != value)
                {
                    isUsbFocusDisplay2And3Hidden = value;
                    SignalPropertyChanged(nameof(IsUsbFocusDisplay2And3Hidden));
                }
            }
        }

        /// <summary>
        /// The single source for all the displayable hotkeys.
        /// </summary>
        #region HotKeys
        /// <summary>
        /// A collection of hotkey settings for every transmitter and aggregations connected/registered with this specific device.
        /// This collection does not have items that are not displayed. 
        /// </summary>
        public ObservableCollection<HotKeyViewModelBase> ConnectionSourceInvokes { get; } = new ObservableCollection<HotKeyViewModelBase>();
        /// <summary>
        /// A collection of HotKeys filtered by what the user chooses to display in the hotkey table.
        /// </summary>
        public ObservableCollection<HotKeyViewModelBase> FilteredConnectionSourceViewModels
        {
            get => filteredConnectionSourceViewModels;
            set
            {
                // Reference comparison: assigning the same collection instance raises no
                // notification.
                if (value != filteredConnectionSourceViewModels)
                {
                    filteredConnectionSourceViewModels = value;
                    SignalPropertyChanged(nameof(FilteredConnectionSourceViewModels));
                }
            }
        }
        #endregion

        /// <summary>
        /// Event for signaling setting changes.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        /// <summary>
        /// Filter used for filtering devices in list
        /// </summary>
        public UnitsFilter Filter
        {
            get { return filter; }
            set
            {
                if (value != filter)
                {
                    filter = value;
                    SignalPropertyChanged(nameof(Filter));
                }
            }
        }

        /// <summary>
        /// A flag to determine if the user can filter by Group.
        /// </summary>
        public bool CanAcceptGroupFilterOptions
        {
            get { return canAcceptGroupFilterOptions; }
            set
            {
                if (value != canAcceptGroupFilterOptions)
                {
                    canAcceptGroupFilterOptions = value;
                    SignalPropertyChanged(nameof(CanAcceptGroupFilterOptions));
                }
            }
        }

        /// <summary>
        /// The description of which group filters are active.
        /// </summary>
        public string FilterDescription
        {
            get { return filterDescription; }
            set
            {
                if (value != filterDescription)
                {
                    filterDescription = value;
                    SignalPropertyChanged(nameof(FilterDescription));
                }
            }
        }

        /// <summary>
        /// A flag to say if the properties of the view model have changed since the last snapshot.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                // Publicly settable; Synchronize and Reset force it to false, and UpdateDirtiness
                // sets it from the snapshot diff.
                if (value != isDirty)
                {
                    isDirty = value;
                    SignalPropertyChanged(nameof(IsDirty));
                }
            }
        }

        /// <summary>
        /// If any of the values in the HotKeySetting are invalid, then HasInvalidSettings is set to true else false
        /// </summary>

        public InvalidProperty InvalidProperties
        {
            get { return invalidProperties; }
            // Private: only UpdateHasInvalidSettings and Reset assign it.
            private set
            {
                if (invalidProperties != value)
                {
                    invalidProperties = value;
                    SignalPropertyChanged(nameof(InvalidProperties));
                }
            }
        }

        /// <summary>
        /// Flags if the settings, as they currently are, are invalid
        /// </summary>
        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            // UpdateHasInvalidSettings keeps it equal to InvalidProperties != None, and Reset sets
            // it to false.
            set
            {
                if (hasInvalidSettings != value)
                {
                    hasInvalidSettings = value;
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        /// <summary>
        /// Update the HotKeysSettings with the settings that the user has made through the View.
        /// </summary>
        /// <param name="hotKeysSettings"></param>
        /// <param name="receiverUuid"></param>
        /// <param name="aggregationsList"></param>
        /// <param name="isDeviceMultiUnit"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void SetSettingsWithViewModel(HotKeysSettings hotKeysSettings, string receiverUuid, List<AggregationConfigDetails> aggregationsList, bool isDeviceMultiUnit = false)
        {
            // Copies the edited values into hotKeysSettings in place, and hotKeysSettings must be
            // non-null since its members are written without a check. The documented
            // InvalidOperationException is the one SetConnectionSourceInvokesWithViewModel throws
            // when ConnectionSourceInvokes is null.
            if (ConnectionSourceInvokes == null || OSDInvoke == null)
            {
                return;
            }

            hotKeysSettings.OSDInvoke = OSDInvoke.InvokeKeyCombination;
            hotKeysSettings.OSDQuickInvoke = OSDQuickInvoke.InvokeKeyCombination;

            hotKeysSettings.UseHotkeysToSwitchUsbFocus = UseHotkeysToSwitchUsbFocus;

            // On a multi-unit device with outputs 2 and 3 hidden and a stored map of more than two
            // outputs, the whole USB focus map is left as stored, outputs 0 and 1 included. Only
            // the OSD values, the switch flag and the connection-source hotkeys are written.
            // Example: hidden, 4-entry map, multi-unit true gives an untouched map.
            if (IsUsbFocusDisplay2And3Hidden && hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.Count > 2 && isDeviceMultiUnit)
            {
                // In this scenario, the config from aliases.cfg is a 2 or 3 original monitor
                // hub configuration (which has UsbFocusDisplayInvokes and 1 or 2 attached). 
                // On a 2-pipe stack, the config has been 'up-cycled' to the default 4-monitor
                // configuration.  In this  scenario, the user cannot edit the UsbFocusDisplay 
                // settings, but other settings are mutable, so we must respect the settings from 
                // the original config for the UsbFocus settings, while using the settings the user
                // has made in the anything else.

                SetConnectionSourceInvokesWithViewModel(hotKeysSettings.TransmitterInvokesByUuid, receiverUuid, aggregationsList) ;  
                
                return;
            }

            // Clearing first makes the map hold only the outputs written below: two entries when 2
            // and 3 are hidden, four otherwise. So a stored Output2 or Output3 is dropped when
            // hidden.
            hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.Clear();
            hotKeysSettings.UsbFocusHotkeyPerDisplayOutput[RxDisplayOutputId.Output0] = UsbFocusDisplay0Invoke.InvokeKeyCombination;
            hotKeysSettings.UsbFocusHotkeyPerDisplayOutput[RxDisplayOutputId.Output1] = UsbFocusDisplay1Invoke.InvokeKeyCombination;

            if (!IsUsbFocusDisplay2And3Hidden)
            {
                hotKeysSettings.UsbFocusHotkeyPerDisplayOutput[RxDisplayOutputId.Output2] = UsbFocusDisplay2Invoke.InvokeKeyCombination;
                hotKeysSettings.UsbFocusHotkeyPerDisplayOutput[RxDisplayOutputId.Output3] = UsbFocusDisplay3Invoke.InvokeKeyCombination;
            }

            // Connection-source entries are merged into the existing TransmitterInvokesByUuid map
            // rather than replacing it.
            SetConnectionSourceInvokesWithViewModel(hotKeysSettings.TransmitterInvokesByUuid, receiverUuid, aggregationsList);
        }

        /// <summary>
        /// Set the HotKeys using the HotKeysSettings object.
        /// </summary>
        /// <param name="hotKeySettings"></param>
        public void SetSettings(HotKeysSettings hotKeySettings)
        {
            // A null settings object is ignored and nothing changes.
            if(hotKeySettings == null)
            {
                return;
            }

            OSDInvoke.InvokeKeyCombination = hotKeySettings.OSDInvoke;
            OSDQuickInvoke.InvokeKeyCombination = hotKeySettings.OSDQuickInvoke;

            // This method opens no internal update, so this assignment runs the setter's dirtiness
            // and validity refresh and may raise SettingsChanged.
            UseHotkeysToSwitchUsbFocus = hotKeySettings.UseHotkeysToSwitchUsbFocus;

            // A missing Output0 or Output1 entry still assigns the default value from TryGetValue,
            // overwriting the current one. Outputs 2 and 3 below are assigned only when their
            // entry exists, so a missing entry keeps the current value.
            hotKeySettings.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output0, out var keyCombination);
            UsbFocusDisplay0Invoke.InvokeKeyCombination = keyCombination;
            hotKeySettings.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output1, out var keyCombination2);
            UsbFocusDisplay1Invoke.InvokeKeyCombination = keyCombination2;

            if (!IsUsbFocusDisplay2And3Hidden)
            {
                if (hotKeySettings.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output2, out var keyCombination3))
                    UsbFocusDisplay2Invoke.InvokeKeyCombination = keyCombination3;
                if (hotKeySettings.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output3, out var keyCombination4))
                    UsbFocusDisplay3Invoke.InvokeKeyCombination = keyCombination4;
            }

            // Map entries whose uuid has no row are ignored, and rows with no entry keep their
            // current shortcut.
            foreach (var pair in hotKeySettings.TransmitterInvokesByUuid)
            {
                var connectionSourceInvoke = ConnectionSourceInvokes.FirstOrDefault(c => c.ConnectionId == pair.Key);

                if (connectionSourceInvoke != null)
                {
                    connectionSourceInvoke.KeyboardShortcut = pair.Value;
                }
            }

            // Rebuilds the table list, then re-diffs everything against latestSnapshot.
            UpdateVisibleConnectionSourcesToSearch();
            UpdateDirtiness();
        }

        /// <summary>
        /// Synchronize the view model with the snapshot, to refresh the information from the device.
        /// </summary>
        /// <param name="snapshot"></param>
        public void Synchronize(UnitSnapshot snapshot)
        {
            bool dirty;

            // Assignments run inside the scope returned by InitiateInternalUpdate. Dirtiness and
            // validity are then recomputed once after the scope closes, and only for receivers.
            using (InitiateInternalUpdate())
            {
                latestSnapshot = snapshot;
                var context = latestSnapshot?.Context;
                // Despite its name, dirty here only records that the snapshot is a receiver, which
                // decides whether the recompute after the scope runs. A null snapshot or context
                // gives false.
                dirty = context?.CommonInformation.DeviceType == DeviceType.Receiver;

                if (context?.CommonInformation.DeviceType == DeviceType.Receiver)
                {
                    // Counts only outputs whose AV support has every bit of AudioVideo set.
                    // Example: four such outputs show outputs 2 and 3, exactly two hides them,
                    // three shows them. A null outputs list leaves the previous setting.
                    var displays = context.CommonInformation.OutputsInformation?.Where(c =>
                        ((AVCombination)c.AVSupport).HasFlag(AVCombination.AudioVideo)).ToArray();

                    if (displays != null)
                    {
                        IsUsbFocusDisplay2And3Hidden = displays.Length == 2;
                    }

                    // For a receiver all system hotkeys are made visible, except outputs 2 and 3
                    // when hidden. Each Synchronize call receives the device's stored value.
                    OSDInvoke.IsVisible = true;
                    OSDInvoke.Synchronize(context.RxSettings.HotKeys.OSDInvoke);

                    OSDQuickInvoke.IsVisible = true;
                    OSDQuickInvoke.Synchronize(context.RxSettings.HotKeys.OSDQuickInvoke);

                    UsbFocusDisplay0Invoke.IsVisible = true;
                    UsbFocusDisplay1Invoke.IsVisible = true;

                    UsbFocusDisplay2Invoke.IsVisible = !IsUsbFocusDisplay2And3Hidden;
                    UsbFocusDisplay3Invoke.IsVisible = !IsUsbFocusDisplay2And3Hidden;

                    UseHotkeysToSwitchUsbFocus = context.RxSettings.HotKeys.UseHotkeysToSwitchUsbFocus;

                    context.RxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output0, out var dispOut0KeyCombination);
                    UsbFocusDisplay0Invoke.Synchronize(dispOut0KeyCombination);
                    context.RxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output1, out var dispOut1KeyCombination);
                    UsbFocusDisplay1Invoke.Synchronize(dispOut1KeyCombination);

                    // Hidden outputs 2 and 3 are not synchronized, so they keep whatever values
                    // they held.
                    if (!IsUsbFocusDisplay2And3Hidden)
                    {
                        context.RxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output2, out var dispOut2KeyCombination);
                        UsbFocusDisplay2Invoke.Synchronize(dispOut2KeyCombination);

                        context.RxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output3, out var dispOut3KeyCombination);
                        UsbFocusDisplay3Invoke.Synchronize(dispOut3KeyCombination);
                    }
                }

                // Cleared even for a null or non-receiver snapshot, which is then not recomputed
                // below.
                IsDirty = false;
            }

            if (dirty)
            {
                UpdateDirtiness();
                UpdateHasInvalidSettings();
            }
        }

        /// <summary>
        /// Reset all values back to a neutral value.
        /// </summary>
        public void Reset()
        {
            // Everything is cleared inside an internal update, and the clean state is assigned
            // directly instead of recomputed. Rows in ConnectionSourceInvokes are reset but not
            // removed.
            using (InitiateInternalUpdate())
            {
                OSDInvoke.Reset();
                OSDQuickInvoke.Reset();

                UseHotkeysToSwitchUsbFocus = false;
                IsUsbFocusDisplay2And3Hidden = false ;

                UsbFocusDisplay0Invoke.Reset();
                UsbFocusDisplay1Invoke.Reset();
                UsbFocusDisplay2Invoke.Reset();
                UsbFocusDisplay3Invoke.Reset();

                foreach (var connectionSourceInvoke in ConnectionSourceInvokes)
                {
                    connectionSourceInvoke.Reset();
                }

                IsDirty = false;
                InvalidProperties = InvalidProperty.None;
                HasInvalidSettings = false;
            }
        }

        /// <summary>
        /// Determine if any of the hotkey settings have changed.
        /// </summary>
        /// <param name="hotKeysSettings"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public bool AreSettingsDirty(HotKeysSettings hotKeysSettings)
        {
            // Checks run in a fixed order and stop at the first change found: the system hotkeys'
            // own IsDirty flags, the switch flag, the USB focus outputs against the stored map,
            // then the connection-source rows.
            if (hotKeysSettings == null)
            {
                throw new InvalidOperationException("HotKeysSettings cannot be null.");
            }

            bool dirty = OSDInvoke.IsDirty || OSDQuickInvoke.IsDirty;

            if (!dirty)
            {
                dirty = UseHotkeysToSwitchUsbFocus != hotKeysSettings.UseHotkeysToSwitchUsbFocus;
            }

            if (!dirty)
            {
                dirty = UsbFocusDisplay0Invoke.IsDirty || UsbFocusDisplay1Invoke.IsDirty;
            }

            if (!IsUsbFocusDisplay2And3Hidden && !dirty)
            {
                dirty = UsbFocusDisplay2Invoke.IsDirty || UsbFocusDisplay3Invoke.IsDirty;
            }

            if (!dirty)
            {
                // This section checks for changes that have come from outside of the Device Setting Window (DSW).
                // e.g. Changes could have been made in the HWC.

                // As in the snapshot overload, a missing output entry compares as the default key
                // combination.
                KeyCombination StoredKey(RxDisplayOutputId output)
                {
                    hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.TryGetValue(output, out var keyCombination);
                    return keyCombination;
                }

                // Output0 and Output1 are compared with the stored map only when outputs 2 and 3
                // are shown or the map has exactly two entries. Example: hidden with a 4-entry
                // map, the multi-unit case SetSettingsWithViewModel leaves untouched, makes this
                // whole test false.
                dirty = ((!IsUsbFocusDisplay2And3Hidden || hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.Count == 2)&& 
                        (UsbFocusDisplay0Invoke.IsDirty || UsbFocusDisplay1Invoke.IsDirty
                        || UsbFocusDisplay0Invoke.InvokeKeyCombination != StoredKey(RxDisplayOutputId.Output0)
                        || UsbFocusDisplay1Invoke.InvokeKeyCombination != StoredKey(RxDisplayOutputId.Output1)));

                // Output2 and Output3 are compared only when the map has more than two entries.
                if (!dirty && !IsUsbFocusDisplay2And3Hidden && hotKeysSettings.UsbFocusHotkeyPerDisplayOutput.Count > 2)
                {
                    dirty = UsbFocusDisplay2Invoke.IsDirty || UsbFocusDisplay3Invoke.IsDirty
                        || UsbFocusDisplay2Invoke.InvokeKeyCombination != StoredKey(RxDisplayOutputId.Output2)
                        || UsbFocusDisplay3Invoke.InvokeKeyCombination != StoredKey(RxDisplayOutputId.Output3);
                }
            }

            if (!dirty)
            {
                // Only rows whose id exists in the stored map are compared, so a row missing from
                // the map never makes the settings dirty. The loop breaks at the first row that
                // differs.
                foreach (var connectionSourceInvoke in ConnectionSourceInvokes)
                {
                    if (hotKeysSettings.TransmitterInvokesByUuid.TryGetValue(connectionSourceInvoke.ConnectionId, out var keyCombination))
                    {
                        dirty = keyCombination != connectionSourceInvoke.KeyboardShortcut;
                    }

                    if (dirty)
                    {
                        break;
                    }
                }
            }

            return dirty;
        }

        /// <summary>
        /// Determine if any of the hotkeys have been changed against the settings in the unit snapshot.
        /// </summary>
        /// <param name="snapshot"></param>
        /// <returns></returns>
        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            // A missing snapshot, context, RxSettings or HotKeys is reported as not dirty.
            var snapshotRxSettingsHotkeys = snapshot?.Context?.RxSettings?.HotKeys;

            if (snapshotRxSettingsHotkeys == null)
            {
                return false;
            }

            // Unlike the HotKeysSettings overload, every comparison is evaluated before the
            // results are combined. Each hotkey's AreSettingsDirty receives the device value, and
            // a missing map entry passes the default value TryGetValue returns.
            var osdInvokeChanged = OSDInvoke.AreSettingsDirty(snapshotRxSettingsHotkeys.OSDInvoke);
            var osdQuickInvokeChanged = OSDQuickInvoke.AreSettingsDirty(snapshotRxSettingsHotkeys.OSDQuickInvoke);

            var useHotkeysToSwitchUsbFocusChanged = snapshotRxSettingsHotkeys.UseHotkeysToSwitchUsbFocus != UseHotkeysToSwitchUsbFocus;

            snapshotRxSettingsHotkeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output0, out var keyCombination0);
            var usbFocusDisplay0InvokeChanged = UsbFocusDisplay0Invoke.AreSettingsDirty(keyCombination0);
            snapshotRxSettingsHotkeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output1, out var keyCombination1);
            var usbFocusDisplay1InvokeChanged = UsbFocusDisplay1Invoke.AreSettingsDirty(keyCombination1);

            var usbFocusDisplay2InvokeChanged = false;
            var usbFocusDisplay3InvokeChanged = false;

            if (!IsUsbFocusDisplay2And3Hidden)
            {
                snapshotRxSettingsHotkeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output2, out var keyCombination2);
                usbFocusDisplay2InvokeChanged = UsbFocusDisplay2Invoke.AreSettingsDirty(keyCombination2);
                snapshotRxSettingsHotkeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output3, out var keyCombination3);
                usbFocusDisplay3InvokeChanged = UsbFocusDisplay3Invoke.AreSettingsDirty(keyCombination3);
            }

            // Any stops at the first changed row. A row with no device entry is compared against
            // the default value TryGetValue returns.
            var transmitterInvokesChanged = ConnectionSourceInvokes.Any(ti =>
            {
                snapshotRxSettingsHotkeys.TransmitterInvokesByUuid.TryGetValue(ti.ConnectionId, out var keyCombination);
                return ti.AreSettingsDirty(keyCombination);
            });

            return osdInvokeChanged
                || osdQuickInvokeChanged
                || useHotkeysToSwitchUsbFocusChanged
                || usbFocusDisplay0InvokeChanged
                || usbFocusDisplay1InvokeChanged
                || usbFocusDisplay2InvokeChanged
                || usbFocusDisplay3InvokeChanged
                || transmitterInvokesChanged;
        }

        /// <summary>
        /// Initial set up of parameters needed to execute the component.
        /// </summary>
        /// <param name="initialSnapshot"></param>
        /// <param name="devicesTiles"></param>
        public void ActivateViewModel(UnitSnapshot initialSnapshot, GroupSortedObservableCollection<DeviceTileViewModel> devicesTiles)
        {
            // latestSnapshot is set before any row is built, because row synchronization and the
            // allowed-unit checks read it. The initial snapshot must be non-null, since its Uuid
            // is read without a check when registering.
            latestSnapshot = initialSnapshot;
            // The filter is built over the device tiles and restricted to transmitters.
            Filter = new UnitsFilter(devicesTiles,filterOnTransmitters: true);
            // A missing mark counts as 0. A later snapshot then triggers a fetch only when its
            // mark is larger than the one stored here.
            latestAggregationMark = latestSnapshot?.Context?.RxInformation?.AggregationsMark ?? 0;
            // Rows from any previous activation are dropped before rebuilding.
            ConnectionSourceInvokes.Clear();

            // Stored as the baseline for the allowed-set diff in UnitSnapshotUpdateHandlerAsync. A
            // missing set becomes empty.
            allowedTransmitters = latestSnapshot?.Context?.CommonSettings?.AllowedUnits  ?? new HashSet<string>();

            // Subscribes UnitSnapshotUpdateHandlerAsync for this receiver's uuid.
            // DeactivateViewModel unregisters the same uuid and handler pair.
            UnitDistributionCenter.Instance.RegisterUpdate(latestSnapshot.Uuid, UnitSnapshotUpdateHandlerAsync);

            if (initialSnapshot?.Context?.CommonInformation.DeviceType == DeviceType.Receiver)
            {
                var units = UnitDistributionCenter.Instance.Units;

                for (int i = 0; i < units.Length; i++)
                {
                    var unit = units[i];

                    // A transmitter row is added for each known unit that is an Extio3Tx, is
                    // listed as allowed by the receiver, and has no row yet. The FirstOrDefault
                    // check keeps a uuid from being added twice.
                    if (ConnectionSourceInvokes.FirstOrDefault(c => c.ConnectionId == unit.Uuid) == null && unit.Urn == UnitURN.Extio3Tx && initialSnapshot.Context.CommonSettings.AllowedUnits.Contains(unit.Uuid))
                    {
                        var txViewModel = new TransmitterHotKeyViewModel();
                        txViewModel.Synchronize(unit, latestSnapshot);

                        ConnectionSourceInvokes.AddSorted(txViewModel, comparer);
                    }
                }

                // Captured on the calling thread before Task.Run: inside the task,
                // Dispatcher.CurrentDispatcher would belong to the pool thread, not to the thread
                // that owns ConnectionSourceInvokes.
                var dispatcher = Dispatcher.CurrentDispatcher;

                // The aggregation listing is fetched without being awaited here, so
                // ActivateViewModel returns before any aggregation rows exist. LoadAggregations
                // then runs on the captured dispatcher and refreshes validity and the visible list
                // itself.
                Task.Run(async () =>
                {
                    var aggregationList = await UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(initialSnapshot.Uuid, initialSnapshot.UnitUri, System.Threading.CancellationToken.None);

                    if (aggregationList != null)
                    {
                        //To avoid collection is being changed at the same time
                        dispatcher.Invoke(() => { LoadAggregations(aggregationList); });
                    }
                });

                // Runs with transmitter rows only; LoadAggregations repeats it once the
                // aggregations arrive.
                UpdateHasInvalidSettings();
            }

            // The handler filters events only by property name, not by sender, and it stays
            // attached until DeactivateViewModel removes it.
            ObservableObject.ObservablePropertyChanged += ObservablePropertyChangedHandler;
            monitoringStarted = true;

            filter.TogglePermissionsFilter(DevicePermissions.ReadWrite);
            // All group filters are switched on before the first build of the visible list, so
            // every group starts shown.
            EnableAllGroup(enable: true);
            UpdateVisibleConnectionSourcesToSearch();
        }

        /// <summary>
        /// Remove the model from the distribution center.
        /// </summary>
        public void DeactivateViewModel()
        {
            // The handler is removed unconditionally, and removing a handler that is not attached
            // does nothing for a standard event. The rest runs only after an activation, and
            // unregisters with latestSnapshot's uuid.
            ObservableObject.ObservablePropertyChanged -= ObservablePropertyChangedHandler;
            if (monitoringStarted)
            {
                UnitDistributionCenter.Instance.UnregisterUpdate(latestSnapshot.Uuid, UnitSnapshotUpdateHandlerAsync);
                FilteredConnectionSourceViewModels.Clear();
                ConnectionSourceInvokes.Clear();
                filter.FilteredDevices.Clear();
                filter.TogglePermissionsFilter(DevicePermissions.ReadWrite);
                monitoringStarted = false;
            }
        }

        /// <summary>
        /// This function updates the view model with the supplied aggregation items.
        /// </summary>
        /// <param name="aggregationsList"></param>
        public void LoadAggregations(List<AggregationConfigDetails> aggregationsList)
        {
            // Adds a row only for aggregations whose id has no row yet. Existing rows are left
            // unchanged and none are removed. aggregationsList must be non-null because it is
            // enumerated directly.
            foreach (var aggregation in aggregationsList)
            {
                var hotKey = ConnectionSourceInvokes.FirstOrDefault(c => c.ConnectionId == aggregation.Id);

                if (hotKey == null)
                {
                    var aggregationHotKeyViewModel = new AggregationHotKeyViewModel();
                    aggregationHotKeyViewModel.Synchronize(latestSnapshot, aggregation);

                    ConnectionSourceInvokes.AddSorted(aggregationHotKeyViewModel, comparer);
                }
            }

            UpdateHasInvalidSettings();
            UpdateVisibleConnectionSourcesToSearch();
        }

        /// <summary>
        /// If the unit has a transmitter connection that hasn't been accounted for, then we add it to the viewmodel.
        /// </summary>
        /// <param name="snapshot"></param>
        public void AddUnit(UnitSnapshot snapshot)
        {
            // Null and non-transmitter snapshots are ignored. Unlike LoadAggregations, it neither
            // rebuilds the visible list nor reruns validation.
            if (snapshot != null && snapshot.Urn == UnitURN.Extio3Tx)
            {
                var invokeViewModel = ConnectionSourceInvokes.FirstOrDefault(c => c.ConnectionId == snapshot.Uuid);

                // Units are added only when the receiver's context lists the unit as allowed. A null
                // context or null AllowedUnits adds nothing.
                if (invokeViewModel == null && snapshot.Urn == UnitURN.Extio3Tx && latestSnapshot?.Context?.CommonSettings?.AllowedUnits?.Contains(snapshot.Uuid) == true)
                {
                    var txViewModel = new TransmitterHotKeyViewModel();
                    txViewModel.Synchronize(snapshot, latestSnapshot);

                    ConnectionSourceInvokes.AddSorted(txViewModel, comparer);
                }
            }
        }

        /// <summary>
        /// Refresh the dirty flag on the from the data in the latest snapshot.
        /// </summary>
        public void UpdateDirtiness()
        {
            // Leaves IsDirty unchanged during an internal update or when the latest snapshot has
            // no RxSettings. Otherwise it diffs against the device values through the snapshot
            // overload of AreSettingsDirty.
            if (IsInternalUpdateInProgress || latestSnapshot?.Context?.RxSettings == null)
            {
                return;
            }

            IsDirty = AreSettingsDirty(latestSnapshot);
        }

        /// <summary>
        /// Enable or disable all of the displayed devices in the filter.
        /// </summary>
        /// <param name="enable"></param>
        public void EnableAllGroup(bool enable)
        {
            // Only flips the flags. The visible list and description need a separate
            // UpdateVisibleConnectionSourcesToSearch call, as in ActivateViewModel.
            foreach (UnitsFilter.ObservablePair<string, bool> group in Filter.GroupNameFilters)
            {
                group.Item2 = enable;
            }
        }

        /// <summary>
        /// These are the invokes that appear in the table.
        /// This is where we apply the filtering on the collection.
        /// </summary>
        public void UpdateVisibleConnectionSourcesToSearch()
        {
            // FilterDevices refreshes FilteredDevices first, because transmitter rows below are
            // kept only if their uuid appears there.
            Filter.FilterDevices();

            FilteredConnectionSourceViewModels.Clear();

            // Add TX and aggregation if they pass the filtering.
            foreach (var connectionSourceInvoke in ConnectionSourceInvokes)
            {
                var stringFilter = Filter.StringFilter;

                // Aggregation rows are matched on name alone, case-insensitively. Example: the
                // filter "rack" keeps an aggregation named "Rack 2", and an empty filter keeps
                // every aggregation.
                if (connectionSourceInvoke.SourceType == HotKeyViewModelBase.HotkeySourceType.Aggregation)
                {
                    // Select If textBox is EMPTY or if the name CONTAINS the string we're looking for.
                    if (string.IsNullOrEmpty(stringFilter) || connectionSourceInvoke.Name.IndexOf(stringFilter, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        FilteredConnectionSourceViewModels.Add(connectionSourceInvoke);
                    }
                }
                else if (connectionSourceInvoke is TransmitterHotKeyViewModel txHotKeyViewModel && (Filter.FilteredDevices.FirstOrDefault(c => txHotKeyViewModel.CommonDeviceProperties.Uuid == c.CommonDeviceProperties.Uuid) != null || connectionSourceInvoke is AggregationHotKeyViewModel))
                {
                    // A transmitter row is kept only when FilteredDevices holds a device with the
                    // same uuid. The name test above is not applied to it here.
                    FilteredConnectionSourceViewModels.Add(connectionSourceInvoke);
                }
            }

            // The description is refreshed on every rebuild, so it follows the group flags set in
            // Filter.
            UpdateFilterDescription();
        }

        /// <summary>
        /// Handles each snapshot update for the receiver in three stages: refresh the device values
        /// of the system hotkeys, reconcile transmitter rows with the allowed-unit set, then
        /// refresh every row and, when the aggregations mark grows, reconcile aggregation rows. A
        /// null snapshot is ignored.
        /// </summary>
        protected async void UnitSnapshotUpdateHandlerAsync(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            if (snapshot != null)
            {
                latestSnapshot = snapshot;
                Extio3.Types.Context context = latestSnapshot.Context;

                #region HotKeys
                if (context?.RxSettings?.HotKeys != null)
                {
                    // Only the last-known device value is passed to each system hotkey; hidden
                    // outputs 2 and 3 are skipped.
                    OSDInvoke.UpdateLastKeyCombination(context.RxSettings.HotKeys.OSDInvoke);

                    OSDQuickInvoke.UpdateLastKeyCombination(context.RxSettings.HotKeys.OSDQuickInvoke);

                    context.RxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output0, out var keyCombination0);
                    UsbFocusDisplay0Invoke.UpdateLastKeyCombination(keyCombination0);
                    context.RxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output1, out var keyCombination1);
                    UsbFocusDisplay1Invoke.UpdateLastKeyCombination(keyCombination1);

                    if (!IsUsbFocusDisplay2And3Hidden)
                    {
                        context.RxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output2, out var keyCombination2);
                        UsbFocusDisplay2Invoke.UpdateLastKeyCombination(keyCombination2);
                        context.RxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput.TryGetValue(RxDisplayOutputId.Output3, out var keyCombination3);
                        UsbFocusDisplay3Invoke.UpdateLastKeyCombination(keyCombination3);
                    }
                }
                #endregion

                // A null context or AllowedUnits is treated as an empty set, which makes every
                // known transmitter count as removed.
                HashSet<string> currentAllowedTransmitters = context?.CommonSettings?.AllowedUnits ?? new HashSet<string>();

                if (!allowedTransmitters.SetEquals(currentAllowedTransmitters))
                {
                    // We need to determine if we should be removing or adding an item
                    // from in the connectionSourceInvokes.

                    HashSet<string> addedTransmitters = new HashSet<string>(currentAllowedTransmitters);
                    HashSet<string> removedTransmitters = new HashSet<string>(allowedTransmitters);

                    // Example: old {A, B} and new {B, C} give added {C} and removed {A}; B is
                    // untouched.
                    addedTransmitters.ExceptWith(allowedTransmitters);
                    removedTransmitters.ExceptWith(currentAllowedTransmitters);

                    // The baseline is replaced before adding. AddTransmitters checks allowance
                    // against latestSnapshot, which was already updated above.
                    allowedTransmitters = currentAllowedTransmitters;

                    AddTransmitters(addedTransmitters);

                    foreach (var removedTransmitter in removedTransmitters)
                    {
                        // Only transmitter rows are removed; an aggregation row with the same id
                        // is kept.
                        var item = ConnectionSourceInvokes.FirstOrDefault(c => c.ConnectionId == removedTransmitter && c is TransmitterHotKeyViewModel);

                        if (item != null)
                        {
                            ConnectionSourceInvokes.Remove(item);
                        }
                    }

                    UpdateVisibleConnectionSourcesToSearch();
                }

                #region Check and Update Connection Sources Invokes (TXs) and Aggregations
                List<HotKeyViewModelBase> itemsToAdd = new List<HotKeyViewModelBase>();
                List<HotKeyViewModelBase> itemsToDelete = new List<HotKeyViewModelBase>();

                foreach (var connectionSourceInvoke in ConnectionSourceInvokes)
                {
                    // When the map lacks the row's id, FirstOrDefault returns a default pair, so
                    // Value is the default. When the map or anything before it is null, null is
                    // passed.
                    connectionSourceInvoke.UpdateLastKeyCombination(context?.RxSettings?.HotKeys?.TransmitterInvokesByUuid?.FirstOrDefault(ti => ti.Key == connectionSourceInvoke.ConnectionId).Value);

                    if (connectionSourceInvoke is AggregationHotKeyViewModel aggregationViewModel)
                    {
                        // We expect to update the RxUnitSnapshot because the RxUnit uuid is calculated after the view model is created.
                        aggregationViewModel.UpdateRxUnitSnapshot(latestSnapshot);
                    }
                    else if (connectionSourceInvoke is TransmitterHotKeyViewModel txHotKeyViewModel)
                    {
                        var transmitter = UnitDistributionCenter.Instance.GetUnit(txHotKeyViewModel.CommonDeviceProperties.Uuid);
                        txHotKeyViewModel.CommonDeviceProperties.UpdateDeviceInformation(transmitter);
                        txHotKeyViewModel.Accessibility = txHotKeyViewModel.CommonDeviceProperties.Accessibility;
                        // A transmitter counts as connected only when the receiver reports a
                        // connection name and some display output layout of the applied mapping
                        // has a stream with the transmitter's uuid. Otherwise it is false.
                        connectionSourceInvoke.IsConnectedToDevice = !string.IsNullOrEmpty(context?.RxInformation?.ConnectionName)
                            ? (context.RxInformation?.AppliedConnectionMapping?.DisplayOutputLayoutById?.Values?.Any(dolbi => dolbi?.Streams?.Any(s => s?.Uuid == txHotKeyViewModel.CommonDeviceProperties.Uuid) == true)) == true
                            : false;
                    }
                }

                // Example: stored mark 5 and snapshot mark 6 fetch the listing and store 6; a
                // snapshot mark of 5, or none, skips the fetch. The mark is stored before the
                // await, so an update with the same mark arriving during the fetch starts no
                // second fetch.
                if (latestAggregationMark < (snapshot.Context?.RxInformation?.AggregationsMark ?? 0))
                {
                    latestAggregationMark = snapshot.Context.RxInformation.AggregationsMark;

                    // Everything after this await runs as a continuation. The row changes it finds
                    // are collected into itemsToAdd and itemsToDelete and applied later.
                    var aggregationList = await UnitAccess.Instance.SV2Controller.GetAggregationsListingAsync(snapshot.Uuid, snapshot.UnitUri, System.Threading.CancellationToken.None);

                    // A null listing is skipped, as in ActivateViewModel.
                    if (aggregationList != null)
                    {
                        foreach (var aggregation in aggregationList)
                        {
                            var hotKey = ConnectionSourceInvokes.FirstOrDefault(c => c.ConnectionId == aggregation.Id);

                            if (hotKey != null)
                            {
                                // An existing aggregation row takes the new details. A
                                // non-aggregation row with the same id is left alone, and no
                                // duplicate is added.
                                if (hotKey is AggregationHotKeyViewModel hotKeyObj)
                                    hotKeyObj.Update(aggregation);
                            }
                            else
                            {
                                var aggregationHotKeyViewModel = new AggregationHotKeyViewModel();
                                aggregationHotKeyViewModel.Synchronize(latestSnapshot, aggregation);
                                itemsToAdd.Add(aggregationHotKeyViewModel);
                            }
                        }

                        // Aggregation rows absent from the new listing are only collected here,
                        // because removing them would change ConnectionSourceInvokes while it is
                        // being enumerated.
                        foreach (var item in ConnectionSourceInvokes.Where(i => i.SourceType == HotKeyViewModelBase.HotkeySourceType.Aggregation))
                        {
                            if (!aggregationList.Any(a => a.Id == item.ConnectionId))
                            {
                                itemsToDelete.Add(item);
                            }
                        }
                    }
                }

                // Simply calling AddSorted here runs the risk that if the transmitter unit description or
                // serial is modified the connection sources won't be sorted in the "proper" order. OK for now,
                // but could be improved upon. Also, the comparator is inefficient: it should compare the
                // serial and then the unit URN to determine which is smallest. However, the search algorithm
                // used by AddSorted will search the whole "concrete" list, which is expensive. Thus if the
                // strings compare equal, but the URNs don't none of the older concrete instances are accounted
                // for. Hopefully there are a limited number of permutations.

                itemsToAdd.ForEach(i => { ConnectionSourceInvokes.AddSorted(i, comparer); });
                // Deletions are applied after the additions.
                itemsToDelete.ForEach(i => { ConnectionSourceInvokes.Remove(i); });

                // Rebuilt only when aggregation rows changed; transmitter changes already rebuilt
                // the list above.
                if (itemsToAdd.Count > 0 || itemsToDelete.Count > 0)
                {
                    UpdateVisibleConnectionSourcesToSearch();
                }

                // Dirtiness is rerun on every update because the device values may have moved;
                // validity is not rerun here.
                UpdateDirtiness();
                #endregion
            }
        }

        /// <summary>
        /// Looks up each uuid in UnitDistributionCenter and adds a row only for an Extio3Tx that
        /// has no row yet and is allowed by latestSnapshot. The visible list is not rebuilt here;
        /// the caller does that after removals.
        /// </summary>
        private void AddTransmitters(HashSet<string> addedTransmitters)
        {
            foreach (var transmitterUuid in addedTransmitters)
            {
                var unitSnapshot = UnitDistributionCenter.Instance.GetUnit(transmitterUuid);

                if (ConnectionSourceInvokes.FirstOrDefault(c => c.ConnectionId == unitSnapshot.Uuid) == null && unitSnapshot.Urn == UnitURN.Extio3Tx && latestSnapshot?.Context?.CommonSettings?.AllowedUnits?.Contains(unitSnapshot.Uuid) == true)
                {
                    var txViewModel = new TransmitterHotKeyViewModel();
                    txViewModel.Synchronize(unitSnapshot, latestSnapshot);

                    ConnectionSourceInvokes.AddSorted(txViewModel, comparer);
                }
            }
        }

        /// <summary>
        /// Suppressed while IsInternalUpdateInProgress is set, so bulk updates raise no
        /// SettingsChanged.
        /// </summary>
        private void SignalSettingsChanged()
        {
            if (IsInternalUpdateInProgress)
            {
                return;
            }
            SettingsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Works in four steps: clear the duplicate marks from the previous run; collect every
        /// visible hotkey into one dictionary keyed by connection id or property name; mark each
        /// entry HotKeysHelper.FindDuplicates reports; then roll the per-entry flags up into
        /// InvalidProperties and HasInvalidSettings. It runs only for receivers and never during an
        /// internal update.
        /// </summary>
        private void UpdateHasInvalidSettings()
        {
            var context = latestSnapshot?.Context;

            if (IsInternalUpdateInProgress || context == null || context.CommonInformation.DeviceType != DeviceType.Receiver )
            {
                return;
            }

            InvalidProperty invalidPropertyState = InvalidProperty.None;
            // Hidden outputs 2 and 3 are left out of both the clearing and the clash search, so a
            // value they still hold never marks anything.
            var hotkeys = new List<SystemHotKeyViewModel> { OSDInvoke, OSDQuickInvoke, UsbFocusDisplay0Invoke, UsbFocusDisplay1Invoke };

            if (!IsUsbFocusDisplay2And3Hidden)
            {
                hotkeys.Add(UsbFocusDisplay2Invoke);
                hotkeys.Add(UsbFocusDisplay3Invoke);
            }

            // Clear all of the current duplicates on the collection.
            foreach (var connectionSourceInvokeDuplicate in hotkeys.Where(ti => ti.InvalidProperties == SystemHotKeyViewModel.InvalidProperty.KeyCombinationDuplicated))
            {
                // Only entries whose flag is exactly KeyCombinationDuplicated are reset. An entry
                // flagged for another reason, alone or with the duplicate flag, keeps its state.
                connectionSourceInvokeDuplicate.UpdateHasInvalidSettings(true);
            }

            foreach (var connectionSourceInvokeDuplicate in ConnectionSourceInvokes.Where(ti => ti.InvalidProperties == HotKeyViewModelBase.InvalidProperty.KeyCombinationDuplicated)) 
            {
                connectionSourceInvokeDuplicate.UpdateHasInvalidSettings();
            }

            // Now build a dictionary of every hotkey that is not empty and is unique to its
            // collection. 

            var allHotkeys = ConnectionSourceInvokes.Where(ti => ti.KeyboardShortcut != null && ti.KeyboardShortcut != KeyCombination.None)
                .ToDictionary(x => x.ConnectionId, y => y.KeyboardShortcut);

            // System hotkeys are keyed by property name, so they share one key space with
            // connection ids. They are added whatever their value, whereas rows with a null or
            // None shortcut were left out above.
            allHotkeys.Add(nameof(OSDInvoke), OSDInvoke.InvokeKeyCombination);
            allHotkeys.Add(nameof(OSDQuickInvoke), OSDQuickInvoke.InvokeKeyCombination);
            allHotkeys.Add(nameof(UsbFocusDisplay0Invoke), UsbFocusDisplay0Invoke.InvokeKeyCombination);
            allHotkeys.Add(nameof(UsbFocusDisplay1Invoke), UsbFocusDisplay1Invoke.InvokeKeyCombination);

            if (!IsUsbFocusDisplay2And3Hidden)
            {
                allHotkeys.Add(nameof(UsbFocusDisplay2Invoke), UsbFocusDisplay2Invoke.InvokeKeyCombination);
                allHotkeys.Add(nameof(UsbFocusDisplay3Invoke), UsbFocusDisplay3Invoke.InvokeKeyCombination);               
            }

            // Strict comparison means we'll only report a duplicate on the
            // presence of a representative entry and its partner - we don't check for the
            // presence of an empty entry in the comparison.
          
            var duplicates = HotKeysHelper.FindDuplicates(allHotkeys);

            // Item2 lists the duplicate groups, and their Uuids hold the dictionary keys involved,
            // so one list serves both the property names and the connection ids.
            if (duplicates.Item1) // Duplicate keys present? 
            {
                var duplicatedUuids = duplicates.Item2.SelectMany(d => d.Uuids);

                if (duplicatedUuids.Contains(nameof(OSDInvoke)))
                {
                    OSDInvoke.InvalidProperties |= SystemHotKeyViewModel.InvalidProperty.KeyCombinationDuplicated;
                    OSDInvoke.HasInvalidSettings = true;
                }
                if (duplicatedUuids.Contains(nameof(OSDQuickInvoke)))
                {
                    OSDQuickInvoke.InvalidProperties |= SystemHotKeyViewModel.InvalidProperty.KeyCombinationDuplicated;
                    OSDQuickInvoke.HasInvalidSettings = true;
                }
                if (duplicatedUuids.Contains(nameof(UsbFocusDisplay0Invoke)))
                {
                    UsbFocusDisplay0Invoke.InvalidProperties |= SystemHotKeyViewModel.InvalidProperty.KeyCombinationDuplicated;
                    UsbFocusDisplay0Invoke.HasInvalidSettings = true;
                }
                if (duplicatedUuids.Contains(nameof(UsbFocusDisplay1Invoke)))
                {
                    UsbFocusDisplay1Invoke.InvalidProperties |= SystemHotKeyViewModel.InvalidProperty.KeyCombinationDuplicated;
                    UsbFocusDisplay1Invoke.HasInvalidSettings = true;
                }
                if (duplicatedUuids.Contains(nameof(UsbFocusDisplay2Invoke)))
                {
                    UsbFocusDisplay2Invoke.InvalidProperties |= SystemHotKeyViewModel.InvalidProperty.KeyCombinationDuplicated;
                    UsbFocusDisplay2Invoke.HasInvalidSettings = true;
                }
                if (duplicatedUuids.Contains(nameof(UsbFocusDisplay3Invoke)))
                {
                    UsbFocusDisplay3Invoke.InvalidProperties |= SystemHotKeyViewModel.InvalidProperty.KeyCombinationDuplicated;
                    UsbFocusDisplay3Invoke.HasInvalidSettings = true;
                }
                // Keys that match no row, such as the system hotkey names, are skipped here.
                foreach (var uuid in duplicatedUuids)
                {
                    var hk = ConnectionSourceInvokes.FirstOrDefault(ti => ti.ConnectionId == uuid);

                    if (hk != null)
                    {
                        hk.InvalidProperties |= HotKeyViewModelBase.InvalidProperty.KeyCombinationDuplicated;
                        hk.HasInvalidSettings = true;
                    }
                }
            }

            // Reads HasInvalidSettings of every row, so a row invalid for a reason other than
            // duplication also sets the ConnectionSourceInvokes bit.
            if (ConnectionSourceInvokes.Any(ti => ti.HasInvalidSettings))
            {
                // short circuiting generates a false error
                invalidPropertyState = invalidPropertyState | InvalidProperty.ConnectionSourceInvokes;
      
            }

            // Only the system hotkeys gathered in hotkeys count, so hidden outputs 2 and 3 never
            // set this bit.
            if (hotkeys.Any(sh => sh.HasInvalidSettings))
            {
                // short circuiting generates a false error
                invalidPropertyState = invalidPropertyState | InvalidProperty.SystemInvokes;
            }

            InvalidProperties = invalidPropertyState;
            // Kept as a derived value so the two properties cannot disagree after a run.
            HasInvalidSettings = InvalidProperties != InvalidProperty.None;
        }

        /// <summary>
        /// Writes the rows' shortcuts into the given dictionary in place; from
        /// SetSettingsWithViewModel that is hotKeysSettings.TransmitterInvokesByUuid. Rows with a
        /// null shortcut are skipped.
        /// </summary>
        private void SetConnectionSourceInvokesWithViewModel(Dictionary<string, KeyCombination> connectionSourceInvokes, string receiverUuid, List<AggregationConfigDetails> aggregationsList)
        {
            if (ConnectionSourceInvokes == null)
            {
                throw new InvalidOperationException("Connection source invocation collection is null.");
            }

            // Allowed units come from the receiver's entry in UnitDistributionCenter, not from
            // latestSnapshot. An unknown receiver uuid means no new transmitter entries are added
            // and nothing is removed.
            var receiver = UnitDistributionCenter.Instance.GetUnit(receiverUuid);
            var receiverContext = receiver?.Context;

            foreach (var item in ConnectionSourceInvokes)
            {
                if (item?.KeyboardShortcut != null)
                {
                    if (item.SourceType == HotKeyViewModelBase.HotkeySourceType.Aggregation)
                    {
                        // An existing aggregation entry is overwritten; a new one is added only if
                        // the aggregation is in aggregationsList.
                        if (connectionSourceInvokes.ContainsKey(item.ConnectionId))
                        {
                            connectionSourceInvokes[item.ConnectionId] = item.KeyboardShortcut;
                        }
                        else if (item is AggregationHotKeyViewModel aggregationHotKeyViewmodel && aggregationsList.Any(a => a.Id == aggregationHotKeyViewmodel.ConnectionId))
                        {
                            connectionSourceInvokes.Add(aggregationHotKeyViewmodel.ConnectionId, aggregationHotKeyViewmodel.KeyboardShortcut);
                        }
                    }
                    else if (item is TransmitterHotKeyViewModel txHotKeyViewModel)
                    {
                        // Transmitter entries are keyed by the device uuid from
                        // CommonDeviceProperties.
                        if (connectionSourceInvokes.ContainsKey(txHotKeyViewModel.CommonDeviceProperties.Uuid))
                        {
                            connectionSourceInvokes[txHotKeyViewModel.CommonDeviceProperties.Uuid] = item.KeyboardShortcut;
                        }
                        else if (receiverContext?.CommonSettings.AllowedUnits.Contains(txHotKeyViewModel.CommonDeviceProperties.Uuid) == true)
                        {
                            connectionSourceInvokes.Add(txHotKeyViewModel.CommonDeviceProperties.Uuid, item.KeyboardShortcut);
                        }
                    }
                }
            }

            var common = receiverContext?.CommonSettings;
            var itemsToDelete = new List<string>();

            // Remove unallowed transmitters
            if (common != null)
            {
                // Keys are collected first and removed afterwards, since removing from a
                // Dictionary while enumerating it throws. Entries with no matching row, or for
                // aggregations, are kept. Example: map {A, B}, rows for A and B, allowed {A}
                // removes B.
                foreach (var invoke in connectionSourceInvokes)
                {
                    var keyViewModel = ConnectionSourceInvokes.FirstOrDefault(c => c.ConnectionId == invoke.Key);

                    if (keyViewModel != null && keyViewModel is TransmitterHotKeyViewModel && !common.AllowedUnits.Contains(invoke.Key))
                    {
                        itemsToDelete.Add(invoke.Key);
                    }
                }

                foreach (var item in itemsToDelete)
                {
                    connectionSourceInvokes.Remove(item);
                }
            }
        }

        /// <summary>
        /// Reacts to both the system hotkeys' InvokeKeyCombination and the rows' KeyboardShortcut.
        /// The sender is not checked, so any object raising either name triggers the recompute and
        /// SettingsChanged.
        /// </summary>
        private void ObservablePropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (monitoringStarted)
            {
                switch (e.PropertyName)
                {
                    case "InvokeKeyCombination":
                    case "KeyboardShortcut":
                        UpdateDirtiness();
                        UpdateHasInvalidSettings();
                        SignalSettingsChanged();
                        break;
                }
            }
        }

        /// <summary>
        /// Example: groups A on, B off, C on give a count of 2 of 3, so "A,C" is passed to the
        /// format string. With no groups at all, count and Count are both 0, so the All text is
        /// chosen.
        /// </summary>
        private void UpdateFilterDescription()
        {
            var count = Filter.GroupNameFilters.Count(c => c.Item2 == true);

            string disp;
            if (count == Filter.GroupNameFilters.Count)
            {
                disp = StringProvider.LoadString("GroupFilterDescription_All");
            }
            else if (count == 0)
            {
                disp = StringProvider.LoadString("GroupFilterDescription_None");
            }
            else
            {
                StringBuilder sBuilder = new StringBuilder();

                foreach (UnitsFilter.ObservablePair<string, bool> group in Filter.GroupNameFilters)
                {
                    if (group.Item2)
                        sBuilder.Append($"{group.Item1},");
                }

                string groupNames = sBuilder.ToString();
                // Drops the trailing comma. This branch runs only with at least one group enabled,
                // so the string is not empty here.
                groupNames = groupNames?.Remove(groupNames.Length - 1) ?? string.Empty;

                disp = string.Format(StringProvider.LoadString("GroupFilterDescription_SomeFormat"), groupNames);
            }

            FilterDescription = disp;
        }

        /// <summary>
        /// Sort order used by AddSorted for all rows, transmitters and aggregations together.
        /// </summary>
        private class ComparerHotKeyViewModel : IComparer<HotKeyViewModelBase>
        {
            public int Compare(HotKeyViewModelBase x, HotKeyViewModelBase y)
            {
                // Orders rows by Name with AppAndDevice.HumanStringComparer; a null argument
                // passes a null name.
                return AppAndDevice.HumanStringComparer.Compare(x?.Name, y?.Name);
            }
        }
    }
}
