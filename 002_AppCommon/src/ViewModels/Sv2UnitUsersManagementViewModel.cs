using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The users of one unit (one column of the user-management table): the users the unit holds
    /// (<see cref="CurrentUsersOnUnit"/>), the users as edited (<see cref="Users"/>) and the
    /// automatic-login user.
    /// </summary>
    public class Sv2UnitUsersManagementViewModel : ObservableObject
    {
        private readonly string displayName;
        private UserPrivileges privileges;
        private bool hasDefaultAdmin;
        private string userNameSetForAutomaticLogin;
        private string automaticLoginUserNameOnUnit;

        /// <summary>
        /// Raised when a unit's default administrator appears or goes (possession taken).
        /// </summary>
        public static event EventHandler<DefaultAdminChangedEventArgs> HasDefaultAdminChanged;

        /// <summary>
        /// The users of the unit of <paramref name="snapshot"/>.
        /// </summary>
        public Sv2UnitUsersManagementViewModel(UnitSnapshot snapshot)
        {
            Snapshot = snapshot;
            privileges = snapshot?.UserPrivileges;
            CommonDeviceProperties.UpdateDeviceInformation(snapshot);
        }

        /// <summary>
        /// An entry of the unit list that stands for no unit (e.g. "All").
        /// </summary>
        public Sv2UnitUsersManagementViewModel(string displayName)
        {
            this.displayName = displayName;
        }

        #region Properties

        public UnitSnapshot Snapshot { get; private set; }

        public CommonDeviceProperties CommonDeviceProperties { get; } = new CommonDeviceProperties();

        /// <summary>
        /// The unit's friendly name, else its address.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Snapshot == null)
                {
                    return displayName;
                }

                return string.IsNullOrWhiteSpace(CommonDeviceProperties.FriendlyName) ? CommonDeviceProperties.IPAddress : CommonDeviceProperties.FriendlyName;
            }
        }

        /// <summary>
        /// Whether the logged-in user administers the unit, so may edit its users.
        /// </summary>
        public bool CurrentUserIsAdmin => privileges?.IsAuthorized == true && privileges.IsAdmin;

        /// <summary>
        /// Whether the unit still holds its default administrator.
        /// </summary>
        public bool HasDefaultAdmin
        {
            get { return hasDefaultAdmin; }
            private set
            {
                if (hasDefaultAdmin != value)
                {
                    hasDefaultAdmin = value;
                    SignalPropertyChanged(nameof(HasDefaultAdmin));
                    HasDefaultAdminChanged?.Invoke(this, new DefaultAdminChangedEventArgs(CommonDeviceProperties.Uuid, !value, value));
                }
            }
        }

        /// <summary>
        /// The users as edited.
        /// </summary>
        public ObservableCollection<Sv2UserViewModel> Users { get; } = new ObservableCollection<Sv2UserViewModel>();

        /// <summary>
        /// The users the unit held when last read.
        /// </summary>
        public List<User> CurrentUsersOnUnit { get; private set; } = new List<User>();

        /// <summary>
        /// The user the unit logs in automatically, as edited; null for none.
        /// </summary>
        public string UserNameSetForAutomaticLogin
        {
            get { return userNameSetForAutomaticLogin; }
            set
            {
                if (userNameSetForAutomaticLogin != value)
                {
                    userNameSetForAutomaticLogin = value;
                    SignalPropertyChanged(nameof(UserNameSetForAutomaticLogin));
                    SignalPropertyChanged(nameof(IsDirty));
                }
            }
        }

        /// <summary>
        /// Whether the edited users or automatic-login user differ from the unit's.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (!string.Equals(userNameSetForAutomaticLogin ?? string.Empty, automaticLoginUserNameOnUnit ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (Users.Count != CurrentUsersOnUnit.Count)
                {
                    return true;
                }

                return Users.Any(edited =>
                {
                    var onUnit = FindUserOnUnit(edited.Name);
                    return onUnit == null || onUnit.IsAdmin != edited.IsAdmin || !string.IsNullOrEmpty(edited.NewPassword);
                });
            }
        }

        /// <summary>
        /// Whether the edited users keep an administrator, as the unit requires.
        /// </summary>
        public bool HasInvalidSettings => CurrentUserIsAdmin && !Users.Any(u => u.IsAdmin || u.IsDefaultAdmin);

        #endregion Properties

        #region Methods

        /// <summary>
        /// Whether the unit holds <paramref name="userName"/> (case ignored).
        /// </summary>
        public bool UserExistsOnUnit(string userName)
        {
            return FindUserOnUnit(userName) != null;
        }

        /// <summary>
        /// The edited user named <paramref name="userName"/> (case ignored), or null.
        /// </summary>
        public Sv2UserViewModel FindUser(string userName)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds <paramref name="userName"/> as a user without administrative rights; false when
        /// the current user may not edit the unit or the user is there already.
        /// </summary>
        public bool AddUser(string userName)
        {
            if (!CurrentUserIsAdmin || string.IsNullOrWhiteSpace(userName) || FindUser(userName) != null)
            {
                return false;
            }

            Users.Add(new Sv2UserViewModel(new User { Name = userName }, false));
            SignalPropertyChanged(nameof(IsDirty));
            return true;
        }

        /// <summary>
        /// Removes <paramref name="userName"/>; false when the current user may not edit the unit
        /// or the user is not there.
        /// </summary>
        public bool RemoveUser(string userName)
        {
            var user = FindUser(userName);
            if (!CurrentUserIsAdmin || user == null)
            {
                return false;
            }

            Users.Remove(user);
            if (string.Equals(userNameSetForAutomaticLogin, user.Name, StringComparison.OrdinalIgnoreCase))
            {
                UserNameSetForAutomaticLogin = null;
            }

            SignalPropertyChanged(nameof(IsDirty));
            return true;
        }

        /// <summary>
        /// Reads the user's privileges on the unit and, when allowed, its users. With
        /// <paramref name="takePossession"/>, a unit refusing the user is first tried for
        /// possession (only a unit holding its default administrator accepts).
        /// </summary>
        public async Task<Result> RefreshAsync(bool takePossession, CancellationToken cancelToken)
        {
            var snapshot = Snapshot;
            var controller = UnitAccess.Instance.SV2Controller;
            if (snapshot == null || !snapshot.IsPresent || snapshot.Responsiveness != UnitResponsiveness.Responding || !controller.AreCredentialsSet)
            {
                return new Result(ResultValue.ConnectionError, nameof(RefreshAsync));
            }

            var credentials = UnitAccess.Instance.SV2Credentials;
            var readPrivileges = await controller.GetUserPrivilegesAsync(snapshot.Uuid, snapshot.UnitUri, credentials, cancelToken).ConfigureAwait(true);

            if (takePossession && readPrivileges != null && !readPrivileges.IsAuthorized)
            {
                var possession = await controller.TakePossessionAsync(snapshot.Uuid, snapshot.UnitUri, cancelToken).ConfigureAwait(true);
                if (possession?.IsSuccess == true)
                {
                    readPrivileges = await controller.GetUserPrivilegesAsync(snapshot.Uuid, snapshot.UnitUri, credentials, cancelToken).ConfigureAwait(true);
                }
            }

            privileges = readPrivileges ?? privileges;
            SignalPropertyChanged(nameof(CurrentUserIsAdmin));
            if (privileges?.IsAuthorized != true)
            {
                return new Result(ResultValue.AuthenticationFailed, nameof(RefreshAsync));
            }

            var (result, users) = await controller.GetUsersAsync(snapshot.Uuid, snapshot.UnitUri, cancelToken).ConfigureAwait(true);
            if (users == null)
            {
                return result;
            }

            string automaticLoginUserName = await controller.GetAutomaticLoginUserNameAsync(snapshot.Uuid, snapshot.UnitUri, cancelToken).ConfigureAwait(true);
            Load(users, automaticLoginUserName);
            return result;
        }

        /// <summary>
        /// Sends the edited users and automatic-login user to the unit, then takes the unit's
        /// users as the new state.
        /// </summary>
        public async Task<Result> ApplyAsync(CancellationToken cancelToken)
        {
            var snapshot = Snapshot;
            var controller = UnitAccess.Instance.SV2Controller;
            var editions = Users.Select(u => new UserEdition
            {
                Name = u.Name,
                IsAdmin = u.IsAdmin,
                Password = string.IsNullOrEmpty(u.NewPassword) ? null : u.NewPassword,
            }).ToList();
            string automaticLoginUserName = userNameSetForAutomaticLogin;

            var (result, users) = await controller.UpdateUsersAsync(snapshot.Uuid, snapshot.UnitUri, editions, cancelToken).ConfigureAwait(true);
            if (result == null || !result.IsSuccess)
            {
                return result ?? new Result(ResultValue.WebResponseEmpty, nameof(ApplyAsync));
            }

            if (!string.Equals(automaticLoginUserName ?? string.Empty, automaticLoginUserNameOnUnit ?? string.Empty, StringComparison.OrdinalIgnoreCase))
            {
                var (loginResult, loginUserName) = await controller.SetAutomaticLoginUserNameAsync(snapshot.Uuid, snapshot.UnitUri, automaticLoginUserName, cancelToken).ConfigureAwait(true);
                if (!loginResult.IsSuccess)
                {
                    return loginResult;
                }

                automaticLoginUserName = loginUserName;
            }
            else
            {
                automaticLoginUserName = automaticLoginUserNameOnUnit;
            }

            Load(users ?? CurrentUsersOnUnit, automaticLoginUserName);
            return result;
        }

        /// <summary>
        /// Sets the password of <paramref name="userName"/> on the unit, authenticated as the
        /// logged-in user.
        /// </summary>
        public Task<Result> SetUserPasswordAsync(string userName, string password, CancellationToken cancelToken)
        {
            return UnitAccess.Instance.SV2Controller.ChangeUserPasswordAsync(Snapshot.Uuid, Snapshot.UnitUri, UnitAccess.Instance.SV2Credentials, userName, password, cancelToken);
        }

        /// <summary>
        /// Takes a newer snapshot of the unit; returns whether the user's rights on it changed.
        /// </summary>
        public bool Update(UnitSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return false;
            }

            bool wasAdmin = CurrentUserIsAdmin;
            Snapshot = snapshot;
            CommonDeviceProperties.UpdateDeviceInformation(snapshot);
            if (snapshot.UserPrivileges != null)
            {
                privileges = snapshot.UserPrivileges;
            }

            SignalPropertyChanged(nameof(DisplayName));
            return wasAdmin != CurrentUserIsAdmin;
        }

        private void Load(List<User> users, string automaticLoginUserName)
        {
            CurrentUsersOnUnit = users.Where(u => u != null).ToList();
            automaticLoginUserNameOnUnit = automaticLoginUserName;
            userNameSetForAutomaticLogin = automaticLoginUserName;

            Users.Clear();
            foreach (var user in CurrentUsersOnUnit)
            {
                Users.Add(new Sv2UserViewModel(user, string.Equals(user.Name, automaticLoginUserName, StringComparison.OrdinalIgnoreCase)));
            }

            HasDefaultAdmin = CurrentUsersOnUnit.Any(u => u.IsDefaultAdmin);
            SignalPropertyChanged(nameof(UserNameSetForAutomaticLogin));
            SignalPropertyChanged(nameof(IsDirty));
        }

        private User FindUserOnUnit(string userName)
        {
            return CurrentUsersOnUnit.FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
        }

        #endregion Methods
    }
}
