using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AppAndDevice;
using AppCommon.Util;
using AppCommon.ViewModels;

namespace AppWindows
{
    /// <summary>
    /// The main window: the device list, the settings or details view of the selected units, the
    /// white-list and user-management pages, and the Apply / Undo changes / Cancel buttons of
    /// <see cref="IMainWindowControl"/>.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel viewModel;
        private readonly ClientSettings clientSettings;

        /// <summary>
        /// Created on first use: its constructor needs this window.
        /// </summary>
        private Sv2UsersManagementView usersManagementView;

        private OnBoardingView onBoardingView;
        private OnBoardingViewModel onBoardingViewModel;

        /// <summary>
        /// Set when the view model offers a settings page for the selection last made, so that a
        /// cancel while that page is being opened is followed too.
        /// </summary>
        private bool settingsOffered;

        public MainWindow(MainWindowViewModel viewModel, ClientSettings clientSettings)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            this.clientSettings = clientSettings;
            DataContext = viewModel;
            viewModel.NetworkBandwidthTestViewModel.NetworkBandwidthTestCompleted += NetworkBandwidthTestCompleted;
            viewModel.PropertyChanged += ViewModelPropertyChanged;

            // The password window opens for each request, owned by this window.
            viewModel.CredentialsRequested += extio3SettingsView.OnCredentialsRequested;

            // The list shows the units that the view model's filter lets through; the filter
            // expanders open as the settings keep them.
            viewModel.DevicesFilter.FilterResultsChanged += (sender, e) => ((CollectionViewSource)Resources["groupedDevices"]).View?.Refresh();
            BindingOperations.SetBinding(statusFilterExpander, Expander.IsExpandedProperty, new Binding(nameof(ClientSettings.IsStatusFilterExpanded)) { Source = clientSettings, Mode = BindingMode.TwoWay });
            BindingOperations.SetBinding(permissionsFilterExpander, Expander.IsExpandedProperty, new Binding(nameof(ClientSettings.IsPermissionsFilterExpanded)) { Source = clientSettings, Mode = BindingMode.TwoWay });

            if (clientSettings.DetailsViewHeight > 0)
            {
                detailsRow.Height = new GridLength(clientSettings.DetailsViewHeight);
            }

            // The pane starts on the no-selection view, expanded as the settings keep it.
            ShowDetailsView(null);

            // The last geometry, when one was saved, is restored.
            if (clientSettings.LastWindowPositionSaved)
            {
                Left = clientSettings.LeftWindowPosition;
                Top = clientSettings.TopWindowPosition;
                Width = clientSettings.LastWindowWidth;
                Height = clientSettings.LastWindowHeight;
                WindowState = clientSettings.IsWindowMaximized ? WindowState.Maximized : WindowState.Normal;
            }
        }

        /// <summary>
        /// Shows <paramref name="dialog"/> modally, owned by the application's main window.
        /// </summary>
        public static bool? ShowModalDialog(Window dialog)
        {
            return ShowModalDialog(dialog, Application.Current?.MainWindow);
        }

        /// <summary>
        /// Shows <paramref name="dialog"/> modally, owned by <paramref name="owner"/> (none when it
        /// is the dialog itself or has not been shown yet).
        /// </summary>
        public static bool? ShowModalDialog(Window dialog, Window owner)
        {
            if (owner != null && owner != dialog && owner.IsLoaded)
            {
                dialog.Owner = owner;
            }

            return dialog.ShowDialog();
        }

        /// <summary>
        /// Cancels the changes of the page shown; also called by the Back button of App.xaml.
        /// </summary>
        public void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            viewModel.InvokeCancel();
        }

        /// <summary>
        /// Follows the view model's cancel, from the Cancel button or from the page's own view
        /// model, also while the page is being opened: once the page, if any, is shown, it is
        /// hidden and no unit stays selected. A selection that offers no page is left as it is.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.CurrentSettingsViewModel) && viewModel.CurrentSettingsViewModel != null)
            {
                settingsOffered = true;
            }
            else if (e.PropertyName == nameof(MainWindowViewModel.CurrentlyDisplayedSettingPage)
                && viewModel.CurrentlyDisplayedSettingPage == SettingPageCategory.None
                && (settingsOffered || pageHost.Children.Cast<UIElement>().Any(page => page.Visibility == Visibility.Visible)))
            {
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    HidePages();
                    deviceListView.UnselectAll();
                }));
            }
        }

        private void ApplyButtonClick(object sender, RoutedEventArgs e)
        {
            viewModel.ExecuteApplyOnUIThread();
        }

        private void UndoChangesButtonClick(object sender, RoutedEventArgs e)
        {
            viewModel.UndoChanges();
        }

        /// <summary>
        /// The view model activates the settings of the selected units; the view of the settings
        /// view model it then offers is shown.
        /// </summary>
        private void DeviceListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedDevices = SelectDeviceTypeOfMixedSelection(deviceListView.SelectedItems.Cast<DeviceTileViewModel>().ToList());
            HidePages();
            settingsOffered = false;
            viewModel.SelectDevices(selectedDevices);
            ShowSettingsView(viewModel.CurrentSettingsViewModel, selectedDevices);
            ShowDetailsView(viewModel.CurrentDetailsViewModel);
        }

        /// <summary>
        /// Transmitters and receivers selected together: the device type window asks which settings
        /// to open, and the tiles of that kind are kept. Any other selection, or a cancelled
        /// window, is kept whole (a mixed one shows no page).
        /// </summary>
        private List<DeviceTileViewModel> SelectDeviceTypeOfMixedSelection(List<DeviceTileViewModel> devices)
        {
            bool IsOf(DeviceTileViewModel device, string urn) => device.LastSnapshot?.Urn == urn;
            if (!devices.Any(d => IsOf(d, KVMClient.UnitURN.Extio3Tx)) || !devices.Any(d => IsOf(d, KVMClient.UnitURN.Extio3Rx))
                || !devices.All(d => IsOf(d, KVMClient.UnitURN.Extio3Tx) || IsOf(d, KVMClient.UnitURN.Extio3Rx)))
            {
                return devices;
            }

            var window = new DeviceTypeSelectionWindow(AppCommon.StringProvider.LoadString("MultiSettingsTitle"),
                                                       AppCommon.StringProvider.LoadString("MultiUnitSettingsMixedSelection"),
                                                       AppCommon.StringProvider.LoadString("MultiUnitSettingsMixedSelectionContent"));
            ShowModalDialog(window, this);
            if (window.Result != MessageWindowResult.Ok)
            {
                return devices;
            }

            string chosenUrn = window.DeviceType == Extio3.Types.DeviceType.Receiver ? KVMClient.UnitURN.Extio3Rx : KVMClient.UnitURN.Extio3Tx;
            return devices.Where(d => IsOf(d, chosenUrn)).ToList();
        }

        private void GroupedDevicesFilter(object sender, FilterEventArgs e)
        {
            e.Accepted = !viewModel.DevicesFilter.FilterEnabled || viewModel.DevicesFilter.FilteredDevices.Contains(e.Item as DeviceTileViewModel);
        }

        private void SearchDevicesTextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.DevicesFilter.ProvideStringToFilter(searchDevicesTextBox.Text);
        }

        /// <summary>
        /// A state toggle (its Tag is the state) adds or removes that state from the filter.
        /// </summary>
        private void StatusFilterClick(object sender, RoutedEventArgs e)
        {
            viewModel.DevicesFilter.ToggleAccessibilityFilter((Accessibility)((FrameworkElement)sender).Tag);
        }

        /// <summary>
        /// A permission toggle (its Tag is the permission) adds or removes it from the filter.
        /// </summary>
        private void PermissionsFilterClick(object sender, RoutedEventArgs e)
        {
            viewModel.DevicesFilter.TogglePermissionsFilter((DevicePermissions)((FrameworkElement)sender).Tag);
        }

        /// <summary>
        /// Collapses every page. Each view detaches from its view model when it is hidden, so a
        /// view is always hidden before it gets another view model.
        /// </summary>
        private void HidePages()
        {
            if (sv2DecoderSettingsView.Visibility == Visibility.Visible)
            {
                ((ISv2DecoderSettingsView)sv2DecoderSettingsView).CloseView();
            }

            foreach (UIElement page in pageHost.Children)
            {
                page.Visibility = Visibility.Collapsed;
            }
        }

        private void ShowSettingsView(object settingsViewModel, IList<DeviceTileViewModel> selectedDevices)
        {
            switch (settingsViewModel)
            {
                case Sv2DecoderSettingsViewModel _:
                case Sv2DecoderMultiSettingsViewModel _:
                    sv2DecoderSettingsView.DataContext = settingsViewModel;
                    ((ISv2DecoderSettingsView)sv2DecoderSettingsView).OpenView(selectedDevices[0]);
                    return;
                case Sv2EncoderSettingsViewModel _:
                    sv2EncoderSettingsView.IsMultiUnit = settingsViewModel is Sv2MultiEncoderSettingsViewModel;
                    ShowPage(sv2EncoderSettingsView, settingsViewModel);
                    return;
                case MaevexEncoderSettingsViewModel _:
                    maevexEncoderSettingsView.IsMultiUnit = settingsViewModel is MaevexMultiEncoderSettingsViewModel;
                    ShowPage(maevexEncoderSettingsView, settingsViewModel);
                    return;
                case MaevexDecoderSettingsViewModel _:
                    maevexDecoderSettingsView.IsMultiUnit = settingsViewModel is MaevexMultiDecoderSettingsViewModel;
                    ShowPage(maevexDecoderSettingsView, settingsViewModel);
                    return;
                case MultiExtio3SettingsViewModel _:
                    extio3SettingsView.IsMultiUnit = true;
                    ShowPage(extio3SettingsView, settingsViewModel);
                    return;
                case Extio3SettingsViewModelBase _:
                    extio3SettingsView.IsMultiUnit = false;
                    ShowPage(extio3SettingsView, settingsViewModel);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Shows the details pane's view of <paramref name="detailsViewModel"/>, or the
        /// no-selection view when there is none; the pane is expanded as the settings keep it.
        /// </summary>
        private void ShowDetailsView(object detailsViewModel)
        {
            foreach (UIElement view in detailsHost.Children)
            {
                view.Visibility = Visibility.Collapsed;
            }

            switch (detailsViewModel)
            {
                case TxDetailsViewModel _:
                    ShowDetails(txDetailsView, TxDetailsView.IsExpandedProperty, detailsViewModel);
                    return;
                case RxDetailsViewModel _:
                    ShowDetails(rxDetailsView, RxDetailsView.IsExpandedProperty, detailsViewModel);
                    return;
                case Sv2DecoderDetailsViewModel _:
                    ShowDetails(maevexDecoderDetailsView, MaevexDecoderDetailsView.IsExpandedProperty, detailsViewModel);
                    return;
                case GarvevikUnknownDetailsViewModel _:
                    ShowDetails(maevexUnknownDetailsView, MaevexUnknownDetailsView.IsExpandedProperty, detailsViewModel);
                    return;
                default:
                    ShowDetails(noSelectionDetailsView, NoSelectionDetailsView.IsExpandedProperty, null);
                    return;
            }
        }

        private void ShowDetails(FrameworkElement view, DependencyProperty isExpandedProperty, object detailsViewModel)
        {
            // Bound anew each time, so the view reads the state another view may have changed.
            BindingOperations.SetBinding(view, isExpandedProperty, new Binding(nameof(ClientSettings.IsDetailsExpanded)) { Source = clientSettings, Mode = BindingMode.TwoWay });
            ShowPage(view, detailsViewModel);
        }

        /// <summary>
        /// A group's expander takes the state the settings keep for its group (the group name).
        /// </summary>
        private void GroupExpanderLoaded(object sender, RoutedEventArgs e)
        {
            var expander = (Expander)sender;
            object group = (expander.DataContext as CollectionViewGroup)?.Name;
            if (group != null && clientSettings.UIGroupExpandedState.TryGetValue(group, out bool isExpanded))
            {
                expander.IsExpanded = isExpanded;
            }
        }

        private void GroupExpanderExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
            var expander = (Expander)sender;
            object group = (expander.DataContext as CollectionViewGroup)?.Name;
            if (group != null)
            {
                clientSettings.UIGroupExpandedState[group] = expander.IsExpanded;
                // A change the settings' counter does not see.
                clientSettings.NotifyChange();
            }
        }

        private static void ShowPage(FrameworkElement page, object pageViewModel)
        {
            page.DataContext = pageViewModel;
            page.Visibility = Visibility.Visible;
        }

        private void WhiteListButtonClick(object sender, RoutedEventArgs e)
        {
            ShowWhiteList();
        }

        private void ShowWhiteList()
        {
            deviceListView.UnselectAll();
            HidePages();
            viewModel.ActivateWhiteListManagement(clientSettings.UIGroupOrder.ToList(), true);
            whiteListManagementView.Visibility = Visibility.Visible;
        }

        private void UsersButtonClick(object sender, RoutedEventArgs e)
        {
            ShowUsersManagement();
        }

        private async void ShowUsersManagement()
        {
            deviceListView.UnselectAll();
            HidePages();
            if (usersManagementView == null)
            {
                usersManagementView = new Sv2UsersManagementView(this) { DataContext = viewModel.Sv2UsersManagementViewModel };
                usersManagementHost.Content = usersManagementView;
            }

            await viewModel.StartSV2UsersManagementMonitorAsync(true);
            usersManagementHost.Visibility = Visibility.Visible;
        }

        private void AddUnitsButtonClick(object sender, RoutedEventArgs e)
        {
            ShowModalDialog(new UnitDiscoveryWindow(this, new UnitDiscoveryViewModel()), this);
        }

        /// <summary>
        /// Moves the selected units into a new group of the entered name.
        /// </summary>
        private void NewGroupButtonClick(object sender, RoutedEventArgs e)
        {
            var window = new NewGroupNameWindow();
            if (ShowModalDialog(window, this) == true)
            {
                foreach (DeviceTileViewModel device in deviceListView.SelectedItems.Cast<DeviceTileViewModel>().ToList())
                {
                    device.Group = window.groupNameTextEdit.Text.Trim();
                }

                viewModel.Devices.Sort();
            }
        }

        /// <summary>
        /// Lists the IP addresses of the units in the group of the selected unit.
        /// </summary>
        private void GroupIpListButtonClick(object sender, RoutedEventArgs e)
        {
            if (deviceListView.SelectedItem is DeviceTileViewModel selected)
            {
                var addresses = viewModel.Devices
                    .Where(device => device.Group == selected.Group)
                    .Select(device => device.CommonDeviceProperties.IPAddress);
                var window = new IPGroupListWindow { Title = selected.Group };
                window.FillIpList(string.Join(System.Environment.NewLine, addresses));
                ShowModalDialog(window, this);
            }
        }

        private void BandwidthTestButtonClick(object sender, RoutedEventArgs e)
        {
            ShowModalDialog(new NetworkBandwidthTestView(this) { DataContext = viewModel.NetworkBandwidthTestViewModel }, this);
        }

        /// <summary>
        /// The test window closes when the test starts; its result is shown when the test ends.
        /// </summary>
        private void NetworkBandwidthTestCompleted(object sender, NetworkBandwidthTestEventArgs e)
        {
            var result = viewModel.NetworkBandwidthTestViewModel.LastResult;
            UIHelper.ShowMessage(AppCommon.StringProvider.LoadString("NetworkBandwidthWindowTitle"),
                                 e.TransmitterName + " - " + e.ReceiverName,
                                 result == null
                                     ? AppCommon.StringProvider.LoadString("NetworkBandwidthTestAbortedTitle")
                                     : string.Format(AppCommon.StringProvider.LoadString("NetworkBandwidthTestResults_Format"),
                                                     $"{result.MaximumMeasuredBandwidth} MB/s, {result.MeasuredPing} ms"),
                                 result == null ? UIHelper.ImageSourceError : UIHelper.ImageSourceInfo,
                                 this);
        }

        private void OnBoardingButtonClick(object sender, RoutedEventArgs e)
        {
            ShowOnBoarding();
        }

        /// <summary>
        /// Shows the getting-started checklist; its view model is activated only when it is not
        /// active (a second activation would subscribe its handlers twice).
        /// </summary>
        public void ShowOnBoarding()
        {
            if (onBoardingView == null)
            {
                onBoardingViewModel = new OnBoardingViewModel();
                onBoardingView = new OnBoardingView(this) { DataContext = onBoardingViewModel };
                onBoardingView.UserInterfaceRequested += onBoardingViewModel.ProcessUpdate;
                onBoardingView.UserInterfaceRequested += OnBoardingUserInterfaceRequested;
            }

            if (!onBoardingViewModel.IsActive)
            {
                onBoardingViewModel.Activate(viewModel);
            }

            onBoardingView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the page of the checklist entry that was clicked.
        /// </summary>
        private void OnBoardingUserInterfaceRequested(object sender, EventArgs<OnBoardingSettingsType> e)
        {
            switch (e.Value)
            {
                case OnBoardingSettingsType.SetAdminPassword:
                    viewModel.RequestCredentials();
                    break;
                case OnBoardingSettingsType.UserManagement:
                    ShowUsersManagement();
                    break;
                // Taking possession ends on the white list, which the onboarding view model activates.
                case OnBoardingSettingsType.DevicePossession:
                case OnBoardingSettingsType.Whitelist:
                    ShowWhiteList();
                    break;
            }
        }

        private void HelpButtonClick(object sender, RoutedEventArgs e)
        {
            UIHelper.ShowHelpFile(this);
        }

        /// <summary>
        /// Keeps the window geometry in the client settings (App saves them) and closes the
        /// onboarding window for good.
        /// </summary>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            clientSettings.IsWindowMaximized = WindowState == WindowState.Maximized;
            clientSettings.LeftWindowPosition = RestoreBounds.Left;
            clientSettings.TopWindowPosition = RestoreBounds.Top;
            clientSettings.LastWindowWidth = RestoreBounds.Width;
            clientSettings.LastWindowHeight = RestoreBounds.Height;
            clientSettings.LastWindowPositionSaved = true;
            clientSettings.DetailsViewHeight = detailsRow.ActualHeight;

            onBoardingView?.CloseWindow();
        }
    }
}
