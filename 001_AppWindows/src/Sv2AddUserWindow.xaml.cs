/*
 * Hosts the add-user dialog over a Sv2AddUserViewModel, with an owner window. Focus goes to the
 * user name box once the window is loaded, and a toggle switches the view model between domain and
 * local user.
 */
using AppCommon.ViewModels;
using System.Windows;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for Sv2AddUserWindow.xaml
    /// </summary>
    internal partial class Sv2AddUserWindow : DevExpress.Xpf.Core.DXWindow
    {
        public Sv2AddUserWindow(Sv2AddUserViewModel viewModel, Window owner)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The switch starts on the kind of user the view model starts with.
            toggleIsDomainUser.IsChecked = viewModel.IsDomainUser;
            Owner = owner;
            Loaded += Sv2AddUserWindow_Loaded;
        }

        private void Sv2AddUserWindow_Loaded(object sender, RoutedEventArgs e)
        {
            textEditNewUserName.Focus();
        }

        private void OnButtonAddUserNameClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and reports true to the caller of ShowDialog.
            DialogResult = true;
        }

        private void OnToggleLocalDomainUserClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as Sv2AddUserViewModel;
            bool isDomainUser = toggleIsDomainUser.IsChecked;

            // The view model is written only when the toggle and IsDomainUser differ, so an
            // unchanged state calls no setter.
            if (viewModel.IsDomainUser != isDomainUser)
            {
                viewModel.IsDomainUser = isDomainUser;
            }
        }
    }
}
