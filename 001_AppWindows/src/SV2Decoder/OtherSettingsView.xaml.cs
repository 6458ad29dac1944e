/*
 * Runs log and audit maintenance for either one decoder unit or a group of units: downloading
 * device logs, downloading password-protected audit packages, erasing device logs, and sending a
 * filtered debug control string. Each handler reads the Sv2DecOtherSettingsViewModel from
 * DataContext and branches on IsMultiUnit. In multi-unit mode it builds a dictionary of per-device
 * tasks, each labelled by a TaskInfo, and hands it to a modal MultipleProgressMonitorView. In
 * single-unit mode it goes through ToggleDownloadAsync or calls the SV2 controller directly and
 * reports the outcome in a message box.
 */
namespace AppWindows.SV2Decoder
{
  using System;
  using System.IO;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Security;
  using System.Text.RegularExpressions;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using AppCommon;
  using AppCommon.ViewModels;
  using AppCommon.Util;
  using QUALETRO;
  using QUALETRO.Types;
  using QUALETRO.Types.Decoder;
  using Result = Extio3.Types.Result;
  using ResultValue = Extio3.Types.ResultValue;
  using AggregateResult = Extio3.Types.AggregateResult;
  using System.ComponentModel;
  using System.Diagnostics;
  using Microsoft.WindowsAPICodePack.Dialogs;
  using KVMClient;

  using ServiceStack;

  /// <summary>
  /// Interaction logic for OtherSettingsView.xaml
  /// </summary>
  public partial class OtherSettingsView : UserControl, IView
  {
    /// <summary>
    /// Matches each run of characters other than ASCII letters, digits, underscore, space and
    /// hyphen; replacing matches with an empty string strips them, so "log;level=2" becomes
    /// "loglevel2".
    /// </summary>
    private static readonly Regex AllowedDebugOptionCharsRegex = new Regex("[^A-Za-z0-9_ -]+");

    #region CTOR
    public OtherSettingsView()
    {
      InitializeComponent();
    }
    #endregion

    #region Public Methods

    #region ValueChanged Event

    /// <summary>
    /// Subscriptions go straight to whatever view model is in DataContext at the moment of add or
    /// remove. If DataContext is not a Sv2DecOtherSettingsViewModel, the handler is dropped without
    /// error. A handler added under one DataContext can only be removed while that same view model
    /// is still set.
    /// </summary>
    public event PropertyChangedEventHandler ValueChanged
    {
      add
      {
        var viewModel = DataContext as Sv2DecOtherSettingsViewModel;
        if (null != viewModel)
        {
          viewModel.PropertyChanged += value;
        }
      }
      remove
      {
        var viewModel = DataContext as Sv2DecOtherSettingsViewModel;
        if (null != viewModel)
        {
          viewModel.PropertyChanged -= value;
        }
      }
    }

    #endregion

    #region OpenView

    public void OpenView()
    {
      // Makes the control visible again after CloseView.
      Visibility = Visibility.Visible;
    }

    #endregion

    #region CloseView

    public void CloseView()
    {
      // Collapsed, unlike Hidden, also removes the control from layout, so it takes no space while
      // closed.
      Visibility = Visibility.Collapsed;
    }
    #endregion
    #endregion

    #region Event Handlers

    #region DownloadLogs

    /// <summary>
    /// Works as a start/stop toggle: with no transfer running it asks for a folder, starts the
    /// download and reports the result; with one running, the same call stops it. Texts are chosen
    /// by PackageType, with Device checked before Audit, so a value carrying both flags is treated
    /// as device logs.
    /// </summary>
    private async Task ToggleDownloadAsync(LogFileDownloadViewModel fileDownloadViewModel)
    {
      if (!fileDownloadViewModel.FileTransferInProgress)
      {
        var dlg = new CommonOpenFileDialog();
        // If PackageType has neither flag, the dialog title and the request name used in error
        // messages both stay empty.
        string typeOfLogDownloadRequest = string.Empty;
        // Becomes true only for a finished download that was not cancelled and succeeded; it alone
        // gates the success dialog below.
        bool directoryFound = false;
        string downloadFilePath = string.Empty;
        if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Device))
        {
          dlg.Title = StringProvider.LoadString("SelectLogDownloadFolderTitle");
          typeOfLogDownloadRequest = StringProvider.LoadString("DownloadLogsTitle");
        }
        else if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Audit))
        {
          dlg.Title = StringProvider.LoadString("SelectAuditDownloadFolderTitle");
          typeOfLogDownloadRequest = StringProvider.LoadString("DownloadAuditsTitle");
        }
        dlg.IsFolderPicker = true;
        dlg.InitialDirectory = string.Empty;
        // The picker opens in the user's Documents folder when no initial directory is set;
        // EnsurePathExists makes it accept only an existing folder.
        dlg.DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        dlg.AllowNonFileSystemItems = false;
        dlg.EnsureFileExists = false;
        dlg.EnsurePathExists = true;
        if (CommonFileDialogResult.Ok == dlg.ShowDialog())
        {
          // The chosen folder is stored on the download view model before StartDownloadAsync is
          // called.
          fileDownloadViewModel.LocalPath = dlg.FileName;
          try
          {
            AggregateResult result = await fileDownloadViewModel.StartDownloadAsync();
            // A cancelled download shows no message, the same outcome as the
            // OperationCanceledException catch below.
            if (ResultValue.TaskOperationCancelled != result.Value)
            {
              directoryFound = result.IsSuccess;
              // The saved path is the Details of the first sub-result whose Source contains
              // "package download", or empty when there is none.
              downloadFilePath = result.Results.FirstOrDefault(c => c.Source.Contains("package download"))?.Details ?? string.Empty;
              if (!result)
              {
                // AuthenticationFailed gets its own message; every other failure shows the generic
                // operation-failed text.
                UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), typeOfLogDownloadRequest,
                ResultValue.AuthenticationFailed == result.Value ? StringProvider.LoadString("ResultValue_AuthenticationFailed") : StringProvider.LoadString("ResultValue_OperationFailed"), null, Application.Current.MainWindow);
              }
            }
          }
          catch (OperationCanceledException)
          {
          }
          catch (DirectoryNotFoundException)
          {
            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), typeOfLogDownloadRequest, StringProvider.LoadString("FolderToDownloadLogsNotFound"), null, Application.Current.MainWindow);
          }
          catch (UnauthorizedAccessException)
          {
            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), typeOfLogDownloadRequest, StringProvider.LoadString("FolderToDownloadLogsAccessException"), null, Application.Current.MainWindow);
          }
        }
        if (directoryFound)
        {
          string title = string.Empty;
          string messageContent = string.Empty;
          if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Device))
          {
            title = StringProvider.LoadString("SelectLogDownloadFolderTitle");
            // The path is followed by a line break before it is placed into the localized format
            // string.
            messageContent = string.Format(StringProvider.LoadString("DeviceLogsDownloadedResultFormat"), downloadFilePath + Environment.NewLine);
          }
          else if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Audit))
          {
            title = StringProvider.LoadString("SelectAuditDownloadFolderTitle");
            messageContent = string.Format(StringProvider.LoadString("DeviceAuditsDownloadedResultFormat"), downloadFilePath + Environment.NewLine);
          }
          // dlg.FileName is the chosen folder, so starting it as a process opens that folder in
          // the shell rather than the downloaded file.
          if (MessageWindowResult.OpenFileLocation == UIHelper.ShowSaveFileResultMessage(StringProvider.LoadString("DialogTitle"), title, messageContent, Application.Current.MainWindow))
          {
            Process.Start(dlg.FileName);
          }
        }
      }
      else
      {
        // Clicking again while a transfer runs cancels it instead of starting a second one.
        fileDownloadViewModel.StopFileTransfer();
      }
    }

    /// <summary>
    /// In multi-unit mode the parent view model starts a download for each device into one chosen
    /// folder, progress is shown modally, and the folder is opened once that window returns. In
    /// single-unit mode the shared toggle handles start and stop.
    /// </summary>
    private async void OnDownloadLogsButtonClick(object sender, RoutedEventArgs e)
    {
      var viewModel = DataContext as Sv2DecOtherSettingsViewModel;
      if (viewModel.IsMultiUnit)
      {
        var parent = viewModel.ParentSettingsViewModel as Sv2DecoderMultiSettingsViewModel;
        e.Handled = true;
        var dlg = new CommonOpenFileDialog();
        dlg.IsFolderPicker = true;
        if (CommonFileDialogResult.Ok == dlg.ShowDialog())
        {
          if (Directory.Exists(dlg.FileName))
          {
            // Passed in empty; the parent fills it under the "logs" label, and the progress window
            // tracks the tasks through it.
            var tasksDictionary = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
            parent.InitiateLogsDownload(dlg.FileName, tasksDictionary, "logs");
            MainWindow.ShowModalDialog(new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(tasksDictionary, StringProvider.LoadString("ProgressListHeader_AffectedDevices")), Application.Current.MainWindow));
          }
          else
          {
            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("DownloadLogsTitle"), StringProvider.LoadString("FolderToDownloadLogsNotFound"), null, Application.Current.MainWindow);
            // Returning here skips opening a folder that does not exist.
            return;
          }
          Process.Start(dlg.FileName);
        }
      }
      else
      {
        e.Handled = true;
        await ToggleDownloadAsync(viewModel.LogsFileDownloadViewModel);
      }
    }

    /// <summary>
    /// Multi-unit mode asks once for confirmation and then erases logs on every accessible device
    /// in parallel. Single-unit mode first makes sure credentials are present, then confirms and
    /// erases on this unit only.
    /// </summary>
    private async void OnEraseLogsButtonClick(object sender, RoutedEventArgs e)
    {
      var viewModel = DataContext as Sv2DecOtherSettingsViewModel;
      if (viewModel.IsMultiUnit)
      {
        var parent = viewModel.ParentSettingsViewModel as Sv2DecoderMultiSettingsViewModel;
        if (MessageWindowResult.Yes ==
            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("EraseLogs_Title"),
            StringProvider.LoadString("EraseLogs_ConfirmMultipleDevicesFormat"), null, Application.Current.MainWindow, true))
        {
          var tasksDictionary = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
          foreach (var device in parent.DeviceTiles)
          {
            // Devices that are not Accessible are skipped and do not appear in the progress list.
            if (Accessibility.Accessible == device.Accessibility)
            {
              // Each task turns every exception into a Result, so it always completes with a
              // TaskCompletionInfo instead of faulting. The label is the device's friendly name
              // from its last snapshot, or null if any link in that chain is missing.
              tasksDictionary.Add(Task.Run(async () =>
                {
                  Result result = null;
                  try
                  {
                    // No cancellation token is passed, so once started an erase runs to
                    // completion.
                    result = await UnitAccess.Instance.SV2Controller.DeleteLogFilesAsync(device.Uuid, device.Uri, LogFileType.Device, CancellationToken.None, TimeSpan.Zero);
                  }
                  catch (WebException webException)
                  {
                    HttpWebResponse response = webException.Response as HttpWebResponse;
                    if (null != response)
                    {
                      // 401 and 403 become WebServiceCallUnauthenticated, 408 becomes WebServiceCallTimeout, and
                      // any other status becomes OperationFailed. With no HTTP response, as on a
                      // connection failure, the result is also OperationFailed.
                      if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                      {
                        result = new Result(ResultValue.WebServiceCallUnauthenticated, "OnEraseLogsButtonClick", webException.ToString());
                      }
                      else if (HttpStatusCode.RequestTimeout == response.StatusCode)
                      {
                        result = new Result(ResultValue.WebServiceCallTimeout, "OnEraseLogsButtonClick", webException.ToString());
                      }
                      else
                      {
                        result = new Result(ResultValue.OperationFailed, "OnEraseLogsButtonClick", webException.ToString());
                      }
                    }
                    else
                    {
                      result = new Result(ResultValue.OperationFailed, "OnEraseLogsButtonClick", webException.ToString());
                    }
                  }
                  catch (WebServiceException web_ex)
                  {
                    // ServiceStack errors carry the HTTP status as an int; 401 and 403 become
                    // WebServiceCallUnauthenticated.
                    if (401 == web_ex.StatusCode || 403 == web_ex.StatusCode)
                    {
                      // ServiceStack failures are wrapped in AggregateResult; only IsSuccess and
                      // Details reach the progress view.
                      result = new AggregateResult(ResultValue.WebServiceCallUnauthenticated, "OnEraseLogsButtonClick", web_ex.ToString());
                    }
                    else
                    {
                      result = new AggregateResult(ResultValue.OperationFailed, "OnEraseLogsButtonClick", web_ex.ToString());
                    }
                  }
                  catch (Exception ex)
                  {
                    // Any other exception becomes UnexpectedProgramFlow, so one device's error
                    // does not stop the others.
                    result = new Result(ResultValue.UnexpectedProgramFlow, "OnEraseLogsButtonClick", ex.ToString());
                  }
                  // The ResultValue itself is not passed on; the progress view sees only success
                  // and the detail text.
                  return new TaskCompletionInfo() { IsSuccess = result.IsSuccess, Details = result.Details };
                }), new TaskInfo((device.LastSnapshot?.Context as Context)?.Settings?.FriendlyName));
            }
          }
          // The progress window is shown even when no device was accessible; its task list is then
          // empty.
          MainWindow.ShowModalDialog(new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(tasksDictionary, StringProvider.LoadString("ProgressListHeader_AffectedDevices")), Application.Current.MainWindow));
        }
        // Marked handled whether or not the user confirmed.
        e.Handled = true;
      }
      else
      {
        var parent = viewModel.ParentSettingsViewModel as Sv2DecoderSettingsViewModel;
        // If credentials cannot be ensured, nothing else happens and the event is not marked
        // handled. ConfigureAwait(true) keeps the continuation on the UI thread, which the message
        // boxes need.
        if (await parent.EnsureCredentialsPresentAsync().ConfigureAwait(true))
        {
          if (MessageWindowResult.Yes ==
              UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("EraseLogs_Title"),
              StringProvider.LoadString("EraseLogs_ConfirmOneDeviceFormat"), null, Application.Current.MainWindow, true))
          {
            e.Handled = true;
            // Starts as the failure text and is replaced only when the delete reports IsSuccess,
            // so each caught exception below leaves the failure message in place.
            string messageContent = StringProvider.LoadString("ResultValue_OperationFailed");
            try
            {
              if ((await UnitAccess.Instance.SV2Controller.DeleteLogFilesAsync(viewModel.Uuid, viewModel.UnitUri, LogFileType.Device, CancellationToken.None, TimeSpan.Zero).ConfigureAwait(true)).IsSuccess)
              {
                messageContent = StringProvider.LoadString("ResultValue_Success");
              }
            }
            catch (IOException exception)
            {
              var errorResult = new Result(ResultValue.UnexpectedProgramFlow, "OnEraseLogsButtonClick", exception.ToString());
            }
            catch (UnauthorizedAccessException exception)
            {
              var errorResult = new Result(ResultValue.UnexpectedProgramFlow, "OnEraseLogsButtonClick", exception.ToString());
            }
            catch (SecurityException exception)
            {
              // A SecurityException maps to AuthenticationFailed, as HTTP 401 and 403 do below.
              var errorResult = new Result(ResultValue.AuthenticationFailed, "OnEraseLogsButtonClick", exception.ToString());
            }
            catch (WebException exception)
            {
              HttpWebResponse response = exception.Response as HttpWebResponse;
              if (null != response)
              {
                // Uses the same status mapping as the multi-unit path: 401 and 403 count as
                // authentication failures, 408 as a timeout, and everything else as a failure.
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                {
                  var errorResult = new AggregateResult(ResultValue.AuthenticationFailed, "OnEraseLogsButtonClick", exception.ToString());
                }
                else if (HttpStatusCode.RequestTimeout == response.StatusCode)
                {
                  var errorResult = new Result(ResultValue.WebServiceCallTimeout, "OnEraseLogsButtonClick", exception.ToString());
                }
                else
                {
                  var errorResult = new AggregateResult(ResultValue.OperationFailed, "OnEraseLogsButtonClick", exception.ToString());
                }
              }
              else
              {
                var errorResult = new AggregateResult(ResultValue.OperationFailed, "OnEraseLogsButtonClick", exception.ToString());
              }
            }
            catch (WebServiceException exception)
            {
              if (401 == exception.StatusCode || 403 == exception.StatusCode)
              {
                var errorResult = new Result(ResultValue.AuthenticationFailed, "OnEraseLogsButtonClick", exception.ToString());
              }
              else
              {
                var errorResult = new Result(ResultValue.OperationFailed, "OnEraseLogsButtonClick", exception.ToString());
              }
            }
            // One message reports the outcome, success or failure, after every handled path.
            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("EraseLogs_Title"), messageContent, null, Application.Current.MainWindow);
          }
        }
      }
    }
    #endregion

    #region DownloadAudits

    /// <summary>
    /// The audit password is asked for before anything else, and cancelling that dialog ends the
    /// handler. The password then goes to the parent for multi-unit downloads or onto the audits
    /// download view model for a single unit. When a single-unit transfer is already running, the
    /// dialog still appears first, and the toggle then stops the transfer.
    /// </summary>
    private async void OnDownloadAuditsButtonClick(object sender, RoutedEventArgs e)
    {
      string password = string.Empty;
      var passwordViewModel = new AuditLogPasswordEditorViewModel();
      Window dialog = new AuditCredentialsListEditorWindows(passwordViewModel);
      dialog.Owner = Application.Current.MainWindow;
      var viewModel = DataContext as Sv2DecOtherSettingsViewModel;
      // ShowDialog returns a nullable bool, so both false and null count as cancelled.
      if (true == dialog.ShowDialog())
      {
        password = passwordViewModel.Password;
      }
      else
      {
        return;
      }
      if (viewModel.IsMultiUnit)
      {
        var parent = viewModel.ParentSettingsViewModel as Sv2DecoderMultiSettingsViewModel;
        bool downloadAudits = true;
        var dlg = new CommonOpenFileDialog();
        dlg.IsFolderPicker = true;
        if (CommonFileDialogResult.Ok == dlg.ShowDialog())
        {
          if (Directory.Exists(dlg.FileName))
          {
            var tasksDictionary = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
            // The parent receives the password and registers its per-device audit tasks in
            // tasksDictionary under the "audits" label for the progress window.
            parent.DownloadAuditsAsync(dlg.FileName, password, tasksDictionary, "audits");
            MainWindow.ShowModalDialog(new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(tasksDictionary, StringProvider.LoadString("ProgressListHeader_AffectedDevices")), Application.Current.MainWindow));
          }
          else
          {
            // Cleared so that a missing folder is reported but not opened.
            downloadAudits = false;
            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("DownloadAuditsTitle"), StringProvider.LoadString("FolderToDownloadLogsNotFound"), null, Application.Current.MainWindow);
          }
          if (downloadAudits)
          {
            Process.Start(dlg.FileName);
          }
        }
        e.Handled = true;
      }
      else
      {
        // The password must be on the view model before the toggle starts the download.
        viewModel.AuditsFileDownloadViewModel.PackageFilePassword = password;
        e.Handled = true;
        await ToggleDownloadAsync(viewModel.AuditsFileDownloadViewModel);
      }
    }
    #endregion

    #region Debug Options

    /// <summary>
    /// The input is stripped to allowed characters before being passed on. The splash screen covers
    /// the whole awaited configuration and is closed once it returns.
    /// </summary>
    private async void OnEnterDebugControlStringButtonClick(object sender, RoutedEventArgs e)
    {
      SplashScreenControl.Show<IndeterminateProgressSplashScreen>();
      string safeInputString = AllowedDebugOptionCharsRegex.Replace(debugControlString.Text, string.Empty);
      var viewModel = DataContext as Sv2DecOtherSettingsViewModel;
      await viewModel.ConfigureDebugOptions(safeInputString);
      SplashScreenControl.Close();
    }

    /// <summary>
    /// Only clicks whose sender is a StackPanel, the expander header, toggle it; other senders are
    /// ignored.
    /// </summary>
    private void DebugOptionsMouseDown(object sender, RoutedEventArgs e)
    {
      if (sender is StackPanel)
      {
        ToggleDebugOptionsExpander();
      }
    }

    private void DebugOptionsKeyDown(object sender, KeyEventArgs e)
    {
      // Return or Space on the focused header gives keyboard users the same toggle as a mouse
      // click.
      if (e.Key == Key.Return ||
          e.Key == Key.Space)
      {
        if (sender is StackPanel)
        {
          ToggleDebugOptionsExpander();
        }
      }
    }

    private void ToggleDebugOptionsExpander()
    {
      // Flips the current state, so the header works for both opening and closing.
      debugOptionsExpander.IsExpanded = !debugOptionsExpander.IsExpanded;
    }

    #endregion

    #endregion
  }
}
