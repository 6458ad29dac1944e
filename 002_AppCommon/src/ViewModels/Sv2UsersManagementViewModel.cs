/*
 * Builds and edits a table of users by units for the transmitters and receivers among the given
 * device tiles, and sends the edits back to the units. StartMonitoringAsync must run first: it
 * loads the saved table users, creates one unit view model per matching snapshot, reads all of
 * them, subscribes to their updates and builds the table. Edits change either the tableUsers list
 * or a unit's edited users, and RebuildTable then regenerates the DataTable from both. Apply saves
 * the table users if they changed and starts one apply task per changed unit that the logged-in
 * user administers. Outside updates that reach a unit holding edits wait in
 * unitsWithExternalChanges until UpdateExternalChanges answers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppAndDevice;
using AppCommon.Util;
using Autofac;
using Extio3.Types;
using KVMClient;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The user-management page: a table of users (rows) by unit (columns) over the transmitters
    /// and receivers the logged-in user reaches. Users are added to the table, then to units;
    /// Apply sends each changed unit its user list. The table's users are kept on the computer
    /// through the secured settings.
    /// </summary>
    public class Sv2UsersManagementViewModel : ObservableObject
    {
        /// <summary>
        /// Column holding the row's user name; it is the first column of every table that
        /// RebuildTable builds.
        /// </summary>
        private const string NameColumnName = "Name";
        /// <summary>
        /// Unit columns are named with this prefix plus the unit's position among the shown units,
        /// e.g. Unit0 and Unit1, so a name only means something through columnNameToUnit of the
        /// latest rebuild.
        /// </summary>
        private const string UnitColumnPrefix = "Unit";

        /// <summary>
        /// May be null; loading then falls back to empty settings and saving is skipped without an
        /// error.
        /// </summary>
        private readonly ISecuredSettingsController securedSettingsController;
        /// <summary>
        /// Stored as the value of every table user when Apply saves them; never null after
        /// construction.
        /// </summary>
        private readonly string userFullName;
        private readonly List<Sv2UnitUsersManagementViewModel> units = new List<Sv2UnitUsersManagementViewModel>();
        /// <summary>
        /// Cleared and refilled by every RebuildTable, so a column name kept from an older table
        /// may now map to a different unit or to none.
        /// </summary>
        private readonly Dictionary<string, Sv2UnitUsersManagementViewModel> columnNameToUnit = new Dictionary<string, Sv2UnitUsersManagementViewModel>();
        /// <summary>
        /// Names added as rows even when no unit holds them; duplicates are kept out by a
        /// case-insensitive check.
        /// </summary>
        private readonly List<string> tableUsers = new List<string>();
        /// <summary>
        /// Uuids of units that got an outside change while holding edits; emptied by
        /// UpdateExternalChanges and by StartMonitoringAsync.
        /// </summary>
        private readonly HashSet<string> unitsWithExternalChanges = new HashSet<string>();
        /// <summary>
        /// The "All" entry, always placed first in ConnectedUnits; selecting it shows every unit.
        /// </summary>
        private readonly Sv2UnitUsersManagementViewModel allUnitsEntry;

        private IMainWindowControl mainWindowControl;
        private SecuredSettings securedSettings = new SecuredSettings();
        /// <summary>
        /// Set when tableUsers differs from what was last loaded or saved; cleared only by
        /// StartMonitoringAsync and by a successful save in Apply.
        /// </summary>
        private bool isTableDirty;
        /// <summary>
        /// Keeps StopMonitoring from unregistering twice and makes UnitUpdateHandler ignore updates
        /// that arrive after stopping.
        /// </summary>
        private bool isMonitoring;
        private bool isLoggedInUserPresent;
        private bool hasInvalidSettings;
        private DataTable parameterTable = new DataTable();
        private Sv2UnitUsersManagementViewModel selectedUnit;
        private UserManagementSelectionType userSelectionType = UserManagementSelectionType.None;
        private string overwritePasswordBlockText = string.Empty;
        private string overwritePasswordBlockTooltip = string.Empty;

        public Sv2UsersManagementViewModel(ISecuredSettingsController securedSettingsController, string userFullName)
        {
            this.securedSettingsController = securedSettingsController;
            // A null name is stored as empty, so Apply never saves a null value for a user.
            this.userFullName = userFullName ?? string.Empty;
            allUnitsEntry = new Sv2UnitUsersManagementViewModel(StringProvider.LoadString("UserManagementFilter_All"));
            // The table starts unfiltered; StartMonitoringAsync resets both the field and the
            // collection again.
            selectedUnit = allUnitsEntry;
            ConnectedUnits.Add(allUnitsEntry);
        }

        #region Events

        public event EventHandler<EventArgs<Sv2PreApplyViewModel>> PreApplyRequested;
        public event EventHandler<EventArgs<Sv2PreImportViewModel>> PreImportRequested;
        public event EventHandler<EventArgs> ChangeBegins;
        public event EventHandler<MultiUnitOperationResultEventArgs> ChangeEnds;
        public event EventHandler<EventArgs> TableRebuilding;
        public event EventHandler<EventArgs> TableRebuilt;

        /// <summary>
        /// Raised when the users of a unit changed outside and were taken into the table.
        /// </summary>
        public event EventHandler<EventArgs> NotifyExternalSettingsChanged;

        /// <summary>
        /// Raised when the users of a unit changed outside while the table holds changes; answered
        /// by <see cref="UpdateExternalChanges"/>.
        /// </summary>
        public event EventHandler<EventArgs> PromptExternalSettingsChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// "All" followed by the units shown; the selected entry limits the table to one unit.
        /// </summary>
        public ObservableCollection<Sv2UnitUsersManagementViewModel> ConnectedUnits { get; } = new ObservableCollection<Sv2UnitUsersManagementViewModel>();

        public Sv2UnitUsersManagementViewModel SelectedUnit
        {
            get { return selectedUnit; }
            set
            {
                // The table is rebuilt only when the selection really changes; assigning the same
                // entry does nothing.
                if (SetField(ref selectedUnit, value))
                {
                    RebuildTable();
                }
            }
        }

        /// <summary>
        /// The table: the user name, then one column per unit holding the unit's
        /// <see cref="Sv2UserViewModel"/> for the row's user (empty when the unit lacks it).
        /// </summary>
        public DataTable ParameterTable
        {
            get { return parameterTable; }
            private set { SetField(ref parameterTable, value); }
        }

        /// <summary>
        /// Whether the logged-in user is a row of the table.
        /// </summary>
        public bool IsLoggedInUserPresent
        {
            get { return isLoggedInUserPresent; }
            set { SetField(ref isLoggedInUserPresent, value); }
        }

        /// <summary>
        /// Set when the logged-in user is being removed from the table; the removal is allowed
        /// only then, and the flag is cleared by the next Apply.
        /// </summary>
        public bool DeletedCurrentAdmin { get; set; }

        /// <summary>
        /// True when the rows or any unit's edited users differ; it has no backing field, so its
        /// change is signalled by UpdateDirtiness.
        /// </summary>
        public bool IsDirty => isTableDirty || units.Any(u => u.IsDirty);

        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            private set { SetField(ref hasInvalidSettings, value); }
        }

        /// <summary>
        /// Why the password of the selected users cannot be overwritten.
        /// </summary>
        public UserManagementSelectionType UserSelectionType
        {
            get { return userSelectionType; }
            private set { SetField(ref userSelectionType, value); }
        }

        public string OverwritePasswordBlockText
        {
            get { return overwritePasswordBlockText; }
            private set { SetField(ref overwritePasswordBlockText, value); }
        }

        public string OverwritePasswordBlockTooltip
        {
            get { return overwritePasswordBlockTooltip; }
            private set { SetField(ref overwritePasswordBlockTooltip, value); }
        }

        #endregion Properties

        #region Monitoring

        /// <summary>
        /// Reads the users of every transmitter and receiver of <paramref name="devices"/>, taking
        /// possession of the units still holding their default administrator, and follows the
        /// units' changes until <see cref="StopMonitoring"/>.
        /// </summary>
        public async Task StartMonitoringAsync(IMainWindowControl windowControl, IEnumerable<DeviceTileViewModel> devices)
        {
            // Unregisters the previous session's handlers before its units are replaced, so
            // updates from units no longer listed are not followed.
            StopMonitoring();
            mainWindowControl = windowControl;

            // A null controller and a null load both give empty settings, and the table then
            // starts with no saved users.
            securedSettings = securedSettingsController?.Load() ?? new SecuredSettings();
            tableUsers.Clear();
            tableUsers.AddRange(securedSettings.UserManagementUsers.Keys);
            isTableDirty = false;
            unitsWithExternalChanges.Clear();

            // Handlers are detached from the old units here even when monitoring had already
            // stopped, because StopMonitoring leaves them attached.
            foreach (var unit in units)
            {
                unit.PropertyChanged -= UnitPropertyChangedHandler;
            }

            units.Clear();
            foreach (var device in devices?.ToList() ?? new List<DeviceTileViewModel>())
            {
                var snapshot = device?.LastSnapshot;
                // Only transmitters and receivers that already have a snapshot get a unit; any
                // other device, or a tile not read yet, is skipped.
                if (snapshot != null && (snapshot.Urn == UnitURN.Extio3Tx || snapshot.Urn == UnitURN.Extio3Rx))
                {
                    var unit = new Sv2UnitUsersManagementViewModel(snapshot);
                    unit.PropertyChanged += UnitPropertyChangedHandler;
                    units.Add(unit);
                }
            }

            ConnectedUnits.Clear();
            ConnectedUnits.Add(allUnitsEntry);
            foreach (var unit in units)
            {
                ConnectedUnits.Add(unit);
            }

            // The field is set directly and the change signalled by hand, so the setter's
            // RebuildTable is skipped and the table is built once, after the units are read.
            selectedUnit = allUnitsEntry;
            SignalPropertyChanged(nameof(SelectedUnit));

            // All units are read in parallel; ConfigureAwait(true) resumes on the calling context,
            // where the collections and the table are touched afterwards.
            await Task.WhenAll(units.Select(u => u.RefreshAsync(true, CancellationToken.None))).ConfigureAwait(true);

            foreach (var unit in units)
            {
                // General updates and user-table updates go to the same handler, which tells them
                // apart by the progress type.
                UnitDistributionCenter.Instance.RegisterUpdate(unit.CommonDeviceProperties.Uuid, UnitUpdateHandler);
                UnitDistributionCenter.Instance.RegisterUsersUpdate(unit.CommonDeviceProperties.Uuid, UnitUpdateHandler);
            }

            // Static event: an edit of any user on any unit re-checks the invalid settings.
            Sv2UserViewModel.UserChanged += UserChangedHandler;
            isMonitoring = true;

            // Built only after every read has finished so the columns show the units' users.
            RebuildTable();
            UpdateInvalidProperties();
        }

        /// <summary>
        /// Stops following the units; the users last read are kept.
        /// </summary>
        public void StopMonitoring()
        {
            if (!isMonitoring)
            {
                return;
            }

            foreach (var unit in units)
            {
                UnitDistributionCenter.Instance.UnregisterUpdate(unit.CommonDeviceProperties.Uuid, UnitUpdateHandler);
                UnitDistributionCenter.Instance.UnregisterUsersUpdate(unit.CommonDeviceProperties.Uuid, UnitUpdateHandler);
            }

            Sv2UserViewModel.UserChanged -= UserChangedHandler;
            isMonitoring = false;
        }

        /// <summary>
        /// Whether a unit holds a user other than the logged-in user and the default administrator.
        /// </summary>
        public bool AtLeastOneUserSet()
        {
            // Compared case-insensitively, the same way IsLoggedInUser compares.
            string loggedInUser = UnitAccess.Instance.SV2Controller.UserName;
            return units.Any(u => u.CurrentUsersOnUnit.Any(user => !user.IsDefaultAdmin && !string.Equals(user.Name, loggedInUser, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Whether the logged-in user administers every unit.
        /// </summary>
        public bool AreAllDevicesManaged()
        {
            // The Count check makes the result false with no units, where All over an empty list
            // alone would give true.
            return units.Count > 0 && units.All(u => u.CurrentUserIsAdmin && !u.HasDefaultAdmin);
        }

        /// <summary>
        /// Whether the logged-in user administers at least one unit.
        /// </summary>
        public bool AtLeastOneDeviceIsManaged()
        {
            return units.Any(u => u.CurrentUserIsAdmin && !u.HasDefaultAdmin);
        }

        #endregion Monitoring

        #region Table

        /// <summary>
        /// Adds a row for <paramref name="userName"/>. A domain group is offered for import of its
        /// members. False when the name is not a valid user name.
        /// </summary>
        public bool AddUserToTable(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return false;
            }

            // Trimmed before validation so surrounding spaces neither fail the check nor create a
            // second row for the same name.
            userName = userName.Trim();
            bool isDomainUser = false;
            // isDomainUser is passed by reference, and its value afterwards decides below whether
            // a group import is tried.
            if (Sv2CredentialValidation.ValidateUserName(userName, ref isDomainUser) != CredentialValidity.NoError)
            {
                return false;
            }

            // A local name becomes a row; a domain name becomes a row only when ImportGroup
            // returns false. A group whose import was cancelled adds nothing, yet the method still
            // returns true.
            if (!isDomainUser || !ImportGroup(userName))
            {
                AddTableUser(userName);
            }

            // Rebuilt even when nothing was added, for example for a name already in the table.
            RebuildTable();
            UpdateDirtiness();
            return true;
        }

        /// <summary>
        /// Adds <paramref name="userName"/> to the unit of <paramref name="columnName"/>; false when
        /// nothing changed.
        /// </summary>
        public bool AddUserToSelection(string columnName, string userName)
        {
            // An unknown or stale column name gives no unit, and the call returns false without
            // checking anything.
            var unit = GetUnitViewModelFromColumnName(columnName);
            bool added = unit != null && unit.AddUser(userName);
            if (added)
            {
                UpdateInvalidProperties();
            }

            return added;
        }

        /// <summary>
        /// Removes <paramref name="userName"/> from the unit of <paramref name="columnName"/>. The
        /// logged-in user is removed only when <paramref name="isDeletingCurrentUser"/> confirms it.
        /// </summary>
        public bool RemoveUserToSelection(string columnName, string userName, bool isDeletingCurrentUser)
        {
            // Without the confirmation, removing the logged-in user is refused before any unit is
            // looked up.
            if (IsLoggedInUser(userName) && !isDeletingCurrentUser)
            {
                return false;
            }

            var unit = GetUnitViewModelFromColumnName(columnName);
            bool removed = unit != null && unit.RemoveUser(userName);
            if (removed)
            {
                UpdateInvalidProperties();
            }

            return removed;
        }

        /// <summary>
        /// Removes the row of <paramref name="userName"/>: from the table and from every unit the
        /// logged-in user administers. False when nothing changed.
        /// </summary>
        public bool RemoveUserOfTable(string userName)
        {
            // Unlike RemoveUserToSelection, the confirmation here comes from DeletedCurrentAdmin,
            // which stays set until the next Apply.
            if (IsLoggedInUser(userName) && !DeletedCurrentAdmin)
            {
                return false;
            }

            bool removed = false;
            int index = tableUsers.FindIndex(u => string.Equals(u, userName, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                tableUsers.RemoveAt(index);
                isTableDirty = true;
                removed = true;
            }

            // Tried on every unit of the session, shown or not; whether a unit accepts the removal
            // is decided by its RemoveUser, and |= keeps the result true once any step removed
            // something.
            foreach (var unit in units)
            {
                removed |= unit.RemoveUser(userName);
            }

            if (removed)
            {
                UpdateInvalidProperties();
            }

            return removed;
        }

        /// <summary>
        /// Sets the password of <paramref name="userName"/> on the unit of
        /// <paramref name="columnName"/>.
        /// </summary>
        public Task<Result> SetSelectionPasswordAsync(string columnName, string userName, string password)
        {
            // A missing column or a unit without a snapshot fails at once with INVALIDARGUMENT,
            // and no unit is called.
            var unit = GetUnitViewModelFromColumnName(columnName);
            if (unit?.Snapshot == null)
            {
                return Task.FromResult(new Result(ResultValue.INVALIDARGUMENT, nameof(SetSelectionPasswordAsync)));
            }

            return unit.SetUserPasswordAsync(userName, password, CancellationToken.None);
        }

        /// <summary>
        /// Builds the table again from the table users and the units' edited users.
        /// </summary>
        public void RebuildTable()
        {
            // TableRebuilding and TableRebuilt bracket the replacement of ParameterTable and its
            // column map.
            TableRebuilding?.Invoke(this, EventArgs.Empty);

            columnNameToUnit.Clear();
            var table = new DataTable();
            table.Columns.Add(NameColumnName, typeof(string));

            // With one unit selected the table has a single unit column; e.g. with three units and
            // the second one selected, the columns are Name and Unit0, which maps to that unit.
            var shownUnits = selectedUnit == null || selectedUnit == allUnitsEntry ? units : units.Where(u => u == selectedUnit).ToList();
            for (int i = 0; i < shownUnits.Count; i++)
            {
                string columnName = UnitColumnPrefix + i;
                columnNameToUnit[columnName] = shownUnits[i];
                table.Columns.Add(columnName, typeof(Sv2UserViewModel));
            }

            // Rows are the table users first, in their order, then each user of a shown unit not
            // yet listed, compared case-insensitively; e.g. table users [alice] and unit users
            // [Alice, bob] give the rows alice and bob.
            var rowNames = new List<string>(tableUsers);
            foreach (var user in shownUnits.SelectMany(u => u.Users))
            {
                if (!rowNames.Any(n => string.Equals(n, user.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    rowNames.Add(user.Name);
                }
            }

            foreach (var rowName in rowNames)
            {
                var values = new object[shownUnits.Count + 1];
                values[0] = rowName;
                for (int i = 0; i < shownUnits.Count; i++)
                {
                    // A cell holds the unit's user object, or DBNull when that unit lacks the
                    // user; the cast to object lets ?? combine the two types.
                    values[i + 1] = (object)shownUnits[i].FindUser(rowName) ?? DBNull.Value;
                }

                table.Rows.Add(values);
            }

            // Checked over the rows of the shown units only, so choosing a single unit can change
            // it.
            IsLoggedInUserPresent = rowNames.Any(IsLoggedInUser);
            // Assigned last, so its change notification carries the complete table.
            ParameterTable = table;

            TableRebuilt?.Invoke(this, EventArgs.Empty);
        }

        public Sv2UnitUsersManagementViewModel GetUnitViewModelFromColumnName(string columnName)
        {
            Sv2UnitUsersManagementViewModel unit = null;
            // Null or empty names give null without a lookup, since a Dictionary throws on a null
            // key.
            if (!string.IsNullOrEmpty(columnName))
            {
                columnNameToUnit.TryGetValue(columnName, out unit);
            }

            return unit;
        }

        public string GetColumnHeaderFromColumnName(string columnName)
        {
            // Null for the name column or for any column no unit maps to.
            return GetUnitViewModelFromColumnName(columnName)?.DisplayName;
        }

        /// <summary>
        /// Takes the state of the selection from the view: whether the password of the selected
        /// user may be overwritten and, if not, why.
        /// </summary>
        public void UpdatePasswordChangeEligibility(bool canOverwritePassword, bool isLoggedInUserSelected, HashSet<string> selectedUserNames, bool isAnyCellSelected)
        {
            // The order of the checks gives precedence: the logged-in user, then several users,
            // then a domain user, then one ordinary user. With no cell selected, or when
            // overwriting is allowed, the type stays None.
            var type = UserManagementSelectionType.None;
            if (isAnyCellSelected && !canOverwritePassword)
            {
                if (isLoggedInUserSelected)
                {
                    type = UserManagementSelectionType.CurrentAdmin;
                }
                else if (selectedUserNames != null && selectedUserNames.Count > 1)
                {
                    type = UserManagementSelectionType.MultiUser;
                }
                else if (selectedUserNames != null && selectedUserNames.Any(n => n.IsDomainUser()))
                {
                    // DomainUser has no case in the switch below, so, like None, it clears the
                    // text and the tooltip.
                    type = UserManagementSelectionType.DomainUser;
                }
                else if (selectedUserNames != null && selectedUserNames.Count == 1)
                {
                    type = UserManagementSelectionType.NoPrivilege;
                }
            }

            UserSelectionType = type;
            switch (type)
            {
                case UserManagementSelectionType.CurrentAdmin:
                    OverwritePasswordBlockText = StringProvider.LoadString("OverwritePassword_HelperPopupCurrentAdminDescription");
                    OverwritePasswordBlockTooltip = StringProvider.LoadString("OverwritePassword_HelperPopupCurrentAdminDetails");
                    break;
                case UserManagementSelectionType.MultiUser:
                    OverwritePasswordBlockText = StringProvider.LoadString("OverwritePassword_HelperPopupMultiUserDescription");
                    OverwritePasswordBlockTooltip = StringProvider.LoadString("OverwritePassword_HelperPopupMultiUserDetails");
                    break;
                case UserManagementSelectionType.NoPrivilege:
                    OverwritePasswordBlockText = StringProvider.LoadString("OverwritePassword_HelperPopupNoPrivilegesDescription");
                    OverwritePasswordBlockTooltip = StringProvider.LoadString("OverwritePassword_HelperPopupNoPrivilegesDetails");
                    break;
                default:
                    OverwritePasswordBlockText = string.Empty;
                    OverwritePasswordBlockTooltip = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Checks that every unit the user edits keeps an administrator, then updates the window
        /// buttons.
        /// </summary>
        public void UpdateInvalidProperties()
        {
            // A single invalid unit makes the whole page invalid; the button states follow at
            // once.
            HasInvalidSettings = units.Any(u => u.HasInvalidSettings);
            UpdateMainWindowActionStates();
        }

        public void UpdateMainWindowActionStates()
        {
            // Buttons are changed only while the user management page is shown, so other pages
            // keep their own states.
            if (mainWindowControl != null && mainWindowControl.CurrentlyDisplayedSettingPage == SettingPageCategory.UserManagement)
            {
                // Apply needs changes and no invalid unit, undo needs only changes, and cancel is
                // always enabled on this page.
                mainWindowControl.IsApplyEnabled = IsDirty && !HasInvalidSettings;
                mainWindowControl.IsUndoChangesEnabled = IsDirty;
                mainWindowControl.IsCancelEnabled = true;
            }
        }

        /// <summary>
        /// Answers <see cref="PromptExternalSettingsChanged"/>: true reads the changed units again
        /// (their edits are dropped), false keeps the edits.
        /// </summary>
        public async void UpdateExternalChanges(bool importChanges)
        {
            // The pending units are taken and the set cleared before any await, so updates
            // arriving meanwhile wait for the next answer. With false, the units keep their edits
            // and the pending uuids are simply dropped.
            var changed = units.Where(u => unitsWithExternalChanges.Contains(u.CommonDeviceProperties.Uuid)).ToList();
            unitsWithExternalChanges.Clear();
            if (importChanges)
            {
                await Task.WhenAll(changed.Select(u => u.RefreshAsync(false, CancellationToken.None))).ConfigureAwait(true);
                RebuildTable();
                UpdateInvalidProperties();
            }
        }

        #endregion Table

        #region Apply

        /// <summary>
        /// Shows the summary of the changes; once accepted, saves the table's users and sends each
        /// changed unit its users. ChangeEnds carries one task per unit.
        /// </summary>
        public void Apply()
        {
            // Only dirty units that the logged-in user administers are sent; other dirty units
            // keep their edits.
            var changedUnits = units.Where(u => u.CurrentUserIsAdmin && u.IsDirty).ToList();
            var preApply = new Sv2PreApplyViewModel(DescribeChanges(changedUnits));
            PreApplyRequested?.Invoke(this, new EventArgs<Sv2PreApplyViewModel>(preApply));
            // The PreApplyRequested handler must answer synchronously through CancelPreApply; with
            // no handler attached, the apply goes on.
            if (preApply.CancelPreApply)
            {
                return;
            }

            ChangeBegins?.Invoke(this, EventArgs.Empty);

            if (isTableDirty)
            {
                // Every table user is saved with the logged-in user's full name. tableUsers holds
                // no duplicates that differ only in case, so the case-insensitive comparer raises
                // no duplicate-key error.
                securedSettings.UserManagementUsers = tableUsers.ToDictionary(u => u, u => userFullName, StringComparer.OrdinalIgnoreCase);
                // A failed save ends the apply with IOError before any unit is sent; isTableDirty
                // stays set, so the next Apply tries the save again.
                if (securedSettingsController?.Save(securedSettings) == false)
                {
                    ChangeEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(new Result(ResultValue.IOError, nameof(Apply))));
                    return;
                }

                isTableDirty = false;
            }

            // Each task starts at once, and ChangeEnds receives them still running, each paired
            // with its unit's name.
            var tasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(changedUnits.Count);
            foreach (var unit in changedUnits)
            {
                var task = ApplyUnitAsync(unit);
                tasks.Add(task, new TaskInfo(unit.DisplayName));
            }

            ChangeEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(tasks));

            // Cleared as soon as the tasks are started, whatever their outcome.
            DeletedCurrentAdmin = false;
            UpdateMainWindowActionStates();
        }

        private async Task<TaskCompletionInfo> ApplyUnitAsync(Sv2UnitUsersManagementViewModel unit)
        {
            Result result;
            try
            {
                // Any exception becomes an AppError result, so the task handed to ChangeEnds does
                // not fault.
                result = await unit.ApplyAsync(CancellationToken.None).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                result = new Result(ResultValue.AppError, nameof(Apply), ex.ToString());
            }

            // Each finished unit rebuilds the table, so with several units it is rebuilt once per
            // unit.
            RebuildTable();
            UpdateInvalidProperties();
            // On success Details holds the unit's own details; on failure it holds the whole
            // result text.
            return new TaskCompletionInfo { IsSuccess = result.IsSuccess, Details = result.IsSuccess ? result.Details : result.ToString() };
        }

        private List<string> DescribeChanges(List<Sv2UnitUsersManagementViewModel> changedUnits)
        {
            // The lines are a header, then for each unit its name, followed by "+" lines for added
            // users, plain lines for users whose admin right changes, and "-" lines for removed
            // users.
            var changes = new List<string> { StringProvider.LoadString("UserManagement_SummaryHeader") };
            foreach (var unit in changedUnits)
            {
                changes.Add(unit.DisplayName);
                foreach (var user in unit.Users)
                {
                    var onUnit = unit.CurrentUsersOnUnit.FirstOrDefault(u => string.Equals(u.Name, user.Name, StringComparison.OrdinalIgnoreCase));
                    if (onUnit == null)
                    {
                        changes.Add(string.Format(StringProvider.LoadString("UserManagement_UserSummaryFormat"), $"+ {user.Name} ({(user.IsAdmin ? "admin" : "user")})"));
                    }
                    else if (onUnit.IsAdmin != user.IsAdmin)
                    {
                        changes.Add(string.Format(StringProvider.LoadString("UserManagement_UserSummaryFormat"), $"{user.Name} ({(user.IsAdmin ? "admin" : "user")})"));
                    }
                }

                // Users read from the unit that have no match among the edited users are listed as
                // removals.
                foreach (var onUnit in unit.CurrentUsersOnUnit.Where(u => unit.FindUser(u.Name) == null))
                {
                    changes.Add(string.Format(StringProvider.LoadString("UserManagement_UserSummaryFormat"), $"- {onUnit.Name}"));
                }
            }

            return changes;
        }

        #endregion Apply

        #region Private methods

        private void AddTableUser(string userName)
        {
            // A duplicate, compared case-insensitively, is ignored and leaves isTableDirty
            // unchanged.
            if (!tableUsers.Any(u => string.Equals(u, userName, StringComparison.OrdinalIgnoreCase)))
            {
                tableUsers.Add(userName);
                isTableDirty = true;
            }
        }

        /// <summary>
        /// When <paramref name="groupName"/> is a directory group, offers its members for import
        /// and adds the ones chosen; false when it is not a group or the directory is not reached.
        /// </summary>
        private bool ImportGroup(string groupName)
        {
            var credentials = UnitAccess.Instance.SV2Credentials;
            // The directory is tried only when the container has IADHelper registered and the
            // logged-in user is a domain user; otherwise the caller adds the name as a plain row.
            if (IoCContainer.Container == null || !IoCContainer.Container.IsRegistered<IADHelper>() || credentials?.UserName.IsDomainUser() != true)
            {
                return false;
            }

            try
            {
                using (var helper = IoCContainer.Container.Resolve<IADHelper>())
                {
                    // The directory is queried with the logged-in user's credentials; a failed
                    // login makes the caller add the name as a user instead.
                    if (!helper.Authenticate(credentials.UserName, credentials.Password))
                    {
                        return false;
                    }

                    // A null result means the name is not treated as a group; otherwise it is
                    // handed, with count, to the import dialog.
                    string dn = helper.IsGroup(groupName, out int count);
                    if (dn == null)
                    {
                        return false;
                    }

                    var preImport = new Sv2PreImportViewModel(helper, dn, count);
                    PreImportRequested?.Invoke(this, new EventArgs<Sv2PreImportViewModel>(preImport));
                    if (!preImport.CancelPreImport)
                    {
                        foreach (var user in preImport.SelectedUsers)
                        {
                            AddTableUser(user);
                        }
                    }

                    // True even when the import is cancelled, so the group name itself is never
                    // added as a row.
                    return true;
                }
            }
            catch (Exception ex) when (ex is System.Net.Sockets.SocketException || ex is ArgumentException)
            {
                return false;
            }
        }

        private static bool IsLoggedInUser(string userName)
        {
            return string.Equals(userName, UnitAccess.Instance.SV2Controller.UserName, StringComparison.OrdinalIgnoreCase);
        }

        private void UpdateDirtiness()
        {
            SignalPropertyChanged(nameof(IsDirty));
            UpdateMainWindowActionStates();
        }

        private void UserChangedHandler(object sender, UserChangedEventArgs e)
        {
            UpdateInvalidProperties();
        }

        private void UnitPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of a unit's IsDirty matters here; other unit properties are ignored.
            if (e.PropertyName == nameof(Sv2UnitUsersManagementViewModel.IsDirty))
            {
                UpdateDirtiness();
            }
        }

        private async void UnitUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            // Updates for units outside this session, or arriving after StopMonitoring, are
            // dropped.
            var unit = units.FirstOrDefault(u => u.CommonDeviceProperties.Uuid == snapshot?.Uuid);
            if (unit == null || !isMonitoring)
            {
                return;
            }

            // Update reports whether rights changed; when they did not, only an update of the user
            // table goes on.
            bool rightsChanged = unit.Update(snapshot);
            if (!rightsChanged && progressType != UnitSnapshotProgressType.UpdatedUserTable)
            {
                return;
            }

            // Edits are not overwritten: the unit is queued and the page is asked to choose
            // through PromptExternalSettingsChanged.
            if (unit.IsDirty)
            {
                unitsWithExternalChanges.Add(unit.CommonDeviceProperties.Uuid);
                PromptExternalSettingsChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            // A unit without edits is read again at once, and the page is told only after the
            // table is rebuilt.
            await unit.RefreshAsync(false, CancellationToken.None).ConfigureAwait(true);
            RebuildTable();
            UpdateInvalidProperties();
            NotifyExternalSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Private methods
    }
}
