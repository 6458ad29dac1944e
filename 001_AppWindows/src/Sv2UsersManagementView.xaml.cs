using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

using Autofac;
using AppCommon;
using AppCommon.ViewModels;
using AppCommon.Util;
using KVMClient;
using Extio3.Types;
using AppWindows.Helpers;
using Utilities.Internal.Shared;
using AppAndDevice;
using DeviceType = Extio3.Types.DeviceType;
using Key = System.Windows.Input.Key;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for QUALETRO Users management View.
    /// This view handles both Extio3Tx/Universal and Extio3Rx/Endpoint
    /// </summary>
    public partial class Sv2UsersManagementView : UserControl
    {
        #region Private fields
        /// <summary>
        /// Set while the code itself changes control states, so the privilege click handlers ignore
        /// those changes.
        /// </summary>
        private bool internalUpdate = false;

        // Dictionary containing the width of each modifiable column
        private Dictionary<string, DataGridLength> columnNameWidths = new Dictionary<string, DataGridLength>(20);

        // Selection details before table rebuild
        private List<DataGridCellInfo> selectedCells = new List<DataGridCellInfo>();
        /// <summary>
        /// -1 means no row was selected.
        /// </summary>
        private int selectedIndex = -1;
        private List<DataRowView> selectedItems = new List<DataRowView>();

        // Timer for the popup containing the notification
        private System.Timers.Timer settingsChangedPopupTimer;

        // MainWindow instance
        private MainWindow mainWindow;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Sv2UsersManagementView"/> class.
        /// </summary>
        public Sv2UsersManagementView(MainWindow window)
        {
            InitializeComponent();
            this.IsVisibleChanged += OnIsVisibleChanged;
            this.mainWindow = window;
        }

        #region UI thread actions

        /// <summary>
        /// Returns only rows whose containers currently exist. With virtualization, rows out of
        /// view may have no container.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows()
        {
            var itemsSource = dataGridEditableUnits.ItemsSource;
            if (itemsSource != null)
            {
                foreach (var item in itemsSource)
                {
                    if (dataGridEditableUnits.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                    {
                        yield return row;
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// Handles the instance visibility events.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var model = this.DataContext as Sv2UsersManagementViewModel;
            // Model events are attached only while the view is visible and detached when it is
            // hidden. This keeps a hidden view from opening dialogs and keeps repeated visits from
            // stacking handlers. DataContext is expected to be a Sv2UsersManagementViewModel here.
            if ((bool)e.NewValue)
            {
                model.PreApplyRequested += PreApplyRequestedHandler;
                model.PreImportRequested += PreImportRequestedHandler;
                model.ChangeBegins += ChangeBeginsHandler;
                model.ChangeEnds += ChangeEndsHandler;
                model.TableRebuilding += TableRebuildingHandler;
                model.TableRebuilt += TableRebuiltHandler;
                model.NotifyExternalSettingsChanged += OnNotifySettingsChanged;
                model.PromptExternalSettingsChanged += OnPromptSettingsChanged;
                UpdateControls();
                model.UpdateMainWindowActionStates();
            }
            else
            {
                // Stop being able to delete the current user
                model.IsLoggedInUserPresent = false;

                model.PreApplyRequested -= PreApplyRequestedHandler;
                model.PreImportRequested -= PreImportRequestedHandler;

                model.ChangeBegins -= ChangeBeginsHandler;
                model.ChangeEnds -= ChangeEndsHandler;

                model.TableRebuilding -= TableRebuildingHandler;
                model.TableRebuilt -= TableRebuiltHandler;
                model.NotifyExternalSettingsChanged -= OnNotifySettingsChanged;
                model.PromptExternalSettingsChanged -= OnPromptSettingsChanged;

                // Saved column widths are dropped, so they last only for one visit.
                columnNameWidths.Clear();
            }
        }

        /// <summary>
        /// Gets notified when an external event has changed the user settings inside the table (and apply has not been clicked)
        /// </summary>
        private void OnNotifySettingsChanged(object sender, EventArgs e)
        {
            // While the panel is showing, further notifications are ignored instead of restarting
            // the delay.
            if (settingsChangedPopupTimer == null)
            {
                panelNotifySettingsChanges.Visibility = Visibility.Visible;
                settingsChangedPopupTimer = new System.Timers.Timer();
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so hiding the panel
                // has to go through the Dispatcher.
                settingsChangedPopupTimer.Elapsed += delegate
                {
                    // Hide the popup after a delay
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => panelNotifySettingsChanges.Visibility = Visibility.Collapsed));
                    // Disabling stops the default auto-reset, so the callback runs once. Clearing
                    // the field lets the next notification show the panel again.
                    settingsChangedPopupTimer.Enabled = false;
                    settingsChangedPopupTimer.Dispose();
                    settingsChangedPopupTimer = null;
                };
                // Hides the notice 2000 ms, i.e. two seconds, after it appears.
                settingsChangedPopupTimer.Interval = 2000;
                settingsChangedPopupTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Gets notified when an external event has changed the user settings inside the table (and apply has not been clicked)
        /// </summary>
        private void OnPromptSettingsChanged(object sender, EventArgs e)                           
        {
            externalChangesPopup.IsOpen = true;            
        }

        /// <summary>
        /// Handles the click action of the buttons of the external changes popup
        /// </summary>
        private void ExternalButtonChangesHandler(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as Sv2UsersManagementViewModel;
            if (sender is Button button)
            {
                if (button == buttonImportChanges)
                {
                    // True imports the external changes and false discards them. The popup closes
                    // in both cases.
                    model?.UpdateExternalChanges(true);
                }
                else if (button == buttonDiscardChanges)
                {
                    model?.UpdateExternalChanges(false);
                }
                externalChangesPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Handles table rebuild event.
        /// </summary>
        private void TableRebuildingHandler(object sender, EventArgs e)
        {
            // Remember selection
            ResetSelection();
            // The reset above matters because selectedCells is appended to. Without it, cells from
            // earlier rebuilds would accumulate.
            selectedIndex = dataGridEditableUnits.SelectedIndex;
            selectedCells.AddRange(dataGridEditableUnits.SelectedCells);
            selectedItems = dataGridEditableUnits.SelectedItems.Cast<DataRowView>().ToList();
            // Remember user defined width
            foreach (var column in dataGridEditableUnits.Columns)
            {
                // Widths are keyed by ColumnName so they can be matched to the columns present
                // after the rebuild. Columns without a name are not remembered.
                if (column is UserGridTemplateColumn userColumn && !String.IsNullOrWhiteSpace(userColumn.ColumnName))
                {
                    if (columnNameWidths.ContainsKey(userColumn.ColumnName))
                    {
                        columnNameWidths[userColumn.ColumnName] = column.Width;
                    }
                    else
                    {
                        columnNameWidths.Add(userColumn.ColumnName, column.Width);
                    }
                }
            }
        }

        /// <summary>
        /// Handles table rebuilt event.
        /// </summary>
        private void TableRebuiltHandler(object sender, EventArgs e)
        {
            // Restore selection
            dataGridEditableUnits.SelectedCells.Clear();
            dataGridEditableUnits.SelectedIndex = selectedIndex;
            if (selectedCells.Count > 0 || selectedItems.Count > 0)
            {
                // Selecting everything and then removing what was not selected before matches the
                // old selection by column name and user name, not by the cell objects captured
                // before the rebuild.
                dataGridEditableUnits.SelectAll();

                // Unselect every cell that was not selected before the rebuild
                if (selectedCells.Count > 0)
                {
                    var cellsToUnselect = new List<DataGridCellInfo>();
                    bool wasSelected = false;
                    foreach (var cell in dataGridEditableUnits.SelectedCells)
                    {
                        var cellUserColumn = cell.Column as UserGridTemplateColumn;
                        var cellTextColumn = cell.Column as DataGridTextColumn;
                        var cellRowView = cell.Item as DataRowView;
                        wasSelected = false;
                        foreach (var previousCell in selectedCells)
                        {
                            var previousUserColumn = previousCell.Column as UserGridTemplateColumn;
                            var previousTextColumn = previousCell.Column as DataGridTextColumn;
                            var previousRowView = previousCell.Item as DataRowView;
                            if (cellTextColumn == null || previousTextColumn == null)
                            {
                                if (!String.Equals(cellUserColumn?.ColumnName, previousUserColumn?.ColumnName))
                                {
                                    continue;
                                }
                            }
                            // A cell counts as previously selected when its column matches and the
                            // first field of its row, the user name, matches ignoring case. Column
                            // names are compared unless both cells are in text columns, so a
                            // name-column cell matches any earlier name-column cell of the same
                            // user.
                            if (String.Equals(cellRowView.Row.ItemArray[0] as string, previousRowView.Row.ItemArray[0] as string, StringComparison.OrdinalIgnoreCase))
                            {
                                wasSelected = true;
                            }
                        }
                        if (!wasSelected)
                        {
                            cellsToUnselect.Add(cell);
                        }
                    }
                    foreach (var cell in cellsToUnselect)
                    {
                        dataGridEditableUnits.SelectedCells.Remove(cell);
                    }
                }

                // Unselect every row that was not selected before the rebuild
                if (selectedItems.Count > 0)
                {
                    var itemsToUnselect = new List<DataRowView>();
                    bool wasSelected = false;
                    foreach (DataRowView item in dataGridEditableUnits.SelectedItems)
                    {
                        wasSelected = false;
                        foreach (var previousItem in selectedItems)
                        {
                            // Rows are matched on their first field with Equals, so this pass
                            // compares names case-sensitively, unlike the cell pass above.
                            if (Equals(item.Row[0], previousItem.Row[0]))
                            {
                                wasSelected = true;
                                break;
                            }
                        }
                        if (!wasSelected)
                        {
                            itemsToUnselect.Add(item);
                        }
                    }
                    foreach (var item in itemsToUnselect)
                    {
                        dataGridEditableUnits.SelectedItems.Remove(item);
                    }
                }
            }

            // The snapshot is cleared once applied, so a later rebuild starts from a fresh
            // capture.
            ResetSelection();
            // Restore user defined width
            foreach (var column in dataGridEditableUnits.Columns)
            {
                if (column is UserGridTemplateColumn userColumn && columnNameWidths.ContainsKey(userColumn.ColumnName))
                {
                    column.Width = columnNameWidths[userColumn.ColumnName];
                }
            }
        }

        /// <summary>
        /// Handles request for pre apply
        /// </summary>
        private void PreApplyRequestedHandler(object sender, EventArgs<Sv2PreApplyViewModel> e)
        {
            var preApplyWindow = new Sv2PreApplyWindow(e.Value, Application.Current.MainWindow);
            preApplyWindow.ShowDialog();
        }

        /// <summary>
        /// Handles request for pre import
        /// </summary>
        private void PreImportRequestedHandler(object sender, EventArgs<Sv2PreImportViewModel> e)
        {
            var preImportWindow = new Sv2PreImportWindow(e.Value, Application.Current.MainWindow);
            preImportWindow.ShowDialog();
        }

        /// <summary>
        /// Handles add user Name button event (User Profile MRUser 98).
        /// </summary>
        private async void OnButtonAddUserNameClick(object sender, RoutedEventArgs e)
        {
            // The button stays disabled across the awaits and dialogs so a second click can't
            // start another add. Every return path re-enables it.
            buttonAddUser.IsEnabled = false;
            var viewModel = this.DataContext as Sv2UsersManagementViewModel;
            var userInfo = new Sv2AddUserViewModel();
            var credentials = AppCommon.IoCContainer.Container.Resolve<AppCommon.IUserPersistedInfoController>().PersistedInfo.Credentials;
            if (credentials?.UserName.IsDomainUser() == true)
            {
                userInfo.DomainName = credentials.UserName.DomainNameFragment();
                userInfo.IsDomainUser = true;
            }
            else
            {
                userInfo.DomainName = GetUserNameHelper.GetDomainName();
                userInfo.IsDomainUser = false;
            }           
            var addUserWindow = new Sv2AddUserWindow(userInfo, Application.Current.MainWindow);                       
            var result = addUserWindow.ShowDialog();
            if (result.GetValueOrDefault())
            {
                // A domain user typed without a domain gets the domain prefixed, giving
                // DOMAIN\name. A name that already holds a domain is kept as it is.
                string name = (userInfo.IsDomainUser && !string.IsNullOrEmpty(userInfo.DomainName) && !userInfo.UserName.IsDomainUser()) ? userInfo.DomainName + "\\" + userInfo.UserName : userInfo.UserName;
                if (name.IsDomainUser())
                {
                    // Try to get the name resolution of that user.
                    // If that fail, do not allow this name.
                    // If that succeed, put DA\resolved name. The password will only be used after login with DA\LoginName.
                    name = await GetUserNameHelper.GetUserFullNameAsync(name); 
                    // An empty result means the name could not be resolved, and the user is
                    // rejected.
                    if (string.IsNullOrEmpty(name))
                    {
                        UIHelper.ShowMessage(StringProvider.LoadString("AddUserTitle"),
                                             StringProvider.LoadString("AddUserFailed"),
                                             StringProvider.LoadString("NameResolutionError"),
                                             UIHelper.ImageSourceError,
                                             System.Windows.Application.Current.MainWindow);                                                                    
                        buttonAddUser.IsEnabled = true;
                        return;
                    }
                }
                // Check if domain user does not contains a domain name. ( Domain user can't be separate by _ )
                if (name.IsDomainUser() && string.IsNullOrEmpty(name.DomainNameFragment()))
                {
                    UIHelper.ShowMessage(StringProvider.LoadString("AddUserTitle"),
                                            StringProvider.LoadString("AddUserFailed"),
                                            StringProvider.LoadString("InvalidDomainUserName"),
                                            UIHelper.ImageSourceError,
                                            System.Windows.Application.Current.MainWindow);
                    buttonAddUser.IsEnabled = true;
                    return;
                }


                // Add user to all Sv2UnitUsersManagementViewModel independently of grid selection
                if (!viewModel.AddUserToTable(name))
                {
                    UIHelper.ShowMessage(StringProvider.LoadString("AddUserTitle"),
                                         StringProvider.LoadString("AddUserFailed"),
                                         StringProvider.LoadString("InvalidUserName"),
                                         UIHelper.ImageSourceError,
                                         System.Windows.Application.Current.MainWindow);
                    buttonAddUser.IsEnabled = true;
                    return;
                }
                // Scroll to view latest user added
                if (dataGridEditableUnits.Items.Count > 1)
                {
                    dataGridEditableUnits.ScrollIntoView(dataGridEditableUnits.Items[dataGridEditableUnits.Items.Count-1]);
                }                
            }
            buttonAddUser.IsEnabled = true;
        }

        /// <summary>
        /// Handles add user button event (User Profile MRUser 98).
        /// </summary>
        private void OnButtonAddUserClick(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as Sv2UsersManagementViewModel;
            var selectedCells = dataGridEditableUnits.SelectedCells;
            var renderPermissionGranted = false;
            foreach (var selectedCell in selectedCells)
            {
                if (selectedCell.Column is UserGridTemplateColumn userColumn)
                {                                                                               
                    // Get username from header ( Get the row )
                    var rowView = selectedCell.Item as DataRowView;                    
                    // Wired to the button inside each user cell. This adds the row's user to each
                    // selected unit column. The table is rebuilt only if some addition succeeded,
                    // since a rebuild also re-captures selection and widths through the rebuild
                    // handlers.
                    if (model.AddUserToSelection(userColumn.ColumnName, rowView.Row.ItemArray[0] as string))
                    {
                        renderPermissionGranted = true;
                    }
                }
            }

            // Rebuild table only if one or multiple users were inserted/deleted.
            if (renderPermissionGranted)
            {
                model.RebuildTable();

                // Set focus on grid to update the mru users/units toggle button state
                dataGridEditableUnits.Focus();
            }
        }

        /// <summary>
        /// Handles delete user button event (User Profile MRUser 98).
        /// </summary>
        private void OnButtonDeleteUserClick(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as Sv2UsersManagementViewModel;
            var selectedCells = dataGridEditableUnits.SelectedCells;
            var renderPermissionGranted = false;

            // Row
            HashSet<String> userNames = new HashSet<string>();
            // Column
            HashSet<String> columnNames = new HashSet<string>();
            foreach (var selectedCell in selectedCells)
            {
                if (selectedCell.Column is UserGridTemplateColumn userColumn)
                {
                    // Remember modified column
                    columnNames.Add(userColumn.ColumnName);

                    // Get username from header ( Get the row )
                    var rowView = selectedCell.Item as DataRowView;
                    userNames.Add(rowView.Row.ItemArray[0] as string);                                       
                }
            }

            bool isDeletingCurrentUser = false;
            var device = UnitAccess.Instance.SV2Controller;
            // The current user is checked only when the controller holds credentials. Otherwise
            // the deletion is never flagged as removing the current user.
            if (device.AreCredentialsSet) {                  
                String currentUserName = device.UserName;
                isDeletingCurrentUser = userNames.Contains(currentUserName);
            }

            // Counts appear in the message only when above one. For example, two users on one unit
            // give " 2 " and " ".
            string msg = String.Format(StringProvider.LoadString("UserManagement_ConfirmDeleteUserFormat"), 
                                      ((userNames.Count > 1) ? " " + userNames.Count + " " : " ") , 
                                      ((columnNames.Count > 1) ? " " + columnNames.Count + " " : " "));
            if (isDeletingCurrentUser) {
                msg += Environment.NewLine + Environment.NewLine + StringProvider.LoadString("UserManagement_AboutToDeleteCurrentUser_Warning"); 
            }

            msg += Environment.NewLine + Environment.NewLine + StringProvider.LoadString("ClickApplyForChanges");
            Boolean result = (UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                                                    StringProvider.LoadString("UserManagement_DeleteUserTitle"),
                                                    msg,
                                                    null,
                                                    Application.Current.MainWindow,
                                                    true) == MessageWindowResult.Yes);
            if (result)
            {
                // Set before any removal, so the model knows about the current user while it
                // processes the removals.
                model.DeletedCurrentAdmin = isDeletingCurrentUser;
                var _userNames = new List<string>();
                // User-column cells remove the user from that unit only. Name-column cells collect
                // the user for removal from the whole table, done in a second pass after all
                // selected cells are read.
                foreach (var selectedCell in selectedCells)
                {
                    if (selectedCell.Column is UserGridTemplateColumn userColumn)
                    {
                        // Get username from header ( Get the row )
                        var rowView = selectedCell.Item as DataRowView;

                        if (model.RemoveUserToSelection(userColumn.ColumnName, rowView.Row.ItemArray[0] as string, isDeletingCurrentUser))
                        {
                            renderPermissionGranted = true;
                        }
                    }

                    if (selectedCell.Column is DataGridTextColumn)
                    {
                        // save the username to delete it wheter it has users in its columns or not
                        var rowView = selectedCell.Item as DataRowView;
                        _userNames.Add(rowView.Row.ItemArray[0] as string);
                    }
                }
                // Now remove the users. We need to save them before deleting the users since the Rebuild table will be executed after
                // so we wont have the list of _userNames anymore
                foreach (string userName in _userNames)
                {
                    if (model.RemoveUserOfTable(userName))
                    {
                        renderPermissionGranted = true;
                    }
                }



                // Rebuild table only if one or multiple users were inserted/deleted.
                if (renderPermissionGranted)
                {
                    model.RebuildTable();
                }
            }
        }

        /// <summary>
        /// Handles set user password button event (User Profile MRUser 98).
        /// </summary>
        private void OnButtonSetUserPasswordClick(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as Sv2UsersManagementViewModel;
            string userName = string.Empty;
            foreach (var selectedCell in dataGridEditableUnits.SelectedCells)
            {
                if (selectedCell.Column is UserGridTemplateColumn userColumn)
                {
                    // Get username from header ( Get the row )
                    var rowView = selectedCell.Item as DataRowView;
                    // The enable rule allows a single distinct user, so the first user cell gives
                    // the name.
                    userName = rowView.Row.ItemArray[0].ToString();
                    break;
                }
            }

            // Enter In window for set user password, if the user is not selected
            if (userName.IsNullOrEmpty()) return;

            // Password window for current user
            if (userName == UnitAccess.Instance.SV2Controller.UserName)
            {
                var viewModel = new CredentialsViewModel(UnitURN.Extio3Tx, true, true,true);
                              
                var passwordWindow = new Sv2PasswordWindow(viewModel, mainWindow);                
                passwordWindow.ShowDialog();
            }
            else
            {
                var passwordViewModel = new Sv2UserCreateViewModel();
                var changePasswordWindow = new SV2SetUserPasswordWindow(passwordViewModel, Application.Current.MainWindow, userName);
                changePasswordWindow.ShowDialog();
                if (passwordViewModel.ApplyChanges) // If user did exit and experienced no exception in the window
                {
                    Dictionary<Task<TaskCompletionInfo>, TaskInfo> tasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(dataGridEditableUnits.SelectedCells.Count);

                    try
                    {
                        foreach (var selectedCell in dataGridEditableUnits.SelectedCells)
                        {
                            if (selectedCell.Column is UserGridTemplateColumn column)
                            {
                                var unitViewModel = model.GetUnitViewModelFromColumnName(column.ColumnName);
                                // Get username from header ( Get the row )
                                var rowView = selectedCell.Item as DataRowView;
                                var rowUserName = rowView.Row.ItemArray[0] as string ;
                                // Units where the user does not exist are skipped.
                                if (unitViewModel.UserExistsOnUnit(rowUserName))
                                {
                                    // Each unit gets its own task, so units are updated in
                                    // parallel and the progress window tracks each one.
                                    var task = Task.Run(async () => {
                                        Extio3.Types.Result rslt = null;                                        
                                        try 
                                        {                                            
                                            rslt = await model.SetSelectionPasswordAsync(column.ColumnName, rowUserName, passwordViewModel.Password);                                            
                                        } 
                                        catch (System.Exception ex)  // If user has not enough privilege kind of exception triggers and the appropiate result is raised.
                                        {
                                            rslt = new Extio3.Types.Result(ResultValue.ERROR_INTERNAL_APPLICATION_ERROR, 
                                                                           "OnButtonSetUserPasswordClick", ex.ToString()); 
                                        }
                                        return new TaskCompletionInfo { IsSuccess = rslt.IsSuccess, Details = rslt.Details};
                                    });
                                    // Labels the entry as the unit uuid followed by the user name.
                                    var taskInfo = new TaskInfo(unitViewModel.CommonDeviceProperties.Uuid + " - " + rowUserName );
                                    tasks.Add(task, taskInfo);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Treat cancellation requests as "User has chosen to close the window, apply has not been clicked and changes will not be applied"
                    }

                    var applyWaitingWindow = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(
                                                                                tasks,
                                                                                StringProvider.LoadString("ProgressListHeader_AffectedDevices"),
                                                                                true),
                                                                            Application.Current.MainWindow);
                    applyWaitingWindow.ShowDialog();
                }
            }

            
        }

        /// <summary>
        /// Handles DataGrid.AutoGeneratingColumn event of the dataGridEditableUnits control.
        /// </summary>
        private void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Each Sv2UserViewModel property becomes one unit column. The property name is kept as
            // ColumnName, the key used for unit lookup and width memory.
            if (e.PropertyType == typeof(Sv2UserViewModel))
            {
                var userColumn = new UserGridTemplateColumn();
                var headerText = (this.DataContext as Sv2UsersManagementViewModel)?.GetColumnHeaderFromColumnName(e.PropertyName);
                userColumn.ColumnName = e.PropertyName;
                userColumn.CellTemplate = (DataTemplate)FindResource("UserCellTemplate");
                e.Column = userColumn;
                e.Column.Header = headerText;
            }
            // First column
            else if (e.PropertyType == typeof(String))
            {
                // Header is set by the table object
                e.Column.Visibility = Visibility.Collapsed;
            }
            
        }

        /// <summary>
        /// Handles DataGrid.LoadingRow event of the dataGridEditableUnits control.
        /// </summary>
        private void OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            //Add number in DataGrid.RowHeader
            var rowView = e.Row.Item as DataRowView;
            if (rowView != null && rowView.Row?.ItemArray != null)
            {
                e.Row.Header = rowView.Row.ItemArray[0].ToString();
            }
        }

        /// <summary>
        /// Handles DataGrid.SelectedCellsChanged event of the dataGridEditableUnits control.
        /// </summary>
        private void OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Update user interface state in UI thread
        /// </summary>
        private void PostUpdateControls()
        {
            // Post queues the refresh on the UI thread to run after the current handler returns,
            // so the radio or check state just changed by the user settles first.
            SynchronizationContext.Current.Post((o) =>
            {
                internalUpdate = true;
                UpdateControls();
                internalUpdate = false;
            }, null);
        }

        /// <summary>
        /// Updates user interface state.
        /// </summary>
        private void UpdateControls()
        {
            // Turns two flags into a tri-state. Only matches found gives true, only non-matches
            // gives false, and both together (a mixed selection) gives null, shown as
            // indeterminate.
            bool? AssignFunc(bool found, bool notFound)
            {
                if (found == notFound) return null;
                return found;
            }

            var viewModel = this.DataContext as Sv2UsersManagementViewModel;
            
            // Stays set for the whole method so the IsChecked assignments below are ignored by the
            // privilege handlers.
            internalUpdate = true;
            bool isAdminFound = false;
            bool notIsAdminFound = false;
            bool isUserInDomain = false;

            bool isAutoLoginFound = false;
            bool notIsAutoLoginFound = false;

            bool isCellSelected = false;
            bool isUserMissingOnUnit = false;
            var loginUserName = UnitAccess.Instance.SV2Controller.UserName;

            bool isColumnValidForCheckEdit = false;
            bool isColumnInvalidForCheckEdit = false;
            bool endpointSelected = false;
            HashSet<string> modalusernames = new HashSet<string>();
            List<string> modaluuids = new List<string>();

            // iterates through all cells selected. It's O(n*m) since we must check if selected user exists in all column's connected devices
            var columnIsValidForCheckEdit = false;
            foreach (var selectedCell in dataGridEditableUnits.SelectedCells)
            {
                if (selectedCell.Column == null) continue;

                // DisplayIndex also serves as the index into the row's ItemArray. This holds
                // because column reordering is disabled, so display order follows table order.
                // Index 0 is the hidden name column.
                var displayIndex = selectedCell.Column.DisplayIndex;
                if (displayIndex == 0)
                {
                    // Selecting a name cell alone is enough to enable deleting the whole user row.
                    columnIsValidForCheckEdit = true;
                    continue;
                }
                
                if (selectedCell.Item is DataRowView rowView)
                {
                    var columnuserViewModel = rowView.Row.ItemArray[displayIndex] as Sv2UserViewModel;
                    // Only cells containing a user are taken into account
                    if (columnuserViewModel != null)
                    {
                        // Update isAdminFound or notIsAdminFound state
                        if (columnuserViewModel.IsAdmin)
                        {
                            isAdminFound = true;
                        }
                        else
                        {
                            notIsAdminFound = true;
                        }

                        // autologin state
                        if (columnuserViewModel.IsSelectedToAutoLogin)
                        {
                            isAutoLoginFound = true;
                        }
                        else
                        {
                            notIsAutoLoginFound = true;
                        }
                        isUserInDomain = ADUtils.IsDomainUser(columnuserViewModel.Name);
                        modalusernames.Add(columnuserViewModel.Name);
                        isCellSelected = true;


                        var unitViewModel = viewModel.GetUnitViewModelFromColumnName((selectedCell.Column as UserGridTemplateColumn).ColumnName);

                        if (unitViewModel.CommonDeviceProperties.DeviceType == DeviceType.Receiver) endpointSelected = true;
                        else if (unitViewModel.CommonDeviceProperties.DeviceType == DeviceType.Transmitter) modaluuids.Add(unitViewModel.CommonDeviceProperties.Uuid);

                        if (!unitViewModel.CurrentUsersOnUnit.Any(u => u.Name == columnuserViewModel.Name)) isUserMissingOnUnit = true;

                        if (unitViewModel.CurrentUserIsAdmin)
                        {
                            isColumnValidForCheckEdit = true;
                        }
                        else
                        {
                            isColumnInvalidForCheckEdit = true;
                        }
                    }
                }
            }

            // Detect the state of is admin only if the columns applies to the grid selection
            if (isCellSelected)
            {
                // Checked state
                radioAdmin.IsChecked = AssignFunc(isAdminFound, notIsAdminFound);

                // Opposite state, indeterminate stays indeterminate
                radioUser.IsChecked = !AssignFunc(isAdminFound, notIsAdminFound);

                // Update is auto login checkbox state
                checkIsAutoLogin.IsChecked = AssignFunc(isAutoLoginFound, notIsAutoLoginFound);
            }

            // Clear state
            else
            {
                // radio button/check are in clean state
                radioAdmin.IsChecked = false;
                radioUser.IsChecked = true;
                checkIsAutoLogin.IsChecked = false;
            }

            panelPermissions.IsEnabled = isCellSelected;

            // True when the same Tx unit appears more than once, meaning several users on one unit
            // are selected. For example, uuids A, B, A give 3 against 2 distinct. A unit keeps a
            // single auto-login user, so the checkbox is disabled in that case.
            var distinctTX = modaluuids.Count != modaluuids.Distinct().Count();
            if (isCellSelected)
            {
                // Checked state
                radioAdmin.IsEnabled = adminUserTextBlock.IsEnabled = isColumnValidForCheckEdit && !isColumnInvalidForCheckEdit;

                // Indeterminate state
                radioUser.IsEnabled = adminUserTextBlock.IsEnabled = isColumnValidForCheckEdit && !isColumnInvalidForCheckEdit;

                checkIsAutoLogin.IsEnabled = !distinctTX && !endpointSelected && !isUserInDomain;
            }

            // Logic to determine delete user button state
            if (isCellSelected)
            {
                // All selected usernames cell are not privileged to a valid unit
                if (!isColumnValidForCheckEdit && isColumnInvalidForCheckEdit && isAdminFound && !notIsAdminFound)
                {
                    buttonDeleteUser.IsEnabled = false;
                }
                else
                {
                    buttonDeleteUser.IsEnabled = true;
                }
            }
            else
            {
                buttonDeleteUser.IsEnabled = columnIsValidForCheckEdit;
            }


            // Overwriting a password requires exactly one distinct, non-domain user; the logged-in
            // user gets the own-password window. That user must exist on every selected unit, and
            // the current user must be admin on at least one selected unit.
            buttonOverwriteUserPassword.IsEnabled = !isUserMissingOnUnit && isColumnValidForCheckEdit && modalusernames.Count == 1 && !modalusernames.Any(u => u.IsDomainUser());

            //update admin notificaion UI state
            viewModel.UpdatePasswordChangeEligibility(isColumnValidForCheckEdit && buttonOverwriteUserPassword.IsEnabled, modalusernames.Contains(loginUserName),
                modalusernames, dataGridEditableUnits.SelectedCells.Count != 0);

            // This is a flag test, so the help icon shows whenever CurrentAdmin is among the
            // selection flags.
            overwritePasswordQuestionMarkButton.Visibility = (viewModel.UserSelectionType & UserManagementSelectionType.CurrentAdmin) == UserManagementSelectionType.CurrentAdmin ?
                    Visibility.Visible : Visibility.Collapsed;
            internalUpdate = false;
        }

        /// <summary>
        /// Handles IsEdit check value changed event.
        /// </summary>
        private void OnCheckIsAdminValueChanged(object sender, RoutedEventArgs e)
        {
            if (internalUpdate) return;

            var viewModel = this.DataContext as Sv2UsersManagementViewModel;

            foreach (var selectedCell in dataGridEditableUnits.SelectedCells)
            {
                if (selectedCell.Column == null) continue;

                var displayIndex = selectedCell.Column.DisplayIndex;
                var userColumn = selectedCell.Column as UserGridTemplateColumn;

                var rowView = selectedCell.Item as DataRowView;
                var columnuserViewModel = rowView.Row.ItemArray[displayIndex] as Sv2UserViewModel;

                if (columnuserViewModel != null)
                {
                    var unit = viewModel.GetUnitViewModelFromColumnName(userColumn.ColumnName);
                    // extra validation for that selection. If columns usernames are not being managed is not a valid selection
                    if (!unit.CurrentUserIsAdmin) continue;
                    // A null radio state counts as not admin. Users on units where the current
                    // user isn't admin are left unchanged.
                    columnuserViewModel.IsAdmin = radioAdmin.IsChecked ?? false;
                }
            }
            PostUpdateControls();
        }

        #region Apply handling

        /// <summary>
        /// Handles change begins event.
        /// </summary>
        private void ChangeBeginsHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles change ends event.
        /// </summary>
        private void ChangeEndsHandler(object sender, MultiUnitOperationResultEventArgs e)
        {
            string message = "ApplyFailed";

            // If result is not a success, it should be an error (and the answer is not allowed)
            if (e.Exception != null || e.SV2Result != null)
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                                     StringProvider.LoadString(message),
                                     StringProvider.GetResultValueDescription(e.SV2Result.Value),
                                     UIHelper.ImageSourceWarning,
                                     Application.Current.MainWindow,
                                     false,
                                     false,
                                     "",
                                     StringProvider.GetErrorMessageFromResult(e.SV2Result));
            }
            // Show progress window in success case
            else
            {
                // On success, each task's completion is listed in a progress dialog.
                var applyWaitingWindow = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(
                                                                            e.CompletionInfoByTasks,
                                                                            StringProvider.LoadString("ProgressListHeader_AffectedDevices"),
                                                                            true),
                                                                        Application.Current.MainWindow);
                applyWaitingWindow.ShowDialog();
            }
        }
        #endregion

        private void ScrollViewerSizeChangedHandler(object sender, SizeChangedEventArgs e)
        {
            // Dynamic height adjustment to avoid scrollbar under laptop. There is no easy way to set row height according to the page constant layout in grid row autosize.
            gridForDataGrid.MaxHeight = e.NewSize.Height - gridUserAction.ActualHeight - gridUserAction.Margin.Bottom - gridUserAction.Margin.Top;
            gridForDataGrid.MaxWidth = e.NewSize.Width;
        }

        // Reset remembered selection on table rebuild.
        private void ResetSelection()
        {
            selectedCells.Clear();
            selectedIndex = -1;
            selectedItems.Clear();
        }

        private void OnCheckIsAutoLoginValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            var viewModel = this.DataContext as Sv2UsersManagementViewModel;

            foreach (var selectedCell in dataGridEditableUnits.SelectedCells)
            {
                if (selectedCell.Column == null) continue;

                var displayIndex = selectedCell.Column.DisplayIndex;
                var userColumn = selectedCell.Column as UserGridTemplateColumn;

                if (!(selectedCell.Item is DataRowView rowView)) continue;
                if (!(rowView.Row.ItemArray[displayIndex] is Sv2UserViewModel targetUser)) continue;

                // update checbox associated property is necessary
                var viewModelCell = viewModel.GetUnitViewModelFromColumnName(userColumn.ColumnName);
                if (!viewModelCell.CurrentUserIsAdmin) continue;
                // A null value (indeterminate) leaves users untouched.
                if (e.NewValue == null) continue;

                if ((bool)e.NewValue)
                {
                    // checkbox value updated to "select user for auto login". Remove any selected user from same column if its selected
                    foreach (var tmpUser in viewModelCell.Users)
                    {
                        if (tmpUser.IsSelectedToAutoLogin && tmpUser.Name != targetUser.Name)
                            tmpUser.IsSelectedToAutoLogin = false;
                    }
                    targetUser.IsSelectedToAutoLogin = true;
                    viewModelCell.UserNameSetForAutomaticLogin = targetUser.Name;
                }
                else
                {
                    if (targetUser.IsSelectedToAutoLogin)
                    {
                        targetUser.IsSelectedToAutoLogin = false;
                        viewModelCell.UserNameSetForAutomaticLogin = null;
                    }
                }
            }

            PostUpdateControls();
        }

        private void OnRadioButtonPrivilegesClick(object sender, RoutedEventArgs e)
        {
            if (internalUpdate) return;

            var viewModel = this.DataContext as Sv2UsersManagementViewModel;

            foreach (var selectedCell in dataGridEditableUnits.SelectedCells)
            {
                if (selectedCell.Column == null) continue;

                var displayIndex = selectedCell.Column.DisplayIndex;
                var userColumn = selectedCell.Column as UserGridTemplateColumn;

                var rowView = selectedCell.Item as DataRowView;
                var columnuserViewModel = rowView.Row.ItemArray[displayIndex] as Sv2UserViewModel;

                if (columnuserViewModel != null)
                {
                    var unit = viewModel.GetUnitViewModelFromColumnName(userColumn.ColumnName);
                    // extra validation for that selection. If columns usernames are not being managed is not a valid selection
                    if (!unit.CurrentUserIsAdmin) continue;
                    columnuserViewModel.IsAdmin = radioAdmin.IsChecked ?? false;
                }
            }

            // Notify view model object privilege changes in order to update invalid properties
            viewModel.UpdateInvalidProperties();

            PostUpdateControls();
        }

        private void OnButtonMakeAllAdmin(object sender, RoutedEventArgs e)
        {
            if (internalUpdate) return;
            UpdateSelectedCells(true);
        }

        private void OnButtonMakeAllUser(object sender, RoutedEventArgs e)
        {
            if (internalUpdate) return;
            UpdateSelectedCells(false);
        }

        private void UpdateSelectedCells(bool isAdmin)
        {
            var viewModel = this.DataContext as Sv2UsersManagementViewModel;

            foreach (var selectedCell in dataGridEditableUnits.SelectedCells)
            {
                if (selectedCell.Column == null) continue;

                var displayIndex = selectedCell.Column.DisplayIndex;
                var userColumn = selectedCell.Column as UserGridTemplateColumn;

                var rowView = selectedCell.Item as DataRowView;
                var columnuserViewModel = rowView.Row.ItemArray[displayIndex] as Sv2UserViewModel;

                if (columnuserViewModel != null)
                {
                    var unit = viewModel.GetUnitViewModelFromColumnName(userColumn.ColumnName);
                    // extra validation for that selection. If columns usernames are not being managed is not a valid selection
                    if (!unit.CurrentUserIsAdmin) continue;
                    columnuserViewModel.IsAdmin = isAdmin;
                }
            }
            PostUpdateControls();
        }
        #endregion

        #region Row/Column header selection handler

        // Selects the entire row while holding control key
        private void DataGridRowHeaderHandler(object sender, MouseButtonEventArgs e)
        {
            // Set focus to DataGrid in order to let Mouse Up event to select the register cell causing its row not to be selected           
            dataGridEditableUnits.Focus();

            if (sender is DataGridRowHeader dataGridRowHeader)
            {
                if (dataGridRowHeader.Content is string userName)
                {
                    var keyPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                    var rows = GetDataGridRows();
                    DataGridRow row = null;
                    if (rows != null)
                    {
                        row = rows.FirstOrDefault(r => r.Header as string == userName);
                    }

                    if (row != null)
                    {
                        // Without Ctrl, a click selects only this row, or clears the selection if
                        // the row was already selected. With Ctrl, it toggles the row.
                        if (dataGridRowHeader.IsRowSelected == false)
                        {
                            if (!keyPressed)
                            {
                                dataGridEditableUnits.SelectedCells.Clear();
                            }
                            row.IsSelected = true;
                        }
                        else
                        {
                            if (keyPressed)
                            {
                                row.IsSelected = false;
                            }
                            else
                            {
                                dataGridEditableUnits.SelectedCells.Clear();
                            }
                        }
                        // Marked handled so the grid's own row header selection doesn't override
                        // this.
                        e.Handled = true;
                    }
                }
            }
        }

        // Selects the entire column
        private void DataGridColumnHeaderHandler(object sender, MouseButtonEventArgs e)
        {
            // Set focus to DataGrid in order to let Mouse Up event to select the register cell causing its row not to be selected           
            dataGridEditableUnits.Focus();

            // Also wired to cell PreviewMouseDown. For a cell the sender is not a column header,
            // so only the focus call applies.
            if (sender is DataGridColumnHeader columnHeader)
            {
                // Toggles the column. A fully selected column is cleared; otherwise the selection
                // becomes exactly this column.
                bool allSelected = true;
                foreach (var item in dataGridEditableUnits.Items)
                {
                    if (!dataGridEditableUnits.SelectedCells.Contains(new DataGridCellInfo(item, columnHeader.Column)))
                    {
                        allSelected = false;
                        break;
                    }
                }
                dataGridEditableUnits.SelectedCells.Clear();

                if (!allSelected)
                {
                    foreach (var item in dataGridEditableUnits.Items)
                    {
                        dataGridEditableUnits.SelectedCells.Add(new DataGridCellInfo(item, columnHeader.Column));
                    }
                }
            }
        }
        #endregion

        // Disables cell selection by means of right-click
        private void DataGridCell_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled so a right-click doesn't change the selection.
            e.Handled = true;
        }

        // Disables cell selection by means of right-click
        private void DataGridCell_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }



        private void OverwritePasswordHelpIcon_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as Sv2UsersManagementViewModel;
            var title = StringProvider.LoadString("OverwritePassword_HelperPopupTitle");
            string description = null;
            string details = null;
            if (viewModel != null)
            {
                // This is an exact match, so combined selection flags fall to the default case and
                // show empty text.
                switch (viewModel.UserSelectionType)
                {
                    case UserManagementSelectionType.CurrentAdmin:
                        description = StringProvider.LoadString("OverwritePassword_HelperPopupCurrentAdminDescription");
                        details = StringProvider.LoadString("OverwritePassword_HelperPopupCurrentAdminDetails");
                        break;
                    case UserManagementSelectionType.MultiUser:
                        description = StringProvider.LoadString("OverwritePassword_HelperPopupMultiUserDescription");
                        details = StringProvider.LoadString("OverwritePassword_HelperPopupMultiUserDetails");
                        break;
                    case UserManagementSelectionType.NoPrivilege:
                        description = StringProvider.LoadString("OverwritePassword_HelperPopupNoPrivilegesDescription");
                        details = StringProvider.LoadString("OverwritePassword_HelperPopupNoPrivilegesDetails");
                        break;
                    default:
                        details = string.Empty;
                        description = string.Empty;
                        break;
                }
                UIHelper.ShowMessage(title,
                          description,
                          details,
                          null,
                          Application.Current.MainWindow);
            }
        }

        private void DataGridWhiteListSelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Set focus to DataGrid in order to let Mouse Up event to select the register cell causing its row not to be selected           
            dataGridEditableUnits.Focus();

            // Compares against the total cell count, including the hidden name column. For
            // example, 4 rows and 3 columns give 12.
            if (dataGridEditableUnits.SelectedCells.Count == dataGridEditableUnits.Items.Count * dataGridEditableUnits.Columns.Count)
            {
                dataGridEditableUnits.UnselectAllCells();
            }
            else
            {
                dataGridEditableUnits.SelectAllCells();
            }
        }
    }
}
