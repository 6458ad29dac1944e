/*
 * Code-behind for the multi-receiver aggregation settings page. It filters two lists, the
 * aggregations and the receiver units, through their default collection views. Each view gets a
 * predicate that reads the filter mode from the MultiRxAggregationsViewModel in DataContext, along
 * with the current search box or group combo contents. Changes to search text, mode or group only
 * refresh the view, so the predicate runs again. Checkbox changes make the view model recount and
 * revalidate, a migrate button runs the view model's migration after confirmation, and a per-item
 * popup offers replacement names for a duplicate.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;
using DevExpress.Xpf.Editors;
using Extio3.Types;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for MultiRxAggregationsSettingsView.xaml
    /// </summary>
    public partial class MultiRxAggregationsSettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        public MultiRxAggregationsSettingsView()
        {
            InitializeComponent();
            // Filters are attached when the page is shown rather than on Loaded: the page is loaded
            // with the main window, before its DataContext (and so ItemsSource) is in place.
            IsVisibleChanged += MultiRxAggregationSettingsView_IsVisibleChanged;
        }

        /// <summary>
        /// Runs on both showing and hiding. Setting Filter on a CollectionView refreshes it, so
        /// each show reapplies the current filters. The pattern test skips a list that has no
        /// default view or whose view is not a CollectionView.
        /// </summary>
        private void MultiRxAggregationSettingsView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CollectionViewSource.GetDefaultView(aggregationsList.ItemsSource) is CollectionView aggregationsCollectionView)
            {
                aggregationsCollectionView.Filter = AggregationsInclusionFilter;
            }

            if (CollectionViewSource.GetDefaultView(rxUnitsListView.ItemsSource) is CollectionView receiversCollectionView)
            {
                receiversCollectionView.Filter = ReceiversInclusionFilter;
            }
        }

        private async void MigrateButtonClick(object sender, RoutedEventArgs e)
        {
            // Migration goes ahead only when the confirmation dialog returns Yes; any other answer
            // returns without calling the view model.
            if (UIHelper.ShowMessage(StringProvider.LoadString("MigrateAggregationsTitle"), StringProvider.LoadString("MigrateAggregationsMessage"), StringProvider.LoadString("MigrateAggregationsDetails"), UIHelper.ImageSourceInfo, Application.Current.MainWindow, true) != MessageWindowResult.Yes)
            {
                return;
            }
            if (DataContext is MultiRxAggregationsViewModel viewModel)
            {
                // A failed result is reported with a description of its value and the error text
                // as technical details; nothing is shown on success.
                AggregateResult result = await viewModel.MigrateLocalConfigurationsAsync();
                if (result.IsSuccess == false)
                {
                    UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"), StringProvider.LoadString("AggregationMigrationFailed"), StringProvider.GetResultValueDescription(result.Value),
                                         UIHelper.ImageSourceWarning, Application.Current.MainWindow, technicalDetails: StringProvider.GetErrorMessageFromResult(result));
                }
            }
        }

        /// <summary>
        /// The predicate reads the text box each time it runs, so refreshing the view is enough to
        /// apply the new search text.
        /// </summary>
        private void AggregationsSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            ICollectionView aggregationsCollectionView = CollectionViewSource.GetDefaultView(aggregationsList.ItemsSource);
            aggregationsCollectionView?.Refresh();
        }

        private void ReceiversSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            ICollectionView receiversCollectionView = CollectionViewSource.GetDefaultView(rxUnitsListView.ItemsSource);
            receiversCollectionView?.Refresh();
        }

        /// <summary>
        /// An unhandled mode, or a DataContext that is not the view model, hides every aggregation.
        /// In keyword mode an empty box shows every item; otherwise a case-insensitive substring
        /// match on Name decides, so text "lab" keeps "Lab-2".
        /// </summary>
        private bool AggregationsInclusionFilter(object item)
        {
            if (DataContext is MultiRxAggregationsViewModel viewModel)
            {
                switch (viewModel.AggregationsFilterMethod)
                {
                    case AppCommon.ViewModels.MultiRxAggregationsViewModel.FilterMethod.All:
                        return true;
                    case AppCommon.ViewModels.MultiRxAggregationsViewModel.FilterMethod.ByKeyword:

                        // Filter based on the item being tested containing the search text, non-case sensitive.
                        bool nameMatches = string.IsNullOrEmpty(searchAggregationsTextBox.Text) || (item as RxSourceViewModel).Name.IndexOf(searchAggregationsTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;
                        return nameMatches;

                    case AppCommon.ViewModels.MultiRxAggregationsViewModel.FilterMethod.SelectedOnly:
                        return (item as RxAggregationSourceViewModel).IsSelected;
                }
            }

            return false;
        }

        /// <summary>
        /// Same scheme as the aggregations filter, applied to receiver tiles and with an extra
        /// group mode. Keyword mode matches either the friendly name or the UUID,
        /// case-insensitively.
        /// </summary>
        private bool ReceiversInclusionFilter(object item)
        {
            if (DataContext is MultiRxAggregationsViewModel viewModel)
            {
                switch (viewModel.ReceiversFilterMethod)
                {
                    case AppCommon.ViewModels.MultiRxAggregationsViewModel.FilterMethod.All:
                        return true;
                    case AppCommon.ViewModels.MultiRxAggregationsViewModel.FilterMethod.ByGroups:
                        // Group mode needs a non-blank string selected in the group combo. With
                        // none, the break leads to return false and every receiver is hidden.
                        if (comboBoxFilterByGroups.SelectedItem is string groupName && !string.IsNullOrWhiteSpace(groupName))
                        {
                            bool groupMatches = (item as DeviceTileViewModel).Group == groupName;
                            return groupMatches;
                        }
                        break;
                    case AppCommon.ViewModels.MultiRxAggregationsViewModel.FilterMethod.ByKeyword:

                        // Filter based on the item being tested containing the search text, non-case sensitive.
                        bool nameOrUuidMatches = string.IsNullOrEmpty(searchReceiversTextBox.Text) || (item as DeviceTileViewModel).CommonDeviceProperties.FriendlyName.IndexOf(searchReceiversTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0 || (item as DeviceTileViewModel).CommonDeviceProperties.Uuid.IndexOf(searchReceiversTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;
                        return nameOrUuidMatches;

                    case AppCommon.ViewModels.MultiRxAggregationsViewModel.FilterMethod.SelectedOnly:
                        return (item as DeviceTileViewModel).IsSelected;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty box makes keyword mode pass every item once the view is refreshed.
        /// </summary>
        private void ClearAggregationsTextFilterButton(object sender, RoutedEventArgs e)
        {
            searchAggregationsTextBox.Text = string.Empty;
        }

        private void ClearReceiversTextFilterButton(object sender, RoutedEventArgs e)
        {
            searchReceiversTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Any checked or unchecked item makes the view model recount the selection and then
        /// re-evaluate its dirty and invalid states.
        /// </summary>
        private void ItemCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is MultiRxAggregationsViewModel viewModel)
            {
                viewModel.UpdateCounters();
                viewModel.UpdateDirtyAndInvalidStates();
            }
        }

        private void AggregationsComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(aggregationsList.ItemsSource);
            collectionView?.Refresh();
        }

        private void ReceiversComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(rxUnitsListView.ItemsSource);
            collectionView?.Refresh();
        }

        /// <summary>
        /// Refreshes the receivers view so the group-mode predicate reads the newly selected group.
        /// </summary>
        private void FilterByGroupsComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(rxUnitsListView.ItemsSource);
            collectionView?.Refresh();
        }

        /// <summary>
        /// The popup is found through the list's Tag and closed before the name is applied. A blank
        /// or cleared selection only closes the popup and leaves the source's Name unchanged.
        /// </summary>
        private void DuplicateNamesPopupListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView duplicatesListView)
            {
                if (duplicatesListView.DataContext is RxAggregationSourceViewModel sourceViewModel)
                {
                    if (duplicatesListView.Tag is System.Windows.Controls.Primitives.Popup popup)
                    {
                        popup.IsOpen = false;
                    }

                    string proposedName = duplicatesListView.SelectedItem as string;
                    if (!string.IsNullOrWhiteSpace(proposedName))
                    {
                        sourceViewModel.Name = proposedName;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the duplicate-name popup that the button carries in its Tag; a Tag that is not a
        /// Popup does nothing.
        /// </summary>
        private void ButtonNameSelect_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button buttonSelectNewName)
            {
                if (buttonSelectNewName.Tag is System.Windows.Controls.Primitives.Popup popup)
                {
                    popup.IsOpen = true;
                }
            }
        }
    }
}
