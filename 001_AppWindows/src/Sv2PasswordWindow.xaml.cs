/*
 * A WPF dialog for changing a password, or logging in as a user, against the CredentialsViewModel
 * it is given as DataContext. On load it fills in the user name and focuses the first field to be
 * filled. The change button builds the full user name, checks domain users with ADHelper, then
 * either changes the password on the units and saves it locally, or calls UnlockMaevex2DeviceAsync
 * and shows the flags it returns. Closing the window in any way completes the view model's
 * TaskCompletion with true, so whoever awaits it resumes whether the user confirmed or cancelled.
 */
using System;
using System.Windows;
using System.ComponentModel;
using AppCommon;
using KVMClient;
using AppCommon.ViewModels;
using DevExpress.Xpf.Editors;
using Autofac;
using Utilities.Internal.Shared;
using System.Windows.Documents;
using System.Windows.Input;
using AppWindows.Helpers;
using System.Net.Sockets;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for Sv2PasswordWindow.xaml
    /// </summary>
    internal partial class Sv2PasswordWindow : DevExpress.Xpf.Core.DXWindow
    {
        /// <summary>
        /// The owner's DataContext must be a MainWindowViewModel, because ChangeButtonClicked reads
        /// it from Owner.
        /// </summary>
        public Sv2PasswordWindow(CredentialsViewModel viewModel, Window owner)
        {
            InitializeComponent();
            DataContext = viewModel;
            Owner = owner;
            Loaded += Sv2PasswordWindow_Loaded;
            this.Closing += Sv2PasswordWindow_Closing;
            this.PreviewKeyDown += PreviewKeyDownHandler;
        }

        /// <summary>
        /// Escape, the close button and the change handler's own Close() all pass through here, so
        /// every way out completes TaskCompletion.
        /// </summary>
        private void Sv2PasswordWindow_Closing(object sender, CancelEventArgs e)
        {
            var context = this.DataContext as CredentialsViewModel;
            context?.TaskCompletion.TrySetResult(true);
        }

        /// <summary>
        /// The name comes from the view model when it has one, otherwise from the persisted
        /// credentials. Focus goes to the first empty editable field: the user name if it is
        /// editable and still blank, else the current password box when shown, else the new
        /// password box.
        /// </summary>
        private void Sv2PasswordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var credentialsViewModel = this.DataContext as CredentialsViewModel;
            if (credentialsViewModel.ShowUsername)
            {
                if (!string.IsNullOrEmpty(credentialsViewModel.UserName))
                {
                    this.currentUserName.Text = credentialsViewModel.UserName;
                    if (credentialsViewModel.IsDomainUser)
                        this.textEditNewDomainName.Text = credentialsViewModel.DomainName;
                }
                else
                {
                    // Nothing is filled in when no credentials are persisted, so the name box
                    // stays empty and takes focus if it is editable.
                    var credentials = IoCContainer.Container.Resolve<IUserPersistedInfoController>().PersistedInfo.Credentials;
                    if (credentials != null)
                        this.currentUserName.Text = credentials.UserName;
                }
            }

            if (credentialsViewModel.ShowUsername && credentialsViewModel.EditUsername && string.IsNullOrEmpty(this.currentUserName.Text))
                this.currentUserName.Focus();
            else if (credentialsViewModel.ShowCurrentPassword)
                this.currentPasswordBox.Focus();
            else
                this.newPasswordBox.Focus();
        }

        /// <summary>
        /// Preview lets Escape close the window even when a child control would handle the key.
        /// </summary>
        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Escape))
                this.Close();
        }

        private async void ChangeButtonClicked(object sender, RoutedEventArgs e)
        {
            // The button is disabled for the whole async run so a second click can't start a
            // second change; each early return turns it back on.
            this.changeButton.IsEnabled = false;
            var viewModel = DataContext as CredentialsViewModel;
            var mainWindowVM = this.Owner.DataContext as MainWindowViewModel;

            // The domain prefix is added only when domain mode is on, a domain is given and the
            // typed name doesn't already pass IsDomainUser(). For example, domain LAB and user
            // operator become LAB\operator.
            var enteredUserName = (viewModel.IsDomainUser && !string.IsNullOrEmpty(viewModel.DomainName)
            && !viewModel.UserName.IsDomainUser())
            ? $@"{viewModel.DomainName}\{viewModel.UserName}"
            : viewModel.UserName;

            // An empty result from name resolution counts as a failure: the window stays open for
            // another try.
            if (enteredUserName.IsDomainUser())
            {
                // call username resolution
                enteredUserName = await GetUserNameHelper.GetUserFullNameAsync(enteredUserName);
                if (string.IsNullOrEmpty(enteredUserName))
                {
                    UIHelper.ShowMessage(StringProvider.LoadString("AuthenticateUserTitle"), StringProvider.LoadString("ChangeUserFailed"), StringProvider.LoadString("NameResolutionError"), UIHelper.ImageSourceError, this);
                    changeButton.IsEnabled = true;
                    return;
                }
            }

            // This is tested again because the resolved name, not the typed one, decides whether
            // the user is checked against the domain.
            if (enteredUserName.IsDomainUser())
            {
                // The flag is set before authentication, so it stays false even when the checks
                // below fail.
                mainWindowVM.IsSv2UserLocal = false;
                if (!string.IsNullOrEmpty(enteredUserName.DomainNameFragment()))
                {
                    try
                    {
                        using (var adh = new ADHelper())
                        {
                            // The new password box holds the password that is checked for the
                            // domain account.
                            if (!adh.Authenticate(enteredUserName, this.newPasswordBox.Text))
                            {
                                UIHelper.ShowMessage(StringProvider.LoadString("AuthenticateUserTitle"), StringProvider.LoadString("ChangeUserFailed"), StringProvider.LoadString("InvalidCredentials"), UIHelper.ImageSourceError, this);
                                changeButton.IsEnabled = true;
                                return;
                            }
                        }

                        mainWindowVM.WarningMessage = String.Empty;
                    }
                    catch (SocketException)
                    {
                        // An unreachable controller closes the window instead of letting the user
                        // try again; Closing still completes TaskCompletion.
                        UIHelper.ShowMessage(StringProvider.LoadString("AuthenticateUserTitle"), StringProvider.LoadString("ADControllerUnreachable"), string.Format(StringProvider.LoadString("AuthenticateADControllerUserNotAuthenticatedFormat"), enteredUserName), UIHelper.ImageSourceError, this);
                        this.Close();
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Any other error shows its full ToString() text as the detail and leaves
                        // the window open.
                        UIHelper.ShowMessage(StringProvider.LoadString("AuthenticateUserTitle"), StringProvider.LoadString("ChangeUserFailed"), ex.ToString(), UIHelper.ImageSourceError, this);
                        changeButton.IsEnabled = true;
                        return;
                    }
                }
                else
                {
                    UIHelper.ShowMessage(StringProvider.LoadString("AuthenticateUserTitle"), StringProvider.LoadString("ChangeUserFailed"), StringProvider.LoadString("InvalidDomainUserName"), UIHelper.ImageSourceError, this);
                    changeButton.IsEnabled = true;
                    return;
                }
            }
            else
            {
                // Names that don't pass IsDomainUser() skip all directory checks and are treated
                // as local users.
                mainWindowVM.IsSv2UserLocal = true;
                mainWindowVM.WarningMessage = String.Empty;
            }

            // These credentials are persisted and pushed to UnitAccess only when the save
            // condition further down holds.
            var newCredentials = new Credentials
            {
                UserName = enteredUserName,
                Password = this.newPasswordBox.Text
            };

            // A first login, or another user logging in, sets the credentials: there are no
            // credentials of that user to compare with or to change on the units.
            bool isLogin = viewModel.UpdateLocalPassword && (viewModel.IsFirstTime || !string.Equals(enteredUserName, UnitAccess.Instance.SV2Controller.UserName, StringComparison.OrdinalIgnoreCase));

            // When UpdateLocalPassword is off, the dialog goes to the unlock branch instead.
            if (viewModel.UpdateLocalPassword)
            {
                // A login never changes passwords on the units; only a change made by the current
                // controller user does.
                if (viewModel.UpdateUnitsPassword && !isLogin)
                {
                    // These are the old credentials: DoCredentialsMatch must accept them before
                    // ChangePasswordOnDevicesAsync is given them.
                    var credentials = new Credentials
                    {
                        UserName = enteredUserName,
                        Password = currentPasswordBox.Password
                    };

                    // Don't allow the task to start if we don't have read/write credentials
                    // This could happen if while trying to log in the QUALETRO was denying RO access
                    if (UnitAccess.Instance.SV2Controller.DoCredentialsMatch(credentials))
                    {
                        // The device task is handed to the progress view model, which can stop it.
                        // No cancellation token is passed in.
                        var progressVM = new MultipleProgressMonitorViewModel(viewModel.ChangePasswordOnDevicesAsync(credentials, newCredentials.Password, true, System.Threading.CancellationToken.None), StringProvider.LoadString("ProgressListHeader_AffectedDevices"), canStop: true);
                        // DisplayResult picks between a modal progress window and a silent await
                        // of the same progress model.
                        if (viewModel.DisplayResult)
                        {
                            var view = new MultipleProgressMonitorView(progressVM, this.Owner);
                            view.ShowDialog();
                        }
                        else
                        {
                            await progressVM.StartMultipleProgressAsync();
                        }
                    }
                    else
                    {
                        // The change on the units is refused here, but the local save below can
                        // still happen if the new credentials match the controller's.
                        MessageBox.Show(StringProvider.LoadString("PasswordUpdateAccessDenied") + "\n" + StringProvider.LoadString("PasswordChangeResult_OldPasswordInvalid"), StringProvider.LoadString("PasswordInvalid_Msg"));
                    }
                }
                else if (viewModel.DisplayResult && !isLogin)
                {
                    // This case is reached with no unit update, so the result only notes that the
                    // local password was set.
                    var list = new List();
                    list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_LocalOnly")))));
                    UIHelper.ShowRichMessage(StringProvider.LoadString("PasswordChangeTitle"), StringProvider.LoadString("PasswordChangeResult_Heading"), list, null, this, false);
                }

                // only save the new password if its the same as local credentials, or the login's
                if (isLogin || UnitAccess.Instance.SV2Controller.DoCredentialsMatch(newCredentials))
                {
                    // The credentials are persisted and also set on UnitAccess, so the rest of the
                    // session uses them right away.
                    var updateController = IoCContainer.Container.Resolve<IUserPersistedInfoController>();
                    updateController.PersistedInfo.Credentials = newCredentials;
                    updateController.Save();
                    UnitAccess.Instance.SV2Credentials = newCredentials;
                }
            }
            else
            {
                // The splash screen covers the unlock call, which uses the typed current password
                // and the credentials already persisted.
                SplashScreenControl.Show<IndeterminateProgressSplashScreen>();
                var updateController = IoCContainer.Container.Resolve<IUserPersistedInfoController>();
                var result = await viewModel.UnlockMaevex2DeviceAsync(this.currentPasswordBox.Password, updateController.PersistedInfo.Credentials, System.Threading.CancellationToken.None);

                SplashScreenControl.Close();
                DisplayResult(result);
            }

            // Close() raises Closing, which already completes TaskCompletion. The TrySetResult
            // call after it runs too, and the Try form accepts the second call.
            this.Close();
            viewModel.TaskCompletion.TrySetResult(true);
            viewModel.InvokeCredentialsUpdate();
            // ValidateCredentials runs after the window is closed, so any prompt it raises doesn't
            // overlap this dialog.
            if (isLogin)
            {
                // The units are read again with the new credentials (SV2Credentials), and the
                // window asks again when none were given.
                mainWindowVM.ValidateCredentials();
            }
            mainWindowVM.UpdateApplicationTitle();
            // The button is re-enabled even though the window is closed.
            changeButton.IsEnabled = true;
        }

        /// <summary>
        /// The outcome flags become a bulleted message. Exact Success and the two invalid-password
        /// flags each produce a single line, in that order of priority. Any other mix adds one line
        /// for each flag it has. For example, Success|AccessDeniedForSome gives SuccessForSome,
        /// AccessDeniedForSome and the read-only advice, three lines with disc markers.
        /// </summary>
        private void DisplayResult(PasswordChangeResults result)
        {
            var context = this.DataContext as CredentialsViewModel;
            if (!context.DisplayResult)
                return;
            List list = new List();
            bool shouldAddAdvice = false;
            // Equality, not HasFlag, is used here, so only a result with no other flag reads as
            // success for all.
            if (result == PasswordChangeResults.Success)
            {
                list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_SuccessForAll")))));
            }
            else if (result.HasFlag(PasswordChangeResults.OldPasswordIsInvalid))
            {
                list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_OldPasswordInvalid")))));
            }
            else if (result.HasFlag(PasswordChangeResults.NewPasswordInvalid))
            {
                list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_NewPasswordInvalid")))));
            }
            else
            {
                if (result.HasFlag(PasswordChangeResults.DevicePasswordAlreadyCorrect))
                {
                    list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_DeviceAlreadyAccessible")))));
                }

                if (result.HasFlag(PasswordChangeResults.Success))
                {
                    list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_SuccessForSome")))));
                }
                if (result.HasFlag(PasswordChangeResults.AccessDeniedForSome))
                {
                    shouldAddAdvice = true;
                    list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_AccessDeniedForSome")))));
                }
                if (result.HasFlag(PasswordChangeResults.InaccessibleDevicesExist))
                {
                    shouldAddAdvice = true;
                    list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_InaccessibleDevicesExist")))));
                }
                if (result.HasFlag(PasswordChangeResults.FailedForSome))
                {
                    shouldAddAdvice = true;
                    list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_FailedForSome")))));
                }
                if (result.HasFlag(PasswordChangeResults.FailedPCSideForSome))
                {
                    shouldAddAdvice = true;
                    list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_FailedPCSideForSome")))));
                }
                if (result.HasFlag(PasswordChangeResults.FailedForAll) || result.HasFlag(PasswordChangeResults.UnknownError))
                {
                    list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_UnexpectedError")))));
                }
            }

            // The read-only advice is added once, after all partial-failure lines, however many
            // set it.
            if (shouldAddAdvice)
            {
                list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_CanCauseReadOnly")))));
            }

            // A result that matched no branch still gives the user a message instead of an empty
            // list.
            if (list.ListItems.Count == 0)
            {
                list.ListItems.Add(new ListItem(new Paragraph(new Run(StringProvider.LoadString("PasswordChangeResult_UnexpectedError")))));
            }

            // Bullets appear only when there are two or more lines; one line is shown plain.
            if (list.ListItems.Count > 1)
                list.MarkerStyle = TextMarkerStyle.Disc;


            UIHelper.ShowRichMessage(StringProvider.LoadString("PasswordChangeTitle"), StringProvider.LoadString("PasswordChangeResult_Heading"), list, null, this, false);
        }

        /// <summary>
        /// The toggle's state is copied to IsDomainUser only when it differs, so the view model
        /// isn't set again with the value it already has.
        /// </summary>
        private void OnSwitchUserToggleClick(object sender, RoutedEventArgs e)
        {
            var credentials = DataContext as CredentialsViewModel;
            var selectedMode = toggleSwitchUserAccountType.IsChecked;
            if (credentials.IsDomainUser != selectedMode)
                credentials.IsDomainUser = selectedMode;
        }
    }
}
