using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AppWindows
{
    /// <summary>
    /// Displays the aggregation configurations for the device.
    /// This allows to create new configurations, edit currently saved configurations and delete currently
    /// saved configurations.
    /// </summary>
    public partial class RxAggregationSettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Default constructor.  Initializes some events and wires them up.
        /// </summary>
        public RxAggregationSettingsView()
        {
            InitializeComponent();
            IsVisibleChanged += RxAggregationSettingsView_IsVisibleChanged;
        }

        /// <summary>
        /// Triggered when we have changed visibility.
        /// </summary>
        /// <param name="sender">The aggregation settings view.</param>
        /// <param name="e">The visibility state of the control.  When showing, we subscribe to aggregation
        /// events and update the selections; when hiding, we unsubscribe.</param>
        private void RxAggregationSettingsView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Add an event handler for aggregation loaded
                RxSourcesViewModel.AggregationLoadingCompleted += RxSourcesViewModel_AggregationLoadingCompleted;
                // Both events share one handler, so a completed load and a single update both lead
                // to the same selection refresh.
                RxSourcesViewModel.AggregationUpdated += RxSourcesViewModel_AggregationLoadingCompleted;

                UpdateSelections();

                // The aggregation list's default view gets the text filter here, once the page has
                // its view model (it is loaded with the main window, before it has one);
                // SearchTextChanged then only needs to refresh it.
                if (CollectionViewSource.GetDefaultView(aggregationsList.ItemsSource) is CollectionView aggregationsView)
                {
                    aggregationsView.Filter = InclusionFilter;
                }
            }
            else
            {
                // Remove the event handler for aggregation loaded
                RxSourcesViewModel.AggregationLoadingCompleted -= RxSourcesViewModel_AggregationLoadingCompleted;
                // Unsubscribing on hide keeps static events from holding this view alive and from
                // touching selections while it is not shown; subscribe and unsubscribe must stay
                // symmetric.
                RxSourcesViewModel.AggregationUpdated -= RxSourcesViewModel_AggregationLoadingCompleted;
            }
        }

        /// <summary>
        /// Callback that gets called when aggregation loading completes or an aggregation is updated.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void RxSourcesViewModel_AggregationLoadingCompleted(object sender, EventArgs e)
        {
            UpdateSelections();
        }

        /// <summary>
        /// Update the selections in both the aggregations and info list to ensure that
        /// latest data is reflected.
        /// </summary>
        private void UpdateSelections()
        {
            // GetViewModel is used here while the click handlers read DataContext directly; when
            // it does not return an RxSettingsViewModel nothing is changed.
            if (GetViewModel() is RxSettingsViewModel rxSettingsViewModel)
            {
                if (aggregationsList.SelectedItem == null)
                {
                    // Only an empty selection is filled in, so a user's existing choice survives
                    // reloads and updates.
                    aggregationsList.SelectedItem = rxSettingsViewModel.AggregationsViewModel.DefaultItemToSelect;
                }

                if (InfoList.SelectedItem == null)
                {
                    InfoList.SelectedItem = rxSettingsViewModel.AggregationsViewModel.InfoViewModel.DefaultItemToSelect;
                }
            }
        }

        /// <summary>
        /// Opens the aggregation editor to create a new aggregation.
        /// </summary>
        /// <param name="sender">The new button.</param>
        /// <param name="e">Clicking on new.</param>
        private void NewButtonClick(object sender, RoutedEventArgs e)
        {
            var extio3SettingsView = FindExtio3SettingsParentView(this);
            // Comparing with false means a null parent view and a multi-unit parent both skip
            // opening the editor.
            if (extio3SettingsView?.IsMultiUnit == false)
            {
                // Passing null opens the editor for a new aggregation rather than an existing one.
                extio3SettingsView?.OpenAggregationEditor(null);
            }
        }

        /// <summary>
        /// Migrates the locally saved aggregation configurations, after the user has confirmed it.
        /// </summary>
        /// <param name="sender">The migrate configuration option button.</param>
        /// <param name="e">Clicking on this button.</param>
        private async void MigrateButtonClick(object sender, RoutedEventArgs e)
        {
            if (UIHelper.ShowMessage(StringProvider.LoadString("MigrateAggregationsTitle"),
                    StringProvider.LoadString("MigrateAggregationsMessage"),
                    StringProvider.LoadString("MigrateAggregationsDetails"), UIHelper.ImageSourceInfo,
                    Application.Current.MainWindow, true) !=
                MessageWindowResult.Yes)
            {
                // Any answer other than Yes, including closing the dialog, cancels the migration.
                return;
            }

            // Attempt to migrate and report result.
            if (DataContext is RxSettingsViewModel rxConfig)
            {
                Extio3.Types.Result result = await rxConfig.AggregationsViewModel.MigrateLocalConfigurationsAsync();
                // Only failure is reported; a successful migration shows no message here.
                if (!result.IsSuccess)
                {
                    UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                        StringProvider.LoadString("AggregationMigrationFailed"),
                        StringProvider.GetResultValueDescription(result.Value),
                        UIHelper.ImageSourceWarning, Application.Current.MainWindow, showCheckBox: false,
                        technicalDetails: StringProvider.GetErrorMessageFromResult(result));
                }
            }
        }

        /// <summary>
        /// Deletes a currently saved aggregation configuration (allowing for multiple selections).
        /// </summary>
        /// <param name="sender">The delete button of a list item.</param>
        /// <param name="e">Clicking on the button.</param>
        private void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            var rxSettingsViewModel = DataContext as RxSettingsViewModel;
            IList items = aggregationsList.SelectedItems;

            int count = items.Count;
            if (count > 0)
            {
                // Set a message with knowledge of whether we are performing a single or multiple delete.
                string message;
                // With more than five selected items only the count is shown, keeping the
                // confirmation text short; five or fewer are listed by name, one per line.
                if (count > 5)
                {
                    message = string.Format(StringProvider.LoadString("DeleteMultipleAggregationsCountOnly"), count);
                }
                else
                {
                    var aggregationsToDelete = string.Join(Environment.NewLine, items.Cast<RxAggregationSourceViewModel>().Select(i => i.Name));
                    message = items.Count > 1 ? string.Format(StringProvider.LoadString("DeleteMultipleAggregations"), aggregationsToDelete) : string.Format(StringProvider.LoadString("DeleteSingleAggregation"), aggregationsToDelete);
                }

                // Potentially, the user might have selected the aggregation that this system is currently subscribed to
                // alert the user with an additional warning that this is their intention.
                foreach (var item in items)
                {
                    if (item is RxAggregationSourceViewModel i)
                    {
                        // rxSettingsViewModel is used without a null check, so this throws if the
                        // DataContext is not an RxSettingsViewModel.
                        if (i.IsConnectedToThisDevice && rxSettingsViewModel.ConnectedDeviceUuid == i.ConnectionId)
                        {
                            if (count > 1)
                            {
                                message += $"{Environment.NewLine}{Environment.NewLine}{string.Format(StringProvider.LoadString("Aggregation_DeleteCurrentConnection_Format"), i.Name)}";
                            }
                            else
                            {
                                message += $"{Environment.NewLine}{Environment.NewLine}{StringProvider.LoadString("Aggregation_DeleteCurrentConnection")}";
                            }
                            // The break means only the first selected aggregation connected to
                            // this device adds a warning, even if several match.
                            break;
                        }
                    }
                }

                if (UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                        StringProvider.LoadString("DeleteAggregations"),
                        message, UIHelper.ImageSourceInfo,
                        Application.Current.MainWindow, true) !=
                    MessageWindowResult.Yes)
                {
                    return;
                }

                // Only the connection IDs are collected; items of any other type in the selection
                // are skipped.
                var selectedAggregationIds = new List<string>();
                foreach (var item in items)
                {
                    if (item is RxAggregationSourceViewModel i)
                    {
                        // Populate multi selection list.
                        selectedAggregationIds.Add(i.ConnectionId);
                    }
                }

                // Delete the selected aggregations
                rxSettingsViewModel.AggregationsViewModel.DeleteAggregations(selectedAggregationIds);
            }
        }

        /// <summary>
        /// Opens the aggregation editor for the selected configuration.
        /// </summary>
        /// <param name="sender">The 'Edit' button.</param>
        /// <param name="e">Clicking on this button.</param>
        private void EditButtonClick(object sender, RoutedEventArgs e)
        {
            var extio3SettingsView = FindExtio3SettingsParentView(this);
            // The row's DataContext is the aggregation bound to that list item, not the item that
            // is selected in the list.
            var dataItem = (sender as FrameworkElement).DataContext;
            if (extio3SettingsView?.IsMultiUnit == false)
            {
                extio3SettingsView?.OpenAggregationEditor(dataItem as RxAggregationSourceViewModel);
            }
        }

        /// <summary>
        /// Fires when we have changed something in our local text filter for aggregation options.
        /// </summary>
        /// <param name="sender">The text widget we are filtering aggregation options from.</param>
        /// <param name="e">Typing different text.</param>
        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh the view's containing source.
            var collectionViewSource = System.Windows.Data.CollectionViewSource.GetDefaultView(aggregationsList.ItemsSource);
            // Refreshing re-evaluates InclusionFilter against the current text for every
            // aggregation.
            collectionViewSource.Refresh();
        }

        /// <summary>
        /// Determines if the element is present among the configurations
        /// </summary>
        /// <param name="item">The element to determine if shown among the list of aggregations.</param>
        /// <returns>True if the element is to be shown, false otherwise.</returns>
        private bool InclusionFilter(object item)
        {
            // Apply text filter for aggregations.
            return ((string.IsNullOrEmpty(searchAggregationsTextBox.Text)) || ((item as RxSourceViewModel).Name.IndexOf(searchAggregationsTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// Clears text filter.
        /// </summary>
        /// <param name="sender">The text filter widget.</param>
        /// <param name="e">Event arguments.</param>
        private void ClearTextFilterButton(object sender, RoutedEventArgs e)
        {
            // Clear text from text filter upon clicking the 'X' button.
            searchAggregationsTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Aggregations list is being shown, query the view model for the default item to select so the state of the
        /// aggregation window remains consistent with the last operation, if we are popping back into this window
        /// after an edit operation.
        /// </summary>
        /// <param name="sender">The aggregation list.</param>
        /// <param name="e">Establishing a selection.</param>
        private void AggregationsList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (GetViewModel() is RxSettingsViewModel rxSettingsViewModel)
                {
                    // Unlike UpdateSelections, this overwrites any current selection each time the
                    // list becomes visible, restoring the view model's default.
                    aggregationsList.SelectedItem = rxSettingsViewModel.AggregationsViewModel.DefaultItemToSelect;
                    InfoList.SelectedItem = rxSettingsViewModel.AggregationsViewModel.InfoViewModel.DefaultItemToSelect;
                }
            }
        }

        /// <summary>
        /// A new aggregation has been selected.
        /// Update the info list to echo the newly selected aggregation info.
        /// </summary>
        /// <param name="sender">The aggregations list.</param>
        /// <param name="e">Some useful information.</param>
        private void AggregationsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is RxSettingsViewModel rxSettingsViewModel)
            {
                // View model has changed so that a new aggregation/a new transmitter has been selected.
                rxSettingsViewModel.AggregationsViewModel.UpdateSelection(e.RemovedItems, e.AddedItems);

                // Update info selection.
                InfoList.SelectedItem = rxSettingsViewModel.AggregationsViewModel.InfoViewModel.DefaultItemToSelect;
            }

            // If we've accidentally deselected and there are items to reselect, then start reselecting.
            if (e.AddedItems.Count == 0 && e.RemovedItems.Count > 0 && aggregationsList.SelectedItem == null)
            {
                // This puts back the first removed item when a change leaves nothing selected, so
                // the list never stays empty after the user deselects; the reselection raises this
                // handler again.
                aggregationsList.SelectedItem = e.RemovedItems[0];
            }
        }

        /// <summary>
        /// The selection in the info list has changed, pass it on to the view model.
        /// </summary>
        /// <param name="sender">The info list.</param>
        /// <param name="e">Some useful information.</param>
        private void AggregationComponent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is RxSettingsViewModel rxSettingsViewModel)
            {
                // Aggregation selection has changed.
                rxSettingsViewModel.AggregationsViewModel.UpdateComponentSelection(e.RemovedItems, e.AddedItems);
            }
        }
    }
}
