/*
 * Runs a pre-import step for domain users. The constructor first asks the user to confirm, then
 * either loads the users into the view model or marks the import cancelled and closes. The grid's
 * selection is kept as a list of logon names, which the OK button passes to the view model before
 * closing.
 */
using AppCommon;
using AppCommon.ViewModels;
using AppWindows.Helpers;
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AppWindows 
{ 
    /// <summary>
    /// Interaction logic for Sv2PreImportWindow.xaml
    /// </summary>
    public partial class Sv2PreImportWindow : DXWindow
    {
        /// <summary>
        /// Stays null until the grid selection first changes, so pressing OK without any selection
        /// change passes null to SelectedUsers.
        /// </summary>
        List<string> selectedUsers = null;

        public Sv2PreImportWindow(Sv2PreImportViewModel viewModel, Window owner)
        {
            InitializeComponent();
            DataContext = viewModel;
            Owner = owner;

            MessageWindowResult result = UIHelper.ShowMessage(AppCommon.StringProvider.LoadString("AddUserTitle"), 
                AppCommon.StringProvider.LoadString("ImportUsersMessage"), 
                string.Format(AppCommon.StringProvider.LoadString("ImportUsersDetailsFormat"), viewModel.Count),
                UIHelper.ImageSourceInfo, Application.Current.MainWindow, true);
            if (result == MessageWindowResult.Yes)
            {
                using (new WaitCursor())
                {
                    viewModel.GetUsers();
                }
            }
            else
            {
                // Closing is queued on the dispatcher at Send priority, so it runs after the
                // constructor returns rather than inside it.
                viewModel.CancelPreImport = true;
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Send,
                    new DispatcherOperationCallback(delegate
                    {
                        Close();
                        return null;
                    }), null);
            }
        }

        private void ButtonOKClickHandler(object sender, RoutedEventArgs e)
        {
            (this.DataContext as Sv2PreImportViewModel).SelectedUsers = selectedUsers;
            Close();
        }

        private void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // The list is rebuilt on every change, using the grid's item count as its capacity.
            // For example, picking 3 of 10 rows yields 3 logon names, and items that are not
            // DomainUser are skipped.
            selectedUsers = new List<string>(dataGridUsers.Items.Count);

            foreach (object item in dataGridUsers.SelectedItems)
            {
                if (item is DomainUser user)
                {
                    selectedUsers.Add(user.LogonName);
                }
            }
        }

    }
}
