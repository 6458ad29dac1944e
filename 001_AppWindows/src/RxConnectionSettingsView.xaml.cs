/*
 * Code-behind for a page that lists RX sources and lets the user connect to or disconnect from
 * one. Each time the page becomes visible with an RxSettingsViewModel, it activates and
 * synchronizes the sources view model with the latest snapshot and attaches SourceFilter to the
 * list's default collection view. Typing in the search box refreshes that view so the filter runs
 * again against the box text. The connect and disconnect handlers set ConnectionChanging around
 * the async call, turn some exceptions into Result values and show a warning dialog for any failed
 * or null result.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;
using Extio3.Types;
using NLog;
using ServiceStack;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for RxConnectionSettingsView.xaml
    /// </summary>
    public partial class RxConnectionSettingsView
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Thumbnail which is shown if RX is disconnected
        /// </summary>
        public const string ThumbnailFileName = "DisconnectedThumbnail.png";

        /// <summary>
        /// Assigned only in OnInitialized, so it is null until the control has been initialized.
        /// </summary>
        public BitmapImage DisconnectedThumbnail { get; private set; }

        public RxConnectionSettingsView()
        {
            InitializeComponent();
            // Fires on every show and hide; the handler acts only when the page becomes visible.
            IsVisibleChanged += RxConnectionSettingsView_IsVisibleChanged;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            try
            {
                // The URI is the base directory joined directly to the file name, which relies on
                // BaseDirectory ending in a separator, e.g. "C:\App\" +
                // "DisconnectedThumbnail.png"; only a FileNotFoundException leads to the fallback,
                // and any other load error leaves OnInitialized.
                DisconnectedThumbnail = new BitmapImage(new Uri(string.Concat(AppDomain.CurrentDomain.BaseDirectory, ThumbnailFileName), UriKind.Absolute));
            }
            catch (FileNotFoundException)
            {
                Log.Info("Customizable thumbnail file not found for RX Connections page, disconnected thumbnail: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ThumbnailFileName));
                // Pack URI for the copy of the image built into the application as a resource.
                DisconnectedThumbnail = new BitmapImage(new Uri($"pack://application:,,,/Images/DisconnectedThumbnail.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void RxConnectionSettingsView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = GetViewModel();

            // NewValue holds the new IsVisible value, so hiding the page does nothing here.
            if ((bool) e.NewValue)
            {
                if (vm is RxSettingsViewModel rxSettingsViewModel)
                {
                    // Activation with the main window control and snapshot comes before
                    // Synchronize, and both run again on every show.
                    rxSettingsViewModel.SourcesViewModel.ActivateViewModel(rxSettingsViewModel.MainWindowControl, rxSettingsViewModel.LatestSnapshot);

                    rxSettingsViewModel.SourcesViewModel.Synchronize(vm.LatestSnapshot);

                    // Attached here, once the page has its view model (it is loaded with the main
                    // window, before it has one). The filter is attached to the shared default view
                    // of ItemsSource, so every control bound to that same source sees it too.
                    if (System.Windows.Data.CollectionViewSource.GetDefaultView(rxSourceList.ItemsSource) is System.Windows.Data.CollectionView sourcesView)
                    {
                        // Reassigned on each show; setting Filter makes the view evaluate every
                        // item again.
                        sourcesView.Filter = SourceFilter;
                    }
                }
            }
        }

        private async void DisconnectButtonClick(object sender, RoutedEventArgs e)
        {
            var result = new Result(ResultValue.InternalError, "Disconnect", "Viewmodel is null.");
            var vm = GetViewModel();
            // The same object as vm; vm is kept for the device UUID used in the error results
            // below.
            var rxVm = GetViewModel() as RxSettingsViewModel;
            if (rxVm != null)
            {
                // Stays true through the disconnect and any error dialog, and is reset only once
                // the dialog has been handled.
                rxVm.ConnectionChanging = true;

                try
                {
                    result = await rxVm.DisconnectAsync();
                }
                catch (Exception exception)
                {
                    // Case order matters: ArgumentNullException derives from ArgumentException, so
                    // it must be tested first, and the timeout WebException case must precede the
                    // general WebException case; other exception types are rethrown.
                    switch (exception)
                    {
                        case ArgumentNullException ane:
                            result = new Result(ResultValue.INVALIDARGUMENT, vm.CommonDeviceProperties.Uuid, ane.ToString()?.Trim());
                            break;
                        case ArgumentException ae:
                            result = new Result(ResultValue.INVALIDSTATE, vm.CommonDeviceProperties.Uuid, ae.ToString()?.Trim());
                            break;
                        case WebException we when we.Status == WebExceptionStatus.Timeout:
                            result = new Result(ResultValue.CONNUUIDTIMEOUT, vm.CommonDeviceProperties.Uuid);
                            break;
                        case WebException we:
                            result = new Result(ResultValue.HTTPNOTOK, vm.CommonDeviceProperties.Uuid, we.ToString()?.Trim());
                            break;
                        case WebServiceException ex:
                            result = new Result(ResultValue.HTTPNOTOK, vm.CommonDeviceProperties.Uuid, ex.ToString()?.Trim());
                            break;
                        default:
                            throw;
                    }
                }

                // A null result counts as a failure and is replaced by an InternalError result
                // before the dialog is built.
                if (result == null || !result.IsSuccess)
                {
                    result = result ?? new Result(ResultValue.InternalError, "Disconnect", "Result is null.");
                    // Resource key for the message: a CONNUUIDTIMEOUT result gives
                    // "ApplyTimedOut", and every other failure gives "ApplyFailed".
                    var resultCode = "ApplyFailed";
                    if (result != null && result.Value == ResultValue.CONNUUIDTIMEOUT)
                        resultCode = "ApplyTimedOut";

                    UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                        StringProvider.LoadString(resultCode),
                        StringProvider.GetResultValueDescription(result.Value), UIHelper.ImageSourceWarning,
                        Application.Current.MainWindow, technicalDetails: StringProvider.GetErrorMessageFromResult(result));
                }

                rxVm.ConnectionChanging = false;
            }
        }

        private async void ConnectButtonClick(object sender, RoutedEventArgs e)
        {
            var result = new Result(ResultValue.InternalError, "Connect", "Viewmodel is null.");

            var rxVm = GetViewModel() as RxSettingsViewModel;
            if (rxVm != null)
            {
                rxVm.ConnectionChanging = true;

                // The id depends on the selected item's type: an aggregation uses its ConnectionId
                // and a transmitter uses its device UUID; with no selection or another type, an
                // empty string goes to ConnectAsync.
                var item = rxSourceList.SelectedItem;
                var connectionId = string.Empty;

                if (item is RxAggregationSourceViewModel aggregationItem)
                {
                    connectionId = aggregationItem.ConnectionId;
                }
                else if (item is RxTransmitterSourceViewModel transmitterItem)
                {
                    connectionId = transmitterItem.CommonDeviceProperties.Uuid;
                }

                // Only a WebException becomes a Result here; any other exception leaves the
                // handler.
                try
                {
                    result = await rxVm.ConnectAsync(connectionId);
                }
                catch (WebException we)
                {
                    result = new Result(ResultValue.HTTPNOTOK, "ConnectAsync", we.ToString());
                }

                if (result == null || !result.IsSuccess)
                {
                    result = result ?? new Result(ResultValue.InternalError, "Connect", "Result is null.");
                    // CONNUUIDTIMEOUT maps to "ConnectTimedOut", CONNUUIDINVALIDARGUMENT to
                    // "ConnectNotInWhitelist", and anything else to "ConnectFailed".
                    var resultCode = "ConnectFailed";
                    if (result != null && result.Value == ResultValue.CONNUUIDTIMEOUT)
                        resultCode = "ConnectTimedOut";
                    else if (result != null && result.Value == ResultValue.CONNUUIDINVALIDARGUMENT)
                        resultCode = "ConnectNotInWhitelist";

                    UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                        StringProvider.LoadString(resultCode),
                        StringProvider.GetResultValueDescription(result.Value), UIHelper.ImageSourceWarning,
                        Application.Current.MainWindow, technicalDetails: StringProvider.GetErrorMessageFromResult(result));
                }

                rxVm.ConnectionChanging = false;
            }
        }

        private void RxSourceList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (GetViewModel() is RxSettingsViewModel rxSettingsViewModel)
                {
                    // Each time the list is shown, the selection is reset to the view model's
                    // default item.
                    rxSourceList.SelectedItem = rxSettingsViewModel.SourcesViewModel.DefaultItemToSelect;
                }
            }
        }

        private void SearchRxSourcesTextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh runs SourceFilter over every item using the new search text.
            System.Windows.Data.CollectionViewSource.GetDefaultView(rxSourceList.ItemsSource).Refresh();
        }

        private bool SourceFilter(object item)
        {
            // Empty text keeps all items; otherwise the match is a case-insensitive substring of
            // Name, e.g. "rx" keeps "Studio RX 2". Items are treated as RxSourceViewModel.
            return (string.IsNullOrEmpty(searchRxSourcesTextBox.Text) || (item as RxSourceViewModel).Name.IndexOf(searchRxSourcesTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void ClearTextFilterButton(object sender, RoutedEventArgs e)
        {
            // Setting Text raises the box's TextChanged event like typing does.
            searchRxSourcesTextBox.Text = string.Empty;
        }

        private void LayoutDiffersImageButton_Click(object sender, RoutedEventArgs e)
        {
            // Information dialog with no image, explaining that the physical layout differs.
            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("RxConnectionSettings_PhysicalLayoutDiffersMessage"), StringProvider.LoadString("RxConnectionSettings_PhysicalLayoutDiffersDetails"), null, Application.Current.MainWindow);
        }
    }
}
