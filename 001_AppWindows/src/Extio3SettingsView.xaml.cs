/*
 * Code-behind for a settings page that shows either one device's settings or a multi-unit group's
 * settings, depending on which view model type sits in DataContext. Showing and hiding the control
 * drives its lifecycle: on show it attaches handlers to the view model's change, prompt and
 * notification events and synchronizes, and on hide it detaches them and resets. A list of named
 * items picks which panel is visible, and the most recent panel to be shown has its size bound to
 * the dock panel's actual size. An aggregation editor is created on demand and removed again, and
 * configurations are imported, exported and saved through a controller resolved from the IoC
 * container. Apply operations are bracketed by a progress splash or a progress monitor, and
 * failures are reported in message windows.
 */
using AppAndDevice;
using AppCommon;
using AppCommon.Interfaces;
using AppCommon.Util;
using AppCommon.ViewModels;
using Autofac;
using DevExpress.Xpf.Editors;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for Extio3SettingsView.xaml
    /// </summary>
    public partial class Extio3SettingsView : UserControl
    {
        /// <summary>
        /// UpdateEnableState starts false and becomes true only while a multi-unit page is visible.
        /// The visibility handler is attached here, so every show and every hide of the control
        /// runs the subscribe and unsubscribe logic in OnIsVisibleChanged.
        /// </summary>
        public Extio3SettingsView()
        {
            UpdateEnableState = false;
            this.InitializeComponent();
            IsVisibleChanged += OnIsVisibleChanged;
            // HotkeyBox is a named XAML element, so this assignment has to follow
            // InitializeComponent.
            HotkeyBox.EmptyHotKeyText = StringProvider.LoadString("Hotkey_Empty");
        }

        /// <summary>
        /// Both names are looked up in the application's base directory in OnInitialized. If either
        /// file is missing, a packaged image is used in its place.
        /// </summary>
        public const string TxBoardImageFileName = "TransmitterBoard.png";
        public const string TxApplianceImageFileName = "TransmitterAppliance.png";
        /// <summary>
        /// Both images are assigned once, in OnInitialized; the private setters keep outside code
        /// from replacing them.
        /// </summary>
        public BitmapImage TransmitterBoardImage { get; private set; }
        public BitmapImage TransmitterApplianceImage { get; private set; }
        /// <summary>
        /// Chooses the handler set in OnIsVisibleChanged and the device type used by the import
        /// compatibility check. Because it is a dependency property, it can be set from XAML or
        /// through a binding.
        /// </summary>
        public bool IsMultiUnit
        {
            get { return (bool)GetValue(IsMultiUnitProperty); }
            set { SetValue(IsMultiUnitProperty, value); }
        }

        public bool UpdateEnableState
        {
            get { return (bool)GetValue(UpdateEnableStateProperty); }
            set { SetValue(UpdateEnableStateProperty, value); }
        }

        /// <summary>
        /// Copied from the multi-unit view model when the page is shown and after each master
        /// selection. It is not refreshed at any other time.
        /// </summary>
        public bool IsDeviceInVpnModePresent
        {
            get { return (bool)GetValue(IsDeviceInVpnModePresentProperty); }
            set { SetValue(IsDeviceInVpnModePresentProperty, value); }
        }

        /// <summary>
        /// All three properties are registered without metadata, so each defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsMultiUnitProperty =
            DependencyProperty.Register("IsMultiUnit", typeof(bool), typeof(Extio3SettingsView));

        public static readonly DependencyProperty UpdateEnableStateProperty =
           DependencyProperty.Register("UpdateEnableState", typeof(bool), typeof(Extio3SettingsView));

        public static readonly DependencyProperty IsDeviceInVpnModePresentProperty =
           DependencyProperty.Register("IsDeviceInVpnModePresent", typeof(bool), typeof(Extio3SettingsView));

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Non-null only while the "settings changed" notice is showing. OnNotifySettingsChanged
        /// uses this to avoid starting a second timer.
        /// </summary>
        private Timer settingsChangedPopupTimer;
        /// <summary>
        /// Created anew by each OpenAggregationEditor call and cleared by RemoveEditor, so page
        /// switches set its visibility only while an editor is shown.
        /// </summary>
        private RxAggregationEditorView aggregationsEditor;
        /// <summary>
        /// Latch that lets only the first multi-unit prompt open the external-changes popup. It is
        /// cleared on show, on hide, and when the user imports or discards the changes.
        /// </summary>
        private bool isFirstUnitChecked;


        /// <summary>
        /// Hides the aggregation list and adds a new editor to the dock panel. BeginEdit is called
        /// and the editor gets a DataContext only when the view model is an RxSettingsViewModel;
        /// sourceViewModel, which may be null, is passed to BeginEdit unchanged.
        /// </summary>
        public void OpenAggregationEditor(RxAggregationSourceViewModel sourceViewModel = null)
        {
            var viewModel = GetViewModel();
            aggregationsPanel.Visibility = Visibility.Collapsed;

            aggregationsEditor = new RxAggregationEditorView();
            aggregationsEditor.Visibility = Visibility.Visible;
            // The editor's Width and Height follow the dock panel's ActualWidth and ActualHeight,
            // so it resizes along with the page.
            aggregationsEditor.SetBinding(WidthProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualWidth") });
            aggregationsEditor.SetBinding(HeightProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualHeight") });
            settingsDockPanel.Children.Add(aggregationsEditor);

            if (viewModel is RxSettingsViewModel rxViewModel)
            {
                rxViewModel.AggregationsViewModel.BeginEdit(sourceViewModel);
                aggregationsEditor.DataContext = rxViewModel;
            }
        }

        /// <summary>
        /// EndEdit runs before RemoveEditor because RemoveEditor re-applies the panel selection.
        /// That step shows aggregationsPanel only when EditInProgress is false, so the edit has to
        /// be over first.
        /// </summary>
        public void CloseAggregationEditor(bool acceptChanges = false)
        {
            if (GetViewModel() is RxSettingsViewModel rxViewModel)
            {
                rxViewModel.AggregationsViewModel.EndEdit(acceptChanges);
            }
            aggregationsPanel.Visibility = Visibility.Visible;
            RemoveEditor();
        }

        /// <summary>
        /// Does nothing when no editor is open. Otherwise it detaches the editor, clears the field,
        /// and re-applies the selected list item so the visible panels match the selection again.
        /// </summary>
        public void RemoveEditor()
        {
            if (aggregationsEditor != null)
            {
                aggregationsEditor.Visibility = Visibility.Collapsed;
                settingsDockPanel.Children.Remove(aggregationsEditor);
                aggregationsEditor = null;
                // If the selected item is not a ListViewItem, the cast yields null and the handler
                // changes nothing.
                ListViewItem_KeyDownAndMouseDownHandler(settingsList.SelectedItem as ListViewItem);
            }
        }

        /// <summary>
        /// Each transmitter image is first loaded as an absolute file URI under the base directory.
        /// A FileNotFoundException falls back to a pack URI resource built into the application. No
        /// other exception is caught here.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            try
            {
                TransmitterApplianceImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + TxApplianceImageFileName, UriKind.Absolute));
            }
            catch (FileNotFoundException)
            {
                Log.Info("Customizable image file not found for TX appliances: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TxApplianceImageFileName));
                TransmitterApplianceImage = new BitmapImage(new Uri(String.Format("pack://application:,,,{0}", "/Images/appliance.png"), UriKind.RelativeOrAbsolute));
            }


            try
            {
                TransmitterBoardImage = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + TxBoardImageFileName, UriKind.Absolute));
            }
            catch (FileNotFoundException)
            {
                Log.Info("Customizable image file not found for TX boards: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TxBoardImageFileName));
                TransmitterBoardImage = new BitmapImage(new Uri(String.Format("pack://application:,,,{0}", "/Images/board.png"), UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree below current for an ItemsControl named
        /// containerName. It returns that control's container for itemInContainer, or null when
        /// nothing matches. When a matching control has no such container, the search does not
        /// descend into it and moves on to its siblings.
        /// </summary>
        private static ContentPresenter FindVisualItemInContainer(DependencyObject current, string containerName, object itemInContainer)
        {
            int count = VisualTreeHelper.GetChildrenCount(current);
            for (int i = 0; i < count; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(current, i);
                if (child is ItemsControl ic && ic.Name == containerName)
                {
                    // The cast yields null when the generated container is not a ContentPresenter;
                    // ContainerFromItem itself returns null when no container exists for the item.
                    var result = ic.ItemContainerGenerator.ContainerFromItem(itemInContainer) as ContentPresenter;
                    if (result != null)
                    {
                        return result;
                    }
                }
                else
                {
                    var result = FindVisualItemInContainer(child, containerName, itemInContainer);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The splash stays up until ChangeEndsHandler closes it, or until the hide path in
        /// OnIsVisibleChanged closes it.
        /// </summary>
        private void ChangeBeginsHandler(object sender, EventArgs e)
        {
            SplashScreenControl.Show<IndeterminateProgressSplashScreen>();
        }

        /// <summary>
        /// Closes the progress splash of ChangeBeginsHandler; an exception or a failed result is reported.
        /// </summary>
        private void ChangeEndsHandler(object sender, UnitOperationResultEventArgs e)
        {
            SplashScreenControl.Close();

            // A failure is either an exception or an SV2Result whose IsSuccess is false. For the
            // detail text, the result's error message takes priority and the exception message is
            // the fallback. A successful result with no exception shows nothing.
            if (e.Exception != null || (e.SV2Result != null && !e.SV2Result.IsSuccess))
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                    StringProvider.LoadString("ApplyFailed"),
                    e.SV2Result != null ? StringProvider.GetErrorMessageFromResult(e.SV2Result) : e.Exception.Message,
                    UIHelper.ImageSourceWarning,
                    Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// Acts only in multi-unit mode. When receivers are selected but no aggregations are, the
        /// user is asked to confirm using the clear-all warning texts. Answering No sets e.Cancel,
        /// which the raising view model receives through the CancelEventArgs.
        /// </summary>
        private void MultiChangeBeginsHandler(object sender, CancelEventArgs e)
        {
            Extio3SettingsViewModelBase viewModel = GetViewModel();

            if (IsMultiUnit)
            {
                if (viewModel is MultiExtio3SettingsViewModel multiViewModel &&
                    multiViewModel.MultiRxAggregationsViewModel.AggregationsSelectedCount == 0 &&
                    multiViewModel.MultiRxAggregationsViewModel.ReceiversSelectedCount > 0)
                {
                    e.Cancel = UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("MultiAggregations_ClearAllWarningMessage"), StringProvider.LoadString("MultiAggregations_ClearAllWarningDetails"), null, Application.Current.MainWindow, true, false, "", null) == MessageWindowResult.No;
                }
            }
        }

        /// <summary>
        /// Declared async void because it is an event handler. An exception or any SV2Result is
        /// reported as ApplyFailed. Otherwise the per-task completion info is shown in a stoppable
        /// progress monitor, and after that the multi-unit baseline is reset.
        /// </summary>
        private async void MultiChangeEndsHandlerAsync(object sender, MultiUnitOperationResultEventArgs e)
        {

            Extio3SettingsViewModelBase viewModel = GetViewModel();
            string resultKey = "ApplyFailed";

            if (e.Exception != null || e.SV2Result != null)
            {
                string msg = StringProvider.LoadString(resultKey);
                string detailsMsg = StringProvider.GetResultValueDescription(e.SV2Result.Value);
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"), msg, detailsMsg, UIHelper.ImageSourceWarning, Application.Current.MainWindow, false, false, "", StringProvider.GetErrorMessageFromResult(e.SV2Result));
            }
            else
            {
                // ShowDialog blocks until the monitor window closes, so ResetBaselineAsync runs
                // only after the user has dismissed it.
                var progressMonitor = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(e.CompletionInfoByTasks, StringProvider.LoadString("ProgressListHeader_AffectedDevices"), canStop: true), Application.Current.MainWindow);
                progressMonitor.ShowDialog();

                if (viewModel is MultiExtio3SettingsViewModel multiViewModel)
                {
                    await multiViewModel.ResetBaselineAsync();
                }
            }
        }

        /// <summary>
        /// The modal password window works on the CredentialsViewModel passed in e.Value. This
        /// handler reads no result from it.
        /// </summary>
        internal void OnCredentialsRequested(object sender, EventArgs<CredentialsViewModel> e)
        {
            Sv2PasswordWindow passwordDialog = new Sv2PasswordWindow(e.Value, Application.Current.MainWindow);
            passwordDialog.ShowDialog();
        }

        /// <summary>
        /// Shows the notice for about 2000 ms. Notifications that arrive while the timer exists do
        /// not restart it. For example, events at 0 s and 1.5 s give one notice that hides near 2
        /// s, and an event at 2.5 s shows it again.
        /// </summary>
        private void OnNotifySettingsChanged(object sender, EventArgs e)
        {
            if (settingsChangedPopupTimer == null)
            {
                panelNotifySettingsChanged.Visibility = Visibility.Visible;
                settingsChangedPopupTimer = new Timer();
                settingsChangedPopupTimer.Elapsed += (s, args) =>
                {
                    // System.Timers.Timer raises Elapsed on a worker thread unless a
                    // SynchronizingObject is set, so the visibility change is posted to the
                    // control's Dispatcher.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        panelNotifySettingsChanged.Visibility = Visibility.Collapsed;
                    }
                    ));
                    // Disabling, disposing and clearing the field stop further ticks and let the
                    // next notification create a fresh timer.
                    settingsChangedPopupTimer.Enabled = false;
                    settingsChangedPopupTimer.Dispose();
                    settingsChangedPopupTimer = null;
                };
                settingsChangedPopupTimer.Interval = 2000;
                settingsChangedPopupTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Returns DataContext typed as the common base when it is one of the three recognized view
        /// model types. Any other DataContext, including null, gives null, and the callers check
        /// for this in varying degrees.
        /// </summary>
        private Extio3SettingsViewModelBase GetViewModel()
        {
            if (DataContext is MultiExtio3SettingsViewModel)
            {
                return DataContext as MultiExtio3SettingsViewModel;
            }
            else if (DataContext is RxSettingsViewModel)
            {
                return DataContext as RxSettingsViewModel;
            }
            else if (DataContext is TxSettingsViewModel)
            {
                return DataContext as TxSettingsViewModel;
            }
            return null;
        }

        /// <summary>
        /// Single-unit prompts open the popup every time; only the multi-unit path uses the latch.
        /// </summary>
        private void OnPromptSettingsChanged(object sender, EventArgs e)
        {
            externalChangesPopup.IsOpen = true;
        }

        /// <summary>
        /// Several units can raise a prompt in turn. The latch makes only the first one open the
        /// popup until the user answers it or the page is hidden.
        /// </summary>
        private void OnMultipromptChanged(object sender, EventArgs e)
        {
            if (!isFirstUnitChecked)
            {
                isFirstUnitChecked = true;
                externalChangesPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// On show, multi-unit mode synchronizes all units and subscribes the multi handlers, while
        /// single-unit mode subscribes four handlers and synchronizes. Both modes then choose the
        /// starting panel. On hide, each mode detaches what it attached. Show and hide must stay
        /// paired, because each show adds the subscriptions again.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = GetViewModel();
            if ((bool)e.NewValue)
            {
                if (IsMultiUnit)
                {
                    if (viewModel is MultiExtio3SettingsViewModel)
                    {
                        (viewModel as MultiExtio3SettingsViewModel).SynchronizeAll();
                        (viewModel as MultiExtio3SettingsViewModel).MultiChangeBegins += MultiChangeBeginsHandler;
                        (viewModel as MultiExtio3SettingsViewModel).MultiChangeEnds += MultiChangeEndsHandlerAsync;
                        // These subscriptions go to the units present at this moment.
                        // SelectMultiUnitMaster detaches and reattaches them around UpdateMaster.
                        foreach (var unit in (viewModel as MultiExtio3SettingsViewModel).Units)
                        {
                            unit.MultiPromptSettingsChanged += OnMultipromptChanged;
                        }
                        (viewModel as MultiExtio3SettingsViewModel).MultiPromptSettingsChanged += OnMultipromptChanged;
                        IsDeviceInVpnModePresent = (viewModel as MultiExtio3SettingsViewModel).IsDeviceInVpnModePresent;
                        isFirstUnitChecked = false;
                    }
                    // Clearing the selection makes the step below pick connectionItem, so a
                    // multi-unit page always opens on the connection panel.
                    settingsList.SelectedItem = null;
                    UpdateEnableState = true;
                }
                else
                {
                    // This branch needs a non-null view model, so DataContext must be one of the
                    // types GetViewModel recognizes. The handlers are attached before Synchronize,
                    // so any of these events raised while it runs already reaches them.
                    viewModel.ChangeBegins += ChangeBeginsHandler;
                    viewModel.ChangeEnds += ChangeEndsHandler;
                    viewModel.NotifyExternalSettingsChanged += OnNotifySettingsChanged;
                    viewModel.PromptExternalSettingsChanged += OnPromptSettingsChanged;
                    viewModel.Synchronize();
                }
                // Falls back to the connection item when nothing is selected, or when the audio
                // item is selected but audio is disabled on the device. The EDID item is selected
                // again so its panel state is recomputed. Any other selection keeps its panels as
                // they were.
                var currentItem = settingsList.SelectedItem as ListViewItem;
                if (settingsList.SelectedItem == null || (currentItem.Name == "audioItem" && viewModel.AudioCurrentlyDisabledOnDevice))
                {
                    ListViewItem item = null;
                    // If no item is named connectionItem, item is null and the handler call below
                    // changes nothing.
                    item = settingsList.Items.Cast<ListViewItem>().Where(listViewItem => listViewItem.Name == "connectionItem").FirstOrDefault();
                    settingsList.SelectedItem = item;
                    ListViewItem_KeyDownAndMouseDownHandler(item);
                }
                else if (currentItem?.Name == "edidItem")
                {
                    ListViewItem item = settingsList.Items.Cast<ListViewItem>().Where(listViewItem => listViewItem.Name == "edidItem").FirstOrDefault();
                    settingsList.SelectedItem = item;
                    ListViewItem_KeyDownAndMouseDownHandler(item);
                }
            }
            else
            {
                // A hidden page takes no answer to its external-changes prompt, so the popup is
                // closed and its latch cleared, as Import and Discard do.
                isFirstUnitChecked = false;
                externalChangesPopup.IsOpen = false;
                if (IsMultiUnit)
                {
                    if (viewModel is MultiExtio3SettingsViewModel)
                    {
                        (viewModel as MultiExtio3SettingsViewModel).MultiChangeBegins -= MultiChangeBeginsHandler;
                        (viewModel as MultiExtio3SettingsViewModel).MultiChangeEnds -= MultiChangeEndsHandlerAsync;
                        foreach (var unit in (viewModel as MultiExtio3SettingsViewModel).Units)
                        {
                            unit.MultiPromptSettingsChanged -= OnMultipromptChanged;
                        }
                        (viewModel as MultiExtio3SettingsViewModel).MultiPromptSettingsChanged -= OnMultipromptChanged;
                    }
                    // The early return skips Reset and the single-unit unsubscription, which apply
                    // only to single-unit view models.
                    UpdateEnableState = false;
                    return;
                }
                // Reset runs while the handlers are still attached. The splash is then closed in
                // case a change was still in progress when the page was hidden.
                viewModel.Reset();
                viewModel.ChangeBegins -= ChangeBeginsHandler;
                viewModel.ChangeEnds -= ChangeEndsHandler;
                viewModel.NotifyExternalSettingsChanged -= OnNotifySettingsChanged;
                viewModel.PromptExternalSettingsChanged -= OnPromptSettingsChanged;
                SplashScreenControl.Close();
            }
        }

        /// <summary>
        /// Selection acts on the preview button-down. The matching button-up is marked handled, so
        /// later handlers for that routed event, including the list's own class handling, do not
        /// process it.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem_KeyDownAndMouseDownHandler(sender);
        }

        private void ListViewItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void ListViewItem_KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Key.Return is the same enum value as Key.Enter.
            if (e.Key == Key.Return || e.Key == Key.Space) // Enter or Space keys
            {
                ListViewItem_KeyDownAndMouseDownHandler(sender);
            }
        }

        /// <summary>
        /// Every panel's visibility is recomputed from the item's Name. Connection panels are split
        /// by device type, Receiver or Transmitter. Aggregations show the multi panel when the
        /// multi-unit active view model is a receiver view model. Otherwise they show the list
        /// panel, or the editor while an edit is in progress. A null sender leaves every panel
        /// unchanged.
        /// </summary>
        private void ListViewItem_KeyDownAndMouseDownHandler(object sender)
        {
            var viewModel = GetViewModel();
            var item = sender as ListViewItem;
            if (item != null)
            {
                networkPanel.Visibility = item.Name == "networkItem" ? Visibility.Visible : Visibility.Collapsed;
                rs232Panel.Visibility = item.Name == "rs232Item" ? Visibility.Visible : Visibility.Collapsed;
                dateTimePanel.Visibility = item.Name == "dateTimeItem" ? Visibility.Visible : Visibility.Collapsed;
                otherPanel.Visibility = item.Name == "otherItem" ? Visibility.Visible : Visibility.Collapsed;
                connectionRxPanel.Visibility = item.Name == "connectionItem" && viewModel != null && viewModel.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Receiver ? Visibility.Visible : Visibility.Collapsed;
                // For a multi-unit view model, the device type checked is the one in the multi
                // view model's own CommonDeviceProperties.
                if (viewModel is MultiExtio3SettingsViewModel multiViewModel && multiViewModel.ActiveViewModel is RxSettingsViewModel)
                {
                    multiAggregationsPanel.Visibility = item.Name == "aggregationsItem" && viewModel != null && viewModel.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Receiver ? Visibility.Visible : Visibility.Collapsed;
                    aggregationsPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Trace: with a TxSettingsViewModel the cast gives null, and null == false is
                    // false, so the panel collapses. With a receiver view model whose edit is in
                    // progress, EditInProgress is true, so the panel also collapses and the editor
                    // is shown below instead.
                    aggregationsPanel.Visibility = item.Name == "aggregationsItem" && ((viewModel as RxSettingsViewModel)?.AggregationsViewModel?.EditInProgress == false) && viewModel != null && viewModel.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Receiver ? Visibility.Visible : Visibility.Collapsed;
                    multiAggregationsPanel.Visibility = Visibility.Collapsed;
                }
                if (aggregationsEditor != null)
                {
                    // Uses the opposite test from aggregationsPanel, so for a single receiver with
                    // aggregationsItem selected, exactly one of the list and the editor is
                    // visible.
                    aggregationsEditor.Visibility = item.Name == "aggregationsItem" && (viewModel as RxSettingsViewModel)?.AggregationsViewModel?.EditInProgress == true && viewModel != null && viewModel.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Receiver ? Visibility.Visible : Visibility.Collapsed;
                }
                connectionTxPanel.Visibility = item.Name == "connectionItem" && viewModel != null && viewModel.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Transmitter ? Visibility.Visible : Visibility.Collapsed;
                monitorsPanel.Visibility = item.Name == "monitorsItem" ? Visibility.Visible : Visibility.Collapsed;
                usbPanel.Visibility = item.Name == "usbItem" ? Visibility.Visible : Visibility.Collapsed;
                txStreamingSettingsPanel.Visibility = item.Name == "streamingItem" ? Visibility.Visible : Visibility.Collapsed;
                audioPanel.Visibility = item.Name == "audioItem" ? Visibility.Visible : Visibility.Collapsed;
                hotkeyPanel.Visibility = item.Name == "hotkeysItem" ? Visibility.Visible : Visibility.Collapsed;
                edidManagementPanel.Visibility = item.Name == "edidItem" ? Visibility.Visible : Visibility.Collapsed;
                manualTransmittersDiscoveryPanel.Visibility = item.Name == "manualTransmittersDiscoveryItem" ? Visibility.Visible : Visibility.Collapsed;
                osdPanel.Visibility = item.Name == "osdItem" ? Visibility.Visible : Visibility.Collapsed;

                // Only the first visible panel in this chain has its size bound to the dock panel,
                // and the bindings are recreated on every selection. The connection, network,
                // RS-232, date/time, other, USB-less panels outside the chain keep their
                // layout-given size.
                if (usbPanel.Visibility == Visibility.Visible)
                {
                    usbPanel.SetBinding(WidthProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualWidth") });
                    usbPanel.SetBinding(HeightProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualHeight") });
                }
                else if (hotkeyPanel.Visibility == Visibility.Visible)
                {
                    hotkeyPanel.SetBinding(WidthProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualWidth") });
                    hotkeyPanel.SetBinding(HeightProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualHeight") });
                }
                else if (edidManagementPanel.Visibility == Visibility.Visible)
                {
                    edidManagementPanel.SetBinding(WidthProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualWidth") });
                    edidManagementPanel.SetBinding(HeightProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualHeight") });
                }
                else if (audioPanel.Visibility == Visibility.Visible)
                {
                    audioPanel.SetBinding(WidthProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualWidth") });
                    audioPanel.SetBinding(HeightProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualHeight") });
                }
                else if (aggregationsPanel.Visibility == Visibility.Visible)
                {
                    aggregationsPanel.SetBinding(WidthProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualWidth") });
                    aggregationsPanel.SetBinding(HeightProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualHeight") });
                }
                else if (multiAggregationsPanel.Visibility == Visibility.Visible)
                {
                    multiAggregationsPanel.SetBinding(WidthProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualWidth") });
                    multiAggregationsPanel.SetBinding(HeightProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualHeight") });
                }
                else if (monitorsPanel.Visibility == Visibility.Visible)
                {
                    monitorsPanel.SetBinding(WidthProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualWidth") });
                    monitorsPanel.SetBinding(HeightProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualHeight") });
                }
                else if (osdPanel.Visibility == Visibility.Visible)
                {
                    osdPanel.SetBinding(WidthProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualWidth") });
                    osdPanel.SetBinding(HeightProperty, new Binding { ElementName = "settingsDockPanel", Path = new PropertyPath("ActualHeight") });
                }
            }
        }

        /// <summary>
        /// The unit is taken from the DataContext of the element that was actually clicked, not
        /// from the sender.
        /// </summary>
        private void MultiUnitLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            SelectMultiUnitMaster(e.OriginalSource, e);
        }

        private void MultiUnitKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space) // Enter or Space keys
            {
                SelectMultiUnitMaster(e.OriginalSource, e);
            }
        }

        /// <summary>
        /// Accepts a FrameworkElement or a FrameworkContentElement as the source, since content
        /// elements such as text runs can be the original source. Choosing the current master does
        /// nothing and leaves the event unhandled. Choosing another unit asks for confirmation when
        /// there are pending multi edits, and then makes that unit the master.
        /// </summary>
        private void SelectMultiUnitMaster(object originalSource, RoutedEventArgs e)
        {
            var viewModel = GetViewModel();
            Extio3SettingsViewModelBase unitViewModel = null;
            if (originalSource is FrameworkElement element)
            {
                unitViewModel = element.DataContext as Extio3SettingsViewModelBase;
            }
            else if (originalSource is FrameworkContentElement contentElement)
            {
                unitViewModel = contentElement.DataContext as Extio3SettingsViewModelBase;
            }
            if (unitViewModel != null && viewModel != null)
            {
                if (unitViewModel.CommonDeviceProperties.Uuid != viewModel.CommonDeviceProperties.Uuid)
                {
                    // commit stays true when nothing is dirty, so the master switches without a
                    // question.
                    bool commit = true;
                    if (viewModel.IsMultiDirty == true)
                    {
                        string msg = string.Format(StringProvider.LoadString("MultiSettings_UpdateMaster"), unitViewModel.CommonDeviceProperties.FriendlyName);
                        commit = UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("MultiUnitSettings_UpdateMaster_Message"), msg, null, Application.Current.MainWindow, true, false, "", null) == MessageWindowResult.Yes;
                    }
                    var multiSettingsViewModel = viewModel as MultiExtio3SettingsViewModel;
                    if (multiSettingsViewModel != null)
                    {
                        if (commit == true)
                        {
                            // The handler is detached from the units present before UpdateMaster
                            // and attached to those present after it. This way a unit list that
                            // UpdateMaster changes ends up subscribed exactly once.
                            foreach (var unit in multiSettingsViewModel?.Units)
                            {
                                unit.MultiPromptSettingsChanged -= OnMultipromptChanged;
                            }
                            (viewModel as MultiExtio3SettingsViewModel).UpdateMaster(unitViewModel.CommonDeviceProperties.Uuid);
                            foreach (var unit in multiSettingsViewModel?.Units)
                            {
                                unit.MultiPromptSettingsChanged += OnMultipromptChanged;
                            }
                        }
                        // The VPN flag is refreshed even when the user declined the switch.
                        IsDeviceInVpnModePresent = multiSettingsViewModel.IsDeviceInVpnModePresent;
                    }
                    // The event is marked handled for any other unit, whether or not the switch
                    // went ahead.
                    e.Handled = true;
                }
            }
        }

        private void ConfigurationButtonClick(object sender, RoutedEventArgs e)
        {
            configurationPopup.IsOpen = true;
        }

        /// <summary>
        /// Saves the unit's current settings under a name in the library of user-defined
        /// configurations; the name must differ from those already saved.
        /// </summary>
        private void ButtonCreateConfigurationClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens when there is no view model or no configuration to export. The
            // existing names are read after RefreshUserDefined, so the list given to the dialog
            // reflects the saved set at this moment.
            var currentConfiguration = GetViewModel()?.CreateConfigurationToExport();
            if (currentConfiguration != null)
            {
                var configFileManager = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>();
                configFileManager.RefreshUserDefined();
                MainWindow.ShowModalDialog(new ConfigurationCreate(new ExportedConfigurationViewModel(currentConfiguration, ExportedConfigurationViewModel.UserDefinedGroup, true),
                                                                   configFileManager.UserDefined.Select(c => c.Name).ToList())
                    { Owner = Application.Current.MainWindow });
            }
        }

        private void ButtonSelectConfigurationClick(object sender, RoutedEventArgs e)
        {
            // The Select and Edit dialogs receive GetViewModel's result as it is, which is null
            // when DataContext is not a recognized type.
            MainWindow.ShowModalDialog(new ConfigurationSelect(new AllExportedConfigurationViewModel(GetViewModel()))
                { Owner = Application.Current.MainWindow });
        }

        private void ButtonEditConfigurationClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowModalDialog(new ConfigurationEdit(new AllExportedConfigurationViewModel(GetViewModel()))
                { Owner = Application.Current.MainWindow });
        }

        /// <summary>
        /// Import runs in this order: pick one existing file, load it, check its device type, let
        /// the user choose which settings to apply, then apply them. A null load, an incompatible
        /// type or a cancelled selection window each stops the import. Only the incompatible type
        /// is reported to the user.
        /// </summary>
        private void ImportSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = GetViewModel();
            if (viewModel != null)
            {
                var dialog = new CommonOpenFileDialog()
                {
                    Title = StringProvider.LoadString("ImportDeviceSettingsFromFileTitle"),
                    AddToMostRecentlyUsedList = false,
                    AllowNonFileSystemItems = false,
                    EnsurePathExists = true,
                    EnsureReadOnly = false,
                    ShowPlacesList = true,
                    Multiselect = false,
                    EnsureFileExists = true,
                };
                dialog.Filters.Add(new CommonFileDialogFilter(StringProvider.LoadString("ImportSettings_FileType_DisplayName"), StringProvider.LoadString("ImportSettings_FileType_Extensions")));
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    var configuration = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>().Load(dialog.FileName);
                    if (configuration == null)
                    {
                        return;
                    }
                    // In multi-unit mode the active unit's device type is compared. If that lookup
                    // yields null, the comparison gives null, and != true treats it as
                    // incompatible. For example, a receiver configuration imported on a
                    // transmitter gives false, and the incompatibility message is shown.
                    if ((IsMultiUnit ? configuration.Type == (viewModel as MultiExtio3SettingsViewModel)?.ActiveViewModel.CommonDeviceProperties.DeviceType : configuration.Type == viewModel.CommonDeviceProperties.DeviceType) != true)
                    {
                        UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("ImportDeviceSettingsFromFile_IncompatibleMsg"),
                                                                     StringProvider.LoadString("ImportDeviceSettingsFromFile_IncompatibleDetails"), UIHelper.ImageSourceInfo, Application.Current.MainWindow, false, false, "", null);
                        return;
                    }
                    // The offered settings depend on the device type of the view model's latest
                    // snapshot, not on the file.
                    var selectionViewModel = new SettingsSelectionViewModel(viewModel.LatestSnapshot.DeviceType);
                    var selectionWindow = new SettingsSelectionWindow(selectionViewModel)
                    {
                        Owner = Application.Current.MainWindow
                    };
                    if (selectionWindow.ShowDialog() != true)
                    {
                        return;
                    }
                    var selection = selectionViewModel.SelectedSettings;
                    viewModel.SelectConfiguration(configuration, selection);
                }
            }
        }

        /// <summary>
        /// The configuration is built before the save dialog opens, and it also supplies the
        /// default file name's extension. Save returns the written path, and an empty or null path
        /// counts as failure. The result window can ask to open the target folder, which then goes
        /// to Process.Start if that folder exists.
        /// </summary>
        private void ExportSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = GetViewModel();
            var exportedConfig = viewModel?.CreateConfigurationToExport() ?? null;
            if (viewModel != null)
            {
                var dialog = new CommonSaveFileDialog()
                {
                    DefaultExtension = "backup",
                    EnsurePathExists = true,
                    EnsureValidNames = true,
                    ShowPlacesList = true,
                    OverwritePrompt = false,
                    DefaultFileName = viewModel.CommonDeviceProperties.Uuid + exportedConfig?.ConfigurationExtension,
                    Title = StringProvider.LoadString("ExportDeviceSettingsToFileTitle"),
                };
                dialog.Filters.Add(new CommonFileDialogFilter(StringProvider.LoadString("ImportSettings_FileType_DisplayName"), StringProvider.LoadString("ImportSettings_FileType_Extensions")));
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    if (exportedConfig != null)
                    {
                        string exportedFile = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>().Save(exportedConfig, dialog.FileName);
                        bool saveResult = !String.IsNullOrEmpty(exportedFile);
                        string exportedMessageString = string.Empty;
                        if (saveResult == true)
                        {
                            exportedMessageString = string.Format(StringProvider.LoadString("ExportSettingsResultFormat"), exportedFile + Environment.NewLine);
                        }
                        else
                        {
                            exportedMessageString = StringProvider.LoadString("ExportSettingsFailed");
                        }

                        // The folder comes from the name chosen in the dialog, not from the path
                        // Save returned.
                        string directoryLocation = Path.GetDirectoryName(dialog.FileName);


                        if (UIHelper.ShowSaveFileResultMessage(StringProvider.LoadString("DialogTitle"),
                                                                         StringProvider.LoadString("ExportSettings_Title"),
                                                                         exportedMessageString, Application.Current.MainWindow,
                                                                         saveResult) == MessageWindowResult.OpenFileLocation)
                        {
                            if (Directory.Exists(directoryLocation))
                            {
                                Process.Start(directoryLocation);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Import passes true and Discard passes false to UpdateExternalChanges. When DataContext
        /// is a MultiExtio3SettingsViewModel both casts succeed, so the call is made once through
        /// the base type and once through the multi type. Either button closes the popup and clears
        /// the multi-unit latch.
        /// </summary>
        private void ExternalButtonChangesHandler(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as Extio3SettingsViewModelBase;
            var unitsModel = DataContext as MultiExtio3SettingsViewModel;
            var button = sender as Button;
            if (button != null)
            {
                if (button == buttonImportChanges)
                {
                    viewModel?.UpdateExternalChanges(true);
                    unitsModel?.UpdateExternalChanges(true);
                }
                else if (button == buttonDiscardChanges)
                {
                    viewModel?.UpdateExternalChanges(false);
                    unitsModel?.UpdateExternalChanges(false);
                }
                isFirstUnitChecked = false;
                externalChangesPopup.IsOpen = false;
            }
        }
    }
}
