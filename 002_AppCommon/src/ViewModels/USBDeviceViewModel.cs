using System;
using System.Linq;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of one USB device of a receiver: a device connected now, or a device kept in
    /// the receiver's white list. The user allows it (puts it in the white list) or not.
    /// </summary>
    public class UsbDeviceViewModel : ObservableObject
    {
        #region fields

        private USBDeviceInfo usbDeviceInfo;

        private UnitSnapshot latestSnapshot;

        private bool isAllowed;

        private bool isPresent;

        private bool isWhiteListed;

        private bool isDirty;

        private bool isSelected;

        private bool internalUpdate;

        #endregion fields

        #region events

        /// <summary>
        /// Raised when the dirty state of any device view model changes (static: shared by all).
        /// </summary>
        public static event EventHandler<EventArgs> DirtyStateChanged;

        #endregion events

        #region properties

        /// <summary>
        /// Gets the device information (identity and names).
        /// </summary>
        public USBDeviceInfo GetUsbDeviceInfo => this.usbDeviceInfo;

        /// <summary>
        /// Gets the identifier the receiver gives to the device.
        /// </summary>
        public string GeneratedID => this.usbDeviceInfo?.GeneratedID;

        /// <summary>
        /// Gets the vendor name of the device.
        /// </summary>
        public string VendorName => this.usbDeviceInfo?.VendorName;

        /// <summary>
        /// Gets the product name of the device.
        /// </summary>
        public string ProductName => this.usbDeviceInfo?.ProductName;

        /// <summary>
        /// Gets whether the device is a HID device (keyboard, mouse...).
        /// </summary>
        public bool IsHID => this.usbDeviceInfo?.Class.HasFlag(USBDeviceClass.USB_HID) ?? false;

        /// <summary>
        /// Gets or sets whether the device is allowed (to be put in the white list).
        /// </summary>
        public bool IsAllowed
        {
            get => this.isAllowed;
            set
            {
                if (value != this.isAllowed)
                {
                    this.isAllowed = value;
                    this.SignalPropertyChanged(nameof(this.IsAllowed));
                    this.UpdateIsDirty();
                }
            }
        }

        /// <summary>
        /// Gets whether the device is connected to the receiver now.
        /// </summary>
        public bool IsPresent
        {
            get => this.isPresent;
            private set
            {
                if (value != this.isPresent)
                {
                    this.isPresent = value;
                    this.SignalPropertyChanged(nameof(this.IsPresent));
                }
            }
        }

        /// <summary>
        /// Gets whether the device is in the white list the receiver holds.
        /// </summary>
        public bool IsWhiteListed
        {
            get => this.isWhiteListed;
            private set
            {
                if (value != this.isWhiteListed)
                {
                    this.isWhiteListed = value;
                    this.SignalPropertyChanged(nameof(this.IsWhiteListed));
                }
            }
        }

        /// <summary>
        /// Gets whether the allowed state differs from the receiver's white list.
        /// </summary>
        public bool IsDirty
        {
            get => this.isDirty;
            private set
            {
                if (value != this.isDirty)
                {
                    this.isDirty = value;
                    this.SignalPropertyChanged(nameof(this.IsDirty));
                    DirtyStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the device is selected in the list.
        /// </summary>
        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                if (value != this.isSelected)
                {
                    this.isSelected = value;
                    this.SignalPropertyChanged(nameof(this.IsSelected));
                }
            }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Activates the view model for a device.
        /// </summary>
        /// <param name="deviceInfo">Device information.</param>
        /// <param name="initialSnapshot">Receiver snapshot.</param>
        /// <param name="isPresent">Whether the device is connected now.</param>
        public void Activate(USBDeviceInfo deviceInfo, UnitSnapshot initialSnapshot, bool isPresent)
        {
            this.usbDeviceInfo = deviceInfo;
            this.SignalPropertyChanged(nameof(this.GeneratedID));
            this.SignalPropertyChanged(nameof(this.VendorName));
            this.SignalPropertyChanged(nameof(this.ProductName));
            this.SignalPropertyChanged(nameof(this.IsHID));

            this.IsPresent = isPresent;
            this.Synchronize(initialSnapshot);
        }

        /// <summary>
        /// Deactivates the view model.
        /// </summary>
        public void Deactivate()
        {
            this.latestSnapshot = null;
            this.IsSelected = false;
        }

        /// <summary>
        /// Takes the allowed state from the receiver's white list.
        /// </summary>
        /// <param name="snapshot">Receiver snapshot.</param>
        public void Synchronize(UnitSnapshot snapshot)
        {
            this.internalUpdate = true;
            this.latestSnapshot = snapshot;
            this.IsWhiteListed = this.IsInWhiteList(snapshot);
            this.IsAllowed = this.IsWhiteListed;
            this.internalUpdate = false;
            this.UpdateIsDirty();
        }

        /// <summary>
        /// Updates presence and white list state from a new receiver snapshot; the user's choice is
        /// kept.
        /// </summary>
        /// <param name="snapshot">Receiver snapshot.</param>
        public void UpdateUnitSnapshot(UnitSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return;
            }

            this.latestSnapshot = snapshot;
            RxInformation rxInformation = snapshot.Context?.RxInformation;
            if (rxInformation != null)
            {
                this.IsPresent = rxInformation.USBDevices?.Any(c => c.GeneratedID == this.GeneratedID) ?? false;
            }

            this.IsWhiteListed = this.IsInWhiteList(snapshot);
            this.UpdateIsDirty();
        }

        /// <summary>
        /// Resets the view model.
        /// </summary>
        public void Reset()
        {
            this.internalUpdate = true;
            this.latestSnapshot = null;
            this.IsAllowed = false;
            this.IsSelected = false;
            this.IsDirty = false;
            this.internalUpdate = false;
        }

        /// <summary>
        /// Unselects the device.
        /// </summary>
        public void ClearSelection()
        {
            this.IsSelected = false;
        }

        /// <summary>
        /// Determines whether the allowed state differs from the white list of the snapshot.
        /// </summary>
        /// <param name="snapshot">Receiver snapshot.</param>
        /// <returns>True if settings are dirty.</returns>
        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            if (snapshot?.Context?.RxSettings == null)
            {
                return false;
            }

            return this.IsAllowed != this.IsInWhiteList(snapshot);
        }

        private bool IsInWhiteList(UnitSnapshot snapshot)
        {
            return snapshot?.Context?.RxSettings?.UsbDevicesWhiteList?.Any(c => c.GeneratedID == this.GeneratedID) ?? false;
        }

        private void UpdateIsDirty()
        {
            if (this.internalUpdate)
            {
                return;
            }

            this.IsDirty = this.AreSettingsDirty(this.latestSnapshot);
        }

        #endregion methods
    }
}
