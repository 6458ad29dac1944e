using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Window that supplies the audit log password for restore
    /// </summary>
    public partial class AuditLogPasswordWindow : DXWindow
    {
        /// <summary>
        /// The view model must not be null, because UpdateValidity is called on it here.
        /// </summary>
        public AuditLogPasswordWindow(AppCommon.ViewModels.AuditLogPasswordViewModel viewModel, Window owner)
        {
            InitializeComponent();
            DataContext = viewModel;
            Owner = owner;
            Loaded += AuditLogPasswordWindow_Loaded;
            // Validity is computed once up front, so the untouched initial state is already
            // validated before any typing.
            viewModel.UpdateValidity();
        }

        /// <summary>
        /// Grab input focus when the window loads, or else the reveal checkbox becomes the
        /// default selection
        /// </summary>
        private void AuditLogPasswordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Without this, the reveal checkbox would receive the initial focus.
            passwordBox.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
