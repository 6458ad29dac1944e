using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Extio3.Types;
using KVMClient;
using NLog;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model for USB settings.
    /// </summary>
    public class UsbSettingsViewModel : ObservableObject
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #region fields

        private List<USBDeviceInfoBase> usbDevicesWhiteList = new List<USBDeviceInfoBase>();
        private UnitSnapshot latestSnapshot;
        private bool allowAllHIDDevices = true;
        private bool allowAllNonHIDDevices = true;
        private bool notLessThanOneUSBDeviceConnected;
        private int authorizedHIDDevicesCount;
        private int authorizedNonHIDDevicesCount;
        private bool isDirty;
        private object usbDeviceCollectionLock = new object();
        private bool internalUpdate;
        private bool synchronizationDone;

        #endregion fields

        #region events

        /// <summary>
        /// Raised when settings are changed.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        #endregion events

        #region properties

        /// <summary>
        /// Gets or sets white list.
        /// </summary>
        public List<USBDeviceInfoBase> UsbDevicesWhiteList
        {
            get => this.usbDevicesWhiteList;
            set
            {
                // The white list is treated as changed when exactly one side is null, or when the
                // items differ by SequenceEqual. Order therefore matters: the same devices in a
                // different order count as a change and raise SettingsChanged.
                if ((value == null) != (this.usbDevicesWhiteList == null) ||
                    value != null && !value.SequenceEqual(this.usbDevicesWhiteList))
                {
                    this.usbDevicesWhiteList = value;
                    this.UpdateIsDirty();
                    this.SignalPropertyChanged(nameof(this.UsbDevicesWhiteList));

                    this.SignalSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether all HID devices are allowed.
        /// </summary>
        public bool AllowAllHIDDevices
        {
            get => this.allowAllHIDDevices;
            set
            {
                if (value != this.allowAllHIDDevices)
                {
                    this.allowAllHIDDevices = value;

                    // all devices removed from white list
                    if (this.synchronizationDone)
                    {
                        lock (this.usbDeviceCollectionLock)
                        {
                            // When a snapshot has been synchronized, clearing "allow all" also
                            // clears every single HID selection. The user then starts from no
                            // allowed HID device and must pick each one again. Before the first
                            // Synchronize the flags change alone, so the initial values from the
                            // snapshot leave the device selections untouched.
                            foreach (UsbDeviceViewModel device in this.UsbHIDDevices)
                            {
                                device.IsAllowed = false;
                            }
                        }
                    }

                    this.UpdateIsDirty();
                    this.UpdateAuthorizedCount();

                    this.SignalPropertyChanged(nameof(this.AllowAllHIDDevices));
                    this.SignalSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether all non-HID devices are allowed.
        /// </summary>
        public bool AllowAllNonHIDDevices
        {
            get => this.allowAllNonHIDDevices;
            set
            {
                if (value != this.allowAllNonHIDDevices)
                {
                    this.allowAllNonHIDDevices = value;

                    // all devices removed from white list
                    if (this.synchronizationDone)
                    {
                        lock (this.usbDeviceCollectionLock)
                        {
                            // Same rule as for HID devices: leaving "allow all non-HID" resets
                            // every non-HID device to not allowed, but only after the first
                            // Synchronize.
                            foreach (UsbDeviceViewModel device in this.UsbNonHIDDevices)
                            {
                                device.IsAllowed = false;
                            }
                        }
                    }

                    this.UpdateIsDirty();
                    this.UpdateAuthorizedCount();

                    this.SignalPropertyChanged(nameof(this.AllowAllNonHIDDevices));
                    this.SignalSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Gets whether there is at least one device to show.
        /// </summary>
        public bool NotLessThanOneUSBDeviceConnected
        {
            get => this.notLessThanOneUSBDeviceConnected;
            set
            {
                if (value != this.notLessThanOneUSBDeviceConnected)
                {
                    this.notLessThanOneUSBDeviceConnected = value;
                    this.SignalPropertyChanged(nameof(this.NotLessThanOneUSBDeviceConnected));
                }
            }
        }

        /// <summary>
        /// Gets a collection of HID devices to show.
        /// </summary>
        public ObservableCollection<UsbDeviceViewModel> UsbHIDDevices { get; } = new ObservableCollection<UsbDeviceViewModel>();

        /// <summary>
        /// Gets a collection of non-HID devices to show.
        /// </summary>
        public ObservableCollection<UsbDeviceViewModel> UsbNonHIDDevices { get; } = new ObservableCollection<UsbDeviceViewModel>();

        /// <summary>
        /// Gets count of authorized HID devices.
        /// </summary>
        public int AuthorizedHIDDevicesCount
        {
            get => this.authorizedHIDDevicesCount;
            set
            {
                if (value != this.authorizedHIDDevicesCount)
                {
                    this.authorizedHIDDevicesCount = value;
                    this.SignalPropertyChanged(nameof(this.AuthorizedHIDDevicesCount));
                }
            }
        }

        /// <summary>
        /// Gets count of authorized non-HID devices.
        /// </summary>
        public int AuthorizedNonHIDDevicesCount
        {
            get => this.authorizedNonHIDDevicesCount;
            set
            {
                if (value != this.authorizedNonHIDDevicesCount)
                {
                    this.authorizedNonHIDDevicesCount = value;
                    this.SignalPropertyChanged(nameof(this.AuthorizedNonHIDDevicesCount));
                }
            }
        }

        /// <summary>
        /// Gets whether the settings are dirty.
        /// </summary>
        public bool IsDirty
        {
            get => this.isDirty;
            set
            {
                if (value != this.isDirty)
                {
                    this.isDirty = value;
                    this.SignalPropertyChanged(nameof(this.IsDirty));
                }
            }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Activates view model.
        /// </summary>
        /// <param name="initialSnapshot">Initial snapshot.</param>
        public void Activate(UnitSnapshot initialSnapshot)
        {
            this.latestSnapshot = initialSnapshot;
            RxInformation rxInformation = initialSnapshot?.Context?.RxInformation;
            RxSettings rxSettings = initialSnapshot?.Context?.RxSettings;

            ObservableCollection<UsbDeviceViewModel> tempUsbDevicesWhiteList = new ObservableCollection<UsbDeviceViewModel>();

            if (rxInformation != null && rxSettings != null)
            {
                // add devices from white list
                foreach (USBDeviceInfoBase deviceBase in rxSettings.UsbDevicesWhiteList)
                {
                    // A white-listed device counts as present only if the receiver reports it as
                    // connected right now. Absent entries are still shown so they can be managed.
                    bool isPresent = rxInformation.USBDevices?.Contains(deviceBase) == true;
                    UsbDeviceViewModel deviceViewModel = new UsbDeviceViewModel();
                    deviceViewModel.Activate(deviceBase as USBDeviceInfo, initialSnapshot, isPresent);
                    tempUsbDevicesWhiteList.Add(deviceViewModel);
                }

                // add other connected devices
                foreach (USBDeviceInfo deviceConnected in rxInformation.USBDevices ?? new List<USBDeviceInfo>())
                {
                    // A connected device that is already in the white list was added by the loop
                    // above. This check keeps it from showing up twice.
                    if (!rxSettings.UsbDevicesWhiteList.Contains(
                        (USBDeviceInfoBase)deviceConnected))
                    {
                        UsbDeviceViewModel deviceViewModel = new UsbDeviceViewModel();
                        deviceViewModel.Activate(deviceConnected, initialSnapshot, true);
                        tempUsbDevicesWhiteList.Add(deviceViewModel);
                    }
                }
            }

            // update UsbHIDDevices and UsbNonHIDDevices
            // add present devices from white list first
            List<UsbDeviceViewModel> presentDevices = tempUsbDevicesWhiteList.Where((UsbDeviceViewModel c) => c.IsPresent).ToList();
            foreach (var device in presentDevices)
            {
                this.AddDevice(device);
            }

            // add currently absent devices (from white list)
            // to be added at the end
            List<UsbDeviceViewModel> notPresentDevices = tempUsbDevicesWhiteList.Where((UsbDeviceViewModel c) => !c.IsPresent).ToList();
            foreach (var device in notPresentDevices)
            {
                this.AddDevice(device);
            }

            // This is a static event, shared by all device view models. Deactivate must take the
            // handler off again, or this instance stays reachable and keeps reacting to changes in
            // other screens' devices.
            UsbDeviceViewModel.DirtyStateChanged += this.UsbDeviceViewModel_DirtyStateChanged;
            // On a first activation this returns at once, because synchronizationDone is still
            // false.
            this.UpdateUnitSnapshot(initialSnapshot);
            this.UpdateIsDirty();
        }

        /// <summary>
        /// Deactivates view model.
        /// </summary>
        public void Deactivate()
        {
            lock (this.usbDeviceCollectionLock)
            {
                foreach (UsbDeviceViewModel device in this.UsbHIDDevices)
                {
                    device.Deactivate();
                }

                foreach (UsbDeviceViewModel device in this.UsbNonHIDDevices)
                {
                    device.Deactivate();
                }

                this.UsbHIDDevices.Clear();
                this.UsbNonHIDDevices.Clear();
            }

            this.latestSnapshot = null;

            UsbDeviceViewModel.DirtyStateChanged -= this.UsbDeviceViewModel_DirtyStateChanged;
        }

        /// <summary>
        /// Updates this view model.
        /// </summary>
        /// <param name="snapshot">Latest snapshot.</param>
        public void Synchronize(UnitSnapshot snapshot)
        {
            // While this flag is set, the flag setters below still update dirty state and counts
            // but do not raise SettingsChanged. Values copied from the receiver therefore do not
            // look like user edits. It must be cleared on every path out of this method.
            this.internalUpdate = true;

            this.latestSnapshot = snapshot;
            RxSettings rxSettings = this.latestSnapshot?.Context?.RxSettings;

            if (rxSettings != null)
            {
                this.AllowAllHIDDevices = rxSettings.PermitAllUsbHidDevices;
                this.AllowAllNonHIDDevices = rxSettings.PermitAllUsbNonHidDevices;
            }

            lock (this.usbDeviceCollectionLock)
            {
                // update HID devices
                foreach (UsbDeviceViewModel device in this.UsbHIDDevices)
                {
                    device.Synchronize(snapshot);
                }

                // update non-HID devices
                foreach (UsbDeviceViewModel device in this.UsbNonHIDDevices)
                {
                    device.Synchronize(snapshot);
                }
            }

            this.internalUpdate = false;
            // This is set only after the flags and devices match the snapshot. From here on
            // UpdateIsDirty, UpdateUnitSnapshot and RemoveDevice do their work; before this they
            // return at once.
            this.synchronizationDone = true;
        }

        /// <summary>
        /// Updates dirty state.
        /// </summary>
        public void UpdateIsDirty()
        {
            // Before the first Synchronize there is nothing to compare against, so IsDirty keeps
            // its last value instead of being worked out from a half-filled model.
            if (!this.synchronizationDone)
            {
                return;
            }

            this.IsDirty = this.AreSettingsDirty(this.latestSnapshot);
        }

        /// <summary>
        /// Determines whether currently unsent settings are dirty.
        /// </summary>
        /// <param name="snapshot">Snapshot.</param>
        /// <returns>True if settings are dirty.</returns>
        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            bool permissionsDirty = false;
            bool devicesDirty = false;
            bool whiteListDirty = false;

            RxSettings rxSettings = snapshot?.Context?.RxSettings;
            if (rxSettings != null)
            {
                permissionsDirty = this.AllowAllHIDDevices != rxSettings.PermitAllUsbHidDevices ||
                    this.AllowAllNonHIDDevices != rxSettings.PermitAllUsbNonHidDevices;
            }

            // A changed "allow all" flag already makes the settings dirty, so the per-device and
            // white list checks are skipped.
            if (!permissionsDirty)
            {
                lock (this.usbDeviceCollectionLock)
                {
                    // check HID devices
                    if (!this.AllowAllHIDDevices)
                    {
                        devicesDirty = this.UsbHIDDevices.Any(device => device.AreSettingsDirty(snapshot));
                    }

                    // check non HID devices
                    if (!devicesDirty && !this.AllowAllNonHIDDevices)
                    {
                        devicesDirty = this.UsbNonHIDDevices.Any(device => device.AreSettingsDirty(snapshot));
                    }
                }

                // now check if we have to delete HID (or non-HID) white list devices from
                // saved ones
                if (!devicesDirty)
                {
                    // The white list counts as dirty when a saved HID entry has no matching row in
                    // UsbHIDDevices any more, for example after RemoveDevice. Rows are matched by
                    // GeneratedID, not by object equality.
                    whiteListDirty = this.UsbDevicesWhiteList.Where(c => c.Class.HasFlag(USBDeviceClass.USB_HID))
                        .ToList()
                        .Any(device => !this.UsbHIDDevices.Any(c => c.GeneratedID == device.GeneratedID));

                    // non-HID devices need to be deleted
                    if (!whiteListDirty)
                    {
                        // The same check for non-HID entries, which are matched against
                        // UsbNonHIDDevices.
                        whiteListDirty = this.UsbDevicesWhiteList.Where(c => !c.Class.HasFlag(USBDeviceClass.USB_HID))
                            .ToList()
                            .Any(device => !this.UsbNonHIDDevices.Any(c => c.GeneratedID == device.GeneratedID));
                    }
                }
            }

            return permissionsDirty || devicesDirty || whiteListDirty;
        }

        /// <summary>
        /// Clears all selected items.
        /// </summary>
        public void ClearSelection()
        {
            lock (this.usbDeviceCollectionLock)
            {
                foreach (UsbDeviceViewModel device in this.UsbHIDDevices)
                {
                    device.ClearSelection();
                }

                foreach (UsbDeviceViewModel device in this.UsbNonHIDDevices)
                {
                    device.ClearSelection();
                }
            }
        }

        /// <summary>
        /// Sets receiver settings.
        /// </summary>
        /// <remarks>
        /// Get settings from this view model.
        /// </remarks>
        /// <param name="receiverSettings">Receiver Settings.</param>
        public void SetSettingsWithViewModel(RxSettings receiverSettings)
        {
            if (receiverSettings == null)
            {
                return;
            }

            // HID devices
            receiverSettings.PermitAllUsbHidDevices = this.AllowAllHIDDevices;

            // non-HID devices
            receiverSettings.PermitAllUsbNonHidDevices = this.AllowAllNonHIDDevices;

            List<USBDeviceInfoBase> tempDeviceWhiteList = new List<USBDeviceInfoBase>();

            // With both flags on, an empty list gives the same access, so the stored entries are
            // dropped. This branch clears the existing list in place. The else branch puts in a
            // new list object.
            if (receiverSettings.PermitAllUsbHidDevices && receiverSettings.PermitAllUsbNonHidDevices)
            {
                // optimized, clear list because there is no additional capability
                receiverSettings.UsbDevicesWhiteList.Clear();
            }
            else
            {
                // fill white list with relevant devices
                // HID devices
                if (!receiverSettings.PermitAllUsbHidDevices)
                {
                    // get selected HID devices which must first be selected manually to be added
                    lock (this.usbDeviceCollectionLock)
                    {
                        foreach (UsbDeviceViewModel deviceViewModel in this.UsbHIDDevices)
                        {
                            if (deviceViewModel.IsAllowed)
                            {
                                // Only devices the user ticked end up in the list. A device that
                                // is shown but not ticked is left out, so saving removes it from
                                // the receiver's white list.
                                tempDeviceWhiteList.Add((USBDeviceInfoBase)deviceViewModel.GetUsbDeviceInfo);
                            }
                        }
                    }
                }

                // non-HID devices
                if (!receiverSettings.PermitAllUsbNonHidDevices)
                {
                    // get selected non-HID devices which must first be selected manually to be added
                    lock (this.usbDeviceCollectionLock)
                    {
                        foreach (UsbDeviceViewModel deviceViewModel in this.UsbNonHIDDevices)
                        {
                            if (deviceViewModel.IsAllowed)
                            {
                                tempDeviceWhiteList.Add((USBDeviceInfoBase)deviceViewModel.GetUsbDeviceInfo);
                            }
                        }
                    }
                }

                // The list is replaced even if it comes out empty. With one flag off and nothing
                // ticked, no device of that kind is allowed.
                receiverSettings.UsbDevicesWhiteList = tempDeviceWhiteList;
            }
        }

        /// <summary>
        /// Sets settings for this view model.
        /// </summary>
        /// <param name="receiverSettings">Receiver settings.</param>
        public void SetSettings(RxSettings receiverSettings)
        {
            if (receiverSettings == null)
            {
                return;
            }

            this.AllowAllHIDDevices = receiverSettings.PermitAllUsbHidDevices;
            this.AllowAllNonHIDDevices = receiverSettings.PermitAllUsbNonHidDevices;

            // white list
            this.UsbDevicesWhiteList = receiverSettings.UsbDevicesWhiteList;
        }

        /// <summary>
        /// Resets this view model.
        /// </summary>
        public void Reset()
        {
            // Resetting the flags raises no SettingsChanged, because internalUpdate is set. Dirty
            // checks are not blocked here, so IsDirty is forced to false just below.
            this.internalUpdate = true;

            this.AllowAllHIDDevices = true;
            this.AllowAllNonHIDDevices = true;
            this.latestSnapshot = null;

            this.IsDirty = false;
            this.AuthorizedHIDDevicesCount = 0;
            this.AuthorizedNonHIDDevicesCount = 0;

            lock (this.usbDeviceCollectionLock)
            {
                // update HID devices
                foreach (UsbDeviceViewModel device in this.UsbHIDDevices)
                {
                    device.Reset();
                }

                // update non-HID devices
                foreach (UsbDeviceViewModel device in this.UsbNonHIDDevices)
                {
                    device.Reset();
                }
            }

            // This is cleared last, so the reset itself still runs with the old value. After the
            // reset, a new Synchronize is needed before dirty tracking and snapshot updates
            // resume.
            this.synchronizationDone = false;

            this.internalUpdate = false;
        }

        /// <summary>
        /// Update using latest snapshot.
        /// </summary>
        /// <param name="snapshot">Latest snapshot.</param>
        public void UpdateUnitSnapshot(UnitSnapshot snapshot)
        {
            // do not update model until synchro has been completed
            if (snapshot == null || !this.synchronizationDone)
            {
                return;
            }

            this.latestSnapshot = snapshot;

            RxInformation rxInformation = this.latestSnapshot.Context?.RxInformation;
            RxSettings rxSettings = this.latestSnapshot.Context?.RxSettings;

            if (rxSettings != null)
            {
                // update white list so that it is in sync with snapshot
                this.UsbDevicesWhiteList = rxSettings.UsbDevicesWhiteList;
            }

            // update current devices list status
            if (rxInformation != null)
            {
                // A null device list from the receiver is treated as "nothing connected". In that
                // case every row that is neither dirty nor white-listed is removed below.
                List<USBDeviceInfo> latestConnectedDevices = rxInformation.USBDevices ?? new List<USBDeviceInfo>();

                // add new connected white-listed devices
                foreach (USBDeviceInfo device in latestConnectedDevices)
                {
                    bool alreadyExists = false;

                    if (device.Class.HasFlag(USBDeviceClass.USB_HID))
                    {
                        alreadyExists = this.UsbHIDDevices.Any(c => c.GeneratedID == device.GeneratedID);
                    }
                    else
                    {
                        alreadyExists = this.UsbNonHIDDevices.Any(c => c.GeneratedID == device.GeneratedID);
                    }

                    // New devices are matched by GeneratedID within their HID or non-HID group.
                    // AddDevice puts them into a group by the view model's IsHID, not by the Class
                    // flag tested here.
                    if (!alreadyExists)
                    {
                        UsbDeviceViewModel deviceViewModel = new UsbDeviceViewModel();
                        deviceViewModel.Activate(device, this.latestSnapshot, true);
                        this.AddDevice(deviceViewModel);
                    }
                }

                List<UsbDeviceViewModel> devicesToBeRemoved = new List<UsbDeviceViewModel>();
                lock (this.usbDeviceCollectionLock)
                {
                    // clean devices from UsbHIDDevices and UsbNonHIDDevices
                    foreach (UsbDeviceViewModel device in this.UsbHIDDevices)
                    {
                        // update device
                        device.UpdateUnitSnapshot(snapshot);

                        // A row is dropped only when all three hold: it is not connected, it has
                        // no unsaved change, and it is not in the white list. Rows the user
                        // edited, or saved entries, stay even when the device is unplugged.
                        if (!latestConnectedDevices.Any((USBDeviceInfo c) => c.GeneratedID == device.GeneratedID))
                        {
                            // not connected
                            if (!device.IsDirty)
                            {
                                // not dirty and not connected
                                if (!device.IsWhiteListed)
                                {
                                    // not present in white list and not connected, to be removed
                                    devicesToBeRemoved.Add(device);
                                }
                            }
                        }
                    }

                    // remove ex-connected non-dirty devices
                    foreach (UsbDeviceViewModel device in devicesToBeRemoved)
                    {
                        this.UsbHIDDevices.Remove(device);
                    }

                    // The same list is reused for the non-HID pass, so it must be emptied first.
                    // Otherwise it would try to remove HID rows from the non-HID collection.
                    devicesToBeRemoved.Clear();

                    // clean devices from UsbHIDDevices and UsbNonHIDDevices
                    foreach (UsbDeviceViewModel device in this.UsbNonHIDDevices)
                    {
                        // update device
                        device.UpdateUnitSnapshot(snapshot);

                        // should be removed
                        if (!latestConnectedDevices.Any(c => c.GeneratedID == device.GeneratedID))
                        {
                            // not connected
                            if (!device.IsDirty)
                            {
                                // not dirty and not connected
                                if (!device.IsWhiteListed)
                                {
                                    // not present in white list and not connected, to be removed
                                    devicesToBeRemoved.Add(device);
                                }
                            }
                        }
                    }

                    // remove ex-connected non-dirty devices
                    foreach (UsbDeviceViewModel device in devicesToBeRemoved)
                    {
                        this.UsbNonHIDDevices.Remove(device);
                    }

                    // is there at least one last member
                    this.NotLessThanOneUSBDeviceConnected = this.UsbHIDDevices.Count() >= 1 || this.UsbNonHIDDevices.Count() >= 1;
                }

                // refresh authorized devices count
                this.UpdateAuthorizedCount();
            }

            this.UpdateIsDirty();
        }

        /// <summary>
        /// Removes a device from the white list.
        /// </summary>
        /// <param name="uuid">UUID of the device to remove.</param>
        public void RemoveDevice(string uuid)
        {
            if (!this.synchronizationDone)
            {
                return;
            }

            lock (this.usbDeviceCollectionLock)
            {
                // The GeneratedID is searched in both groups, so a device is removed whichever
                // group holds it. Nothing happens when no row matches.
                UsbDeviceViewModel hidCounterpart = this.UsbHIDDevices.FirstOrDefault(c => c.GeneratedID == uuid);
                if (hidCounterpart != null)
                {
                    this.UsbHIDDevices.Remove(hidCounterpart);
                }

                UsbDeviceViewModel nonHidCounterpart = this.UsbNonHIDDevices.FirstOrDefault(c => c.GeneratedID == uuid);
                if (nonHidCounterpart != null)
                {
                    this.UsbNonHIDDevices.Remove(nonHidCounterpart);
                }
            }

            this.UpdateIsDirty();
        }

        /// <summary>
        /// Adds device
        /// </summary>
        /// <param name="deviceViewModel">Device view model.</param>
        private void AddDevice(UsbDeviceViewModel deviceViewModel)
        {
            lock (this.usbDeviceCollectionLock)
            {
                if (deviceViewModel.IsHID)
                {
                    // HID devices
                    this.UsbHIDDevices.Add(deviceViewModel);
                }
                else
                {
                    // non-HID devices
                    this.UsbNonHIDDevices.Add(deviceViewModel);
                }
            }
        }

        /// <summary>
        /// Updates authorized count.
        /// </summary>
        private void UpdateAuthorizedCount()
        {
            // While "allow all" is on, every shown row counts as authorized, whether it is ticked
            // or not. For example, 3 HID rows with 1 ticked give 3 with the flag on and 1 with it
            // off.
            this.AuthorizedHIDDevicesCount = this.AllowAllHIDDevices ? this.UsbHIDDevices.Count() : this.UsbHIDDevices.Where(c => c.IsAllowed).Count();
            this.AuthorizedNonHIDDevicesCount = this.AllowAllNonHIDDevices ? this.UsbNonHIDDevices.Count() : this.UsbNonHIDDevices.Where(c => c.IsAllowed).Count();
        }

        /// <summary>
        /// Signals that settings were changed.
        /// </summary>
        private void SignalSettingsChanged()
        {
            // This suppresses notifications while Synchronize or Reset copy values in. Only
            // changes made from outside those methods reach SettingsChanged subscribers.
            if (this.internalUpdate)
            {
                return;
            }

            this.SettingsChanged?.Invoke(this, new EventArgs());
        }

        #endregion methods

        #region event handlers

        /// <summary>
        /// Handles dirty state change of USB view model.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        private void UsbDeviceViewModel_DirtyStateChanged(object sender, EventArgs e)
        {
            this.UpdateIsDirty();
        }

        #endregion event handlers
    }
}
