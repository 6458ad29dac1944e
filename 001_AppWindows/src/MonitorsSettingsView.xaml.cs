/*
 * Code-behind for the monitors settings view. It exports the EDID of the monitor chosen in
 * comboMonitors to a file and forwards the reorder buttons to RxSettingsViewModel. Export runs
 * only when the view model is an RxSettingsViewModel and a monitor is selected. It asks for a
 * path, fetches the bytes by the monitor's port index and writes them under a name that does not
 * clash with existing files. It then reports the outcome in a dialog that can open the target
 * folder. The reorder handlers read DataContext directly and do nothing when it is not an
 * RxSettingsViewModel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace AppWindows
{
    public partial class MonitorsSettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        public MonitorsSettingsView()
        {
            InitializeComponent();
        }

        private void OnExportEdidClicked(object sender, RoutedEventArgs e)
        {
            if ((this.GetViewModel(null)) is RxSettingsViewModel vm && comboMonitors.SelectedItem is MonitorConnectionViewModel monitorViewModel)
            {
                // Spaces become underscores in the suggested name, so "Main Display" is offered as
                // "Main_Display".
                var filename = monitorViewModel.Name.Replace(" ", "_");

                var saveFileDialog = new CommonSaveFileDialog
                {
                    InitialDirectory = string.Empty, 
                    DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    EnsureFileExists = false,
                    OverwritePrompt = false,
                    DefaultExtension = "bin"
                };
                saveFileDialog.Filters.Add(new CommonFileDialogFilter(StringProvider.LoadString("ExportEdid_FileType_DisplayName"), StringProvider.LoadString("ExportEdid_FileType_Extensions")));
                saveFileDialog.DefaultFileName = filename;

                if (saveFileDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    // The folder is taken from the chosen path before writing, because it serves
                    // both the name-clash check and the open-folder action at the end.
                    var dir = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                    // This message is kept when no data comes back for the port, so the user
                    // sees a failure notice since nothing was written.
                    var savedFileNameMessage = StringProvider.LoadString("ResultValue_OperationFailed");
                    if (vm.GetEdidFromPortIndex(monitorViewModel.PortIndex, out byte[] buffer))
                    {
                        e.Handled = true;
                   
                        var file = saveFileDialog.FileName;
                  
                        // Try to avoid overriding files
                        var uniqueFilesIndex = 2;
                        // OverwritePrompt is off, so clashes are settled here. While the directory
                        // listing already holds the exact path, the last four characters of the
                        // chosen name are replaced with a counter and ".bin". An existing
                        // C:\Docs\Main_Display.bin therefore gives C:\Docs\Main_Display (2).bin,
                        // then (3) if that one exists too.
                        while (System.IO.Directory.GetFiles(dir).Contains(file))
                        {
                            file = saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.Length - 4) + " (" + (uniqueFilesIndex++) + ").bin";
                        }

                        // The success message is set before the write, and the catch below swaps
                        // it back to the failure text if writing throws.
                        savedFileNameMessage = string.Format(StringProvider.LoadString("ExportEdidResult"), file + "\n");
                        try
                        {
                            FileLocations.EnsureDataFilePathsExist();
                            System.IO.File.WriteAllBytes(file, buffer);
                        }
                        catch (Exception ex) when (ex is System.ArgumentException ||  // file path is invalid
                                                    ex is System.NotSupportedException || // file path has ":" in the middle
                                                    ex is System.IO.FileNotFoundException ||
                                                    ex is System.IO.IOException || // file path is invalid / is a directory
                                                    ex is System.Security.SecurityException || // The caller does not have the required permission.
                                                    ex is System.UnauthorizedAccessException || // storage destination not accessible
                                                    ex is System.ObjectDisposedException)// The stream is closed.
                         {
                            // Only the listed exception types are caught and logged here, and any
                            // other exception propagates out of the click handler.
                            Log.Error(ex, "Failed to save EDID buffer to file '" + file + "'.");
                            savedFileNameMessage = StringProvider.LoadString("ResultValue_OperationFailed");
                        }
                    }

                    var result = UIHelper.ShowSaveFileResultMessage(
                        StringProvider.LoadString("DialogTitle"),
                        StringProvider.LoadString("ExportEdid_Title"),
                        savedFileNameMessage,
                        Application.Current.MainWindow, true);

                    // The folder opens only if the user picks that option and the directory
                    // exists, and this can happen after a failed export too.
                    if (result == MessageWindowResult.OpenFileLocation && System.IO.Directory.Exists(dir))
                    {
                        Process.Start(dir);
                    }
                }
            }
        }

        private void OnButtonReorderMonitorsClicked(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as RxSettingsViewModel;

            if (model != null)
            {
                model.BeginMonitorsReordering();
            }
        }

        private void OnButtonDoneReorderMonitorsClicked(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as RxSettingsViewModel;

            if (model != null)
            {
                // Done passes false for both flags while Revert passes true for both, and their
                // meaning lies in EndMonitorsReordering.
                model.EndMonitorsReordering(false, false);
            }
        }

        private void OnButtonRevertReorderMonitorsClicked(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as RxSettingsViewModel;

            if (model != null)
            {
                model.EndMonitorsReordering(true, true);
            }
        }
    }
}
