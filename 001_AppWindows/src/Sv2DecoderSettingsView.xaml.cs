/*
 * Hosts the settings pages of a decoder and switches between them, for one unit or for several at
 * once depending on which view model is the DataContext. OpenView subscribes to the view model's
 * apply, credential and property events, chooses the pages to show and opens the active page.
 * CloseView collapses the view, removes the same handlers and closes that page, so the two calls
 * must come in pairs. List items map by name to page panels, and only one page is open at a time.
 * Apply events drive a progress splash and error dialogs, while button handlers open modal dialogs
 * for layouts, streams, local storage transfers and configurations, marking the single-unit view
 * model dirty after edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autofac;
using AppCommon;
using AppCommon.Util;
using AppCommon.ViewModels;
using AppCommon.ViewModels.Decoder;

namespace AppWindows
{
    /// <summary>
    /// Unit settings view.
    /// </summary>
    public partial class Sv2DecoderSettingsView : ISv2DecoderSettingsView
    {
        private static readonly Regex AllowedDebugOptionCharsRegex = new Regex(@"[^A-Za-z0-9_ -]+");

        /// <summary>
        /// The page that is currently open; OpenView, CloseView and UpdateActiveView all act on it,
        /// so it must never be null after construction.
        /// </summary>
        private IView activeView;
        /// <summary>
        /// Every page panel, used to close all pages but the active one; a new page must be added
        /// here and to both name switches below.
        /// </summary>
        private readonly List<IView> pageViews = new List<IView>();

        public Sv2DecoderSettingsView()
        {
            InitializeComponent();

            activeView = null;

            // put all views in a list
            pageViews.Add(decodingPanel);
            pageViews.Add(layoutPanel);
            pageViews.Add(networkPanel);
            pageViews.Add(rs232Panel);
            pageViews.Add(dateTimePanel);
            pageViews.Add(localStoragePanel);
            pageViews.Add(otherPanel);
            pageViews.Add(emergencyPanel);

            // The decoding page is the first page shown until the user picks another item.
            activeView = decodingPanel;
        }

        /// <summary>
        /// Branches on the DataContext type: the multi-unit model returns early, while the
        /// single-unit model is activated for the tile's unit; with any other DataContext nothing
        /// is shown.
        /// </summary>
        public void OpenView(DeviceTileViewModel deviceTileViewModel)
        {
            // Several decoders: the multi-unit view model, activated by the main window, has the
            // network, RS-232, date and time, other and emergency pages only.
            if (DataContext is Sv2DecoderMultiSettingsViewModel multiViewModel)
            {
                // These subscriptions are removed in CloseView; calling OpenView twice without
                // CloseView would run each handler twice per event.
                multiViewModel.ApplyBegins += ApplyBeginsHandler;
                multiViewModel.ApplyEnds += MultiApplyEndsHandler;
                ShowMultiUnitPages(true);
                // A page kept from an earlier single-unit session has no multi-unit counterpart,
                // so the network page takes its place and every page is closed before it opens.
                if (activeView == decodingPanel || activeView == layoutPanel || activeView == localStoragePanel)
                {
                    activeView = networkPanel;
                    pageViews.ForEach(p => p.CloseView());
                }

                Visibility = Visibility.Visible;
                activeView.OpenView();
                // Turns the panel name into the matching list item name, for example
                // "networkPanel" becomes "networkItem", so the list highlights the open page.
                settingsList.SelectedItem = GetListViewItemByName(((FrameworkElement)activeView).Name.Replace("Panel", "Item"));
                return;
            }

            ShowMultiUnitPages(false);
            var viewModel = DataContext as Sv2DecoderSettingsViewModel;
            if (viewModel != null)
            {
                // The unit is looked up by the tile's Uuid and handed to ActivateViewModel before
                // Synchronize reads its settings.
                var unit = UnitDistributionCenter.Instance.GetUnit(deviceTileViewModel.Uuid);

                viewModel.CredentialsRequested += OnCredentialsRequested;
                viewModel.ApplyBegins += ApplyBeginsHandler;
                viewModel.ApplyEnds += ApplyEndsHandler;
                viewModel.PropertyChanged += OnPropertyChanged;

                viewModel.ActivateViewModel(unit);

                viewModel.Synchronize();

                // Run after Synchronize so the layout count reflects the loaded settings.
                UpdateMenuLayouts();
                Visibility = Visibility.Visible;

                activeView.OpenView();
                //Show the selected item
                var userControl = activeView as UserControl;
                if (userControl != null)
                    settingsList.SelectedItem = GetListViewItemByName(userControl.Name);
            }
        }

        /// <summary>
        /// The view is collapsed first; in the multi-unit case the view model is not reset, only
        /// its two apply handlers are removed.
        /// </summary>
        public void CloseView()
        {
            Visibility = Visibility.Collapsed;

            if (DataContext is Sv2DecoderMultiSettingsViewModel multiViewModel)
            {
                multiViewModel.ApplyBegins -= ApplyBeginsHandler;
                multiViewModel.ApplyEnds -= MultiApplyEndsHandler;
                activeView.CloseView();
                // Closes any progress splash still shown by ApplyBeginsHandler.
                SplashScreenControl.Close();
                return;
            }

            var viewModel = DataContext as Sv2DecoderSettingsViewModel;
            if (viewModel != null)
            {
                // Reset runs while the handlers are still attached, before they are removed below.
                viewModel.Reset();
                viewModel.CredentialsRequested -= OnCredentialsRequested;
                viewModel.ApplyBegins -= ApplyBeginsHandler;
                viewModel.ApplyEnds -= ApplyEndsHandler;
                viewModel.PropertyChanged -= OnPropertyChanged;

                activeView.CloseView();
                SplashScreenControl.Close();
            }
        }

        /// <summary>
        /// Counts only layouts with at least one HDMI output; three layouts of which two have
        /// outputs give "Layouts (2)". Does nothing unless the single-unit view model is the
        /// DataContext.
        /// </summary>
        public void UpdateMenuLayouts()
        {
            var viewModel = DataContext as Sv2DecoderSettingsViewModel;
            if (viewModel != null)
            {
                MenuLayoutsTextBlock.Text = String.Format("Layouts ({0})", viewModel.Sv2DecodingViewModel.Layouts.Where(p => p.HDMIOutputs.Count() > 0).Count());
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        // Finds the content presenter of an item inside the named items control
        private static ContentPresenter FindVisualItemInContainer(DependencyObject current, string containerName, object itemInContainer)
        {
            var childrenCount = VisualTreeHelper.GetChildrenCount(current);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(current, i);
                var itemsControl = child as ItemsControl;
                if (itemsControl != null && itemsControl.Name == containerName)
                {
                    var container =
                        itemsControl.ItemContainerGenerator.ContainerFromItem(itemInContainer) as ContentPresenter;

                    if (container != null)
                        return container;
                }
                else
                {
                    // recursively drill down the tree
                    var foundContainer = FindVisualItemInContainer(child, containerName, itemInContainer);
                    if (foundContainer != null)
                        return foundContainer;
                }
            }

            return null;
        }

        /// <summary>
        /// Begins read/write operation on a device.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An <see cref="EventArgs"/> that contains the event data.
        /// </param>
        private void ApplyBeginsHandler(object sender, EventArgs e)
        {
            SplashScreenControl.Show<IndeterminateProgressSplashScreen>();
        }

        /// <summary>
        /// Closes the progress splash of ApplyBeginsHandler; an exception or a failed result is reported.
        /// </summary>
        private void ApplyEndsHandler(object sender, UnitOperationResultEventArgs e)
        {
            SplashScreenControl.Close();

            // A failure is either an exception or a result whose IsSuccess is false; a successful
            // result with no exception shows nothing.
            if (e.Exception != null || (e.SV2Result != null && !e.SV2Result.IsSuccess))
            {
                // When both an exception and a result are present, the result's message is shown
                // rather than the exception's.
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                    StringProvider.LoadString("ApplyFailed"),
                    e.SV2Result != null ? StringProvider.GetErrorMessageFromResult(e.SV2Result) : e.Exception.Message,
                    UIHelper.ImageSourceWarning,
                    Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// Hides the pages (and the configurations, which are a single unit's) that the multi-unit
        /// view model does not have, or shows them again.
        /// </summary>
        private void ShowMultiUnitPages(bool isMultiUnit)
        {
            // Single-unit-only items are collapsed in multi-unit mode and made visible again
            // otherwise, since the same view serves both modes.
            Visibility singleOnly = isMultiUnit ? Visibility.Collapsed : Visibility.Visible;
            decodingItem.Visibility = singleOnly;
            layoutItem.Visibility = singleOnly;
            localStorageItem.Visibility = singleOnly;
            configurationButton.Visibility = singleOnly;
        }

        /// <summary>
        /// Closes the progress splash; a failure is reported, else the result of each unit is listed.
        /// </summary>
        private void MultiApplyEndsHandler(object sender, MultiUnitOperationResultEventArgs e)
        {
            SplashScreenControl.Close();

            // Unlike the single-unit handler, any non-null result is reported as a failure without
            // checking IsSuccess; only when both exception and result are null is the per-unit
            // completion list shown.
            if (e.Exception != null || e.SV2Result != null)
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                    StringProvider.LoadString("ApplyFailed"),
                    e.SV2Result != null ? StringProvider.GetErrorMessageFromResult(e.SV2Result) : e.Exception.Message,
                    UIHelper.ImageSourceWarning,
                    Application.Current.MainWindow);
            }
            else
            {
                // Lists the completion info of each task in a modal progress monitor owned by the
                // main window.
                MainWindow.ShowModalDialog(new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(e.CompletionInfoByTasks,
                    StringProvider.LoadString("ProgressListHeader_AffectedDevices"), false, false), Application.Current.MainWindow));
            }
        }

        #region Layouts, panels and outputs

        /// <summary>
        /// Only a type that differs from the layout's current one rebuilds its video panels, so
        /// selecting the same type again leaves the panels as they are.
        /// </summary>
        private void LayoutTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is LayoutViewModel layout && ((ComboBox)sender).SelectedItem is LayoutPanelType layoutType
                && layoutType != layout.LayoutPanelType)
            {
                layout.ModifyVideoPanels(layoutType);
                (DataContext as Sv2DecoderSettingsViewModel)?.UpdateIsDirty();
            }
        }

        private void AudioSourceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selected panel with no stream is ignored, since there is no stream to take audio
            // from.
            if (((FrameworkElement)sender).DataContext is LayoutViewModel layout && ((ComboBox)sender).SelectedItem is PanelViewModel panel
                && panel.StreamItem != null)
            {
                layout.AudioSourceViewModel.UpdateStream(panel.StreamItem);
                (DataContext as Sv2DecoderSettingsViewModel)?.UpdateIsDirty();
            }
        }

        private void PanelLocalFileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is PanelViewModel panel && ((ComboBox)sender).SelectedItem is QUALETRO.Types.Decoder.ContextDetails.DiscoveredStreamInformation file)
            {
                // The chosen local file is wrapped with the decoding model's latest snapshot to
                // form the panel's new stream.
                panel.UpdateStream(new Sv2DecStreamItemViewModel(panel.Sv2DecodingViewModel.LatestSnapshot, file));
                (DataContext as Sv2DecoderSettingsViewModel)?.UpdateIsDirty();
            }
        }

        private void CustomStreamButtonClick(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is PanelViewModel panel)
            {
                // A new custom stream starts with RTSP as its protocol; the panel changes only
                // when the dialog returns true.
                var customStream = new Sv2DecCustomStreamItemViewModel { StreamingProtocol = QUALETRO.Types.StreamingProtocol.RTSP };
                if (MainWindow.ShowModalDialog(new SV2Decoder.CustomStreamWindow(Application.Current.MainWindow) { DataContext = customStream }) == true)
                {
                    panel.UpdateStream(customStream.StreamItem);
                    (DataContext as Sv2DecoderSettingsViewModel)?.UpdateIsDirty();
                }
            }
        }

        private void PanelSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is PanelViewModel panel)
            {
                // The view model is marked dirty after the dialog closes, whatever its result.
                MainWindow.ShowModalDialog(new SV2Decoder.PanelSettingsWindow { PanelViewModel = panel, DataContext = new StreamVideoSettingsViewModel() });
                (DataContext as Sv2DecoderSettingsViewModel)?.UpdateIsDirty();
            }
        }

        private void OutputSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is LayoutViewModel layout)
            {
                MainWindow.ShowModalDialog(new SV2Decoder.OutputSettingsWindow { LayoutViewModel = layout, DataContext = new OutputVideoSettingsViewModel() });
                (DataContext as Sv2DecoderSettingsViewModel)?.UpdateIsDirty();
            }
        }

        #endregion

        #region Local storage

        /// <summary>
        /// Both guards are checked before the file dialog, so nothing opens while an upload is
        /// already running.
        /// </summary>
        private async void LocalStorageUploadButtonClick(object sender, RoutedEventArgs e)
        {
            var localStorage = ((FrameworkElement)sender).DataContext as Sv2DecLocalStorageViewModel;
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            if (localStorage != null && !localStorage.UploadViewModel.FileTransferInProgress && dialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                // Each file keeps only its name and goes under "media/" on the device, for example
                // C:\clips\a.mp4 becomes "media/a.mp4".
                var files = dialog.FileNames.Select(f => new KVMClient.SV2DecController.FileUploadInfo(f, "media/" + System.IO.Path.GetFileName(f))).ToList();
                ShowTransferResult(await localStorage.UploadViewModel.StartUploadAsync(files, LocalStoragePartSize));
            }
        }

        private async void LocalStorageDownloadButtonClick(object sender, RoutedEventArgs e)
        {
            var localStorage = ((FrameworkElement)sender).DataContext as Sv2DecLocalStorageViewModel;
            // The selected files come from the ListBox held in the button's Tag; a missing ListBox
            // or an empty selection ends the handler.
            var picked = (((FrameworkElement)sender).Tag as ListBox)?.SelectedItems.Cast<QUALETRO.Types.Decoder.ContextDetails.DiscoveredStreamInformation>().ToList();
            if (localStorage == null || picked == null || picked.Count == 0 || localStorage.DownloadViewModel.FileTransferInProgress)
            {
                return;
            }

            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog { IsFolderPicker = true };
            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                // The device path is the URI path without leading slashes, "/media/a.mp4" giving
                // "media/a.mp4", and the local copy is the chosen folder plus the file name
                // "a.mp4".
                var files = picked.Select(f => new KVMClient.SV2DecController.FileDownloadInfo(f.Uri.AbsolutePath.TrimStart('/'),
                    System.IO.Path.Combine(dialog.FileName, System.IO.Path.GetFileName(f.Uri.AbsolutePath)))).ToList();
                ShowTransferResult(await localStorage.DownloadViewModel.StartDownloadAsync(files, LocalStoragePartSize));
            }
        }

        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes, passed to both transfer calls.
        /// </summary>
        private const ulong LocalStoragePartSize = 1024 * 1024;

        private static void ShowTransferResult(Extio3.Types.Result result)
        {
            // A null result or a successful one shows nothing; only a failed result opens the
            // warning.
            if (result != null && !result.IsSuccess)
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"), StringProvider.LoadString("ResultValue_OperationFailed"),
                    StringProvider.GetErrorMessageFromResult(result), UIHelper.ImageSourceWarning, Application.Current.MainWindow);
            }
        }

        #endregion

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this nested property path refreshes the layout count in the menu.
            if (this.DataContext is Sv2DecoderSettingsViewModel && e.PropertyName.Equals("Sv2DecodingViewModel.Sv2Decoding.Layouts"))
            {
                UpdateMenuLayouts();
            }
        }

        private void OnCredentialsRequested(object sender, CredentialsRequestedEventArgs e)
        {
            // Shows a password dialog over the main window using the view model carried by the
            // event.
            MainWindow.ShowModalDialog(new Sv2PasswordWindow(e.ViewModel, Application.Current.MainWindow));
        }

        /// <summary>
        /// Handles left and right mouse button down on a list view item.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An <see cref="MouseButtonEventArgs"/> that contains the event data.
        /// </param>
        /// <remarks>
        /// The left mouse button opens the page that belongs to the clicked item.
        /// 
        /// The right mouse button is checked as well so that it does not
        /// change the selection.
        /// </remarks>
        private void ListViewItem_PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left click on a list item switches pages; left clicks stay unhandled so
            // normal selection goes on.
            var lvi = sender as ListViewItem;

            if (lvi != null && e.ChangedButton == MouseButton.Left)
            {
                UpdateActiveView(lvi.Name);
            }
            else
            {
                // prevent from right mouse button selections which cause unwanted
                // UI updates using the following workaround (scrollbar jumps to top etc...)
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles Enter or Space key down on a list view item.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// An <see cref="KeyEventArgs"/> that contains the event data.
        /// </param>
        private void ListViewItem_KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Enter and Space open the focused item's page; other keys are left to the list.
            if ((e.Key == Key.Return) || (e.Key == Key.Space))
            {
                var lvi = sender as ListViewItem;
                if (lvi != null)
                {
                    UpdateActiveView(lvi.Name);
                }
            }
        }

        /// <summary>
        /// An unknown name or the page already open changes nothing; otherwise every other page is
        /// closed before the new one opens.
        /// </summary>
        private void UpdateActiveView(String itemName)
        {
            IView view = GetViewByName(itemName);

            if ((view != null) && (view != activeView))
            {
                activeView = view;
                pageViews.ForEach(p =>
                {
                    if (p != activeView)
                        p.CloseView();
                });

                activeView.OpenView();
            }
        }

        /// <summary>
        /// Maps a list item name to its page panel; names must match the item names declared for
        /// the list, and unmatched names return null.
        /// </summary>
        private IView GetViewByName(string name)
        {
            switch (name)
            {
                case "layoutItem":
                    return layoutPanel;

                case "networkItem":
                    return networkPanel;

                case "rs232Item":
                    return rs232Panel;

                case "dateTimeItem":
                    return dateTimePanel;

                case "localStorageItem":
                    return localStoragePanel;

                case "otherItem":
                    return otherPanel;

                case "emergencyItem":
                    return emergencyPanel;

                case "decodingItem":
                    return decodingPanel;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a list item name to the item itself for setting the list selection; unmatched names
        /// return null, which clears the selection.
        /// </summary>
        private object GetListViewItemByName(string name)
        {
            switch (name)
            {
                case "layoutItem":
                    return layoutItem;

                case "networkItem":
                    return networkItem;

                case "rs232Item":
                    return rs232Item;

                case "dateTimeItem":
                    return dateTimeItem;

                case "localStorageItem":
                    return localStorageItem;

                case "otherItem":
                    return otherItem;

                case "emergencyItem":
                    return emergencyItem;

                case "decodingItem":
                    return decodingItem;

                default:
                    return null;
            }
        }

        #region Configuration

        private void ConfigurationButtonClick(object sender, RoutedEventArgs e)
        {
            // Opens the popup holding the configuration create, select, edit, import and export
            // buttons.
            configurationPopup.IsOpen = true;
        }

        private void ButtonCreateConfigurationClick(object sender, RoutedEventArgs e)
        {
            Sv2DecoderSettingsViewModel viewModelMain = this.DataContext as Sv2DecoderSettingsViewModel;

            // Builds an exported configuration from the current single-unit settings, passing
            // false to CreateConfigurationToExport.
            ExportedConfiguration exportedConfiguration = viewModelMain.CreateConfigurationToExport(false);

            Sv2AllExportedConfigurationViewModel viewModelConfiguration = new Sv2AllExportedConfigurationViewModel(viewModelMain);

            // The new entry is named "User Defined" and is linked to the user-defined
            // configurations of the wrapping view model.
            Sv2ExportedConfigurationViewModel viewModelActiveConfiguration = new Sv2ExportedConfigurationViewModel(exportedConfiguration, "User Defined", true, true, true, Sv2ExportedConfigurationInvalidSettings.None, viewModelConfiguration.UserDefinedConfigurations);

            // The controller is resolved from the Autofac container and refreshed, so the names
            // collected next are current.
            ExportedConfigurationControllerBase configurationController = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>();
            configurationController.RefreshUserDefined();
            List<string> existingConfigurationNames = new List<string>();
            foreach (ExportedConfiguration configuration in configurationController.UserDefined)
            {
                existingConfigurationNames.Add(configuration.Name);
            }

            // The dialog receives both the new configuration and the names of existing
            // user-defined configurations.
            MainWindow.ShowModalDialog(new Sv2ConfigurationCreate(viewModelActiveConfiguration, existingConfigurationNames) { Owner = Application.Current.MainWindow, });
        }
        
        private void ButtonSelectConfigurationClick(object sender, RoutedEventArgs e)
        {
            // Select, edit and export each wrap the single-unit view model in a new view model and
            // show their dialog modally over the main window.
            MainWindow.ShowModalDialog(new Sv2ConfigurationSelect(new Sv2AllExportedConfigurationViewModel(this.DataContext as Sv2DecoderSettingsViewModel)) { Owner = Application.Current.MainWindow, });
        }

        private void ButtonEditConfigurationClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowModalDialog(new Sv2ConfigurationEdit(new Sv2AllExportedConfigurationViewModel(this.DataContext as Sv2DecoderSettingsViewModel)) { Owner = Application.Current.MainWindow, });
        }

        private void ButtonImportConfigurationClick(object sender, RoutedEventArgs e)
        {
            // Import uses its own view model built from the single-unit view model rather than the
            // shared one.
            MainWindow.ShowModalDialog(new Sv2ConfigurationImportView(new Sv2ConfigurationImportViewModel(this.DataContext as Sv2DecoderSettingsViewModel)) { Owner = Application.Current.MainWindow, });
        }

        private void ButtonExportConfigurationClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowModalDialog(new Sv2ConfigurationExportView(new Sv2AllExportedConfigurationViewModel(this.DataContext as Sv2DecoderSettingsViewModel)) { Owner = Application.Current.MainWindow, });
        }
        #endregion Configuration
    }
}
