/*
 * Shows the configurations for export, lets the user choose one, asks for a ".fav" target file in
 * a save dialog and passes the export to the view model given to the constructor. The click
 * handler rejects targets inside the controller's user-defined configuration folder, stores the
 * chosen path on the view model, then exports and marks the item exported only on success.
 */
using System.Windows;
using System.Windows.Controls;
using AppCommon;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for Sv2ConfigurationExportSelect.xaml
    /// </summary>
    public partial class Sv2ConfigurationExportView : DXWindow
    {
        public Sv2ConfigurationExportView(Sv2AllExportedConfigurationViewModel viewModel)
		{
            InitializeComponent();
            // The click handler casts DataContext back to this view model type, so it must not be
            // replaced with another type.
            DataContext = viewModel;
        }

        private void OnButtonExportClick(object sender, RoutedEventArgs e)
        {
            Sv2AllExportedConfigurationViewModel viewModel = DataContext as Sv2AllExportedConfigurationViewModel;
            Sv2ExportedConfigurationViewModel config = listConfigurationsToExport.SelectedItem as Sv2ExportedConfigurationViewModel;

            CommonSaveFileDialog sd = new CommonSaveFileDialog();
            sd.Title = StringProvider.LoadString("ExportConfigurationDialogTitle");
            sd.AddToMostRecentlyUsedList = false;
            sd.EnsurePathExists = true;
            sd.EnsureReadOnly = false;
            sd.EnsureValidNames = true;
            sd.ShowPlacesList = true;
            sd.DefaultExtension = "fav";
            // With no selection the dialog opens with an empty default name, and no export runs
            // afterwards.
            sd.DefaultFileName = config != null ? config.Name : string.Empty;

            if (sd.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string exportedFilePath = sd.FileName;
                ExportedConfigurationController controller = new ExportedConfigurationController();
                // Only the file's immediate folder is compared, as a plain string, so a subfolder
                // of the configuration folder is not rejected.
                if(System.IO.Path.GetDirectoryName(exportedFilePath) == controller.UserDefinedConfigurationPath)
                {
                    MessageBox.Show(StringProvider.LoadString("Error_ConfigDirectorySelectedExport"), StringProvider.LoadString("ExportConfigurationDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                else
                {
                    // TargetPath is set even when nothing is selected, because the null check on
                    // config comes after.
                    viewModel.TargetPath = exportedFilePath;
                }
                if(config != null)
                {
                    if(viewModel.ExportConfigurations(config))
                    {
                        // A false result from the export leaves IsExported unchanged and shows the
                        // copy error instead.
                        config.IsExported = true;
                    }
                    else
                    {
                        MessageBox.Show(StringProvider.LoadString("Error_FailedToCopy"), StringProvider.LoadString("ExportConfigurationDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
		}

    }
}
