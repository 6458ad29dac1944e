/*
 * Code-behind for a device settings pane that offers an identify-board LED toggle, log and audit
 * downloads, log erasing and a debug control string. Every handler first asks
 * FindExtio3SettingsParentView whether the parent view is in multi-unit mode. In single-unit mode
 * it acts on the one view model from GetViewModel; in multi-unit mode it starts one Task.Run per
 * qualifying unit and collects the running tasks in a dictionary from task to TaskInfo. That
 * dictionary is then handed to a modal MultipleProgressMonitorView. For receivers that report a
 * device connection, the download, audit and erase buttons open a popup whose entries choose
 * between the receiver alone and the receiver plus its connected transmitters. Audit downloads ask
 * for a password through a modal window before any transfer starts, and outcomes are reported
 * through UIHelper.ShowMessage.
 */
using Extio3;
using Extio3.Types;
using Microsoft.WindowsAPICodePack.Dialogs;
using AppCommon.Util;
using AppCommon.ViewModels;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using LogManager = NLog.LogManager;
using StringProvider = AppCommon.StringProvider;
using DeviceType = Extio3.Types.DeviceType;
using AppAndDevice;
using KVMClient;
using Key = System.Windows.Input.Key;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for OtherSettingsView.xaml
    /// </summary>
    public partial class OtherSettingsView : Extio3BaseView
    {
        /// <summary>
        /// Shared by every instance of this view; the only log calls here are the Error and Warn
        /// calls on failed operations.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Matches each run of characters other than ASCII letters, digits, underscore, space and
        /// hyphen, so that replacing matches with an empty string deletes them; for example
        /// "trace;level=2" becomes "tracelevel2".
        /// </summary>
        private static readonly Regex SanitizeDebugOptionsRegex = new Regex("[^A-Za-z0-9_ -]+");

        /// <summary>
        /// Standard contructor
        /// </summary>
        public OtherSettingsView()
        {
            // InitializeComponent creates the named controls (debugControlString, the expanders
            // and popups) that the handlers below read, so it must run before any of them can
            // fire.
            InitializeComponent();

            // The handler clears the debug text box each time the view is shown.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the boxed new IsVisible value; only the change to visible clears the
            // box, so hiding the view leaves the text as it was until the next showing.
            if ((bool)e.NewValue)
            {
                debugControlString.Text = string.Empty;
            }
        }

        /// <summary>
        /// Toggles debug options
        /// </summary>
        private void ToggleDebugOptionsExpander()
        {
            // Flips the current state, so one handler serves both opening and closing.
            debugOptionsExpander.IsExpanded = !debugOptionsExpander.IsExpanded;
        }
        /// <summary>
        /// The method that is called when a mouse input event occurs on the debug options stack panel header
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private void DebugOptionsMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Only a StackPanel sender toggles the expander; the same handler attached to any
            // other element does nothing.
            if (sender is StackPanel)
            {
                ToggleDebugOptionsExpander();
            }
        }

        /// <summary>
        /// The method that is called when a keyboard input event (arrow key, tab, enter, etc) occurs on the debug options stack panel header
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private void DebugOptionsKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return and Space toggle; other keys such as Tab or the arrows fall through with
            // e.Handled left unset, so focus navigation keeps working.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                if (sender is StackPanel)
                {
                    ToggleDebugOptionsExpander();
                }
            }
        }

        /// <summary>
        /// Turns on the identify board LED when the check edit gets checked
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private async void IdentifyBoardCheckEdit_Checked(object sender, RoutedEventArgs e)
        {
            // While the view is hidden the handler returns without contacting any device, so a
            // checked state that arrives while the pane is not shown sends no request.
            if (!this.IsVisible)
            {
                return;
            }

            // A null parent view makes the ?. expression null, and comparing with true turns that
            // into false, so a missing parent is treated as single-unit.
            bool isMultiUnit = FindExtio3SettingsParentView(this)?.IsMultiUnit == true;
            if (isMultiUnit)
            {
                // In multi-unit mode the whole request goes to the background fan-out, which shows
                // its own progress dialog instead of the message boxes below.
                MultiChangeIdentifyBoard(true);
                return;
            }

            // Only a transmitter view model can drive the LED; for any other view model, or none,
            // the cast yields null and the handler returns silently.
            var viewModel = GetViewModel();
            var detachedViewModel = viewModel as TxSettingsViewModel;
            if (detachedViewModel == null)
            {
                return;
            }

            // Appliances and units with an internal update running are skipped without a message,
            // matching the filter used in the multi-unit path.
            if (viewModel == null ||
                viewModel.IsAppliance ||
                viewModel.IsInternalUpdateInProgress)
            {
                return;
            }

            // Awaited on the UI thread, so the message boxes below are shown on the UI thread once
            // the device call completes.
            Result editResult = await detachedViewModel.EnableIdentifyBoardLed();
            if (!editResult.IsSuccess)
            {
                // Logs the UUID and the full result before showing anything, so the log keeps the
                // failure even if the user just closes the dialog.
                Log.Error("Caught an error when trying to activate identification of a board. " +
                               $"UUID={detachedViewModel.CommonDeviceProperties.Uuid} " +
                               $"{string.Format("Result={0}", editResult)}");

                string boxTitle = StringProvider.LoadString("DialogErrorTitle");
                string captionText = StringProvider.LoadString("EnableIdentifyBoardLEDTitle");
                // The headline text comes from the result code; the longer detail text is passed
                // separately to the dialog's detail area.
                string messageText = StringProvider.GetResultValueDescription(editResult.Value);

                // Only a failed web service call whose Details mention "401" or "Unauthorized"
                // gets the extra not-authorized line; other failure codes show the plain
                // description.
                if (editResult.Value == ResultValue.WebServiceCallFailed)
                {
                    if (editResult.Details.Contains("401") || editResult.Details.Contains("Unauthorized"))
                    {
                        // We're not authorized to access the board. Inform user.
                        messageText += Environment.NewLine + StringProvider.LoadString("ResultValue_WebServiceCallFailed_401UnauthorizedDetailMessage");
                    }
                }

                ImageSource image = UIHelper.ImageSourceWarning;
                string detailMsg = StringProvider.GetErrorMessageFromResult(editResult);

                // A warning image marks the failure; the last argument carries the detailed error
                // text built from the result.
                UIHelper.ShowMessage(boxTitle, captionText, messageText, image, Application.Current.MainWindow, false, false, string.Empty, detailMsg);
            }
            else
            {
                // Success is also confirmed with a dialog, with no image and no detail text.
                string boxTitle = StringProvider.LoadString("DialogTitle");
                string captionText = StringProvider.LoadString("EnableIdentifyBoardLEDTitle");
                string messageText = StringProvider.LoadString("ResultValue_Success");

                UIHelper.ShowMessage(boxTitle, captionText, messageText, null, Application.Current.MainWindow,
                    false, false, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Turns off the identify board LED when the check edit gets unchecked
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private async void IdentifyBoardCheckEdit_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same single-unit versus multi-unit split as the Checked handler, but this handler
            // has no visibility check, so it runs even while the view is hidden.
            bool isMultiUnit = FindExtio3SettingsParentView(this)?.IsMultiUnit == true;
            if (isMultiUnit)
            {
                MultiChangeIdentifyBoard(false);
                return;
            }

            // Non-transmitter view models leave the handler before any device call, just as in the
            // Checked handler.
            var viewModel = GetViewModel();
            var detachedViewModel = viewModel as TxSettingsViewModel;
            if (detachedViewModel == null)
            {
                return;
            }

            // Appliances and units in the middle of an internal update are left alone.
            if (viewModel == null ||
                viewModel.IsAppliance ||
                viewModel.IsInternalUpdateInProgress)
            {
                return;
            }

            // Same reporting pattern as enabling: log, build the message from the result code, add
            // the not-authorized line for 401 responses, then show it.
            Result editResult = await detachedViewModel.DisableIdentifyBoardLed();
            if (!editResult.IsSuccess)
            {
                Log.Error("Failed to activate identification of a board. " +
                               $"UUID={detachedViewModel.CommonDeviceProperties.Uuid} " +
                               "Result=" + editResult);

                // Error dialog strings are chosen for the disable case; only the caption differs
                // from the enable path.
                string boxTitle = StringProvider.LoadString("DialogErrorTitle");
                string captionText = StringProvider.LoadString("DisableIdentifyBoardLEDTitle");
                string messageText = StringProvider.GetResultValueDescription(editResult.Value);

                if (editResult.Value == ResultValue.WebServiceCallFailed)
                {
                    // The check is on the Details text, so any failure whose details contain "401"
                    // or "Unauthorized" gets the extra line.
                    if (editResult.Details.Contains("401") || editResult.Details.Contains("Unauthorized"))
                    {
                        // We're not authorized to access the board. Inform user.
                        messageText += Environment.NewLine + StringProvider.LoadString("ResultValue_WebServiceCallFailed_401UnauthorizedDetailMessage");
                    }
                }

                ImageSource image = UIHelper.ImageSourceWarning;
                string detailMsg = StringProvider.GetErrorMessageFromResult(editResult);

                // Failure dialog with a warning image and the detailed error text.
                UIHelper.ShowMessage(boxTitle, captionText, messageText, image, Application.Current.MainWindow, false, false, string.Empty, detailMsg);
            }
            else
            {
                // Success confirmation without image or details.
                string boxTitle = StringProvider.LoadString("DialogTitle");
                string captionText = StringProvider.LoadString("DisableIdentifyBoardLEDTitle");
                string messageText = StringProvider.LoadString("ResultValue_Success");

                UIHelper.ShowMessage(boxTitle, captionText, messageText, null, Application.Current.MainWindow,
                    false, false, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Handles activate/deactivate of Identity Board LED for multiple boards by running a background task
        /// </summary>
        /// <param name="activate">True to turn on LED, false to turn off the LED</param>
        private void MultiChangeIdentifyBoard(bool activate)
        {
            // The multi-unit view model is read from the parent view's DataContext; if the parent
            // is missing or its DataContext is another type, the method does nothing.
            var multiViewModel = FindExtio3SettingsParentView(this)?.DataContext as MultiExtio3SettingsViewModel;

            if (multiViewModel != null)
            {
                // The LED exists only on transmitters, so any other active device type ends the
                // method before any task starts.
                if (multiViewModel.ActiveDeviceType != DeviceType.Transmitter)
                {
                    return;
                }

                // The active unit decides whether the selection is a board at all; without an
                // active unit nothing is attempted.
                if (multiViewModel.ActiveViewModel == null)
                {
                    return;
                }

                // If the active unit is not a board the whole batch is skipped, even when other
                // units in the selection are boards.
                if (!multiViewModel.ActiveViewModel.CommonDeviceProperties.DetailedDeviceType.IsBoard())
                {
                    return;
                }

                // Stays false when every unit is filtered out, in which case no progress dialog is
                // opened.
                bool activeOperationTriggered = false;
                // Sized for the worst case where every unit qualifies; keys are the running tasks
                // and values carry the label shown per row.
                var dictTasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(multiViewModel.Units.Count);

                foreach (var dm in multiViewModel.Units)
                {
                    // Units that are not transmitter view models, not boards, or busy with an
                    // internal update are skipped without any entry in the dialog.
                    var tx = dm as TxSettingsViewModel;
                    if (tx == null)
                    {
                        continue;
                    }

                    if (!tx.CommonDeviceProperties.DetailedDeviceType.IsBoard())
                    {
                        continue;
                    }

                    if (tx.IsInternalUpdateInProgress)
                    {
                        continue;
                    }

                    // Set before the task is created, so one qualifying unit is enough to show the
                    // progress dialog.
                    activeOperationTriggered = true;

                    // Each unit's request runs on the thread pool at once; tx and activate are
                    // captured per iteration, so every task talks to its own unit.
                    var task = Task.Run<TaskCompletionInfo>(async () =>
                    {
                        // result collects the text shown for a failed unit; it stays empty on
                        // success.
                        Result changeResult = null;
                        var result = string.Empty;

                        try
                        {
                            if (activate)
                            {
                                changeResult = await tx.EnableIdentifyBoardLed();
                            }
                            else
                            {
                                changeResult = await tx.DisableIdentifyBoardLed();
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception from the device call becomes an UnexpectedProgramFlow
                            // result carrying the exception text, so it is reported as a failed
                            // row rather than a faulted task.
                            changeResult = new Result(ResultValue.UnexpectedProgramFlow, nameof(MultiChangeIdentifyBoard), e.ToString());
                        }

                        // Failure text is assembled only for unsuccessful results; a successful
                        // row shows the call's own Details.
                        if (!changeResult.IsSuccess)
                        {
                            if (changeResult.Value == ResultValue.WebServiceCallFailed)
                            {
                                // result starts empty here, so the 401 explanation begins with a
                                // line break and the general error message is appended directly
                                // after it; for other failures only the general message is used.
                                if (changeResult.Details.Contains("401") || changeResult.Details.Contains("Unauthorized"))
                                {
                                    // We're not authorized to access the board. Inform user.
                                    result = result + Environment.NewLine + StringProvider.LoadString("ResultValue_WebServiceCallFailed_401UnauthorizedDetailMessage");
                                }
                            }

                            result += StringProvider.GetErrorMessageFromResult(changeResult);
                        }

                        // IsSuccess mirrors the device result; Details is the device's own text on
                        // success and the composed text on failure.
                        return new TaskCompletionInfo() { IsSuccess = changeResult.IsSuccess, Details = changeResult.IsSuccess ? changeResult.Details : result };
                    });
                    // The friendly name labels the row in the progress dialog.
                    dictTasks.Add(task, new TaskInfo(tx.CommonDeviceProperties.FriendlyName));
                }

                if (activeOperationTriggered)
                {
                    // The tasks are already running when the dialog is built; ShowDialog blocks
                    // this handler until the user closes the dialog.
                    MultipleProgressMonitorView multiProgressMonitorView = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(dictTasks, StringProvider.LoadString("ProgressListHeader_AffectedDevices"), true), Application.Current.MainWindow);
                    multiProgressMonitorView.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Acts as a start/stop toggle for one unit's download: if a download is already in
        /// progress on this view model the call stops it, otherwise it asks for a folder, downloads
        /// into it and reports the outcome. Exceptions other than cancellation and a missing
        /// directory propagate to the caller.
        /// </summary>
        private async Task DownloadDeviceLogsOrAudits(FileDownloadViewModel fileDownloadViewModel, string packagePassword)
        {
            string uuidWhenStarted;

            if (!fileDownloadViewModel.DownloadInProgress)
            {
                // A folder picker from the Windows API Code Pack; it is created only when a new
                // download is about to start.
                var dlg = new CommonOpenFileDialog();

                // Start with an empty string
                string typeOfLogDownloadRequest = string.Empty;
                bool directoryFound = false;
                string downloadFilePath = string.Empty;

                // Private or Public takes precedence over Audit when several flags are set; if
                // none of the three flags is set, the dialog keeps its default title and the
                // request label stays empty.
                if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Private) ||
                    fileDownloadViewModel.PackageType.HasFlag(LogFileType.Public))
                {
                    dlg.Title = StringProvider.LoadString("SelectLogDownloadFolderTitle");
                    typeOfLogDownloadRequest = StringProvider.LoadString("DownloadLogsTitle");
                }
                else if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Audit))
                {
                    dlg.Title = StringProvider.LoadString("SelectAuditDownloadFolderTitle");
                    typeOfLogDownloadRequest = StringProvider.LoadString("DownloadAuditsTitle");
                }

                // Only existing file-system folders can be picked; the dialog starts in the user's
                // Personal (Documents) folder.
                dlg.IsFolderPicker = true;
                dlg.InitialDirectory = string.Empty;
                dlg.DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.AllowNonFileSystemItems = false;
                dlg.EnsureFileExists = false;
                dlg.EnsurePathExists = true;

                // Any result other than Ok leaves directoryFound false, so cancelling the picker
                // ends the method without a download or a message.
                var result = dlg.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    try
                    {
                        // Cache the original uuid the async operation is running on. We can compare this value to the view model's
                        // value to check whether it is the same or changed. If it has changed then we'll ignore updates of CommonSettings.DownloadProgress
                        // because that's the view model (with a different uuid) that we initially started a download for.
                        uuidWhenStarted = fileDownloadViewModel.Uuid;
                        // Progress<T> captures the synchronization context current when it is
                        // created, here the UI thread, so the callback can update bound properties
                        // even though reports come from the download.
                        var progress = new Progress<DownloadFileProgressInfo>((e) =>
                        {
                            var captured = uuidWhenStarted;

                            // Reports are applied only while the view model still carries the UUID
                            // the download started with; after a switch to another unit they are
                            // dropped.
                            if (fileDownloadViewModel.Uuid == captured)
                            {
                                fileDownloadViewModel.DownloadInProgress = true;
                                fileDownloadViewModel.DownloadProgress = e.TotalProgressPercentage;
                            }
                        });

                        // For a folder picker, FileName holds the chosen folder path; the password
                        // is passed through unchanged, and may be null for log downloads.
                        var downloadResult = await fileDownloadViewModel.StartDownloadAsync(progress, dlg.FileName, packagePassword);
                        // Reset right after the await whatever the outcome, so the toggle starts a
                        // new download on the next click.
                        fileDownloadViewModel.DownloadInProgress = false;

                        // A cancelled download shows no message and leaves directoryFound false,
                        // so no success dialog follows.
                        if (downloadResult.Value != ResultValue.TaskOperationCancelled)
                        {
                            directoryFound = downloadResult.IsSuccess;
                            // The saved package path is taken from the first sub-result whose
                            // Source contains "package download"; if none matches, the success
                            // message shows an empty path.
                            downloadFilePath = downloadResult.Results.FirstOrDefault(c => c.Source?.Contains("package download") == true)?.Details ?? string.Empty;

                            // A failed result shows the generic operation-failed text, with the
                            // formatted error details in the dialog's detail area.
                            if (!downloadResult)
                            {
                                UIHelper.ShowMessage(
                                    StringProvider.LoadString("DialogTitle"),
                                    typeOfLogDownloadRequest,
                                    StringProvider.LoadString("ResultValue_OperationFailed"),
                                    null,
                                    Application.Current.MainWindow, false, false, string.Empty, StringProvider.GetErrorMessageFromResult(downloadResult));
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // In this context we shouldn't be worried if the request for a download was cancelled
                        fileDownloadViewModel.DownloadInProgress = false;
                    }
                    catch (System.IO.DirectoryNotFoundException)
                    {
                        // A vanished target folder is reported with its own message;
                        // directoryFound stays false, so no success dialog follows.
                        UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), typeOfLogDownloadRequest, StringProvider.LoadString("FolderToDownloadLogsNotFound"),
                            null, Application.Current.MainWindow, false, false, string.Empty, null);
                    }
                }

                // Only a successful, non-cancelled download reaches the success dialog.
                if (directoryFound)
                {
                    string boxTitle = string.Empty;
                    string messageText = string.Empty;
                    // Same flag precedence as the folder dialog title: the log strings win over
                    // the audit strings when both kinds of flag are set.
                    if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Private) || fileDownloadViewModel.PackageType.HasFlag(LogFileType.Public))
                    {
                        boxTitle = StringProvider.LoadString("SelectLogDownloadFolderTitle");
                        // The format string receives the package path followed by a line break.
                        messageText = string.Format(StringProvider.LoadString("DeviceLogsDownloadedResultFormat"), downloadFilePath + Environment.NewLine);
                    }
                    else if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Audit))
                    {
                        boxTitle = StringProvider.LoadString("SelectAuditDownloadFolderTitle");
                        messageText = string.Format(StringProvider.LoadString("DeviceAuditsDownloadedResultFormat"), downloadFilePath + Environment.NewLine);
                    }

                    var value = UIHelper.ShowSaveFileResultMessage(StringProvider.LoadString("DialogTitle"), boxTitle,
                                        messageText, Application.Current.MainWindow, true);
                    // Only the open-location choice has an effect; Process.Start with a folder
                    // path hands it to the shell, which opens that folder.
                    if (value == MessageWindowResult.OpenFileLocation)
                    {
                        Process.Start(dlg.FileName);    // Opens File Explorer
                    }
                }
            }
            else
            {
                // Reached when a download is already running: the same button press cancels it
                // instead of starting another.
                fileDownloadViewModel.StopDownload();
            }
        }

        private void DownloadRxLogsOnly_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The popup is closed first so it does not stay open over the folder picker.
            downloadLogsPopup.IsOpen = false;
            // Fire-and-forget: the continuation runs only if the task faults and logs the
            // exception, so errors outside the handled cases do not go unobserved.
            DownloadLogsAsync(LogFileType.Private).ContinueWith(t => { Log.Warn("Log download failed", t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
            // Marks the mouse event handled so it does not bubble further.
            e.Handled = true;
        }
        /// <summary>
        /// Collects the receiver UUIDs plus the UUIDs of their connected transmitters; the HashSet
        /// drops duplicates, so if receivers A and B both connect to T1 and B also to T2, the set
        /// is {A, T1, B, T2} and T1 is fetched once.
        /// </summary>
        private void DownloadRxAndConnectedLogs_MouseDown(object sender, MouseButtonEventArgs e)
        {
            downloadLogsPopup.IsOpen = false;
            // Unlike most handlers here, the parent view is used without a null check.
            var parentView = FindExtio3SettingsParentView(this);
            var dataContext = parentView.DataContext;
            HashSet<string> listUuidsToDownload = new HashSet<string>();
            if (parentView.IsMultiUnit)
            {
                if (dataContext is MultiExtio3SettingsViewModel multiModel)
                {
                    // Only a receiver selection is expanded; for any other active device type the
                    // set stays empty and the download call below does nothing.
                    if (multiModel.ActiveDeviceType == DeviceType.Receiver)
                    {
                        foreach (var u in multiModel.Units)
                        {
                            listUuidsToDownload.Add(u.CommonDeviceProperties.Uuid);
                            // The cast assumes every unit in a receiver selection is a
                            // RxSettingsViewModel.
                            List<string> connectedTransmitterUuids = (u as RxSettingsViewModel).GetConnectedTransmitterUuids();
                            if (connectedTransmitterUuids.Count > 0)
                            {
                                listUuidsToDownload.UnionWith(connectedTransmitterUuids);
                            }
                        }
                    }
                }
            }
            else if (dataContext is RxSettingsViewModel model)
            {
                listUuidsToDownload.Add(model.CommonDeviceProperties.Uuid);
                List<string> connectedTransmitterUuids = model.GetConnectedTransmitterUuids();
                if (connectedTransmitterUuids.Count > 0)
                {
                    listUuidsToDownload.UnionWith(connectedTransmitterUuids);
                }
            }
            // Private logs need no password; the empty string is never forwarded, because only
            // audit downloads pass a password on.
            DownloadMultipleDeviceLogs(listUuidsToDownload, LogFileType.Private, string.Empty);
            e.Handled = true;
        }

        /// <summary>
        /// Entry point for every log and audit download: in multi-unit mode it downloads for every
        /// unit in the selection, otherwise it picks the single view model's download model for the
        /// requested type.
        /// </summary>
        private async Task DownloadLogsAsync(LogFileType logFileType, string password = null)
        {
            // None selects no package, so the request is logged and dropped.
            if (logFileType == LogFileType.None)
            {
                Log.Error($"Failed to download log files due to an invalid log file type: {logFileType}.");
                return;
            }

            var parentView = FindExtio3SettingsParentView(this);
            if (parentView?.IsMultiUnit == true)
            {
                if (parentView?.DataContext is MultiExtio3SettingsViewModel multiSettingsViewModel)
                {
                    // Every unit of the multi-unit selection is included regardless of device type
                    // or connection state; units that do not respond are filtered later.
                    HashSet<string> listUuidsToDownload = new HashSet<string>();
                    foreach (var o in multiSettingsViewModel.Units)
                    {
                        listUuidsToDownload.Add(o.CommonDeviceProperties.Uuid);
                    }
                    DownloadMultipleDeviceLogs(listUuidsToDownload, logFileType, password);
                }
            }
            else
            {
                var viewModel = GetViewModel();

                FileDownloadViewModel downloadViewModel = null;
                // The switch compares for equality, so a value combining several flags matches no
                // case and nothing is downloaded.
                switch (logFileType)
                {
                    case LogFileType.Private:
                        downloadViewModel = viewModel.PrivateLogsFileDownloadViewModel;
                        break;

                    case LogFileType.Audit:
                        downloadViewModel = viewModel.AuditsFileDownloadViewModel;
                        break;

                    case LogFileType.Public:
                        downloadViewModel = viewModel.PublicLogsFileDownloadViewModel;
                        break;
                }

                // A type with no matching download model, or a view model whose download model is
                // null, ends the method quietly.
                if (downloadViewModel != null)
                {
                    await DownloadDeviceLogsOrAudits(downloadViewModel, password);
                }
            }
        }

        /// <summary>
        /// Downloads one package type from several units into one folder. It asks for the folder
        /// once, starts one thread-pool download per responding unit, shows the progress dialog and
        /// then offers to open the folder. An empty UUID set returns before any dialog is shown.
        /// </summary>
        private void DownloadMultipleDeviceLogs(HashSet<string> listUuidsToDownload, LogFileType logFileType, string password)
        {
            // parentView is read here but not used later in the method.
            var parentView = FindExtio3SettingsParentView(this);
            if (logFileType == LogFileType.None)
            {
                Log.Error($"Failed to download log files due to an invalid log file type: {logFileType}.");
                return;
            }

            if (listUuidsToDownload.Count > 0)
            {
                // A plain folder picker with default settings, unlike the single-unit dialog.
                var fileOpenDialog = new CommonOpenFileDialog
                {
                    IsFolderPicker = true
                };
                CommonFileDialogResult result = fileOpenDialog.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    var dictTasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(listUuidsToDownload.Count);
                    foreach (var uuid in listUuidsToDownload)
                    {
                        // Units are looked up by UUID in the global distribution center; unknown
                        // UUIDs and units that are not currently responding get no row in the
                        // dialog.
                        var unit = UnitDistributionCenter.Instance.GetUnit(uuid);
                        if (unit == null || unit.Responsiveness != UnitResponsiveness.Responding)
                        {
                            continue;
                        }
                        // A new download model is built per unit from its UUID and URI, so
                        // progress is tracked on this temporary model, not on a settings view
                        // model.
                        var fileDownloadViewModel = new FileDownloadViewModel(
                            logFileType, unit.Uuid, unit.UnitUri);

                        // Created on the UI thread, so progress callbacks are posted back to it.
                        var progress = new Progress<DownloadFileProgressInfo>((e) =>
                        {
                            fileDownloadViewModel.DownloadProgress = e.TotalProgressPercentage;
                            fileDownloadViewModel.DownloadInProgress = true;
                        });
                        var task = Task.Run<TaskCompletionInfo>(async () =>
                        {
                            try
                            {
                                // The password is forwarded only for audit downloads; log
                                // downloads always receive null.
                                var downloadResult = await fileDownloadViewModel.StartDownloadAsync(
                                    progress, fileOpenDialog.FileName, 
                                    logFileType == LogFileType.Audit ? password : null);
                                return new TaskCompletionInfo()
                                {
                                    IsSuccess = downloadResult.IsSuccess,
                                    Details = downloadResult.Details
                                };
                            }
                            catch (Exception ex)
                            {
                                // Any exception ends the task with a failed row holding the
                                // trimmed exception text, so the task itself never faults from the
                                // download call.
                                return new TaskCompletionInfo() { IsSuccess = false, Details = ex.ToString()?.Trim() };
                            }
                        });
                        // Rows are labelled with the unit's friendly name, or with its UUID when
                        // no name is available.
                        dictTasks.Add(task, new TaskInfo(unit?.Context?.CommonSettings?.FriendlyName ?? unit?.Uuid));
                    }

                    // Shown even if every UUID was skipped, in which case the dialog has no rows.
                    MultipleProgressMonitorView multiProgressMonitorView = new MultipleProgressMonitorView(
                        new MultipleProgressMonitorViewModel(dictTasks,
                        StringProvider.LoadString("ProgressListHeader_AffectedDevices"), true), Application.Current.MainWindow);
                    multiProgressMonitorView.ShowDialog();

                    // Task.Result blocks until the task finishes; one successful unit is enough to
                    // show the open-folder dialog.
                    var anyResult = dictTasks.Any(pair => pair.Key.Result.IsSuccess);
                    // The folder must still exist before the user is offered to open it.
                    if (anyResult && Directory.Exists(fileOpenDialog.FileName))
                    {
                        // Open File Explorer
                        string boxTitle = logFileType.HasFlag(LogFileType.Audit) ?
                                            StringProvider.LoadString("SelectAuditDownloadFolderTitle") :
                                            StringProvider.LoadString("SelectLogDownloadFolderTitle");

                        // Audit and log downloads use different message formats, each filled with
                        // the folder path and a line break.
                        string messageText = logFileType.HasFlag(LogFileType.Audit) ?
                                                string.Format(StringProvider.LoadString("DeviceAuditsDownloadedResultFormat"), fileOpenDialog.FileName + Environment.NewLine) :
                                                string.Format(StringProvider.LoadString("DeviceLogsDownloadedResultFormat"), fileOpenDialog.FileName + Environment.NewLine);
                        var saveResult = UIHelper.ShowSaveFileResultMessage(StringProvider.LoadString("DialogTitle"), boxTitle,
                                            messageText, Application.Current.MainWindow);
                        if (saveResult == MessageWindowResult.OpenFileLocation)
                        {
                            // Opens the chosen folder through the shell.
                            Process.Start(fileOpenDialog.FileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides how an erase request starts: when a receiver or any unit of a multi-unit
        /// selection reports a device connection, the popup asks whether connected units are
        /// included; otherwise EraseLogs asks for confirmation and erases directly.
        /// </summary>
        private void OnEraseLogsButtonClick(object sender, RoutedEventArgs e)
        {
            var parentView = FindExtio3SettingsParentView(this);
            var viewModel = GetViewModel();

            // Single-unit case: only a receiver view model with a connection opens the popup.
            var ctrl = viewModel as RxSettingsViewModel;
            if (ctrl != null && ctrl.IsConnectedToDevice)
            {
                eraseLogsPopup.IsOpen = true;
            }
            else
            {
                var multiViewModel = viewModel as MultiExtio3SettingsViewModel;
                // Multi-unit case: the multi model must come from GetViewModel, the parent must be
                // in multi-unit mode and at least one unit must be connected.
                if(multiViewModel != null && 
                    parentView?.IsMultiUnit == true &&
                    multiViewModel.Units.Any(c => c.IsConnectedToDevice))
                {
                    eraseLogsPopup.IsOpen = true;
                }
                else
                {
                    EraseLogs();
                }
            }
            // Handled is set on every path, including the direct erase.
            e.Handled = true;
        }

        private void EraseRxLogsOnly_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes the popup before the confirmation dialog opens.
            eraseLogsPopup.IsOpen = false;
            EraseLogs();
            e.Handled = true;
        }
        private void EraseRxAndConnectedLogs_MouseDown(object sender, MouseButtonEventArgs e)
        {
            eraseLogsPopup.IsOpen = false;
            // Erases the receivers together with their connected transmitters after one
            // confirmation.
            EraseLogsIncludingConnections();
            e.Handled = true;
        }

        /// <summary>
        /// Erases the logs of the current unit or of every accessible unit in the multi-unit
        /// selection after a yes/no confirmation. In single-unit mode it waits for the call and
        /// reports the outcome in a dialog; in multi-unit mode it fans out tasks and shows the
        /// progress dialog. Being async void, it has no caller that could observe its exceptions.
        /// </summary>
        private async void EraseLogs()
        {
            var parentView = FindExtio3SettingsParentView(this);
            if (parentView?.IsMultiUnit == true)
            {
                // The fifth boolean argument makes this a yes/no confirmation; any answer other
                // than Yes ends the method.
                var result = UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                           StringProvider.LoadString("EraseLogs_Title"),
                           StringProvider.LoadString("EraseLogs_ConfirmMultipleDevicesFormat"),
                           null, Application.Current.MainWindow, true, false, string.Empty, null
                       );
                if (result == MessageWindowResult.Yes)
                {
                    var dataContext = parentView?.DataContext;
                    // Starts as an empty collection, so a DataContext that is not a multi-unit
                    // model gives an empty loop and a progress dialog with no rows.
                    ObservableCollection<Extio3SettingsViewModelBase> multiModel = new ObservableCollection<Extio3SettingsViewModelBase>();
                    Dictionary<Task<TaskCompletionInfo>, TaskInfo> dictTasks;
                    if (dataContext is MultiExtio3SettingsViewModel model)
                    {
                        multiModel = model.Units;
                        dictTasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(multiModel.Count);
                    }
                    else
                    {
                        dictTasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(0);
                    }

                    foreach (Extio3SettingsViewModelBase unit in multiModel)
                    {
                        // Only units marked Accessible are erased; the others are silently left
                        // out of the dialog.
                        if (unit.CommonDeviceProperties.Accessibility == Accessibility.Accessible)
                        {
                            var task = Task.Run<TaskCompletionInfo>(async () =>
                            {
                                Result resultDelete = null;
                                try
                                {
                                    // Called with LogFileType.None, no cancellation token and a
                                    // zero TimeSpan; the unit's UUID and URI identify the target.
                                    resultDelete = await UnitAccess.Instance.SV2Controller.DeleteLogFilesAsync(unit.CommonDeviceProperties.Uuid, unit.CommonDeviceProperties.Uri, LogFileType.None, CancellationToken.None, TimeSpan.Zero);
                                }
                                catch (WebException quailure)
                                {
                                    // An HTTP response lets the failure be classified by status
                                    // code: 401 and 403 become an authentication failure, 408 a
                                    // timeout, and any other code a general web service failure.
                                    if (quailure.Response is HttpWebResponse resp)
                                    {
                                        // Unauthorized and Forbidden are both treated as an authentication failure.
                                        if (resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden)
                                        {
                                            resultDelete = new Result(ResultValue.WebServiceCallUnauthenticated, nameof(OnEraseLogsButtonClick), quailure.ToString()?.Trim());
                                        }
                                        else if (resp.StatusCode == HttpStatusCode.RequestTimeout)
                                        {
                                            resultDelete = new Result(ResultValue.WebServiceCallTimeout, nameof(OnEraseLogsButtonClick), quailure.ToString()?.Trim());
                                        }
                                        else
                                        {
                                            resultDelete = new Result(ResultValue.WebServiceCallFailed, nameof(OnEraseLogsButtonClick), quailure.ToString()?.Trim());
                                        }
                                    }
                                    else
                                    {
                                        // A WebException without an HTTP response, such as a
                                        // connection failure, is a general web service failure.
                                        resultDelete = new Result(ResultValue.WebServiceCallFailed, nameof(OnEraseLogsButtonClick), quailure.ToString()?.Trim());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any other exception is reported as unexpected program flow,
                                    // so every outcome becomes a row rather than a faulted task.
                                    resultDelete = new Result(ResultValue.UnexpectedProgramFlow, nameof(OnEraseLogsButtonClick), ex.ToString()?.Trim());
                                }

                                // The row shows the result's own Details whether or not the erase
                                // succeeded.
                                return new TaskCompletionInfo() { IsSuccess = resultDelete.IsSuccess, Details = resultDelete.Details };
                            });
                            dictTasks.Add(task, new TaskInfo(unit.CommonDeviceProperties.FriendlyName));
                        }
                    }
                    // Blocks until the user closes the dialog; the tasks keep running in the
                    // meantime.
                    MultipleProgressMonitorView multiProgressMonitorView = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(dictTasks, StringProvider.LoadString("ProgressListHeader_AffectedDevices"), true), Application.Current.MainWindow);
                    multiProgressMonitorView.ShowDialog();
                }
            }
            else
            {
                // Same confirmation dialog, with the single-device wording.
                var result = UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                           StringProvider.LoadString("EraseLogs_Title"),
                           StringProvider.LoadString("EraseLogs_ConfirmOneDeviceFormat"),
                           null, Application.Current.MainWindow, true, false, string.Empty, null
                       );

                if (result == MessageWindowResult.Yes)
                {
                    var viewModel = GetViewModel();

                    Result eraseResult = null;
                    // Starts with the failure text; only a successful result switches it to the
                    // success text, so every caught exception shows as a failure.
                    string completion = StringProvider.LoadString("ResultValue_OperationFailed");
                    try
                    {
                        // Awaited on the UI thread; exceptions other than the four caught below
                        // leave this async void method unhandled.
                        eraseResult = await UnitAccess.Instance.SV2Controller.DeleteLogFilesAsync(viewModel.CommonDeviceProperties.Uuid, viewModel.CommonDeviceProperties.Uri, LogFileType.None, CancellationToken.None, TimeSpan.Zero);
                        if (eraseResult.IsSuccess)
                        {
                            completion = StringProvider.LoadString("ResultValue_Success");
                        }
                    }
                    catch (IOException fileDeleteException)
                    {
                        // File-system and access errors become unexpected program flow results
                        // with the trimmed exception text.
                        eraseResult = new Result(ResultValue.UnexpectedProgramFlow, nameof(OnEraseLogsButtonClick), fileDeleteException.ToString()?.Trim());
                    }
                    catch (UnauthorizedAccessException eraseException)
                    {
                        eraseResult = new Result(ResultValue.UnexpectedProgramFlow, nameof(OnEraseLogsButtonClick), eraseException.ToString()?.Trim());
                    }
                    catch (SecurityException eraseException)
                    {
                        // A SecurityException is treated as an authentication failure.
                        eraseResult = new Result(ResultValue.WebServiceCallUnauthenticated, nameof(OnEraseLogsButtonClick), eraseException.ToString()?.Trim());
                    }
                    catch (WebException eraseException)
                    {
                        // Every WebException here is a general web service failure; unlike the
                        // multi-unit path, the status code is not inspected.
                        eraseResult = new Result(ResultValue.WebServiceCallFailed, nameof(OnEraseLogsButtonClick), eraseException.ToString()?.Trim());
                    }

                    // Detail text appears only for failures; on success the detail argument is
                    // null.
                    UIHelper.ShowMessage(
                        StringProvider.LoadString("DialogTitle"),
                        StringProvider.LoadString("EraseLogs_Title"),
                        completion,
                        null,
                        Application.Current.MainWindow, false, false, string.Empty, eraseResult.IsSuccess ? null : StringProvider.GetErrorMessageFromResult(eraseResult));
                }
            }
        }

        /// <summary>
        /// Erases the logs of the receivers in view and of every transmitter they report as
        /// connected, after one confirmation. UUIDs are resolved through the distribution center
        /// and units that do not respond are skipped.
        /// </summary>
        private void EraseLogsIncludingConnections()
        {
            var parentView = FindExtio3SettingsParentView(this);
            var dataContext = parentView.DataContext;

            // The confirmation comes before any UUIDs are gathered, so the user is asked even if
            // nothing ends up being erased.
            var result = UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                        StringProvider.LoadString("EraseLogs_Title"),
                        StringProvider.LoadString("EraseLogs_ConfirmMultipleDevicesFormat"),
                        null, Application.Current.MainWindow, true, false, string.Empty, null
                    );

            if (result == MessageWindowResult.Yes)
            {
                // A List rather than a HashSet: a transmitter connected to two receivers is listed
                // twice and receives one erase task per occurrence.
                List<string> listUuidsToDownload = new List<string>();
                if (dataContext is MultiExtio3SettingsViewModel multiModel)
                {
                    // Only a receiver selection is expanded; other device types leave the list
                    // empty and no tasks are started.
                    if (multiModel.ActiveDeviceType == DeviceType.Receiver)
                    {
                        foreach (var u in multiModel.Units)
                        {
                            listUuidsToDownload.Add(u.CommonDeviceProperties.Uuid);
                            List<string> connectedTransmitterUuids = (u as RxSettingsViewModel).GetConnectedTransmitterUuids();
                            if (connectedTransmitterUuids.Count > 0)
                            {
                                listUuidsToDownload.AddRange(connectedTransmitterUuids);
                            }
                        }
                    }
                }
                else if (dataContext is RxSettingsViewModel model)
                {
                    listUuidsToDownload.Add(model.CommonDeviceProperties.Uuid);
                    List<string> connectedTransmitterUuids = model.GetConnectedTransmitterUuids();
                    if (connectedTransmitterUuids.Count > 0)
                    {
                        listUuidsToDownload.AddRange(connectedTransmitterUuids);
                    }
                }

                // With an empty list no progress dialog is shown at all, unlike EraseLogs.
                if (listUuidsToDownload.Count > 0)
                {
                    Dictionary<Task<TaskCompletionInfo>, TaskInfo> dictTasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(listUuidsToDownload.Count);
                    foreach (var uuid in listUuidsToDownload)
                    {
                        // Unknown or non-responding units are skipped, so they get no row in the
                        // dialog.
                        var unit = UnitDistributionCenter.Instance.GetUnit(uuid);
                        if (unit == null || unit.Responsiveness != UnitResponsiveness.Responding)
                        {
                            continue;
                        }
                        // Each erase runs on the thread pool, with the same WebException
                        // classification as the multi-unit path of EraseLogs.
                        var task = Task.Run<TaskCompletionInfo>(async () =>
                        {
                            Result resultDelete = null;
                            try
                            {
                                // The unit record supplies UUID and URI directly, so transmitters
                                // outside the current selection can be erased too.
                                resultDelete = await UnitAccess.Instance.SV2Controller.DeleteLogFilesAsync(unit.Uuid, unit.UnitUri, LogFileType.None, CancellationToken.None, TimeSpan.Zero);
                            }
                            catch (WebException quailure)
                            {
                                if (quailure.Response is HttpWebResponse resp)
                                {
                                    // Unauthorized and Forbidden are both treated as an authentication failure.
                                    if (resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden)
                                    {
                                        resultDelete = new Result(ResultValue.WebServiceCallUnauthenticated, nameof(EraseLogsIncludingConnections), quailure.ToString()?.Trim());
                                    }
                                    else if (resp.StatusCode == HttpStatusCode.RequestTimeout)
                                    {
                                        resultDelete = new Result(ResultValue.WebServiceCallTimeout, nameof(EraseLogsIncludingConnections), quailure.ToString()?.Trim());
                                    }
                                    else
                                    {
                                        resultDelete = new Result(ResultValue.WebServiceCallFailed, nameof(EraseLogsIncludingConnections), quailure.ToString()?.Trim());
                                    }
                                }
                                else
                                {
                                    resultDelete = new Result(ResultValue.WebServiceCallFailed, nameof(EraseLogsIncludingConnections), quailure.ToString()?.Trim());
                                }
                            }
                            catch (Exception ex)
                            {
                                resultDelete = new Result(ResultValue.UnexpectedProgramFlow, nameof(EraseLogsIncludingConnections), ex.ToString()?.Trim());
                            }

                            return new TaskCompletionInfo() { IsSuccess = resultDelete.IsSuccess, Details = resultDelete.Details };
                        });

                        // Rows fall back to the UUID when the unit has no friendly name.
                        dictTasks.Add(task, new TaskInfo(unit.Context?.CommonSettings?.FriendlyName ?? unit.Uuid));
                    }

                    // Modal; returns when the user closes the progress dialog.
                    MultipleProgressMonitorView multiProgressMonitorView = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(dictTasks, StringProvider.LoadString("ProgressListHeader_AffectedDevices"), true), Application.Current.MainWindow);
                    multiProgressMonitorView.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Audit counterpart of the private log button: a connected receiver with no audit download
        /// running, or a multi-unit receiver selection with a connected unit, opens the popup;
        /// otherwise the password is requested and the download starts directly.
        /// </summary>
        private void OnDownloadAuditsButtonClick(object sender, RoutedEventArgs e)
        {
            var parentView = FindExtio3SettingsParentView(this);
            var dataContext = parentView.DataContext;

            var ctrl = dataContext as RxSettingsViewModel;
            // If a single receiver already has an audit download running, this test fails and the
            // else path asks for a password and calls DownloadLogsAsync, where a download already
            // in progress on the chosen view model is stopped rather than started.
            if (ctrl != null && ctrl.IsConnectedToDevice && !ctrl.AuditsFileDownloadViewModel.DownloadInProgress)
            {
                downloadAuditsPopup.IsOpen = true;
            }
            else
            {
                // This method is only applicable to Receiver devices
                var multiModel = dataContext as MultiExtio3SettingsViewModel;

                if (multiModel != null && 
                    parentView?.IsMultiUnit == true && 
                    multiModel.ActiveDeviceType == DeviceType.Receiver && 
                    multiModel.Units.Any(c => c.IsConnectedToDevice))
                {
                    downloadAuditsPopup.IsOpen = true;
                }
                else
                {
                    string password;
                    // Cancelling the password window leaves the method before e.Handled is set, so
                    // the click event continues to bubble.
                    if (PromptForAuditPassword(out password))
                    {
                        // Fire-and-forget; only a faulted task is logged.
                        DownloadLogsAsync(LogFileType.Audit, password).ContinueWith(t => { Log.Warn("Audit download failed", t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                    else
                    {
                        return;
                    }
                }
            }
            e.Handled = true;
        }

        private void DownloadRxAuditsOnly_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The popup closes before the password window opens.
            downloadAuditsPopup.IsOpen = false;
            string password;
            // A cancelled password prompt ends the request without any download.
            if (PromptForAuditPassword(out password))
            {
                DownloadLogsAsync(LogFileType.Audit, password).ContinueWith(t => { Log.Warn("Audit download failed", t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Gathers the receivers and their connected transmitters into a HashSet, as the matching
        /// log handler does, then asks for the password once for all of them.
        /// </summary>
        private void DownloadRxAndConnectedAudits_MouseDown(object sender, MouseButtonEventArgs e)
        {
            downloadAuditsPopup.IsOpen = false;
            var parentView = FindExtio3SettingsParentView(this);
            var dataContext = parentView.DataContext;
            HashSet<string> listUuidsToDownload = new HashSet<string>();
            // The parent view is used without a null check.
            if (parentView.IsMultiUnit)
            {
                if (dataContext is MultiExtio3SettingsViewModel multiModel)
                {
                    if (multiModel.ActiveDeviceType == DeviceType.Receiver)
                    {
                        foreach (var u in multiModel.Units)
                        {
                            listUuidsToDownload.Add(u.CommonDeviceProperties.Uuid);
                            // The cast assumes every unit of a receiver selection is a
                            // RxSettingsViewModel.
                            List<string> connectedTransmitterUuids = (u as RxSettingsViewModel).GetConnectedTransmitterUuids();
                            if (connectedTransmitterUuids.Count > 0)
                            {
                                listUuidsToDownload.UnionWith(connectedTransmitterUuids);
                            }
                        }
                    }
                }
            }
            else if (dataContext is RxSettingsViewModel model)
            {
                listUuidsToDownload.Add(model.CommonDeviceProperties.Uuid);
                List<string> connectedTransmitterUuids = model.GetConnectedTransmitterUuids();
                if (connectedTransmitterUuids.Count > 0)
                {
                    listUuidsToDownload.UnionWith(connectedTransmitterUuids);
                }
            }

            string password;
            // The set is built before the prompt, but nothing is downloaded unless the prompt
            // returns true.
            if (PromptForAuditPassword(out password))
            {
                DownloadMultipleDeviceLogs(listUuidsToDownload, LogFileType.Audit, password);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shows the modal audit password window owned by the main window; only a true dialog
        /// result counts as confirmed, and a false or null result leaves password null and returns
        /// false.
        /// </summary>
        private bool PromptForAuditPassword(out string password)
        {
            password = null;
            var model = new AuditLogPasswordViewModel();
            var wnd = new AuditLogPasswordWindow(model, System.Windows.Application.Current.MainWindow);
            var result = wnd.ShowDialog();
            if (result == true)
            {
                // The password is read from the model after the window closes, so it holds what
                // the user entered.
                password = model.Password;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the sanitized debug string to every unit in multi-unit mode, with progress rows,
        /// or to the single unit behind an indeterminate splash screen.
        /// </summary>
        private async void OnEnterDebugControlStringButtonClick(object sender, RoutedEventArgs e)
        {
            // Strip everything except letters, digits, underscores, spaces and hyphens.
            var simplifiedDebugOptions = SanitizeDebugOptionsRegex.Replace(debugControlString.Text, string.Empty);

            // A null parent view or a non-multi DataContext falls through to the single-unit
            // branch.
            var parentView = FindExtio3SettingsParentView(this);

            var dataContext = parentView?.DataContext;
            if (dataContext is MultiExtio3SettingsViewModel multiModel && parentView?.IsMultiUnit == true)
            {
                // The multi-unit model builds one task per unit from the sanitized string; the
                // dialog only shows their progress.
                MultipleProgressMonitorView multiProgressMonitorView = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(multiModel.GetConfigureDebugOptionsTasks(multiModel.Units, simplifiedDebugOptions),
                    StringProvider.LoadString("ProgressListHeader_AffectedDevices"), true), Application.Current.MainWindow);
                multiProgressMonitorView.ShowDialog();
            }
            else
            {
                // The splash is shown before the await and closed after it, covering the whole
                // device call.
                SplashScreenControl.Show<IndeterminateProgressSplashScreen>();
                await this.GetViewModel().ConfigureDebugOptions(simplifiedDebugOptions);
                SplashScreenControl.Close();
            }
        }

        /// <summary>
        /// Decides how a private log download starts: a connected receiver with no private download
        /// running, or a multi-unit receiver selection with a connected unit, opens the popup;
        /// every other case downloads directly.
        /// </summary>
        private void OnPrivateDownloadLogsButtonClick(object sender, RoutedEventArgs e)
        {
            var parentView = FindExtio3SettingsParentView(this);
            var dataContext = parentView?.DataContext;
            bool isMultiUnit = parentView?.IsMultiUnit == true;

            var ctrl = dataContext as RxSettingsViewModel;
            // If the single receiver already has a private download running, the else path runs
            // DownloadLogsAsync, where a download in progress on the chosen view model is stopped
            // instead of started.
            if (ctrl != null && ctrl.IsConnectedToDevice && !ctrl.PrivateLogsFileDownloadViewModel.DownloadInProgress)
            {
                downloadLogsPopup.IsOpen = true;
            }
            else
            {
                // This method is only applicable to Receiver devices
                var multiModel = dataContext as MultiExtio3SettingsViewModel;

                // All four conditions must hold; a multi-unit selection of transmitters goes
                // straight to the direct download for all units.
                if (multiModel != null && 
                    isMultiUnit && 
                    multiModel.ActiveDeviceType == DeviceType.Receiver && 
                    multiModel.Units.Any(c => c.IsConnectedToDevice))
                {
                    downloadLogsPopup.IsOpen = true;
                }
                else
                {
                    // Fire-and-forget with fault-only logging, like the popup handlers.
                    DownloadLogsAsync(LogFileType.Private).ContinueWith(t => { Log.Warn("Log download failed", t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            e.Handled = true;
        }

        private void OnPublicDownloadLogsButtonClick(object sender, RoutedEventArgs e)
        {
            // Public logs never use the popup; in multi-unit mode DownloadLogsAsync includes every
            // unit of the selection.
            DownloadLogsAsync(LogFileType.Public).ContinueWith(t => { Log.Warn("Public Log download failed", t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
            e.Handled = true;
        }
    }
}
