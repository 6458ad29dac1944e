using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Set Device Secret window code
    /// </summary>
    internal partial class DeviceSecretWindow : DXWindow
    {
        public DeviceSecretWindow(Window owner, AppCommon.ViewModels.DeviceSecretViewModel viewModel)
        {
            InitializeComponent();
            // DataContext must be a DeviceSecretViewModel, because Apply casts it to that type
            // without a check.
            DataContext = viewModel;
            Owner = owner;
            Loaded += DeviceSecretWindow_Loaded;
        }

        /// <summary>
        /// Sets the focus on password box of Device Secret window when window is launched
        /// </summary>
        private void DeviceSecretWindow_Loaded(object sender, RoutedEventArgs e)
        {
            encryptionKeyBox.Focus();
        }

        /// <summary>
        /// updates the DeviceSecret when the apply button is clicked on DeviceSecret view
        /// </summary>
        private void ApplyButtonClicked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as AppCommon.ViewModels.DeviceSecretViewModel;
            // Secret is copied to the view model only on Apply. The view model's Secret is not
            // changed by any other path here.
            viewModel.Secret = encryptionKeyBox.Text;
            // A key the view model finds invalid is not sent: the window stays open and shows why.
            if (viewModel.SecretValidity != Extio3.Types.DeviceSecretValididy.NoError)
            {
                return;
            }
            DialogResult = true;
            Close();
        }
    }
}
