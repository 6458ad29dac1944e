/*
 * A window that hides itself instead of closing and turns clicks on its option borders into
 * requests for a settings screen. The constructor starts it hidden and hooks Closing. Every close
 * attempt is cancelled, the window hidden and the OnBoardingViewModel deactivated, unless
 * CloseWindow has set forceClose first. A mouse-up on one of four borders raises
 * UserInterfaceRequested with the matching OnBoardingSettingsType, and subscribers decide what to
 * open.
 */
using AppAndDevice;
using AppCommon;
using AppCommon.Util;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppWindows
{
    public partial class OnBoardingView : DXWindow
    {
        /// <summary>
        /// Set only by CloseWindow; while it is false, the Closing handler turns every close into a
        /// hide.
        /// </summary>
        private bool forceClose;

        public OnBoardingView(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            Visibility = Visibility.Hidden;
            Closing += OnBoardingViewClosing;

            // The format gets the onboarding title as its first argument and an empty string as
            // its second, so the user part of the title stays blank.
            Title = string.Format(StringProvider.LoadString("ApplicationTitle_WithUserFormat"),
                    StringProvider.LoadString("OnboardingWindowTitle"), string.Empty);
        }

        public event EventHandler<EventArgs<OnBoardingSettingsType>> UserInterfaceRequested;

        /// <summary>
        /// Close the window for good instead of only hiding it
        /// </summary>
        public void CloseWindow()
        {
            forceClose = true;
            Close();
        }

        private void OnBoardingViewClosing(object sender, CancelEventArgs e)
        {
            // Prevent form closing unless indicated that closing should be forced
            if (!forceClose)
            {
                // Cancelling keeps the window object alive, so a later Show reuses it with its
                // state intact.
                e.Cancel = true;
                Visibility = Visibility.Hidden;

                var onBoardingViewModel = DataContext as OnBoardingViewModel;
                if (onBoardingViewModel != null)
                    onBoardingViewModel.Deactivate();
            }
        }

        private void OpenBorderMouseUp(object sender, MouseButtonEventArgs e)
        {
            var border = sender as Border;
            if (border != null)
            {
                // Stays null for any border other than the four checked, so no event is raised for
                // it.
                EventArgs<OnBoardingSettingsType> args = null;
                if (border == borderSetAdminPassword)
                    args = new EventArgs<OnBoardingSettingsType>(OnBoardingSettingsType.SetAdminPassword);
                else if (border == borderDeviceOwnership)
                    args = new EventArgs<OnBoardingSettingsType>(OnBoardingSettingsType.DevicePossession);
                else if (border == borderWhitelist)
                    args = new EventArgs<OnBoardingSettingsType>(OnBoardingSettingsType.Whitelist);
                else if (border == borderDefineUsers)
                    args = new EventArgs<OnBoardingSettingsType>(OnBoardingSettingsType.UserManagement);
                if (args != null)
                    UserInterfaceRequested?.Invoke(this, args);
            }
        }
    }
}
