/*
 * Handles a window for importing configurations. Select Files opens a multi-select dialog and
 * rejects any picked file that already lies in the user-defined configuration directory. If
 * nothing was rejected, it passes the file names to the view model, which fills the list and sets
 * the outcome. Import passes the rows the user selected in that list to the view model for saving.
 * Both handlers read the view model from DataContext, so the constructor must set it before any
 * click.
 */
namespace AppWindows
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.IO;

    using Microsoft.WindowsAPICodePack.Dialogs;

    using DevExpress.Xpf.Core;

    using AppCommon;
    using AppCommon.ViewModels;

    public partial class Sv2ConfigurationImportView : DXWindow
    {
        public Sv2ConfigurationImportView(Sv2ConfigurationImportViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        private void OnButtonImportClick(object sender, RoutedEventArgs e)
        {
            // The cast assumes every selected row is an import item view model; any other item
            // type throws here.
            List<Sv2ConfigurationImportItemViewModel> selectedItems =
                this.listConfigurationsToImport.SelectedItems.Cast<Sv2ConfigurationImportItemViewModel>().ToList();
            if (selectedItems != null)
            {
                (this.DataContext as Sv2ConfigurationImportViewModel).SaveImportedConfigurations(selectedItems);
            }
        }

        private void OnButtonSelectFilesClick(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog();
            openFileDialog.Title = StringProvider.LoadString("ImportConfigurationDialogTitle");
            openFileDialog.AddToMostRecentlyUsedList = false;
            openFileDialog.AllowNonFileSystemItems = false;
            openFileDialog.EnsurePathExists = true;
            openFileDialog.EnsureReadOnly = false;
            openFileDialog.ShowPlacesList = true;
            openFileDialog.Multiselect = true;
            var viewModel = this.DataContext as Sv2ConfigurationImportViewModel;
            // A cancelled dialog leaves Result and the list unchanged.
            if (openFileDialog.ShowDialog() == CommonFileDialogResult.Ok) 
            {
                // Result is reset on each selection so an earlier failure does not carry over; any
                // clashing file below turns it to Failure.
                viewModel.Result = ImportFilesResult.Successful;
                ExportedConfigurationController configController = new ExportedConfigurationController();
                // When the configuration directory does not exist, no file can clash and the check
                // is skipped.
                if (Directory.Exists(configController.UserDefinedConfigurationPath))
                {
                    var files = Directory.EnumerateFiles(configController.UserDefinedConfigurationPath);

                    foreach (var fileName in openFileDialog.FileNames)
                    {
                        FileInfo fileInfo = new FileInfo(fileName);
                        // Both tests are exact string comparisons against the enumerated full
                        // paths, so a clash is caught only when the spelling matches. Every
                        // clashing file shows its own message, so picking three such files shows
                        // three boxes.
                        if (files.Contains(fileName) && fileInfo.DirectoryName == configController.UserDefinedConfigurationPath)
                        {
                            viewModel.Result = ImportFilesResult.Failure;
                            MessageBox.Show(
                                StringProvider.LoadString("Error_ConfigDirectorySelectedImport"),
                                StringProvider.LoadString("InvalidDirectoryDialogTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                    }
                }

                if (viewModel.Result == ImportFilesResult.Successful)
                {
                    // The view model's return value replaces Result, and the early return skips
                    // the generic error below.
                    viewModel.Result = viewModel.FillListFromSelectedFiles(openFileDialog.FileNames);
                    return;
                }

                // Reached only after at least one clash, so the specific messages are followed by
                // this general failure.
                DisplayErrorMessage("ResultValue_ConfigImportFailed", "ResultValue_UnknownError");
            }
        }

        /// <summary>
        /// Both arguments are string resource keys, not display text.
        /// </summary>
        private void DisplayErrorMessage(string messageBoxText, string caption)
        {
            MessageBox.Show(
                StringProvider.LoadString(messageBoxText),
                StringProvider.LoadString(caption),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }
}
