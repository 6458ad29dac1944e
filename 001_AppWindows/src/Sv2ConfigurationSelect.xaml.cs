using AppCommon.ViewModels;
using DevExpress.Xpf.Core;
using System.Windows;

namespace AppWindows
{
    /// <summary>
    /// Picks one of the stored configurations of an encoder or decoder and hands it to the view
    /// model, which applies it to the unit's settings.
    /// </summary>
    public partial class Sv2ConfigurationSelect : DXWindow
    {
        public Sv2ConfigurationSelect(Sv2AllExportedConfigurationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnButtonSelectClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as Sv2AllExportedConfigurationViewModel;
            // With nothing selected the dialog stays open for another pick.
            if (listConfigurations.SelectedItem is Sv2ExportedConfigurationViewModel selectedConfig)
            {
                viewModel.Select(selectedConfig);
                Close();
            }
        }
    }
}
