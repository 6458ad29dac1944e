/*
 * Shows a list bound to the given view model and, when the select button is clicked with an item
 * chosen, passes that item to the view model's Select and closes the window.
 */
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;
using System.Linq;
using System.Windows;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for ConfigurationSelect.xaml
    /// </summary>
    public partial class ConfigurationSelect : DXWindow
    {
        public ConfigurationSelect(AllExportedConfigurationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnButtonSelectClick(object sender, RoutedEventArgs e)
        {
            // The click handler reads back the view model set in the constructor.
            var viewModel = DataContext as AllExportedConfigurationViewModel;
            var selectedConfig = listConfigurations.SelectedItem as ExportedConfigurationViewModel;
            // With nothing selected, the click does nothing and the window stays open.
            if (selectedConfig != null)
            {
                viewModel.Select(selectedConfig);
                Close();
            }
        }
    }
}
