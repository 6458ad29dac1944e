using System;
using System.Windows;
using System.Windows.Controls;
using AppCommon;
using DevExpress.Xpf.Core;
using System.Windows.Data;
using AppCommon.ViewModels;
using System.Linq;

namespace AppWindows
{
    public partial class NetworkCredentialsListEditorWindows : DXWindow
    {
        private Sv2EncoderSettingsViewModel viewModel;

        /// <summary>
        /// Initializes the dialog
        /// </summary>
        public NetworkCredentialsListEditorWindows(Sv2EncoderSettingsViewModel viewModel)
        {
            this.viewModel = viewModel;
            // Set before InitializeComponent so the XAML bindings resolve against the editor view
            // model from the start.
            DataContext = viewModel.NetworkCredentialsListEditorViewModel;

            InitializeComponent();

            Closing += NetworkCredentialsListEditorWindows_Closing;

            // Set on the list's items, which pass it to the view of whichever list the style's
            // ItemsSource binding or its create-mode trigger supplies, whenever that is bound.
            credentialsListView.Items.Filter = CredentialsFilter;
        }

        /// <summary>
        /// Hides credentials marked for deletion; items that are not NetworkCredentialsInfo are
        /// hidden too.
        /// </summary>
        private bool CredentialsFilter(object item)
        {
            var c = item as NetworkCredentialsInfo;
            if (c != null && !c.IsMarkedForDeletion)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes the dialog with positive results
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Closes the dialog with negative results
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Saves or reverts changes depending on the dialog results
        /// </summary>
        private void NetworkCredentialsListEditorWindows_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var vm = DataContext as NetworkCredentialsListEditorViewModel;
            // A null DialogResult, as when the window is closed without OK or Cancel, also
            // reverts.
            if (this.DialogResult.HasValue && this.DialogResult.Value == true)
            {
                vm.Update();
            }
            else
            {
                vm.Revert();
            }
        }

        /// <summary>
        /// Marks the clicked credentials for deletion, asking first if other recorders still use them
        /// </summary>
        private void DeleteButtonClickHandler(object sender, RoutedEventArgs e)
        {
            var currentRecModule = viewModel.Pipeline.SelectedModule as Sv2RecorderViewModel;

            if (((FrameworkElement)e.OriginalSource).DataContext is NetworkCredentialsInfo vmCreds)
            {
                // The selected recorder's own use does not count; if the selected module is not a
                // recorder, every listed recorder counts.
                if (vmCreds.RecorderList.Where(m => m != currentRecModule).Count() > 0)
                {
                    // Any answer but Yes sets the mark to false.
                    vmCreds.IsMarkedForDeletion = (UIHelper.ShowRichMessage(
                        StringProvider.LoadString("NetworkCredentialsListEditorWindows_DeleteWarningTitle"),
                        StringProvider.LoadString("NetworkCredentialsListEditorWindows_DeleteWarningMessage"),
                        null, null, this, true) == MessageWindowResult.Yes);
                }
                else
                {
                    vmCreds.IsMarkedForDeletion = true;
                }   
            }
            // The filter is not rerun when IsMarkedForDeletion changes, so the view must be
            // refreshed to hide the item.
            CollectionViewSource.GetDefaultView(credentialsListView.ItemsSource).Refresh();
            e.Handled = true;
        }
    }
}
