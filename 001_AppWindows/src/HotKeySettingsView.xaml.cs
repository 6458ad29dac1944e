/*
 * Code-behind for the hot key settings view. It wires control events to the HotKeysViewModel
 * reached through GetViewModel(null), and to a popup and two message windows. The group filter
 * checkboxes, the check-all and check-none buttons and the search box all end by calling
 * UpdateVisibleConnectionSourcesToSearch, so the visible transmitter list is rebuilt after each
 * filter change. The popup buttons only open and close groupFilteringPopup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;

namespace AppWindows
{
    public partial class HotKeySettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        public HotKeySettingsView()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Moves keyboard focus to the transmitter editor whenever the selection changes.
        /// </summary>
        protected void TxHotKeySelectionChanged(object sender, System.EventArgs e)
        {
            transmitterHotKeyEditor.Focus();
        }

        private void TransmitterKeysResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the editor's shortcut by assigning Hotkey.None.
            transmitterHotKeyEditor.Hotkey = Hotkey.None;
        }

        private void GroupFilteringButtonClick(object sender, RoutedEventArgs e)
        {
            groupFilteringPopup.IsOpen = true;
        }

        private void FilterCheckChangedHandler(object sender, RoutedEventArgs e)
        {
            // When HotKeysViewModel is null, the refresh is skipped.
            GetViewModel(null).HotKeysViewModel?.UpdateVisibleConnectionSourcesToSearch();
        }

        private void FilterButtonCheckAllClick(object sender, RoutedEventArgs e)
        {
            var vm = GetViewModel(null).HotKeysViewModel;
            // Groups are switched before the refresh so that the refresh sees the new state, and
            // check-none uses the same order.
            vm?.EnableAllGroup(true);
            vm?.UpdateVisibleConnectionSourcesToSearch();
        }

        private void FilterButtonCheckNoneClick(object sender, RoutedEventArgs e)
        {
            var vm = GetViewModel(null).HotKeysViewModel;
            vm?.EnableAllGroup(false);
            vm?.UpdateVisibleConnectionSourcesToSearch();
        }

        private void FilterButtonDoneClick(object sender, RoutedEventArgs e)
        {
            groupFilteringPopup.IsOpen = false;
        }

        private void SearchTransmitterTextChanged(object sender, RoutedEventArgs e)
        {
            var vm = GetViewModel(null).HotKeysViewModel;
            // The search text goes to the filter before the refresh, so the rebuilt list reflects
            // what was typed.
            vm.Filter.ProvideStringToFilter(searchTransmitters.Text);
            vm.UpdateVisibleConnectionSourcesToSearch();
        }

        private void DynamicSourcesImageButton_Click(object sender, RoutedEventArgs e)
        {
            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("KeyboardShortcuts_DynamicSourcesMessage"), StringProvider.LoadString("KeyboardShortcuts_DynamicSourcesDetails"), null, Application.Current.MainWindow);
        }

        private void UsbSwitchingImageButton_Click(object sender, RoutedEventArgs e)
        {
            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("KeyboardShortcuts_USBSwitchingTilingMessage"), StringProvider.LoadString("KeyboardShortcuts_USBSwitchingTilingDetails"), null, Application.Current.MainWindow);
        }
    }
}
