using System.Windows;
using AppCommon;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Asks for a new password of another user. On OK, with both entries equal and not empty, the
    /// password goes to the view model's Password and ApplyChanges becomes true; otherwise
    /// ApplyChanges stays false and the caller changes nothing.
    /// </summary>
    public partial class SV2SetUserPasswordWindow : DXWindow
    {
        private readonly Sv2UserCreateViewModel viewModel;

        public SV2SetUserPasswordWindow(Sv2UserCreateViewModel viewModel, Window owner, string userName)
        {
            this.viewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;
            Owner = owner;
            textUserName.Text = userName;
            viewModel.ApplyChanges = false;
            Loaded += (s, e) => passwordBoxNew.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string password = passwordBoxNew.Password;
            if (string.IsNullOrEmpty(password))
            {
                ShowError(StringProvider.LoadString("Password_Empty_Error_Msg"));
                return;
            }

            if (password != passwordBoxConfirm.Password)
            {
                ShowError(StringProvider.LoadString("PasswordError_NotMatching"));
                return;
            }

            viewModel.Password = password;
            viewModel.ApplyChanges = true;
            DialogResult = true;
        }

        private void ShowError(string message)
        {
            textMessage.Text = message;
            textMessage.Visibility = Visibility.Visible;
        }
    }
}
