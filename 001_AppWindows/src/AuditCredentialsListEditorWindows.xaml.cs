using System.ComponentModel;
using System.Windows;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Asks for the password that protects downloaded audit logs. The view model checks the
    /// password on every change; the message shows why it is not accepted and OK stays disabled
    /// until it is. DialogResult is true only after OK.
    /// </summary>
    public partial class AuditCredentialsListEditorWindows : DXWindow
    {
        private readonly AuditLogPasswordEditorViewModel viewModel;

        public AuditCredentialsListEditorWindows(AuditLogPasswordEditorViewModel viewModel)
        {
            this.viewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;

            viewModel.PropertyChanged += ViewModelPropertyChanged;
            Closed += (s, e) => viewModel.PropertyChanged -= ViewModelPropertyChanged;
            UpdateState();
            Loaded += (s, e) => passwordBox.Focus();
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// The message is shown only while the password is invalid, because the view model keeps
        /// its last message after the password becomes valid.
        /// </summary>
        private void UpdateState()
        {
            buttonOK.IsEnabled = !viewModel.HasInvalidSettings;
            textMessage.Visibility = viewModel.HasInvalidSettings ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!viewModel.HasInvalidSettings)
            {
                DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
