using System.Windows;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Shows the user-management changes before they are applied to the units. The apply goes on
    /// only after Apply; any other way of closing the window sets CancelPreApply.
    /// </summary>
    public partial class Sv2PreApplyWindow : DXWindow
    {
        public Sv2PreApplyWindow(Sv2PreApplyViewModel viewModel, Window owner)
        {
            InitializeComponent();
            DataContext = viewModel;
            Owner = owner;
            // Until Apply is clicked, closing the window in any way cancels the apply.
            viewModel.CancelPreApply = true;
        }

        private void ButtonApplyClickHandler(object sender, RoutedEventArgs e)
        {
            (DataContext as Sv2PreApplyViewModel).CancelPreApply = false;
            Close();
        }
    }
}
