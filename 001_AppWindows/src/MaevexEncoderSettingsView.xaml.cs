/*
 * Code-behind for a WPF settings view of one encoder unit or of several at once, passing view
 * model events on to dialogs, popups and a splash screen. When the control becomes visible it
 * subscribes to the view model's events and synchronizes it. When hidden it unsubscribes and
 * resets or deactivates the view model. IsMultiUnit picks which event set and which synchronize
 * and teardown calls are used. Apply results that arrive through the end events are sorted into
 * operation and apply failures and reported in a message box. Spinner handlers clamp and snap
 * encoding values, and list item clicks switch which of five settings panels is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using AppCommon;
using AppCommon.ViewModels;
using AppCommon.Util;
using DevExpress.Xpf.Editors;
using Maevex.Types;
using CompositeCollection = System.Windows.Data.CompositeCollection;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Image = System.Windows.Controls.Image;
using ListBox = System.Windows.Controls.ListBox;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using RadioButton = System.Windows.Controls.RadioButton;
using UserControl = System.Windows.Controls.UserControl;
using Button = System.Windows.Controls.Button;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for MaevexEncoderSettingsView.xaml
    /// </summary>
    public partial class MaevexEncoderSettingsView : UserControl
    {
        /// <summary>
        /// Timer that hides the "settings changed" notice about two seconds after the most recent
        /// external change; null when no notice is pending.
        /// </summary>
        private System.Timers.Timer settingsChangedTimer;

        /// <summary>
        /// The encoding panel starts as the only visible panel, so UpdateListViewSelection selects
        /// the processing item on first show.
        /// </summary>
        public MaevexEncoderSettingsView()
        {
            InitializeComponent();

            IsVisibleChanged += OnIsVisibleChanged;

            encodingPanel.Visibility = Visibility.Visible;
            localOutputPanel.Visibility = Visibility.Collapsed;
            networkPanel.Visibility = Visibility.Collapsed;
            rs232Panel.Visibility = Visibility.Collapsed;
            dateTimePanel.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Selects the multi-unit branch in OnIsVisibleChanged; as a registered bool dependency
        /// property it defaults to false and can be set from XAML.
        /// </summary>
        public bool IsMultiUnit
        {
            get { return (bool)GetValue(IsMultiUnitProperty); }
            set { SetValue(IsMultiUnitProperty, value); }
        }

        public static readonly DependencyProperty IsMultiUnitProperty =
            DependencyProperty.Register("IsMultiUnit", typeof(bool), typeof(MaevexEncoderSettingsView));

        /// <summary>
        /// Subscriptions made on show are removed on hide, so a view shown and hidden repeatedly
        /// keeps one handler per event. The DataContext is cast without a check, so it must already
        /// be set to a settings view model whenever visibility changes.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = DataContext as MaevexEncoderSettingsViewModel;

            var visible = (bool)e.NewValue;
            if (visible)
            {
                viewModel.CredentialsRequested += OnCredentialsRequested;

                if (IsMultiUnit)
                {
                    var viewModelMulti = DataContext as MaevexMultiEncoderSettingsViewModel;
                    viewModelMulti.SynchronizeAll();
                    viewModelMulti.MultiApplyBegins += MultiApplyBeginsHandler;
                    viewModelMulti.MultiApplyEnds += MultiApplyEndsHandler;
                }
                else
                {
                    viewModel.WaitIndicatorRequested += OnWaitIndicatorRequested;
                    viewModel.ApplyBegins += ApplyBeginsHandler;
                    viewModel.ApplyEnds += ApplyEndsHandler;
                    viewModel.NotifyExternalSettingsChanged += OnNotifySettingsChanged;
                    viewModel.PromptExternalSettingsChanged += OnPromptSettingsChanged;
                    viewModel.Synchronize();
                }

                // these are defaults for HDMI, sync enumerations on open
                viewModel?.UpdateFrameSizeValues();

                // Listens for HdmiInVideoMode changes through the property descriptor, so frame
                // size limits are recalculated whenever the HDMI mode changes while the view is
                // open.
                TypeDescriptor.GetProperties(viewModel)["HdmiInVideoMode"].AddValueChanged(viewModel, OnHdmiInVideoModeChanged);
            }
            else
            {
                viewModel.CredentialsRequested -= OnCredentialsRequested;
                TypeDescriptor.GetProperties(viewModel)["HdmiInVideoMode"].RemoveValueChanged(viewModel, OnHdmiInVideoModeChanged);

                if (IsMultiUnit)
                {
                    var viewModelMulti = viewModel as MaevexMultiEncoderSettingsViewModel;
                    viewModelMulti.DeactivateViewModel();
                    viewModelMulti.MultiApplyBegins -= MultiApplyBeginsHandler;
                    viewModelMulti.MultiApplyEnds -= MultiApplyEndsHandler;
                }
                else
                {
                    // In single-unit mode the view model is reset on hide, and the splash screen
                    // is closed so a wait indicator still open from a pending operation does not
                    // outlive the view.
                    viewModel.Reset();
                    viewModel.WaitIndicatorRequested -= OnWaitIndicatorRequested;
                    viewModel.ApplyBegins -= ApplyBeginsHandler;
                    viewModel.ApplyEnds -= ApplyEndsHandler;
                    viewModel.NotifyExternalSettingsChanged -= OnNotifySettingsChanged;
                    viewModel.PromptExternalSettingsChanged -= OnPromptSettingsChanged;

                    SplashScreenControl.Close();
                }
            }

            // Selects the list item that matches the panel now visible, whichever branch ran.
            UpdateListViewSelection();
        }

        /// <summary>
        ///     Called when a settings change is triggered to an encoder on this view.   
        /// </summary>        
        /// <remarks>Useful for blocking mouse events if want to restrict editing during a device operation.</remarks>
        private void ApplyBeginsHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Merges the device results with any exception from the apply into one collection. It then
        /// splits them by source: operation results (everything except LOW_LEVEL and APPLY_REQUEST)
        /// and apply results (those two sources). A failure among operations takes precedence over
        /// an apply failure. At most one warning dialog is shown.
        /// </summary>
        private void ApplyEndsHandler(object sender, UnitOperationResultEventArgs e)
        {
            // A null result collection gives false here, so control falls through even when there
            // are no device results.
            if (e.MaevexResults?.IsCompleteSuccess() ?? false)
            {
                return;
            }

            var result = new ResultCollection();
            if (e.MaevexResults != null)
            {
                result.AddRange(e.MaevexResults);
            }

            // A WebException adds a timeout or HTTP error result. Any other exception adds a
            // general error result.
            if (e.Exception != null)
            {
                // Results built from exceptions use the HTTP source, so they always count as
                // operation failures, not apply failures.
                var webEx = e.Exception as WebException;
                if (webEx != null)
                {
                    if (webEx.Status == WebExceptionStatus.Timeout)
                    {
                        result.Add(new Result(ResultValue.Timeout, ResultSource.HTTP));
                    }
                    else
                    {
                        result.Add(new Result(ResultValue.GENERAL_ERROR, ResultSource.HTTP, webEx.ToString()));
                    }
                }
                else
                {
                    result.Add(new Result(ResultValue.GENERAL_ERROR, ResultSource.HTTP, e.Exception.ToString()));
                }
            }

            var applySources = new List<ResultSource> { ResultSource.LOW_LEVEL, ResultSource.APPLY_REQUEST };
            var operationsOnlyResult = result.FilterOut(applySources);
            var isOperationsOnlySuccess = operationsOnlyResult.IsCompleteSuccess();
            // Partial success means some operation results failed but not all. For example, one
            // failed setting among five succeeded ones gives the "failed settings were reset"
            // title instead of the plain apply-failed title.
            var isPartialSuccess = operationsOnlyResult.IsFailurePresent() && !operationsOnlyResult.IsTotalFailure();
            var applyOnlyResult = result.Filter(applySources);
            var isApplyOnlySuccess = applyOnlyResult.IsCompleteSuccess();

            string errorMessage = null;
            string errorTitle = null;

            // Operation failures are reported from the operations-only subset, so apply-source
            // errors do not appear in that message.
            if (!isOperationsOnlySuccess)
            {
                // apply failed
                if (isPartialSuccess)
                {
                    errorTitle = StringProvider.LoadString("PartialApplyFailureSettingsThatFailedWereReset");
                    errorMessage = StringProvider.GetErrorMessageFromResult(operationsOnlyResult);
                }
                else
                {
                    errorTitle = StringProvider.LoadString("ApplyFailed");
                    errorMessage = StringProvider.GetErrorMessageFromResult(operationsOnlyResult);
                }
            }
            else if (!isApplyOnlySuccess)
            {                
                // check if the apply failure was due to timeout
                var failedToStart = false;
                // Each LOW_LEVEL result overwrites the flag, so only the last LOW_LEVEL result
                // decides. A TIMEOUT there chooses "apply succeeded but start failed"; any other
                // outcome chooses the start/stop failure title.
                foreach (var applyError in applyOnlyResult)
                {                    
                    if (applyError.Source == ResultSource.LOW_LEVEL)
                    {
                        var lowLevelApplyError = applyError as LowLevelResult;
                        if (lowLevelApplyError != null && lowLevelApplyError.Error == LowLevelErrorCode.TIMEOUT)
                        {
                            failedToStart = true;
                        }
                        else
                        {
                            failedToStart = false;
                        }
                    }
                }
                if (failedToStart)
                {
                    errorTitle = "";
                    errorTitle += StringProvider.LoadString("ApplySucceededButStartFailed");
                }
                else
                {
                    errorTitle = "";
                    errorTitle += StringProvider.LoadString("DeviceStartStopFailed");
                }
                errorMessage = StringProvider.GetErrorMessageFromResult(applyOnlyResult);
            }

            // No dialog is shown when both subsets succeeded, even though the early return above
            // was skipped.
            if(!isOperationsOnlySuccess || !isApplyOnlySuccess)
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                    errorTitle, errorMessage, UIHelper.ImageSourceWarning, Application.Current.MainWindow);

        }

        /// <summary>
        ///     Called when a settings change is triggered to an encoder on this view.   
        /// </summary>        
        /// <remarks>Useful for blocking mouse events if want to restrict editing during a device operation.</remarks>
        private void MultiApplyBeginsHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any exception or a non-null result collection is treated as failure. The error text
        /// comes only from e.MaevexResult. On success the per-task completion info is shown in a
        /// progress list, and then the multi view model's baseline is reset.
        /// </summary>
        private void MultiApplyEndsHandler(object sender, MultiUnitOperationResultEventArgs e)
        {
            var viewModel = DataContext as MaevexMultiEncoderSettingsViewModel;

            var failure = "ApplyFailed";

            if (e.Exception != null || e.MaevexResult != null)
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                                     StringProvider.LoadString(failure),
                                     StringProvider.GetErrorMessageFromResult(e.MaevexResult),
                                     UIHelper.ImageSourceWarning, Application.Current.MainWindow);
            }
            else
            {
                var content = e.CompletionInfoByTasks;
                MainWindow.ShowModalDialog(new MultipleProgressMonitorView(
                                    new MultipleProgressMonitorViewModel(
                                        content,
                                        StringProvider.LoadString("ProgressListHeader_AffectedDevices"), false, false),
                                            Application.Current.MainWindow));

                // The baseline is reset only on the success path, so a failed multi-apply keeps
                // its current baseline.
                viewModel.ResetBaseline();
            }
        }

        /// <summary>
        /// Opens the password window bound to the view model supplied by the event, owned by the
        /// main window.
        /// </summary>
        private void OnCredentialsRequested(object sender, CredentialsRequestedEventArgs e)
        {
            MainWindow.ShowModalDialog(new MaevexPasswordWindow(e.ViewModel, Application.Current.MainWindow));
        }

        /// <summary>
        /// Each notification shows the panel again and replaces any pending timer, so the
        /// two-second countdown restarts from the latest change.
        /// </summary>
        private void OnNotifySettingsChanged(object sender, EventArgs e)
        {
            panelNotifySettingsChanges.Visibility = Visibility.Visible;
            if (this.settingsChangedTimer != null)
            {
                this.settingsChangedTimer.Dispose();
            }
            var timer = new System.Timers.Timer();
            this.settingsChangedTimer = timer;

            // Elapsed fires on a thread-pool thread, so the UI update is marshalled to the
            // dispatcher. The timer is disabled first so it fires only once.
            timer.Elapsed += new System.Timers.ElapsedEventHandler((s, args) =>
            {
                timer.Enabled = false;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // An older timer whose callback runs after a newer notification must not hide
                    // the panel or clear the field. Only the current timer does, but every timer
                    // disposes itself.
                    if (settingsChangedTimer == timer)
                    {
                        panelNotifySettingsChanges.Visibility = Visibility.Collapsed;
                        settingsChangedTimer = null;
                    }
                    timer.Dispose();
                }));
            });

            // use timer vs. thread here so that any 'click event' does not race our notification    
            timer.Interval = 2000;
            timer.Enabled = true;
        }

        private void OnPromptSettingsChanged(object sender, EventArgs e)
        {
            externalChangesPopup.IsOpen = true;
        }

        /// <summary>
        /// Shows an indeterminate splash screen while the view model reports a device operation in
        /// progress, and closes it when told to hide.
        /// </summary>
        private void OnWaitIndicatorRequested(object sender, WaitIndicatorRequestedEventArgs e)
        {
            if (e.Show)
            {
                SplashScreenControl.Show<IndeterminateProgressSplashScreen>();
            }
            else
            {
                SplashScreenControl.Close();
            }
        }

        private void OnHdmiInVideoModeChanged(object sender, EventArgs e)
        {
            (DataContext as MaevexEncoderSettingsViewModel)?.UpdateFrameSizeValues();
        }

        #region Encoding Spinner Handlers

        /// <summary>
        /// A valid width is a multiple of 16 within the min and max. An invalid width is snapped
        /// and the event is marked handled, so the editor does not add its own step. Example: 1000
        /// becomes 992 (1000/16=62, times 16); spinning up gives 1008 and down gives 992, each
        /// clamped to the limits. A valid width is left to the editor, except at the limits, where
        /// the spin is blocked.
        /// </summary>
        private void OnFrameSizeWidthSpin(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as MaevexEncoderSettingsViewModel;
            if (viewModel != null)
            {
                if (viewModel.EncodingFrameSizeWidth < viewModel.MinFrameWidth
                    || viewModel.EncodingFrameSizeWidth > viewModel.MaxFrameWidth
                    || (viewModel.EncodingFrameSizeWidth % 16) != 0)
                {
                    var roundedValue = (viewModel.EncodingFrameSizeWidth / 16) * 16;
                    viewModel.EncodingFrameSizeWidth = e.IsSpinUp
                        ? Math.Max(Math.Min(roundedValue + 16, viewModel.MaxFrameWidth), viewModel.MinFrameWidth)
                        : Math.Min(Math.Max(roundedValue, viewModel.MinFrameWidth), viewModel.MaxFrameWidth);
                    e.Handled = true;
                }
                else
                {
                    e.Handled =  e.IsSpinUp
                        ? viewModel.EncodingFrameSizeWidth == viewModel.MaxFrameWidth
                        : viewModel.EncodingFrameSizeWidth == viewModel.MinFrameWidth;
                }
            }
        }

        /// <summary>
        /// Same rule as the width handler, with a step of 2. Example: 721 snaps to 720; up gives
        /// 722 and down gives 720, clamped to the height limits.
        /// </summary>
        private void OnFrameSizeHeightSpin(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as MaevexEncoderSettingsViewModel;
            if (viewModel != null)
            {
                if (viewModel.EncodingFrameSizeHeight < viewModel.MinFrameHeight
                    || viewModel.EncodingFrameSizeHeight > viewModel.MaxFrameHeight
                    || (viewModel.EncodingFrameSizeHeight % 2) != 0)
                {
                    var roundedValue = (viewModel.EncodingFrameSizeHeight / 2) * 2;
                    viewModel.EncodingFrameSizeHeight = e.IsSpinUp
                        ? Math.Max(Math.Min(roundedValue + 2, viewModel.MaxFrameHeight), viewModel.MinFrameHeight)
                        : Math.Min(Math.Max(roundedValue, viewModel.MinFrameHeight), viewModel.MaxFrameHeight);
                    e.Handled = true;
                }
                else
                {
                    e.Handled = e.IsSpinUp
                        ? viewModel.EncodingFrameSizeHeight == viewModel.MaxFrameHeight
                        : viewModel.EncodingFrameSizeHeight == viewModel.MinFrameHeight;
                }
            }
        }

        /// <summary>
        /// The bit rate is rounded to one decimal and stepped by 0.1 within 0.1 to 25.0. Example:
        /// 4.96 rounds to 5.0, then spin up gives 5.1. The event is always handled, so this is the
        /// only step applied.
        /// </summary>
        private void OnBitRateSpin(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as MaevexEncoderSettingsViewModel;
            if (viewModel != null)
            {
                var step = Math.Round(0.1, 1);
                var max = Math.Round(25.0, 1);
                var min = Math.Round(0.1, 1);
                var val = Math.Round(viewModel.EncodingTargetBitRate, 1);

                // Rounding the sum again removes floating-point drift, so repeated 0.1 steps stay
                // on one decimal place.
                viewModel.EncodingTargetBitRate = e.IsSpinUp ? Math.Max(Math.Min(Math.Round(val + step, 1), max), min) : Math.Min(Math.Max(Math.Round(val - step, 1), min), max);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Constant bit rate allows a GOP length from 2 to 600. Other bit rate types raise the
        /// floor to the minimum I-frame interval. Example: with a minimum of 30 and a value of 10,
        /// spinning down gives max(9, 30) = 30.
        /// </summary>
        private void OnGopLengthSpin(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as MaevexEncoderSettingsViewModel;
            if (viewModel != null)
            {
                const int MAX_GOP_LENGTH = 600;
                var minGopLength = viewModel.EncodingBitRateType == BitRateEncodingType.ConstantBitRate
                               ? 2
                               : Math.Max(2, viewModel.EncodingMinimumIFrameInterval);
                const int stepSize = 1;
                var val = viewModel.EncodingGopIFrameInterval;
                viewModel.EncodingGopIFrameInterval = e.IsSpinUp ? Math.Max(Math.Min(val + stepSize, MAX_GOP_LENGTH), minGopLength) : Math.Min(Math.Max(val - stepSize, minGopLength), MAX_GOP_LENGTH);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The P-frame interval ranges from 1 to the view model's maximum. A maximum below 1 is
        /// raised to 1, so the range becomes 1 to 1 and the value cannot move.
        /// </summary>
        private void OnPFrameIntervalSpin(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as MaevexEncoderSettingsViewModel;
            if (viewModel != null)
            {
                const int MIN_FRAMES = 1;
                int maxFrames = Math.Max(viewModel.EncodingMaximumPFrameInterval, MIN_FRAMES);
                const int stepSizeFrames = 1;
                var valFrames = viewModel.EncodingGopPFrameInterval;
                viewModel.EncodingGopPFrameInterval = e.IsSpinUp ? Math.Max(Math.Min(valFrames + stepSizeFrames, maxFrames), MIN_FRAMES) : Math.Min(Math.Max(valFrames - stepSizeFrames, MIN_FRAMES), maxFrames);
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// The editor is opened with the current name and password. After ShowModalDialog returns,
        /// its values are copied back to the view model, whichever way the dialog was closed.
        /// </summary>
        private void OnNetworkStorageCredentialsClicked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MaevexEncoderSettingsViewModel;
            if (viewModel != null)
            {
                var credentialsControl = new RecordingCredentialsEditor(viewModel.NetworkRecordingUserName,
                                                                        viewModel.NetworkRecordingPassword);
                credentialsControl.Owner = Application.Current.MainWindow;
                credentialsControl.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                credentialsControl.DataContext = viewModel;

                MainWindow.ShowModalDialog(credentialsControl);                

                viewModel.NetworkRecordingUserName = credentialsControl.UserName;
                viewModel.NetworkRecordingPassword = credentialsControl.UserPassword;                
            }
        }

        /// <summary>
        /// Panels are chosen by the clicked item's XAML name, so exactly one of the five panels is
        /// visible afterwards. Renaming an item in XAML breaks this mapping.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // show the panel of the clicked item
            var listViewItem = sender as ListViewItem;
            if (listViewItem != null)
            {
                encodingPanel.Visibility = listViewItem.Name == "processingItem" ? Visibility.Visible : Visibility.Collapsed;
                localOutputPanel.Visibility = listViewItem.Name == "localOutputItem" ? Visibility.Visible : Visibility.Collapsed;
                networkPanel.Visibility = listViewItem.Name == "networkItem" ? Visibility.Visible : Visibility.Collapsed;
                rs232Panel.Visibility = listViewItem.Name == "rs232Item" ? Visibility.Visible : Visibility.Collapsed;
                dateTimePanel.Visibility = listViewItem.Name == "dateTimeItem" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The checks run in the same order as the panels. If several were visible, the first in
        /// this order would win.
        /// </summary>
        private void UpdateListViewSelection()
        {
            if (encodingPanel.Visibility == Visibility.Visible)
            {
                encoderListView.SelectedItem = processingItem;
            }
            else if (localOutputPanel.Visibility == Visibility.Visible)
            {
                encoderListView.SelectedItem = localOutputItem;
            }
            else if (networkPanel.Visibility == Visibility.Visible)
            {
                encoderListView.SelectedItem = networkItem;
            }
            else if (rs232Panel.Visibility == Visibility.Visible)
            {
                encoderListView.SelectedItem = rs232Item;
            }
            else if (dateTimePanel.Visibility == Visibility.Visible)
            {
                encoderListView.SelectedItem = dateTimeItem;
            }
        }

        /// <summary>
        /// The five date/time radio handlers each set the operation the date/time view model will
        /// apply; none of them applies it here.
        /// </summary>
        private void RadioKeepCurrent_Click(object sender, RoutedEventArgs e)
        {
            ((DataContext as MaevexEncoderSettingsViewModel).DateTimeViewModel).DateTimeOperation = TimeAdjustOperation.KeepCurrent;
        }

        private void RadioSystem_Click(object sender, RoutedEventArgs e)
        {
            ((DataContext as MaevexEncoderSettingsViewModel).DateTimeViewModel).DateTimeOperation = TimeAdjustOperation.System;
        }

        private void RadioSpecificTime_Click(object sender, RoutedEventArgs e)
        {
            ((DataContext as MaevexEncoderSettingsViewModel).DateTimeViewModel).DateTimeOperation = TimeAdjustOperation.UserDefined;
        }

        private void RadioNtpEnable_Click(object sender, RoutedEventArgs e)
        {
            ((DataContext as MaevexEncoderSettingsViewModel).DateTimeViewModel).DateTimeOperation = TimeAdjustOperation.EnableNetworkTimeProtocolServer;
        }

        private void RadioNtpDisable_Click(object sender, RoutedEventArgs e)
        {
            ((DataContext as MaevexEncoderSettingsViewModel).DateTimeViewModel).DateTimeOperation = TimeAdjustOperation.DisableNetworkTimeProtocolServer;
        }

        /// <summary>
        /// A click on an element whose data context is another unit's view model, with a different
        /// Uuid from the current master, asks to make that unit the master. Confirmation is
        /// requested only when the multi view model has unsaved changes.
        /// </summary>
        private void MultiUnitLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            var viewModelMulti = DataContext as MaevexMultiEncoderSettingsViewModel;

            // get the clicked multi-unit viewmodel (if relevant)
            MaevexEncoderSettingsViewModel viewModel = null;

            if (e.OriginalSource is FrameworkElement)
            {
                viewModel = ((FrameworkElement)e.OriginalSource).DataContext as MaevexEncoderSettingsViewModel;
            }
            else if(e.OriginalSource is FrameworkContentElement)
            {
                viewModel = ((FrameworkContentElement)e.OriginalSource).DataContext as MaevexEncoderSettingsViewModel;
            }

            // Clicks on the current master, or on elements whose data context is not a unit view
            // model, pass through untouched.
            if (viewModel != null &&
                viewModelMulti != null && (viewModel.Uuid != viewModelMulti.Uuid))
            {
                var result = true;
                if (viewModelMulti.IsMultiDirty)
                {
                    var message = String.Format(StringProvider.LoadString("MultiSettings_UpdateMaster"),
                                                        viewModel.FriendlyName);

                    var newMasterResult =  UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                                    StringProvider.LoadString("MultiUnitSettings_UpdateMaster_Message"), message,
                                    null, Application.Current.MainWindow, true);
                    result = newMasterResult == MessageWindowResult.Yes;
                }

                if (result)
                {
                    viewModelMulti.UpdateMaster(viewModel.Uuid);
                }

                // The click is consumed even when the user declines, so the element underneath
                // does not react to it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Import passes true and discard passes false to UpdateExternalChanges. Other buttons that
        /// use this handler only close the popup.
        /// </summary>
        private void ExternalButtonChangesHandler(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MaevexEncoderSettingsViewModel;
            var targetButton = sender as Button;
            if (targetButton != null)
            {
                if (targetButton == buttonImportChanges) viewModel?.UpdateExternalChanges(true);
                else if (targetButton == buttonDiscardChanges) viewModel?.UpdateExternalChanges(false);
                // Closing the popup also raises ExternalChangesPopupClosed.
                externalChangesPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// When the popup closes without a button press, discard changes
        /// </summary>
        private void ExternalChangesPopupClosed(object sender, EventArgs e)
        {
            (DataContext as MaevexEncoderSettingsViewModel)?.UpdateExternalChanges(false);            
        }
    }
}
