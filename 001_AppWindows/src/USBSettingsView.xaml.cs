/*
 * Code-behind for the USB settings view, which holds two lists of USB devices, HID and non-HID,
 * whose items carry an IsAllowed flag. Mouse presses and Return or Space keys on an item toggle
 * that flag. When several items are selected and the clicked one is among them, the whole
 * selection is set together. A remove action deletes selected devices that are whitelisted but not
 * present from the RxSettingsViewModel's USB settings after a yes/no confirmation.
 */
using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;
using Extio3.Types;
using NLog;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Key = System.Windows.Input.Key;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for USBSettingsView.xaml
    /// </summary>
    public partial class USBSettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        
        public USBSettingsView()
        {
            InitializeComponent();
        }

        private void HID_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToggleHIDAccess(sender, e);
        }

        private void USBHIDItemKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                ToggleHIDAccess(sender, e);
            }
        }

        /// <summary>
        /// The sender's DataContext must be a UsbDeviceViewModel; any other context is ignored.
        /// With zero or one selected item only the clicked device is flipped.
        /// </summary>
        private void ToggleHIDAccess(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement).DataContext is UsbDeviceViewModel device)
            {
                bool isSelectedForChange = false;
                if (usbHIDList.SelectedItems.Count <= 1)
                {
                    isSelectedForChange = device.IsAllowed;
                    device.IsAllowed = !device.IsAllowed;
                }
                else if (usbHIDList.SelectedItems.Count > 1)
                {
                    // When the clicked device is part of a multi-selection, every selected item is
                    // set to the opposite of the clicked device's old state, so a mixed selection
                    // becomes uniform: if the clicked item was allowed, all selected items become
                    // not allowed. Clicking outside the selection flips only that device.
                    if (usbHIDList.SelectedItems.Contains(device))
                    {
                        isSelectedForChange = device.IsAllowed;
                        foreach (UsbDeviceViewModel item in usbHIDList.SelectedItems)
                        {
                            item.IsAllowed = !isSelectedForChange;
                        }
                        e.Handled = true; // Don't process this event any further
                    }
                    else
                    {
                        device.IsAllowed = !device.IsAllowed;
                    }
                }
            }
        }

        private void NonHID_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToggleNonHIDAccess(sender, e);
        }

        private void USBNonHIDItemKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                ToggleNonHIDAccess(sender, e);
            }
        }

        /// <summary>
        /// Same rules as ToggleHIDAccess, applied to the non-HID list.
        /// </summary>
        private void ToggleNonHIDAccess(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement).DataContext is UsbDeviceViewModel device)
            {
                bool isSelectedForChange = false;
                if (usbNonHIDList.SelectedItems.Count <= 1)
                {
                    isSelectedForChange = device.IsAllowed;
                    device.IsAllowed = !device.IsAllowed;
                }
                else if (usbNonHIDList.SelectedItems.Count > 1)
                {
                    if (usbNonHIDList.SelectedItems.Contains(device))
                    {
                        isSelectedForChange = device.IsAllowed;
                        foreach (UsbDeviceViewModel item in usbNonHIDList.SelectedItems)
                        {
                            item.IsAllowed = !isSelectedForChange;
                        }
                        e.Handled = true; // Don't process this event any further
                    }
                    else
                    {
                        device.IsAllowed = !device.IsAllowed;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is removed while both the HID and the non-HID allow-all modes are on.
        /// </summary>
        private void RemoveDevice_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as RxSettingsViewModel;
            
            // Skip close if allow all mode is on
            if (vm.UsbSettingsViewModel.AllowAllHIDDevices && vm.UsbSettingsViewModel.AllowAllNonHIDDevices)
            {
                return;
            }

            if ((sender as DockPanel)?.DataContext is UsbDeviceViewModel device)
            {
                var listToRemove = new System.Collections.Generic.List<UsbDeviceViewModel>();
                // The clicked device's class decides which list's selection is scanned; only
                // selected devices that are not present and are whitelisted qualify.
                if (device.GetUsbDeviceInfo.Class.HasFlag(USBDeviceClass.USB_HID))
                {
                    // Remove from HID list            
                    foreach (var item in usbHIDList.SelectedItems)
                    {
                        UsbDeviceViewModel selectedDevice = item as UsbDeviceViewModel;
                        if (!selectedDevice.IsPresent && selectedDevice.IsWhiteListed)
                        {
                            listToRemove.Add(selectedDevice);
                        }
                    }
                }
                else
                {
                    // Remove from non HID list
                    foreach (var item in usbNonHIDList.SelectedItems)
                    {
                        UsbDeviceViewModel selectedDevice = item as UsbDeviceViewModel;
                        if (!selectedDevice.IsPresent && selectedDevice.IsWhiteListed)
                        {
                            listToRemove.Add(selectedDevice);
                        }
                    }
                }

                string message;
                // With two or more qualifying devices the confirmation lists each vendor and
                // product name on its own line and all of them are removed; otherwise the message
                // names the clicked device and only that device is removed. For example, three
                // selected devices with one present leave two to remove, which takes the multiple
                // path.
                if (listToRemove?.Count > 1)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in listToRemove)
                    {
                        sb.AppendLine(item.VendorName + " " + item.ProductName);
                    }
                    message = String.Format(StringProvider.LoadString("USBSettings_ConfirmMultipleDeleteMsg"), sb.ToString());
                }
                else
                {
                    message = String.Format(StringProvider.LoadString("USBSettings_ConfirmDeleteMsg"), device.VendorName, device.ProductName);
                }

                // Removal happens only when the user answers Yes, and each device is removed by
                // its GeneratedID.
                if (UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                    message: StringProvider.LoadString("USBSettings_ConfirmDeleteTitle"),
                    details: message, imageSource: null, owner: Application.Current.MainWindow, yesNo: true) == MessageWindowResult.Yes)
                {
                    if (listToRemove?.Count > 1)
                    {
                        // Remove the selected devices
                        foreach (var item in listToRemove)
                        {
                            vm.UsbSettingsViewModel.RemoveDevice(item.GeneratedID);
                        }
                    }
                    else
                    {
                        vm.UsbSettingsViewModel.RemoveDevice(device.GeneratedID);
                    }
                }
            }
        }
    }
}
