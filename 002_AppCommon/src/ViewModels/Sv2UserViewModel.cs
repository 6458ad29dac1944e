/*
 * Holds the editable state of one user account: name, a new password, whether to overwrite the
 * password, admin and default-admin flags, and auto-login selection. It reports each change to
 * bound views. Changes to OverwritePassword, IsAdmin and IsDefaultAdmin also raise the static
 * UserChanged event, carrying the user's name and the old and new flag values. Both constructors
 * assign their initial values inside InitiateInternalUpdate, so those assignments never reach
 * UserChanged. Because the event is static, one subscriber receives changes from every instance
 * and tells them apart by the sender.
 */
using System;
using AppCommon.Util;
using Extio3.Types;

namespace AppCommon.ViewModels
{
    public class Sv2UserViewModel : ViewModelBase
    {
        #region Fields

        private string name = string.Empty;
        private string newPassword = string.Empty;

        private bool overwritePassword;
        private bool isAdmin;
        private bool isDefaultAdmin;
        private bool isSelectedToAutoLogin;
        #endregion

        #region Constructor(s)

        public Sv2UserViewModel()
        {
            using (InitiateInternalUpdate())
            {
                IsAdmin = false;
                IsDefaultAdmin = false;
                IsSelectedToAutoLogin = false;
                Name = string.Empty;
                NewPassword = string.Empty;
                OverwritePassword = false;
            }
        }

        /// <summary>
        /// Copies the name and role flags from user. A null user gives a null Name and leaves
        /// IsAdmin and IsDefaultAdmin false, while the password fields always start empty and
        /// unset.
        /// </summary>
        public Sv2UserViewModel(User user, bool isSelectedToAutoLogin)
        {
            using (InitiateInternalUpdate())
            {
                Name = user?.Name;
                NewPassword = string.Empty;
                OverwritePassword = false;
                IsSelectedToAutoLogin = isSelectedToAutoLogin;

                if (user != null)
                {
                    IsAdmin = user.IsAdmin;
                    IsDefaultAdmin = user.IsDefaultAdmin;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Name changes raise only PropertyChanged, not UserChanged; the current Name is what the
        /// other setters pass first in their event arguments.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;

                    SignalPropertyChanged(nameof(Name));
                }
            }
        }

        public string NewPassword
        {
            get { return newPassword; }
            set
            {
                if (newPassword != value)
                {
                    newPassword = value;

                    SignalPropertyChanged(nameof(NewPassword));
                }
            }
        }

        public bool OverwritePassword
        {
            get { return overwritePassword; }
            set
            {
                if (overwritePassword != value)
                {
                    // The arguments are built before the field is assigned, so the eighth argument
                    // holds the previous value and the last one holds the new value; every other
                    // flag is passed as false.
                    UserChangedEventArgs userChangedArgs = new UserChangedEventArgs(Name,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    overwritePassword,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    value);
                    overwritePassword = value;

                    // The property notification goes out before UserChanged, so UserChanged
                    // handlers already see the new value stored.
                    SignalPropertyChanged(nameof(OverwritePassword));
                    SignalUserChangedChanged(userChangedArgs);
                }
            }
        }

        public bool IsAdmin
        {
            get { return isAdmin; }
            set
            {
                if (isAdmin != value)
                {
                    // Built before isAdmin changes: the sixth argument is the old value and the
                    // thirteenth the new one. For example, switching from false to true passes
                    // false and true in those places.
                    UserChangedEventArgs userChangedArgs = new UserChangedEventArgs(Name,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    isAdmin,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    value,
                                                                    false,
                                                                    false);
                    isAdmin = value;

                    SignalPropertyChanged(nameof(IsAdmin));
                    SignalUserChangedChanged(userChangedArgs);
                }
            }
        }

        public bool IsDefaultAdmin
        {
            get { return isDefaultAdmin; }
            set
            {
                if (isDefaultAdmin != value)
                {
                    // Same pattern: the seventh argument carries the old isDefaultAdmin and the
                    // fourteenth the new value, captured before the field is overwritten.
                    UserChangedEventArgs userChangedArgs = new UserChangedEventArgs(Name,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    isDefaultAdmin,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    false,
                                                                    value,
                                                                    false);

                    isDefaultAdmin = value;

                    SignalPropertyChanged(nameof(IsDefaultAdmin));
                    SignalUserChangedChanged(userChangedArgs);
                }
            }
        }

        /// <summary>
        /// Changing auto-login selection raises PropertyChanged but no UserChanged event.
        /// </summary>
        public bool IsSelectedToAutoLogin
        {
            get { return isSelectedToAutoLogin; }
            set
            {
                if (isSelectedToAutoLogin != value)
                {
                    isSelectedToAutoLogin = value;

                    SignalPropertyChanged(nameof(IsSelectedToAutoLogin));
                }
            }
        }
        #endregion

        #region Event

        /// <summary>
        /// Static, so handlers stay attached across all instances until they unsubscribe
        /// themselves.
        /// </summary>
        public static event EventHandler<UserChangedEventArgs> UserChanged;

        #endregion

        #region Event Method

        /// <summary>
        /// Returns early while any internal update is open on this instance. Constructor
        /// assignments, and any other code wrapped in InitiateInternalUpdate, therefore change
        /// state without raising UserChanged.
        /// </summary>
        private void SignalUserChangedChanged(UserChangedEventArgs args)
        {
            if (IsInternalUpdateInProgress)
            {
                return;
            }

            UserChanged?.Invoke(this, args);
        }
        #endregion
    }
}
