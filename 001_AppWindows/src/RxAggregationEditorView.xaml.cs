using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System;

namespace AppWindows
{
    /// <summary>
    /// This is the RXAggregationEditor view, which is used to edit RX aggregation configurations.
    /// The editor allows users to select the video layout and manage tiled regions, audio and RS232 settings.
    /// </summary>
    public partial class RxAggregationEditorView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Default constructor.  Primarily initializes a set of events.
        /// </summary>
        public RxAggregationEditorView()
        {
            InitializeComponent();
            Loaded += RxAggregationEditorView_Loaded;
            IsVisibleChanged += RxAggregationEditorView_IsVisibleChanged;
        }

        /// <summary>
        /// Triggered when the visibility state of the window changes.  If showing, then the default
        /// selection is the @layout.
        /// </summary>
        /// <param name="sender">The window being shown/hidden.</param>
        /// <param name="e">Lap up on this change.</param>
        private void RxAggregationEditorView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The new value of IsVisible is always a boxed bool, so the cast cannot fail; only the
            // transition to visible resets the selection.
            if ((bool)e.NewValue)
            {
                // Select "layout" option to bring up video layout options.
                var itemToSelect = configurationList.Items.Cast<ListViewItem>().Where(item => item.Name == "layout").FirstOrDefault();
                // If no item is named "layout", FirstOrDefault yields null and the list is left
                // with nothing selected, which hides all three right-hand panels because each one
                // is shown only by its own IsSelected trigger.
                configurationList.SelectedItem = itemToSelect;
            }
        }

        /// <summary>
        /// Fires when we have changed something in our local text filter for our transmitter options.
        /// </summary>
        /// <param name="sender">The text widget we are filtering transmitter options from.</param>
        /// <param name="e">Lap up on this change.</param>
        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh the view's containing source.
            var collectionViewSource = System.Windows.Data.CollectionViewSource.GetDefaultView(transmittersList.ItemsSource);
            // Refreshing the default view re-runs InclusionFilter over every transmitter; the
            // filter itself reads the text box, so typing alone changes nothing until this refresh
            // runs.
            collectionViewSource.Refresh();
        }

        /// <summary>
        /// Determines if the element matches the text filter for the transmitters list.
        /// </summary>
        /// <param name="item">The element to check.</param>
        /// <returns>True if the element is to be shown, false otherwise.</returns>
        private bool InclusionFilter(object item)
        {
            // Apply inclusion filter to the text filter, if it's not empty.
            return (string.IsNullOrEmpty(searchAggregationsTextBox.Text) || ((item as RxSourceViewModel).Name.IndexOf(searchAggregationsTextBox.Text, System.StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// Clears text filter.
        /// </summary>
        /// <param name="sender">The UI element that has been interacted with.</param>
        /// <param name="e">Lap up on this event/parent.</param>
        private void ClearTextFilterButton(object sender, RoutedEventArgs e)
        {
            //Clear text from text filter on X button click
            searchAggregationsTextBox.Text = string.Empty;
        }

        /// <summary>
        /// User has clicked on the done/"close" button.
        /// Close the aggregation editor to return to the receivers list.
        /// </summary>
        /// <param name="sender">The "Done" Button.</param>
        /// <param name="e">Clicking on this button.</param>
        private void DoneButtonClick(object sender, RoutedEventArgs e)
        {
            // The null-conditional makes the click a no-op when this view is not hosted under a
            // settings parent; true asks the parent to keep the pending changes.
            FindExtio3SettingsParentView(this)?.CloseAggregationEditor(true);
        }

        /// <summary>
        /// User has clicked on the "Revert" button.
        /// Close the aggregation editor to return to the receivers list and revert all pending setting
        /// changes.
        /// </summary>
        /// <param name="sender">The "Revert" Button.</param>
        /// <param name="e">Clicking on this button.</param>
        private void RevertButtonClick(object sender, RoutedEventArgs e)
        {
            // False asks the parent to close the editor and discard the pending changes, the same
            // call as Done with the opposite flag.
            FindExtio3SettingsParentView(this)?.CloseAggregationEditor(false);
        }

        /// <summary>
        /// Triggered after the window has loaded.
        /// Sets the transmitter inclusion filter for the window and marks the name text box
        /// as "in focus".
        /// </summary>
        /// <param name="sender">The current window.</param>
        /// <param name="e">Some useful information.</param>
        private void RxAggregationEditorView_Loaded(object sender, RoutedEventArgs e)
        {
            //Add a filter to the transmitter list
            var collectionViewSource = System.Windows.Data.CollectionViewSource.GetDefaultView(transmittersList.ItemsSource);
            // The filter is installed on the shared default view of the transmitters collection,
            // so any other control bound to the same collection without its own view sees the same
            // filtering.
            collectionViewSource.Filter = new System.Predicate<object>(InclusionFilter);

            //Put the initial focus on the name text box
            textEditName.Focus();
        }

        /// <summary>
        /// User clicked an individual tile region selection option, make all other tiled regions
        /// disappear pending the selection of the configured region on screen.
        /// </summary>
        /// <param name="sender">The tile region buttons.</param>
        /// <param name="e">Clicking on this button.</param>
        private void TileButtonClick(object sender, RoutedEventArgs e)
        {
            // The cast of Tag to int below assumes every tiled layout item is a boxed int; any
            // other item type would throw at the unboxing.
            if (sender is Button tileButton)
            {
                // Get reference to the view model.
                if (DataContext is RxSettingsViewModel rxSettingsViewModel)
                {
                    // View model's configuration selection has just changed to the selected region, notify system that we have
                    // started a tiling operation.
                    rxSettingsViewModel.AggregationsViewModel.BeginTiling((int)tileButton.Tag);
                }

                // Make all other tiled region selections disappear, at least temporarily.
                layoutStackPanel.Visibility = Visibility.Collapsed;
                // Panel visibility changes even if the DataContext is not the expected view model,
                // so the tiling panel can appear without BeginTiling having run.
                tiledStackPanelView.Visibility = Visibility.Visible;
                // Hidden rather than Collapsed keeps the Done/Revert row's space reserved so the
                // layout does not jump while tiling is in progress.
                buttonsPanel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Undoes the effect of @TileButtonClick.
        /// This is triggered when the tiling operation is reverted.
        /// This brings back the tile region configuration options.
        /// </summary>
        /// <param name="sender">The "Revert" configuration button associated with the tile selection.</param>
        /// <param name="e">Clicking this button.</param>
        private void TilingRevertButton_Click(object sender, RoutedEventArgs e)
        {
            // These three assignments mirror TileButtonClick in reverse and must stay in step with
            // it and with TilingDoneButton_Click.
            layoutStackPanel.Visibility = Visibility.Visible;
            tiledStackPanelView.Visibility = Visibility.Collapsed;
            buttonsPanel.Visibility = Visibility.Visible;

            if (DataContext is RxSettingsViewModel rxSettingsViewModel)
            {
                // False tells the view model to discard the tiling started by BeginTiling; it is
                // called only after the panels are restored.
                rxSettingsViewModel.AggregationsViewModel.EndTiling(false);
            }
        }

        /// <summary>
        /// Undoes the effect of @TileButtonClick.
        /// This is triggered on a successful completion of the tiling operation.
        /// This brings back the tile region configuration options.
        /// </summary>
        /// <param name="sender">The "Done" configuration button associated with the tile selection.</param>
        /// <param name="e">Clicking this button.</param>
        private void TilingDoneButton_Click(object sender, RoutedEventArgs e)
        {
            layoutStackPanel.Visibility = Visibility.Visible;
            tiledStackPanelView.Visibility = Visibility.Collapsed;
            buttonsPanel.Visibility = Visibility.Visible;

            if (DataContext is RxSettingsViewModel rxSettingsViewModel)
            {
                // True commits the tiling; apart from this flag the handler is identical to
                // TilingRevertButton_Click.
                rxSettingsViewModel.AggregationsViewModel.EndTiling(true);
            }
        }

        /// <summary>
        /// Fires when the 'headphone' audio source has decided to instigate a change.  There is
        /// a region select to browse the transmitter's video and select the source's audio that
        /// will be used for this region.
        /// </summary>
        /// <param name="sender">The button that triggered the region selection.</param>
        /// <param name="e">Clicking on this button.</param>
        private void ChangeHeadphoneAudioSourceButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button)
            {
                // Get reference to the view model.
                if (DataContext is RxSettingsViewModel rxSettingsViewModel)
                {
                    // We are starting an audio selection.
                    rxSettingsViewModel.AggregationsViewModel.BeginTiledAudioSelection(RxAggregationsViewModel.AudioType.Headphone);

                    // Launch the region selection window, the result should see the remote update the audio as the user browses video.
                    RegionSelectionWindow regionSelectionWindow = new RegionSelectionWindow(StringProvider.LoadString("RegionSelection_Headphone_Title"), StringProvider.LoadString("RegionSelection_Headphone_Instructions"), rxSettingsViewModel.AggregationsViewModel, RegionSelectionWindow.SelectionType.Audio, Application.Current.MainWindow);

                    // A null dialog result, as well as false, counts as no selection because
                    // GetValueOrDefault maps null to false.
                    bool selectionMade = false;
                    if (regionSelectionWindow.ShowDialog().GetValueOrDefault())
                    {
                        selectionMade = true;
                    }

                    // EndTiledAudioSelection runs on both outcomes, so every
                    // BeginTiledAudioSelection is paired with an end call once the modal dialog
                    // returns.
                    rxSettingsViewModel.AggregationsViewModel.EndTiledAudioSelection(selectionMade);
                }
            }
        }

        /// <summary>
        /// Fires when the 'lineout' audio source has decided to instigate a change.  There is
        /// a region select to browse the transmitter's video and select the source's audio that
        /// will be used for this region.
        /// </summary>
        /// <param name="sender">The button that triggered the region selection.</param>
        /// <param name="e">Clicking on this button.</param>
        private void ChangeLineOutAudioSourceButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button)
            {
                // Get reference to the view model.
                if (DataContext is RxSettingsViewModel rxSettingsViewModel)
                {
                    // We are starting an audio selection.
                    rxSettingsViewModel.AggregationsViewModel.BeginTiledAudioSelection(RxAggregationsViewModel.AudioType.LineOut);

                    // Launch the region selection window, the result should see the remote update the audio as the user browses video.
                    RegionSelectionWindow regionSelectionWindow = new RegionSelectionWindow(StringProvider.LoadString("RegionSelection_LineOut_Title"), StringProvider.LoadString("RegionSelection_LineOut_Instructions"), rxSettingsViewModel.AggregationsViewModel, RegionSelectionWindow.SelectionType.Audio, Application.Current.MainWindow);

                    bool selectionMade = false;
                    if (regionSelectionWindow.ShowDialog().GetValueOrDefault())
                    {
                        selectionMade = true;
                    }

                    // The same begin/dialog/end pairing as the headphone handler, differing only
                    // in the audio type and the resource keys.
                    rxSettingsViewModel.AggregationsViewModel.EndTiledAudioSelection(selectionMade);
                }
            }
        }

        /// <summary>
        /// Fires when the 'back channel' audio source has decided to instigate a change.  There is
        /// a region select to browse the transmitter's video and select the source's audio that
        /// will be used for this region.
        /// </summary>
        /// <param name="sender">The button that triggered the region selection.</param>
        /// <param name="e">Clicking on this button.</param>
        private void ChangeBackChannelDestinationButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button)
            {
                // Get reference to the view model.
                if (DataContext is RxSettingsViewModel rxSettingsViewModel)
                {
                    // We are starting an audio selection.
                    rxSettingsViewModel.AggregationsViewModel.BeginTiledAudioSelection(RxAggregationsViewModel.AudioType.BackChannelDestination);

                    // Launch the region selection window, the result should see the remote update the audio as the user browses video.
                    RegionSelectionWindow regionSelectionWindow = new RegionSelectionWindow(StringProvider.LoadString("RegionSelection_BackChannel_Title"), StringProvider.LoadString("RegionSelection_BackChannel_Instructions"), rxSettingsViewModel.AggregationsViewModel, RegionSelectionWindow.SelectionType.Audio, Application.Current.MainWindow);

                    bool selectionMade = false;
                    if (regionSelectionWindow.ShowDialog().GetValueOrDefault())
                    {
                        selectionMade = true;
                    }

                    // The same pairing again for the back channel; the end call closes the
                    // selection whether or not the user confirmed.
                    rxSettingsViewModel.AggregationsViewModel.EndTiledAudioSelection(selectionMade);
                }
            }
        }

        /// <summary>
        /// Fires when the 'RS232' destination is changed.  There is a region select to browse the
        /// transmitters video and select the transmitter's serial port to send to the receiver's
        /// serial port.
        /// </summary>
        /// <param name="sender">The button that triggered the region selection.</param>
        /// <param name="e">Clicking on this button.</param>
        private void ChangeRS232DestinationButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button)
            {
                // Get reference to the view model.
                if (DataContext is RxSettingsViewModel rxSettingsViewModel)
                {
                    // We are starting an RS232 selection
                    rxSettingsViewModel.AggregationsViewModel.BeginRS232RegionSelection();

                    // Launch the region selection window, the result should see the remote update the RS232 outputs as the user browses video.
                    RegionSelectionWindow regionSelectionWindow = new RegionSelectionWindow(StringProvider.LoadString("RegionSelection_RS232Destination_Title"), StringProvider.LoadString("RegionSelection_RS232Destination_Instructions"), rxSettingsViewModel.AggregationsViewModel, RegionSelectionWindow.SelectionType.RS232, Application.Current.MainWindow);

                    bool selectionMade = false;
                    if (regionSelectionWindow.ShowDialog().GetValueOrDefault())
                    {
                        selectionMade = true;
                    }

                    // RS232 selection uses its own begin/end pair rather than the audio one, but
                    // keeps the same rule that the end call always follows the dialog.
                    rxSettingsViewModel.AggregationsViewModel.EndRS232RegionSelection(selectionMade);
                }
            }
        }
    }
}
