/*
 * Code-behind for a settings editor for one or more decoder units, switching between single-unit
 * and multi-unit behaviour on the IsMultiUnit property. When the control becomes visible it
 * subscribes to the DataContext view model's events and asks it to synchronize. When hidden, it
 * unsubscribes and resets or deactivates the view model, so every show must be paired with a hide.
 * Apply results from the view model are turned into warning dialogs. Other handlers switch the
 * visible settings page, keep viewport spinners on step-aligned values, validate a failsafe media
 * file before handing its path to the view model, and route date/time radio choices and
 * external-change prompts back to the view model.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using AppCommon;
using AppCommon.Util;
using AppCommon.ViewModels;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for MaevexDecoderSettingsView.xaml
    /// </summary>
    public partial class MaevexDecoderSettingsView : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Set when the decoding sources popup starts opening, so the next bring-into-view request
        /// is let through once and the flag is cleared.
        /// </summary>
        private bool decodingSourcesPopupOpening = false;
        /// <summary>
        /// Hides the external-settings-changed notice after a delay; each new notice disposes the
        /// previous timer and starts a new one.
        /// </summary>
        private System.Timers.Timer settingsChangedTimer;

        #endregion //Private Members

        #region Public Fields

        /// <summary>
        /// Registered without metadata, so it defaults to false; when true, OnIsVisibleChanged uses
        /// DataContext as a MaevexMultiDecoderSettingsViewModel instead of the single-unit event
        /// set.
        /// </summary>
        public static readonly DependencyProperty IsMultiUnitProperty = DependencyProperty.Register("IsMultiUnit", typeof(Boolean), typeof(MaevexDecoderSettingsView));

        #endregion

        public MaevexDecoderSettingsView()
        {
            this.InitializeComponent();

            // The show/hide handler does all event wiring with the view model, so the view model
            // is only listened to while the control is visible.
            IsVisibleChanged += OnIsVisibleChanged;

            // The decoding page is shown first; UpdateListViewSelection relies on exactly one
            // panel being visible to pick the matching list item.
            this.decodingPanel.Visibility = Visibility.Visible;
            this.localOutputPanel.Visibility = Visibility.Collapsed;
            this.networkPanel.Visibility = Visibility.Collapsed;
            this.rs232Panel.Visibility = Visibility.Collapsed;
            this.dateTimePanel.Visibility = Visibility.Collapsed;
            this.failsafePanel.Visibility = Visibility.Collapsed;
        }

        #region Public Properties

        public bool IsMultiUnit
        {
            get { return (bool)GetValue(IsMultiUnitProperty); }
            set { SetValue(IsMultiUnitProperty, value); }
        }

        #endregion

        #region Private Methods

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Read on each visibility change rather than cached, because the DataContext can
            // differ between shows.
            var dataContext = DataContext as MaevexDecoderSettingsViewModel;

            if ((bool)e.NewValue)
            {
                // Credentials prompts are wired in both modes, because both view model types raise
                // CredentialsRequested through the single-unit type.
                dataContext.CredentialsRequested += OnCredentialsRequested;

                if (IsMultiUnit)
                {
                    var vm = DataContext as MaevexMultiDecoderSettingsViewModel;

                    // In multi-unit mode the view model is synchronized before its apply events
                    // are subscribed.
                    vm.SynchronizeAll();

                    vm.MultiApplyBegins += MultiApplyBeginsHandler;
                    vm.MultiApplyEnds += MultiApplyEndsHandler;
                }
                else
                {
                    // In single-unit mode all handlers are attached before Synchronize, so
                    // wait-indicator, apply and external-change events raised while synchronizing
                    // reach this view.
                    dataContext.WaitIndicatorRequested += OnWaitIndicatorRequested;

                    dataContext.ApplyBegins += ApplyBeginsHandler;
                    dataContext.ApplyEnds += ApplyEndsHandler;

                    dataContext.NotifyExternalSettingsChanged += OnNotifySettingsChanged;
                    dataContext.PromptExternalSettingsChanged += OnPromptSettingsChanged;

                    dataContext.Synchronize();
                }
            }
            else
            {
                // Each subscription made on show is removed here, so showing the control again
                // does not add a second copy of any handler.
                dataContext.CredentialsRequested -= OnCredentialsRequested;

                if (IsMultiUnit)
                {
                    var vm = dataContext as MaevexMultiDecoderSettingsViewModel;

                    vm.DeactivateViewModel();

                    vm.MultiApplyBegins -= MultiApplyBeginsHandler;
                    vm.MultiApplyEnds -= MultiApplyEndsHandler;
                }
                else
                {
                    // The single-unit view model is reset before its handlers are removed.
                    dataContext.Reset();

                    dataContext.WaitIndicatorRequested -= OnWaitIndicatorRequested;

                    dataContext.ApplyBegins -= ApplyBeginsHandler;
                    dataContext.ApplyEnds -= ApplyEndsHandler;

                    dataContext.NotifyExternalSettingsChanged -= OnNotifySettingsChanged;
                    dataContext.PromptExternalSettingsChanged -= OnPromptSettingsChanged;

                    // Closes any wait indicator still open when the control is hidden, since
                    // OnWaitIndicatorRequested will no longer receive the close request.
                    SplashScreenControl.Close();
                }
            }

            // Runs on both show and hide so the list selection matches whichever settings page is
            // visible.
            UpdateListViewSelection();
        }

        private void ApplyBeginsHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Merges the reported results and any exception into one collection, splits it into
        /// software results (ApplicationHost and MainlineClient sources) and firmware results (all
        /// other sources), and shows one warning dialog describing the failure, with firmware
        /// failures taking precedence.
        /// </summary>
        private void ApplyEndsHandler(object sender, UnitOperationResultEventArgs e)
        {
            // A null result collection makes this condition false, so the handler continues and
            // may still report an exception.
            if (e.MaevexResults?.IsCompleteSuccess() ?? false)
            {
                return;
            }

            var maevexResult = new Maevex.Types.ResultCollection();

            if (e.MaevexResults != null)
            {
                maevexResult.AddRange(e.MaevexResults);
            }

            // An exception is turned into one extra Network result: a web timeout becomes Timeout,
            // another web error becomes ConnectionFailed, and any other exception becomes
            // GENERAL_ERROR, the last two carrying the exception text.
            if (e.Exception != null)
            {
                var webException = e.Exception as WebException;

                if (webException != null)
                {
                    if (webException.Status == WebExceptionStatus.Timeout)
                    {
                        maevexResult.Add(new Maevex.Types.Result(Maevex.Types.ResultValue.Timeout, Maevex.Types.ResultSource.Network));
                    }
                    else
                    {
                        maevexResult.Add(new Maevex.Types.Result(Maevex.Types.ResultValue.ConnectionFailed, Maevex.Types.ResultSource.Network, webException.ToString()));
                    }
                }
                else
                {
                    maevexResult.Add(new Maevex.Types.Result(Maevex.Types.ResultValue.GENERAL_ERROR, Maevex.Types.ResultSource.Network, e.Exception.ToString()));
                }
            }
            
            var softwareSources = new List<Maevex.Types.ResultSource>
            {
                Maevex.Types.ResultSource.ApplicationHost,
                Maevex.Types.ResultSource.MainlineClient
            };

            var allFirmwareResult = maevexResult.FilterOut(softwareSources);
            var allFirmwareSuccess = allFirmwareResult.IsCompleteSuccess();
            // Partial means some firmware result failed but not all of them, which selects the
            // title saying the failed settings were reset.
            var partialFailure = allFirmwareResult.IsFailurePresent() && !allFirmwareResult.IsTotalFailure();
            var softwareResult = maevexResult.Filter(softwareSources);
            var softwareSuccess = softwareResult.IsCompleteSuccess();

            string message = null;
            string messageTitle = null;

            // Firmware failures are reported on their own; software results only produce a message
            // when every firmware result succeeded.
            if (!allFirmwareSuccess)
            {
                //firmware fail
                if (partialFailure)
                {
                    messageTitle = StringProvider.LoadString("PartialApplyFailureSettingsThatFailedWereReset");
                    message = StringProvider.GetErrorMessageFromResult(allFirmwareResult);
                }
                else
                {
                    messageTitle = StringProvider.LoadString("ApplyFailed");
                    message = StringProvider.GetErrorMessageFromResult(allFirmwareResult);
                }
            }
            else if (!softwareSuccess)
            {
                //software failure
                bool startDeviceFailed = false;
                
                //Since there currently is no way to distinguish between a single-decoder stop failure and a single-decoder start failure, we need to go through every result and see if there is even one start result. 
                foreach (var result in softwareResult)
                {
                    // startDeviceFailed ends true only when every ApplicationHost result is a
                    // low-level StartSingleDeviceFailure. For example, two such results give true,
                    // while a start failure followed by any other ApplicationHost result sets
                    // false and stops the loop. With no ApplicationHost results it stays false.
                    if (result.Source == Maevex.Types.ResultSource.ApplicationHost)
                    {
                        var lowLevelResult = result as Maevex.Types.LowLevelResult;
                        if (lowLevelResult != null && lowLevelResult.Error == Maevex.Types.LowLevelErrorCode.StartSingleDeviceFailure)
                        {
                            startDeviceFailed = true;
                        }
                        else
                        {
                            startDeviceFailed = false;
                            break;
                        }
                    }
                }

                if (startDeviceFailed)
                {
                    // messageTitle and message are still null here, so += yields just the loaded
                    // string.
                    messageTitle += StringProvider.LoadString("ApplySucceededButStartFailed");
                }
                else
                {
                    messageTitle += StringProvider.LoadString("DeviceStartStopFailed");
                }

                message += StringProvider.GetErrorMessageFromResult(softwareResult);
            }

            // The wait indicator is closed before the modal message so it does not stay over the
            // dialog.
            if (!allFirmwareSuccess || !softwareSuccess)
            {
                SplashScreenControl.Close();

                UIHelper.ShowMessage(
                    StringProvider.LoadString("DialogErrorTitle"),
                    messageTitle,
                    message,
                    UIHelper.ImageSourceWarning,
                    Application.Current.MainWindow
                );
            }
        }

        private void MultiApplyBeginsHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any exception or result reported for a multi-unit apply is shown as an apply failure.
        /// Otherwise the per-task completion info is shown in a progress dialog, and the view
        /// model's baseline is reset once ShowModalDialog returns.
        /// </summary>
        private void MultiApplyEndsHandler(object sender, MultiUnitOperationResultEventArgs e)
        {
            var dataContext = DataContext as MaevexMultiDecoderSettingsViewModel;

            string message = "ApplyFailed";

            if (e.Exception != null || e.MaevexResult != null)
            {
                UIHelper.ShowMessage(
                    StringProvider.LoadString("DialogErrorTitle"),
                    StringProvider.LoadString(message),
                    StringProvider.GetErrorMessageFromResult(e.MaevexResult),
                    UIHelper.ImageSourceWarning,
                    Application.Current.MainWindow
                );
            }
            else
            {
                // The two false arguments are passed unchanged to the progress monitor view model.
                var progressViewModel = new MultipleProgressMonitorViewModel(e.CompletionInfoByTasks, StringProvider.LoadString("ProgressListHeader_AffectedDevices"), false, false);

                MainWindow.ShowModalDialog(new MultipleProgressMonitorView(progressViewModel, Application.Current.MainWindow));

                dataContext.ResetBaseline();
            }
        }

        private void OnCredentialsRequested(object sender, CredentialsRequestedEventArgs e)
        {
            // The password window is given the view model carried by the event.
            MainWindow.ShowModalDialog(new MaevexPasswordWindow(e.ViewModel, Application.Current.MainWindow));
        }

        /// <summary>
        /// Shows the changed-settings notice for 2000 ms. A second notice before that time disposes
        /// the running timer, so the delay restarts from the latest notice.
        /// </summary>
        private void OnNotifySettingsChanged(object sender, EventArgs e)
        {
            panelNotifySettingsChanges.Visibility = Visibility.Visible;

            settingsChangedTimer?.Dispose();
            settingsChangedTimer = new System.Timers.Timer();
            settingsChangedTimer.Elapsed += (s, args) =>
            {
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so the panel change
                // is sent to the UI dispatcher; the timer then disposes itself so the hide runs
                // once.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    panelNotifySettingsChanges.Visibility = Visibility.Collapsed;
                }));
                ((System.Timers.Timer)s).Dispose();
            };

            settingsChangedTimer.Interval = 2000;
            settingsChangedTimer.Enabled = true;
        }

        private void OnPromptSettingsChanged(object sender, EventArgs e)
        {
            // Opening the popup shows the import and discard buttons handled by
            // ExternalButtonChangesHandler.
            this.externalChangesPopup.IsOpen = true;
        }

        private void OnWaitIndicatorRequested(object sender, WaitIndicatorRequestedEventArgs e)
        {
            // Show and close requests are mapped directly onto the shared splash screen control.
            if (e.Show)
            {
                SplashScreenControl.Show<IndeterminateProgressSplashScreen>();
            }
            else
            {
                SplashScreenControl.Close();
            }
        }

        private void OnStreamVideoModeChanged(object sender, EventArgs e)
        {
            // Has no effect when DataContext is not the decoder settings view model.
            var dataContext = DataContext as MaevexDecoderSettingsViewModel;

            if (dataContext != null)
            {
                dataContext.SyncViewPortExceedsCurrentStream();
            }
        }

        /// <summary>
        /// Replaces the editor's default spin for the four viewport spinners. Each press moves the
        /// value one step and keeps it within that spinner's minimum and maximum. Marking the event
        /// handled stops the editor applying its own increment as well.
        /// </summary>
        private void OnViewportSpin(object sender, DevExpress.Xpf.Editors.SpinEventArgs e)
        {
            var dataContext = DataContext as MaevexDecoderSettingsViewModel;

            var spinner = sender as SpinEdit;

            if (dataContext is null || spinner is null)
            {
                return;
            }

            int currentValue = 0;
            int minValue = 0;
            int maxValue = 0;
            int step = 1;

            // Each spinner gets the current value, limits and step of its own viewport property
            // from the view model; any other sender is left to the editor.
            if (spinner == spinEditLeft)
            {
                currentValue = dataContext.ViewportLeftSide;

                minValue = MaevexDecoderSettingsViewModel.MinimumViewPortLeft;
                maxValue = MaevexDecoderSettingsViewModel.MaximumViewPortLeft;
                step = MaevexDecoderSettingsViewModel.IncrementViewPortLeft;
            }
            else if (spinner == spinEditTop)
            {
                currentValue = dataContext.ViewportTopSide;

                minValue = MaevexDecoderSettingsViewModel.MinimumViewPortTop;
                maxValue = MaevexDecoderSettingsViewModel.MaximumViewPortTop;
                step = MaevexDecoderSettingsViewModel.IncrementViewPortTop;
            }
            else if (spinner == spinEditWidth)
            {
                currentValue = dataContext.ViewportWidth;

                minValue = MaevexDecoderSettingsViewModel.MinimumViewPortWidth;
                maxValue = MaevexDecoderSettingsViewModel.MaximumViewPortWidth;
                step = MaevexDecoderSettingsViewModel.IncrementViewPortWidth;
            }
            else if (spinner == spinEditHeight)
            {
                currentValue = dataContext.ViewportHeight;

                minValue = MaevexDecoderSettingsViewModel.MinimumViewPortHeight;
                maxValue = MaevexDecoderSettingsViewModel.MaximumViewPortHeight;
                step = MaevexDecoderSettingsViewModel.IncrementViewPortHeight;
            }
            else
            {
                return;
            }

            var lower = currentValue - step;
            var upper = currentValue + step;

            // An out-of-range or unaligned value is first snapped down to a multiple of the step.
            // With a step of 16, a value of 100 gives lower 96 and upper 112, while an aligned 96
            // gives 80 and 112. Integer division truncates toward zero, so -5 gives lower 0 and
            // upper 16.
            if (currentValue < minValue ||
                currentValue > maxValue ||
                currentValue % step != 0)
            {
                lower = (currentValue / step) * step;
                upper = lower + step;
            }

            // The chosen neighbour is clamped to the range, so spinning up at the maximum leaves
            // the value at the maximum.
            var viewportValue = e.IsSpinUp ?
                Math.Max(Math.Min(upper, maxValue), minValue) :
                Math.Min(Math.Max(lower, minValue), maxValue);

            if (spinner == spinEditLeft)
            {
                dataContext.ViewportLeftSide = viewportValue;

                e.Handled = true;
            }
            else if (spinner == spinEditTop)
            {
                dataContext.ViewportTopSide = viewportValue;

                e.Handled = true;
            }
            else if (spinner == spinEditWidth)
            {
                dataContext.ViewportWidth = viewportValue;

                e.Handled = true;
            }
            else if (spinner == spinEditHeight)
            {
                dataContext.ViewportHeight = viewportValue;

                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Shows only the page whose panel matches the clicked item's Name, collapsing the rest; an
        /// item whose name matches none collapses every panel.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var listViewItem = sender as ListViewItem;

            if (listViewItem != null)
            {
                this.decodingPanel.Visibility = listViewItem.Name == "decodingItem" ? Visibility.Visible : Visibility.Collapsed;
                this.localOutputPanel.Visibility = listViewItem.Name == "localOutputItem" ? Visibility.Visible : Visibility.Collapsed;
                this.networkPanel.Visibility = listViewItem.Name == "networkItem" ? Visibility.Visible : Visibility.Collapsed;
                this.rs232Panel.Visibility = listViewItem.Name == "rs232Item" ? Visibility.Visible : Visibility.Collapsed;
                this.dateTimePanel.Visibility = listViewItem.Name == "dateTimeItem" ? Visibility.Visible : Visibility.Collapsed;
                this.failsafePanel.Visibility = listViewItem.Name == "failsafeItem" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checks the panels in list order and selects the item of the first visible one; if none
        /// is visible the selection is left unchanged.
        /// </summary>
        private void UpdateListViewSelection()
        {
            // Maintain current selection if valid page is visible else set selection according to visible page.
            if (this.decodingPanel.Visibility == Visibility.Visible)
            {
                this.decoderListView.SelectedItem = this.decodingItem;
            }
            else if (this.localOutputPanel.Visibility == Visibility.Visible)
            {
                this.decoderListView.SelectedItem = this.localOutputItem;
            }
            else if (this.networkPanel.Visibility == Visibility.Visible)
            {
                this.decoderListView.SelectedItem = this.networkItem;
            }
            else if (this.rs232Panel.Visibility == Visibility.Visible)
            {
                this.decoderListView.SelectedItem = this.rs232Item;
            }
            else if (this.dateTimePanel.Visibility == Visibility.Visible)
            {
                this.decoderListView.SelectedItem = this.dateTimeItem;
            }
            else if (this.failsafePanel.Visibility == Visibility.Visible)
            {
                this.decoderListView.SelectedItem = this.failsafeItem;
            }
        }

        /// <summary>
        /// Images are checked against fixed size bounds by ImageFileValidator, MP4 files pass
        /// without checks, and any other extension, including none, is rejected.
        /// </summary>
        private bool ValidateFile(string path)
        {
            bool isValid = false;

            // Lower-casing the extension lets names such as PHOTO.JPG match.
            var fileType = System.IO.Path.GetExtension(path).ToLowerInvariant();

            if (fileType == ".jpg" || fileType == ".jpeg" || fileType == ".png")
            {
                isValid = ImageFileValidator.ValidateWidthAndHeight(path, 128, 1920, 16, 96, 1200, 2);
            }
            else if(fileType == ".mp4")
            {
                // MP4 file currently not supported for validation. Hence will return default true.
                isValid = true;
            }

            return isValid;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The filter offers four choices: all supported media, MP4 only, images only, and all
            // files.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.CheckPathExists = true;
            dlg.DereferenceLinks = true;
            dlg.Title = "Select failsafe file to upload";
            dlg.Filter = "Supported media files|*.mp4;*.jpg;*.jpeg;*.png|MPEG4 files|*.mp4|Image files (JPG, PNG)|*.jpg;*.jpeg;*.png|All Files|*.*";
            dlg.ValidateNames = true;
            dlg.DereferenceLinks = true;

            // The dialog is owned by the main window so it opens modally over it.
            var dialogResult = dlg.ShowDialog(Application.Current.MainWindow);
            
            if(dialogResult.HasValue && dialogResult == true)
            {
                // The file is checked in order (local path, then size, then content), and each
                // failure shows an error and stops before the view model is touched.
                var uriResult = new Uri(dlg.FileName);
                System.IO.FileInfo fileName = new System.IO.FileInfo(dlg.FileName);
                // A local path such as C:\media\clip.mp4 is an absolute, loopback, non-UNC file
                // URI and passes; a \\server\share path is UNC and is rejected.
                if (!uriResult.IsFile || !uriResult.IsAbsoluteUri || !uriResult.IsLoopback || uriResult.IsUnc)
                {
                    UIHelper.ShowMessage(
                        StringProvider.LoadString("DialogErrorTitle"),
                        StringProvider.LoadString("Error_FileMustBeLocalToPC"),
                        null,
                        UIHelper.ImageSourceError,
                        Application.Current.MainWindow
                    );
                    return;
                }

                // Files longer than this byte count are refused with the not-enough-space message.
                if (fileName.Length > 3650722201)
                {
                    UIHelper.ShowMessage(
                        StringProvider.LoadString("DialogErrorTitle"),
                        StringProvider.LoadString("Error_NotEnoughSpaceOnDevice"),
                        null,
                        UIHelper.ImageSourceError,
                        Application.Current.MainWindow
                    );
                    return;
                }

                if (!ValidateFile(dlg.FileName))
                {
                    UIHelper.ShowMessage(
                        StringProvider.LoadString("DialogErrorTitle"),
                        StringProvider.LoadString("Error_ImageFileInvalid_Details"),
                        null,
                        UIHelper.ImageSourceError,
                        Application.Current.MainWindow
                    );
                    return;
                }

                // Only after all checks pass is the path given to the failsafe view model, with
                // its found, valid and compatible flags all set to true.
                var model = this.DataContext as MaevexDecoderSettingsViewModel;
                if (model != null)
                {
                    model.FailSafeViewModel.UploadFilePath = dlg.FileName;
                    model.FailSafeViewModel.UploadFile = true;
                    model.FailSafeViewModel.IsFileToUploadFound = true;
                    model.FailSafeViewModel.IsFileToUploadValid = true;
                    model.FailSafeViewModel.IsFileToUploadCompatible = true;
                }
            }
        }

        /// <summary>
        /// Each date/time radio button writes its own TimeAdjustOperation to the date/time view
        /// model when clicked.
        /// </summary>
        private void RadioKeepCurrent_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as MaevexDecoderSettingsViewModel;
            vm.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.KeepCurrent;
        }

        private void RadioSystem_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as MaevexDecoderSettingsViewModel;
            vm.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.System;
        }

        private void RadioSpecificTime_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as MaevexDecoderSettingsViewModel;
            vm.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.UserDefined;
        }

        private void RadioNtpEnable_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as MaevexDecoderSettingsViewModel;
            vm.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.EnableNetworkTimeProtocolServer;
        }

        private void RadioNtpDisable_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as MaevexDecoderSettingsViewModel;
            vm.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.DisableNetworkTimeProtocolServer;
        }

        /// <summary>
        /// A click inside an element bound to a different unit's view model (Uuid differs from the
        /// current one) makes that unit the master. If there are unsaved multi-unit edits, the user
        /// is first asked with a yes/no message, and answering no keeps the current master.
        /// </summary>
        private void MultiUnitLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            var dataContext = DataContext as MaevexMultiDecoderSettingsViewModel;
            MaevexDecoderSettingsViewModel originalSource = null;

            // The clicked element can be a FrameworkElement or a FrameworkContentElement such as a
            // text run, and both expose the DataContext needed to find the unit.
            if (e.OriginalSource is FrameworkElement)
            {
                originalSource = ((FrameworkElement)e.OriginalSource).DataContext as MaevexDecoderSettingsViewModel;
            }
            else if (e.OriginalSource is FrameworkContentElement)
            {
                originalSource = ((FrameworkContentElement)e.OriginalSource).DataContext as MaevexDecoderSettingsViewModel;
            }

            if (originalSource != null && dataContext != null && originalSource.Uuid != dataContext.Uuid)
            {
                bool updateMaster = true;

                if (dataContext.IsMultiDirty)
                {
                    string detailsMessage = string.Format(AppCommon.StringProvider.LoadString("MultiSettings_UpdateMaster"), originalSource.FriendlyName);

                    updateMaster = UIHelper.ShowMessage(
                        StringProvider.LoadString("DialogTitle"),
                        StringProvider.LoadString("MultiUnitSettings_UpdateMaster_Message"),
                        detailsMessage,
                        null,
                        Application.Current.MainWindow,
                        true /* yes/no */,
                        false /* default button */) == MessageWindowResult.Yes;
                }

                if (updateMaster)
                {
                    dataContext.UpdateMaster(originalSource.Uuid);
                }

                // The click is consumed whether or not the master changed, so it does not go on to
                // the clicked control.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stops the view from scrolling on bring-into-view requests, except for the one raised
        /// while the decoding sources popup opens and while the Up or Down arrow key is held.
        /// </summary>
        private void OnDecodingSourceRequestBringIntoView(object sender, System.Windows.RequestBringIntoViewEventArgs e)
        {
            // RequestBringIntoView events are issued when the comboEncoders popup is opening.
            if (this.decodingSourcesPopupOpening)
            {
                this.decodingSourcesPopupOpening = false;
                return;
            }

            // If using keyboard, the keyboard handler will take care of scrolling into view
            // and marking these events as handled.
            if (Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up))
            {
                return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Sets the flag that lets the next bring-into-view request through.
        /// </summary>
        private void OnDecodingSourcesPopupOpening(object sender, OpenPopupEventArgs e)
        {
            this.decodingSourcesPopupOpening = true;
        }

        /// <summary>
        /// Import passes true and discard passes false to UpdateExternalChanges; any button closes
        /// the popup.
        /// </summary>
        private void ExternalButtonChangesHandler(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as MaevexDecoderSettingsViewModel;
            var button = sender as Button;

            if (button != null)
            {
                if (button == buttonImportChanges)
                {
                    dataContext?.UpdateExternalChanges(true);
                }
                else if (button == buttonDiscardChanges)
                {
                    dataContext?.UpdateExternalChanges(false);
                }

                this.externalChangesPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Runs when the popup raises its closed event and reports false (discard) to the view
        /// model.
        /// </summary>
        private void ExternalChangesPopupClosed(object sender, EventArgs e)
        {
            var dataContext = DataContext as MaevexDecoderSettingsViewModel;
            dataContext?.UpdateExternalChanges(false);
        }

        #endregion
    }
}
