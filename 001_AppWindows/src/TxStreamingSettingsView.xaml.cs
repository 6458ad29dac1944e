/*
 * Code-behind for a transmitter streaming settings view with three click handlers. One exports the
 * unit's multicast streams as rtp connection lines to a text file, taking the view model from
 * GetViewModel and the source address from the latest snapshot. The other two set or remove the
 * ExtioPrimary device secret. They act on the current unit through GetViewModel, or, when the
 * parent settings view is in multi-unit mode, on every TxSettingsViewModel unit in parallel, with
 * a modal progress window tracking each task by unit Uuid.
 */
using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;
using Extio3.Types;
using KVMClient;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Utilities.Internal.Shared;
using StringProvider = AppCommon.StringProvider;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for TxStreamingSettingsView.xaml
    /// </summary>
    public partial class TxStreamingSettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        public TxStreamingSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Acts only when the view model is a TxSettingsViewModel; otherwise the click does
        /// nothing. The file is written only after the user confirms a path, and a clash with an
        /// existing file is resolved by numbering the name rather than by overwriting it.
        /// </summary>
        private void ExportConnectionStringButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(GetViewModel() is TxSettingsViewModel viewModel))
            {
                return;
            }

            // The default name joins FriendlyName and Uuid with an underscore, so repeated exports
            // of one unit propose the same name; with OverwritePrompt off, such clashes are
            // handled by the renaming loop further down.
            var saveFileDialog = new CommonSaveFileDialog
            {
                DefaultExtension = "txt",
                EnsurePathExists = true,
                EnsureValidNames = true,
                ShowPlacesList = true,
                OverwritePrompt = false,
                DefaultFileName = $"{viewModel.CommonDeviceProperties.FriendlyName}_{viewModel.CommonDeviceProperties.Uuid}",
                Title = StringProvider.LoadString("ExportConnectionStringsTitle")
            };

            saveFileDialog.Filters.Add(new CommonFileDialogFilter("text file", ".txt"));

            if (saveFileDialog.ShowDialog() != CommonFileDialogResult.Ok)
            {
                // User did not select a file (Cancel)
                return;
            }

            // The source address comes from the first Ethernet interface flagged InUse. If that
            // gives no non-blank address, the host of the primary unit URI is used, and if both
            // are missing the src-addr parameter is left empty.
            string ipAddress = viewModel.LatestSnapshot?.Context?.CommonInformation?.EthernetInterfaces?
                .Where(x => x?.InUse == true).FirstOrDefault()?.GetIPAddressToUse();
            if (String.IsNullOrWhiteSpace(ipAddress))
            {
                ipAddress = viewModel.LatestSnapshot?.UnitUri?.Primary?.Host;
            }
            // AddressAsHost is applied once, after the fallback, so an address from either source
            // goes through the same formatting.
            ipAddress = ipAddress?.AddressAsHost() ?? string.Empty;            

            StringBuilder sb = new StringBuilder();

            // The header line is written only when the list has entries, so an empty list adds
            // nothing to the file.
            if (viewModel.StreamingSettingsViewModel.MulticastAddresses.Count > 0)
            {
                sb.AppendLine("Multicast IPv4");
            }
            // The output-id is the index i in the full list, audio-only entries included, so ids
            // can skip: with three entries where entry 1 is audio-only, the lines carry
            // output-id=0 and output-id=2.
            for (int i = 0; i < viewModel.StreamingSettingsViewModel.MulticastAddresses.Count; i++)
            {
                var address = viewModel.StreamingSettingsViewModel.MulticastAddresses[i];
                // For audio ports, the description is not required and in fact would fail to work
                if (!address.AudioOnly)
                {
                    sb.AppendLine($"{address.InputSourceName}:  rtp://@{address.MulticastAddress}/?src-addr={ipAddress}&output-id={i}");
                }
            }

            // IPv6 entries are exported only when IPv6 is available. The group address is wrapped
            // in square brackets, as an IPv6 literal must be inside a URI, while src-addr reuses
            // the same value as the IPv4 lines.
            if (viewModel.StreamingSettingsViewModel.IsIPv6Available)
            {
                if (viewModel.StreamingSettingsViewModel.MulticastAddressesIPv6.Count > 0)
                {
                    sb.AppendLine("Multicast IPv6");
                }
                for (int i = 0; i < viewModel.StreamingSettingsViewModel.MulticastAddressesIPv6.Count; i++)
                {
                    var address = viewModel.StreamingSettingsViewModel.MulticastAddressesIPv6[i];
                    // For audio ports, the description is not required and in fact would fail to work
                    if (!address.AudioOnly)
                    {
                        sb.AppendLine($"{address.InputSourceName}:  rtp://@[{address.MulticastAddress}]/?src-addr={ipAddress}&output-id={i}");
                    }
                }
            }

            var filename = saveFileDialog.FileName;
            var directoryName = Path.GetDirectoryName(saveFileDialog.FileName);
            int index = 2;
            // Directory.GetFiles returns full paths, so the loop compares the complete chosen
            // path. Each pass drops the last four characters (the .txt extension) of the original
            // name and adds a counter: if Dev.txt exists it tries Dev (2).txt, then Dev (3).txt,
            // until a name is free.
            while (Directory.GetFiles(directoryName).Contains(filename))
            {
                // Ask for a new name (the file seems to already exist (chances are this is because the OverwritePrompt is set to false and the filename is always the same))
                filename = $"{saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.Length - 4)} ({index++}).txt";
            }
            
            // Only the listed exception types, from writing the file or showing the result, become
            // an error box; any other exception leaves the handler.
            try
            {
                File.WriteAllText(filename, sb.ToString());
                // Display a message with a link to the saved file
                var result = UIHelper.ShowSaveFileResultMessage(StringProvider.LoadString("DialogTitle"),
                    StringProvider.LoadString("ExportExtioStreamAddresses_Title"),
                    String.Format(StringProvider.LoadString("ExportExtioStreamAddresses_ResultFormat"), $"{filename}{Environment.NewLine}"), Application.Current.MainWindow);
                // The containing folder, not the file itself, is opened, and only if the folder
                // still exists.
                if (result == MessageWindowResult.OpenFileLocation)
                {
                    // Open the file location
                    if (Directory.Exists(directoryName))
                    {
                        Process.Start(directoryName);
                    }
                }
            }
            catch (Exception exception) when (exception is ArgumentException || exception is SecurityException || exception is UnauthorizedAccessException
                || exception is NotSupportedException || exception is IOException)
            {
                // For those specific exceptions, we can show the user an error      
                MessageBox.Show(Application.Current.MainWindow,
                    StringProvider.LoadString("ExportConnectionStrings_Error"),
                    StringProvider.LoadString("ExportConnectionStringsTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs as an async void WPF event handler. Nothing is sent unless the secret dialog
        /// returns true; the entered secret is read from the DeviceSecretViewModel after the dialog
        /// closes.
        /// </summary>
        private async void OnButtonConfigureKeyClick(object sender, RoutedEventArgs e)
        {
            DeviceSecretViewModel viewModel = new DeviceSecretViewModel(DeviceSecretType.ExtioPrimary);

            var dialog = new DeviceSecretWindow(Application.Current.MainWindow, viewModel);
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // Check multi-unit
                var view = FindExtio3SettingsParentView(this);
                // Multi-unit mode needs both a MultiExtio3SettingsViewModel data context on the
                // parent settings view and its IsMultiUnit flag; otherwise only this view's own
                // unit is updated.
                if (view?.DataContext is MultiExtio3SettingsViewModel multiVm &&
                    view.IsMultiUnit)
                {
                    // Maps each running task to the Uuid of its unit so the progress window can
                    // label results; capacity is the unit count, though units that are not
                    // TxSettingsViewModel are skipped.
                    var tasksInfo = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(multiVm.Units.Count);
                    try
                    {
                        foreach (var vm in multiVm.Units)
                        {
                            if (vm is TxSettingsViewModel unitVM)
                            {
                                // Each unit's call starts at once on the thread pool, so all units
                                // are updated concurrently, before the progress window opens. Any
                                // exception is caught and turned into a failed Result, so each
                                // task completes with a TaskCompletionInfo instead of faulting.
                                var task = Task.Run(async () =>
                                {
                                    Result result = null;
                                    try
                                    {
                                        result = await unitVM.SetDeviceSecretAsync(DeviceSecretType.ExtioPrimary, viewModel.Secret, System.Threading.CancellationToken.None);
                                    }
                                    catch (Exception exception)
                                    {
                                        result = new Result(ResultValue.Exception, nameof(OnButtonConfigureKeyClick), exception.ToString());
                                    }
                                    return new TaskCompletionInfo { IsSuccess = result.IsSuccess, Details = result.Details };
                                });
                                var uuid = unitVM.CommonDeviceProperties.Uuid;
                                tasksInfo.Add(task, new TaskInfo(uuid));
                            }
                        }
                    }
                    catch (OperationCanceledException) { /*Canceled*/ }

                    // Show the progress monitor window
                    var progressMonitorWindow = new MultipleProgressMonitorView(
                        new MultipleProgressMonitorViewModel(tasksInfo, StringProvider.LoadString("ProgressListHeader_AffectedDevices")),
                        Application.Current.MainWindow);
                    // Modal; the window receives the tasks that are already running together with
                    // the header text.
                    progressMonitorWindow.ShowDialog();
                }
                else
                {
                    // The splash stays up for the whole await and is closed before any failure
                    // message is shown.
                    SplashScreenControl.Show<IndeterminateProgressSplashScreen>();

                    var result = await GetViewModel().SetDeviceSecretAsync(DeviceSecretType.ExtioPrimary, viewModel.Secret, System.Threading.CancellationToken.None);
                    
                    SplashScreenControl.Close();
                    // The Result converts to bool for success; on failure the error text taken
                    // from the Result goes into the technical details.
                    if (!(bool)result)
                    {
                        UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                                       null,
                                       StringProvider.LoadString("ResultValue_OperationFailed"),
                                       null,
                                       Application.Current.MainWindow,
                                       false,
                                       technicalDetails: StringProvider.GetErrorMessageFromResult(result));
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the configure handler, but with no secret dialog and no confirmation: the
        /// key is removed as soon as the button is clicked.
        /// </summary>
        private async void OnButtonRemoveKeyClick(object sender, RoutedEventArgs e)
        {
            // Check multi-unit
            var view = FindExtio3SettingsParentView(this);
            if (view?.DataContext is MultiExtio3SettingsViewModel multiVm &&
                view.IsMultiUnit)
            {
                var tasksInfo = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(multiVm.Units.Count);
                try
                {
                    foreach (var vm in multiVm.Units)
                    {
                        if (vm is TxSettingsViewModel unitVM)
                        {
                            // Runs per unit in parallel; exceptions become a failed Result so the
                            // progress window always gets a completion info.
                            var task = Task.Run(async () =>
                            {
                                Result result = null;
                                try
                                {
                                    result = await unitVM.RemoveDeviceSecretAsync(DeviceSecretType.ExtioPrimary, System.Threading.CancellationToken.None);
                                }
                                catch (Exception exception)
                                {
                                    result = new Result(ResultValue.Exception, nameof(OnButtonConfigureKeyClick), exception.ToString());
                                }
                                return new TaskCompletionInfo { IsSuccess = result.IsSuccess, Details = result.Details };
                            });
                            var uuid = unitVM.CommonDeviceProperties.Uuid;
                            tasksInfo.Add(task, new TaskInfo(uuid));
                        }
                    }
                }
                catch (OperationCanceledException) { /*Canceled*/ }

                // Show the progress monitor window
                var progressMonitorWindow = new MultipleProgressMonitorView(
                    new MultipleProgressMonitorViewModel(tasksInfo, StringProvider.LoadString("ProgressListHeader_AffectedDevices")),
                    Application.Current.MainWindow);
                progressMonitorWindow.ShowDialog();
            }
            else
            {
                SplashScreenControl.Show<IndeterminateProgressSplashScreen>();

                // Single-unit path mirrors the configure handler: splash during the await, message
                // only on failure.
                var result = await GetViewModel().RemoveDeviceSecretAsync(DeviceSecretType.ExtioPrimary, System.Threading.CancellationToken.None);

                SplashScreenControl.Close();
                if (!(bool)result)
                {
                    UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                                   null,
                                   StringProvider.LoadString("ResultValue_OperationFailed"),
                                   null,
                                   Application.Current.MainWindow,
                                   false,
                                   technicalDetails: StringProvider.GetErrorMessageFromResult(result));
                }
            }
        }
    }
}
