/*
 * Tracks a four-step onboarding checklist as bound flags: admin password, device possession,
 * white-list connection and users. It also tracks whether the white list and user management may
 * be shown. Activate stores the main window control, subscribes to two static change events and
 * refreshes the flags, and Deactivate unsubscribes. Each refresh reads the SV2 controller from
 * UnitAccess.Instance and the main window's users and white-list view models, then records steps
 * seen done so the first-boot configuration can be marked done. ProcessUpdate reacts to a reported
 * step, restarting user management monitoring and white-list management after device possession.
 */
using System.Collections.Generic;
using AppAndDevice;
using AppCommon.Util;
using KVMClient;

namespace AppCommon.ViewModels
{
    public class OnBoardingViewModel : ObservableObject
    {
        #region Members

        /// <summary>
        /// Set by Activate and kept after Deactivate; the refresh methods cast it to
        /// MainWindowViewModel to reach the other view models.
        /// </summary>
        private IMainWindowControl mainWindowControl;

        /// <summary>
        /// Gates ProcessUpdate and UpdateAdminPasswordAndUsers, which return at once while it is
        /// false, and tells Deactivate whether the handlers are attached.
        /// </summary>
        private bool isActive;
        private bool adminPasswordSet;
        private bool whiteListConnectionSet;
        private bool devicePosessionCompleted;
        private bool usersSet;
        private bool canShowUserManagement;
        private bool canShowWhitelist;
        private bool allDevicesManaged;
        // The steps seen done so far; the white-list mark is true only while that page is shown.
        private bool adminPasswordSeen, devicePossessionSeen, whiteListConnectionSeen, usersSeen;
        #endregion Members

        public OnBoardingViewModel()
        {
        }

        #region Properties

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            private set
            {
                if (value != isActive)
                {
                    isActive = value;
                    SignalPropertyChanged("IsActive");
                }
            }
        }

        public bool AdminPasswordSet
        {
            get
            {
                return adminPasswordSet;
            }
            private set
            {
                if (value != adminPasswordSet)
                {
                    adminPasswordSet = value;
                    SignalPropertyChanged("AdminPasswordSet");
                }
            }
        }
        public bool WhiteListConnectionCompleted
        {
            get
            {
                return whiteListConnectionSet;
            }
            private set
            {
                if (value != whiteListConnectionSet)
                {
                    whiteListConnectionSet = value;
                    SignalPropertyChanged("WhiteListConnectionCompleted");
                }
            }
        }

        public bool DevicePossessionCompleted
        {
            get
            {
                return devicePosessionCompleted;
            }
            private set
            {
                if (value != devicePosessionCompleted)
                {
                    devicePosessionCompleted = value;
                    SignalPropertyChanged("DevicePossessionCompleted");
                }
            }
        }

        public bool UsersSet
        {
            get
            {
                return usersSet;
            }
            private set
            {
                if (value != usersSet)
                {
                    usersSet = value;
                    SignalPropertyChanged("UsersSet");
                }
            }
        }

        /// <summary>
        /// The setter is public, but every active pass of UpdateAdminPasswordAndUsers overwrites
        /// this flag and CanShowWhitelist.
        /// </summary>
        public bool CanShowUserManagement
        {
            get
            {
                return canShowUserManagement;
            }
            set
            {
                if (canShowUserManagement != value)
                {
                    canShowUserManagement = value;
                    SignalPropertyChanged("CanShowUserManagement");
                }
            }
        }
        public bool AllDevicesManaged
        {
            get
            {
                return allDevicesManaged;
            }
            set
            {
                if (allDevicesManaged != value)
                {
                    allDevicesManaged = value;
                    SignalPropertyChanged("AllDevicesManaged");
                }
            }
        }
        public bool CanShowWhitelist
        {
            get
            {
                return canShowWhitelist;
            }
            set
            {
                if (canShowWhitelist != value)
                {
                    canShowWhitelist = value;
                    SignalPropertyChanged("CanShowWhitelist");
                }
            }
        }
        #endregion Properties
        /// <summary>
        /// The handlers are attached before IsActive is set, and IsActive is set before the
        /// refreshes, because UpdateAdminPasswordAndUsers does nothing while inactive.
        /// </summary>
        public void Activate(IMainWindowControl windowControl)
        {
            this.mainWindowControl = windowControl;
            CommonDeviceProperties.AccessibilityChanged += AccessibilityChangedHandler;
            Sv2UnitUsersManagementViewModel.HasDefaultAdminChanged += Sv2UnitUsersManagementViewModel_HasDefaultAdminChanged;

            this.IsActive = true;

            UpdateAdminPasswordAndUsers();
            UpdateWhiteList();
        }

        /// <summary>
        /// The IsActive check makes a repeated call harmless, as handlers are removed only while
        /// attached; the window control and step flags are left as they are.
        /// </summary>
        public void Deactivate()
        {
            if (IsActive)
            {
                CommonDeviceProperties.AccessibilityChanged -= AccessibilityChangedHandler;
                Sv2UnitUsersManagementViewModel.HasDefaultAdminChanged -= Sv2UnitUsersManagementViewModel_HasDefaultAdminChanged;
                this.IsActive = false;
            }
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it. Every step type ends in the same two
        /// refreshes, and only DevicePossession does work first.
        /// </summary>
        public async void ProcessUpdate(object sender, EventArgs<OnBoardingSettingsType> eventArgs)
        {
            //If we are not active, nothing to do
            if (!IsActive)
            {
                return;
            }

            var onBoardingActionType = eventArgs.Value;
            switch (onBoardingActionType)
            {
                case OnBoardingSettingsType.DevicePossession:
                    if (mainWindowControl is MainWindowViewModel mainWindowViewModel)
                    {
                        // The white-list management is rebuilt only after the awaited monitor
                        // restart finishes; Deactivate may have run meanwhile.
                        mainWindowViewModel.StopSV2UserManagementMonitor(false);
                        await mainWindowViewModel.StartSV2UsersManagementMonitorAsync(false);
                        mainWindowViewModel.WhiteListManagementViewModel.Deactivate();
                        mainWindowViewModel.ActivateWhiteListManagement(new List<string>(), true);
                    }
                    break;
                case OnBoardingSettingsType.Whitelist:
                    break;
                case OnBoardingSettingsType.UserManagement:
                    break;
                case OnBoardingSettingsType.SetAdminPassword:
                    break;
            }

            // UpdateWhiteList has no IsActive check while UpdateAdminPasswordAndUsers checks
            // again, so if Deactivate ran during the await only the white-list flag is refreshed.
            UpdateWhiteList();
            UpdateAdminPasswordAndUsers();
        }

        public void UpdateAdminPasswordAndUsers()
        {
            if (!IsActive)
            {
                return;
            }
            // The control given to Activate is expected to be a MainWindowViewModel; the cast
            // result is used without a null check.
            var mainWindowViewModel = mainWindowControl as MainWindowViewModel;
            // The chained assignment sets AdminPasswordSet first, raising its change notice, then
            // gives the main window the same controller value.
            mainWindowViewModel.AreSv2CredentialsSet = AdminPasswordSet = UnitAccess.Instance.SV2Controller.AreCredentialsSet;
            var userName = UnitAccess.Instance.SV2Controller.UserName;
            mainWindowViewModel.IsSv2UserLocal = !Utilities.Internal.Shared.ADUtils.IsDomainUser(userName);

            // Without an admin password every dependent flag is cleared except
            // DevicePossessionCompleted, which keeps its last value, and the seen steps are not
            // updated on this path.
            if (!AdminPasswordSet)
            {
                UsersSet = false;
                AllDevicesManaged = false;
                CanShowWhitelist = CanShowUserManagement = false;
                return;
            }

            UsersSet = mainWindowViewModel.Sv2UsersManagementViewModel.AtLeastOneUserSet();
            AllDevicesManaged = mainWindowViewModel.Sv2UsersManagementViewModel.AreAllDevicesManaged();
            DevicePossessionCompleted = mainWindowViewModel.Sv2UsersManagementViewModel.AtLeastOneDeviceIsManaged();
            // The white list and the users are defined on the units taken in possession.
            CanShowWhitelist = CanShowUserManagement = DevicePossessionCompleted;
            KeepFirstBootConfigurationDone(mainWindowViewModel);
        }

        /// <summary>
        /// Before Activate, or when the control is not a MainWindowViewModel, the null-conditional
        /// makes the white-list flag false.
        /// </summary>
        public void UpdateWhiteList()
        {
            var mainWindowViewModel = mainWindowControl as MainWindowViewModel;
            WhiteListConnectionCompleted = mainWindowViewModel?.WhiteListManagementViewModel.AtLeastOneConnectionSet() ?? false;
            KeepFirstBootConfigurationDone(mainWindowViewModel);
        }

        /// <summary>
        /// Once each of the four steps has been seen done, the main window's settings keep it, so
        /// the checklist no longer opens at start.
        /// </summary>
        private void KeepFirstBootConfigurationDone(MainWindowViewModel mainWindowViewModel)
        {
            // The |= makes each mark sticky: if the white list had a connection on one refresh and
            // none on the next, whiteListConnectionSeen stays true and still counts toward the
            // four.
            adminPasswordSeen |= AdminPasswordSet;
            devicePossessionSeen |= DevicePossessionCompleted;
            whiteListConnectionSeen |= WhiteListConnectionCompleted;
            usersSeen |= UsersSet;
            // IsFirstBootConfigurationDone is only set to true here, never back to false, and only
            // when a main window view model is available.
            if (mainWindowViewModel != null && adminPasswordSeen && devicePossessionSeen && whiteListConnectionSeen && usersSeen)
            {
                mainWindowViewModel.IsFirstBootConfigurationDone = true;
            }
        }

        /// <summary>
        /// Refreshes only the admin, users and possession flags; the white-list flag waits for
        /// another update.
        /// </summary>
        private void Sv2UnitUsersManagementViewModel_HasDefaultAdminChanged(
            object sender,
            DefaultAdminChangedEventArgs e)
        {
            UpdateAdminPasswordAndUsers();
        }

        private void AccessibilityChangedHandler(object sender, AccessibilityChangedEventArgs e)
        {
            UpdateWhiteList();
            UpdateAdminPasswordAndUsers();
        }
    }
}
