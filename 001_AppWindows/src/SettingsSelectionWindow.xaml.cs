/*
 * Dialog that shows a settings selection view model, forwards Select All and Select None to it,
 * and closes with DialogResult true for Done and false for Cancel, which ShowDialog returns to the
 * caller.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using AppCommon.ViewModels;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for SettingsSelectionWindow.xaml
    /// </summary>
    public partial class SettingsSelectionWindow
    {
        public SettingsSelectionWindow(SettingsSelectionViewModel viewModel)
        {
            InitializeComponent();

            Result = MessageWindowResult.None;

            // The select buttons cast DataContext back to this type; if it is replaced by
            // something else, the null-conditional calls make those buttons do nothing.
            DataContext = viewModel;
        }

        public MessageWindowResult Result { get; }

        private void OnButtonDoneClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnButtonSelectAllClick(object sender, RoutedEventArgs e)
        {
            (DataContext as SettingsSelectionViewModel)?.EnableAll();
        }

        private void OnButtonSelectNoneClick(object sender, RoutedEventArgs e)
        {
            (DataContext as SettingsSelectionViewModel)?.DisableAll();
        }
    }
}
