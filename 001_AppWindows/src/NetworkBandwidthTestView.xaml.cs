using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AppCommon;

using AppCommon.ViewModels;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for NetworkBandwidthTestView.xaml
    /// </summary>
    public partial class NetworkBandwidthTestView : DXWindow
    {
        /// <summary>
        /// Filters are attached in the Loaded handler, so both lists must have an ItemsSource by
        /// the time the window loads. A null ItemsSource gives a null default view and the cast
        /// there fails.
        /// </summary>
        public NetworkBandwidthTestView(Window owner)
        {
            Owner = owner;
            InitializeComponent();
            Loaded += NetworkBandwidthTestView_Loaded;
        }

        /// <summary>
        /// Set up list filtering for the search boxes once the view has been loaded
        /// </summary>
        private void NetworkBandwidthTestView_Loaded(object sender, RoutedEventArgs e)
        {
            ((CollectionView)CollectionViewSource.GetDefaultView(transmittersList.ItemsSource)).Filter = TransmittersInclusionFilter;
            ((CollectionView)CollectionViewSource.GetDefaultView(receiversList.ItemsSource)).Filter = ReceiversInclusionFilter;
        }

        /// <summary>
        /// Handle saving the transmitter selection from the list when one is selected
        /// </summary>
        private void TransmittersList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as NetworkBandwidthTestViewModel;
            if (viewModel != null)
            {
                // Only the first added item is used. A pure deselection has no added items, so the
                // view model keeps its previous transmitter.
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    var deviceTileVM = e.AddedItems[0] as DeviceTileViewModel;
                    if (deviceTileVM != null) viewModel.SelectedTx = deviceTileVM;
                }
            }
        }

        /// <summary>
        /// Handle saving the receiver selection from the list when one is selected
        /// </summary>
        private void ReceiversList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as NetworkBandwidthTestViewModel;
            if (viewModel != null)
            {
                // Same rule as the transmitter list: an empty AddedItems leaves SelectedRx
                // unchanged.
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    var deviceTileVM = e.AddedItems[0] as DeviceTileViewModel;
                    if (deviceTileVM != null) viewModel.SelectedRx = deviceTileVM;
                }
            }
        }

        private void TransmitterSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter reads the text box directly, so a Refresh is the only thing that
            // re-applies it after typing.
            CollectionViewSource.GetDefaultView(transmittersList.ItemsSource).Refresh();
        }

        private void ReceiverSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(receiversList.ItemsSource).Refresh();
        }

        /// <summary>
        /// Empty text keeps every item. Otherwise an item stays when the text appears, ignoring
        /// case, in its friendly name or in the host of any of its URIs. For example, "lab" matches
        /// host "LAB-TX01". Every item must be a DeviceTileViewModel.
        /// </summary>
        private bool TransmittersInclusionFilter(object item)
        {
            return string.IsNullOrEmpty(searchTransmittersTextBox.Text) ||
                ((item as DeviceTileViewModel).CommonDeviceProperties.FriendlyName.IndexOf(searchTransmittersTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (item as DeviceTileViewModel).CommonDeviceProperties.Uri.Uris.Any(i => i.Host.IndexOf(searchTransmittersTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0));
         }

        private bool ReceiversInclusionFilter(object item)
        {
            return string.IsNullOrEmpty(searchReceiversTextBox.Text) ||
                ((item as DeviceTileViewModel).CommonDeviceProperties.FriendlyName.IndexOf(searchReceiversTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (item as DeviceTileViewModel).CommonDeviceProperties.Uri.Uris.Any(i => i.Host.IndexOf(searchReceiversTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private void ClearTransmitterTextFilterButton(object sender, RoutedEventArgs e)
        {
            // With the text empty, the filter accepts every item on the next refresh.
            searchTransmittersTextBox.Text = string.Empty;
        }

        private void ClearReceiverTextFilterButton(object sender, RoutedEventArgs e)
        {
            searchReceiversTextBox.Text = string.Empty;
        }

        // Note that I would like to set this up using bindings/view model commands, but the DXWindow class doesn't
        // seem to work well when that's tried
        #region Button Handlers

        private void StartTestButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as NetworkBandwidthTestViewModel;
            if (viewModel != null)
            {
                // The test starts before the window closes. Without a
                // NetworkBandwidthTestViewModel, the button does nothing and the window stays
                // open.
                viewModel.StartTest();
                DialogResult = true;
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Clear out the selections from the view model before closing, because the DevEx framework 
            // doesn't seem to do it for some reason
            var viewModel = DataContext as NetworkBandwidthTestViewModel;
            if (viewModel != null) viewModel.ClearSelected();

            // Cancel also reports true, so the dialog result alone does not tell cancel from
            // start. The cleared selections do.
            DialogResult = true;
            Close();
        }
        #endregion
    }
}
