/*
 * Runs a modal dialog that changes the password used for Maevex units and the locally stored
 * credentials, driven by a CredentialsViewModel set as DataContext. The change button picks one of
 * three flows. A first-time setup can roll the new password out to units still on a default
 * password. A regular change can push it to units through a progress monitor. The third calls
 * ChangeMaevex1PasswordAsync with the typed current password and the stored local one. Each
 * completed flow closes the window and completes the view model's TaskCompletion, which is how the
 * caller learns the dialog has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AppCommon;
using AppCommon.ViewModels;
using MML;
using KVMClient;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for MaevexPasswordWindow.xaml
    /// </summary>
    internal partial class MaevexPasswordWindow
    {
        /// <summary>
        /// Loads and saves the locally persisted credentials; each window creates its own instance
        /// in the constructor.
        /// </summary>
        private UserPersistedInfo userPersistedInfo;

        /// <summary>
        /// The view model must be a CredentialsViewModel, because the Loaded and button handlers
        /// cast DataContext to it and use the result.
        /// </summary>
        public MaevexPasswordWindow(CredentialsViewModel viewModel, Window owner)
        {
            InitializeComponent();

            DataContext = viewModel;
            Owner = owner;

            Loaded += MaevexPasswordWindow_Loaded;
            Closing += MaevexPasswordWindow_Closing;

            this.userPersistedInfo = new UserPersistedInfo();
        }

        /// <summary>
        /// Runs however the window closes, so the awaiting caller is released even when no button
        /// was used. The button handlers call Close before TrySetResult, so by then the result is
        /// normally already set and their own Try call simply has nothing left to set.
        /// </summary>
        private void MaevexPasswordWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as CredentialsViewModel)?.TaskCompletion.TrySetResult(true);
        }

        /// <summary>
        /// On first run the user is steered straight to the new-password box; otherwise focus goes
        /// to the first focusable control.
        /// </summary>
        private void MaevexPasswordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if ((DataContext as CredentialsViewModel).IsFirstTime)
            {
                var windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                // Clearing WS_SYSMENU from the Win32 window style removes the title-bar system
                // menu and its close button, so a first-time user finishes through the dialog's
                // own buttons.
                NativeMethods.SetWindowLong(windowHandle, NativeMethods.GWL_STYLE, NativeMethods.GetWindowLong(windowHandle, NativeMethods.GWL_STYLE) & ~NativeMethods.WS_SYSMENU);
                Activate();
                Focus();

                newPasswordBox.Focus();
            }
            else
                MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        /// <summary>
        /// Mismatched entries show an error and leave the window open for another try; every other
        /// path, including the access-denied message, ends by closing the window and completing
        /// TaskCompletion.
        /// </summary>
        private async void ChangeButtonClicked(object sender, RoutedEventArgs e)
        {
            // Built before the retype check, so credentials.Password and newPasswordBox.Password
            // hold the same text in all later steps.
            Credentials credentials = new Credentials() { UserName = "admin", Password = newPasswordBox.Password };

            if (newPasswordBox.Password != retypePasswordBox.Password)
            {
                UIHelper.ShowMessage(
                    StringProvider.LoadString("DialogTitle"),
                    StringProvider.LoadString("PasswordChangeTitle"),
                    StringProvider.LoadString("PasswordError_NotMatching"),
                    UIHelper.ImageSourceError, this);
                return;
            }

            // Disabled before the first await so a second click cannot start another run; it is
            // never re-enabled because every later path closes the window.
            changeButton.IsEnabled = false;

            var viewModel = DataContext as CredentialsViewModel;
            bool isLocalPasswordCorrect = false;

            // UpdateLocalPassword selects the flows that store a new local password; without it
            // the else branch only changes the unit and stores nothing.
            if (viewModel.UpdateLocalPassword)
            {
                // On first run there is no stored password to check against, so the
                // current-password box is not consulted.
                if (viewModel.IsFirstTime)
                {
                    isLocalPasswordCorrect = true;
                }
                else
                {
                    Credentials localPassword = userPersistedInfo.Load(FileLocations.Garvevik1CredentialsFilePath);

                    // A missing credentials file, where Load returns null, is treated the same as
                    // a wrong current password.
                    if (localPassword != null && string.Equals(currentPasswordBox.Password, localPassword.Password))
                    {
                        isLocalPasswordCorrect = true;
                    }
                    else
                    {
                        UIHelper.ShowMessage(
                        StringProvider.LoadString("DialogTitle"),
                        StringProvider.LoadString("PasswordChangeTitle"),
                        StringProvider.LoadString("PasswordChangeResult_AccessDenied"),
                        UIHelper.ImageSourceError, this);
                    }
                }

                // Units and local storage are touched only after the current password is verified
                // or on first run; a failed check falls straight through to Close.
                if (isLocalPasswordCorrect)
                {
                    // Queried on every verified run but only used by the first-time branch; both
                    // operands are already evaluated, so the & that follows behaves like &&.
                    bool thisUnitUnderDefaultPw = await viewModel.IsUnitDefaultPasswordAsync(viewModel.Uuid, CancellationToken.None);
                    if (viewModel.IsFirstTime & thisUnitUnderDefaultPw)
                    {
                        var outOfDateUnits = await viewModel.GetMaevex1UnitsWithDefaultPasswordAsync(CancellationToken.None);

                        var taskOptions = new TaskWindowOptions(
                            StringProvider.LoadString("PasswordChangeTitle"),
                            StringProvider.LoadString("PasswordDefaultUpdateMainInstructions"),
                            StringProvider.LoadString("PasswordDefaultUpdateContents"),
                            System.Windows.Application.Current.MainWindow, null);


                        // Joins the units' friendly names with commas while counting them; units
                        // named A, B and C give "A, B, C" and a count of 3.
                        var affectedUnits = string.Empty;
                        var numberOfUnitsAffected = 0;
                        foreach (var unit in outOfDateUnits)
                        {
                            numberOfUnitsAffected++;
                            if (!string.IsNullOrEmpty(affectedUnits))
                                affectedUnits += ", ";
                            var maevex1 = (unit.Context as Maevex.Types.ContextData);
                            affectedUnits += maevex1.Settings.FriendlyName;
                        }
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(StringProvider.LoadString("PasswordUpdateUnitsWithDefaultPassword"));
                        sb.AppendLine(affectedUnits);
                        string affectedUnitsString = string.Empty;
                        string detailedUnitsText = string.Empty;
                        // With more than ten units the Yes button's note becomes the formatted
                        // count and the full list moves to its detail text: 12 units give a note
                        // built from "12", while 3 units show the header line and the names
                        // directly.
                        if (numberOfUnitsAffected > 10)
                        {
                            detailedUnitsText = sb.ToString();
                            affectedUnitsString = string.Format(StringProvider.LoadString("PasswordUpdateNumberOfUnitsAffected"), numberOfUnitsAffected.ToString());
                        }
                        else
                            affectedUnitsString = sb.ToString();

                        var noOtherDeviceMessage = string.Empty;
                        // Looks for the edited unit among the default-password units; when it is
                        // not there, the No option carries an empty description.
                        var keyUnit = outOfDateUnits.FirstOrDefault(p => p.Uuid == viewModel.Uuid);
                        if (keyUnit != null)
                        {
                            var maevex1 = (keyUnit.Context as Maevex.Types.ContextData);
                            noOtherDeviceMessage = string.Format(StringProvider.LoadString("PasswordNoOtherUnitsAffected"), maevex1.Settings.FriendlyName);
                        }

                        taskOptions.CommandButtons = new TaskWindowButtonData[]
                        {
                        new TaskWindowButtonData(TaskWindowCommonButtonID.Yes,
                            StringProvider.LoadString("PasswordUpdateAllUnitsWithDefaultPassword"),
                            affectedUnitsString,
                            true, false, detailedUnitsText),
                        new TaskWindowButtonData(TaskWindowCommonButtonID.No,
                            StringProvider.LoadString("PasswordUpdateThisUnitOnly"),
                            noOtherDeviceMessage,
                            false, false, ""),
                        new TaskWindowButtonData(TaskWindowCommonButtonID.Cancel,
                            "Cancel",
                            StringProvider.LoadString("PasswordNoModifications"),
                            false, true, "")
                        };

                        // Yes updates every default-password unit, No only the edited one, and any
                        // other selection abandons the change.
                        var selection = UIHelper.ShowTaskMessage(taskOptions);
                        if (selection == TaskWindowCommonButtonID.Yes)
                        {
                            // Unlike the regular path, an empty string is passed as the current
                            // password together with the UpdateUnitsWithDefaultPasswordOnly
                            // option; the monitor runs the operation in a modal dialog that offers
                            // Stop.
                            var monitor = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(
                                viewModel.UpdatePasswordMaevex1Devices(string.Empty, credentials.Password, PasswordOperationOption.UpdateUnitsWithDefaultPasswordOnly, CancellationToken.None),
                                    StringProvider.LoadString("ProgressListHeader_AffectedDevices"),
                                    canStop: true), Owner);

                            MainWindow.ShowModalDialog(monitor, Owner);
                        }
                        else if (selection == TaskWindowCommonButtonID.No)
                        {
                            // Calls the per-unit update for the edited unit's Uuid with the new
                            // password.
                            await viewModel.UpdateMaevex1PasswordIfDefaultAsync(viewModel.Uuid, credentials.Password, CancellationToken.None);
                        }
                        else
                        {
                            // Cancel changes no unit and stores no password.
                            Close();
                            viewModel.TaskCompletion.TrySetResult(true);
                            return;
                        }
                    }
                    else if (viewModel.UpdateUnitsPassword && !viewModel.IsFirstTime)
                    {
                        // An absent checkbox and an unchecked or indeterminate one all yield
                        // PasswordOperationOption.None.
                        var operationOption = (defaultPasswordCheckEdit?.IsChecked ?? false) ? PasswordOperationOption.UpdateIncludeUnitsWithDefaultPassword : PasswordOperationOption.None;
                        // Here the typed current password is sent as the old password, unlike the
                        // empty string used in the first-time Yes path.
                        var monitor = new MultipleProgressMonitorView(new MultipleProgressMonitorViewModel(
                       viewModel.UpdatePasswordMaevex1Devices(currentPasswordBox.Password, newPasswordBox.Password, operationOption, CancellationToken.None),
                             StringProvider.LoadString("ProgressListHeader_AffectedDevices"),
                             canStop: true), Owner);

                        MainWindow.ShowModalDialog(monitor, Owner);
                    }

                    // Reached by every verified flow that was not cancelled, whether or not any
                    // unit was updated, so both the in-memory password and the saved credentials
                    // take the new entry.
                    UnitAccess.Instance.MaevexPassword = newPasswordBox.Password;
                    userPersistedInfo.Save(credentials);
                }
            }
            else
            {
                // The unit is changed using the typed current password and the stored local
                // password; with no stored credentials nothing is attempted and the window just
                // closes.
                var localCredentials = userPersistedInfo.Load(FileLocations.Garvevik1CredentialsFilePath);
                if (localCredentials != null)
                {
                    PasswordChangeResults results = await viewModel.ChangeMaevex1PasswordAsync(currentPasswordBox.Password, localCredentials.Password, CancellationToken.None);
                    string resultText;
                    ImageSource image = UIHelper.ImageSourceWarning;

                    // Only Success gets the info icon; DeviceAccessDenied and every other result
                    // get the error icon and differ only in text.
                    if (results == PasswordChangeResults.Success)
                    {
                        resultText = StringProvider.LoadString("PasswordUpdateSuccess");
                        image = UIHelper.ImageSourceInfo;
                    }
                    else if (results == PasswordChangeResults.DeviceAccessDenied)
                    {
                        resultText = StringProvider.LoadString("PasswordUpdateAccessDenied");
                        image = UIHelper.ImageSourceError;
                    }
                    else
                    {
                        resultText = StringProvider.LoadString("PasswordUpdateFailed");
                        image = UIHelper.ImageSourceError;

                    }
                    UIHelper.ShowMessage(
                    StringProvider.LoadString("DialogTitle"),
                    StringProvider.LoadString("PasswordChangeTitle"),
                    resultText,
                    image,
                    this);
                }
            }
            Close();

            viewModel.TaskCompletion.TrySetResult(true);
        }

        /// <summary>
        /// Leaves units and stored credentials untouched; the view model cast is null-checked here,
        /// unlike in the change handler.
        /// </summary>
        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CredentialsViewModel;
            Close();
            viewModel?.TaskCompletion.TrySetResult(true);
        }

        /// <summary>
        /// Turns a flag-combined PasswordChangeResults into a rich message list, then closes the
        /// window and completes TaskCompletion like the other exits.
        /// </summary>
        private void ShowUpdateResults(PasswordChangeResults result)
        {
            var list = new System.Windows.Documents.List();
            var viewModel = DataContext as CredentialsViewModel;
            bool warnAboutReadOnly = false;

            // Exact Success and the two invalid-password flags each produce one line and stop, so
            // only mixed outcomes reach the per-flag checks below.
            if (result == PasswordChangeResults.Success)
            {
                list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_SuccessForAll")))));
            }
            else if (result.HasFlag(PasswordChangeResults.OldPasswordIsInvalid))
            {
                list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_OldPasswordInvalid")))));
            }
            else if (result.HasFlag(PasswordChangeResults.NewPasswordInvalid))
            {
                list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_NewPasswordInvalid")))));
            }
            else
            {
                if (result.HasFlag(PasswordChangeResults.DevicePasswordAlreadyCorrect))
                {
                    list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_DeviceAlreadyAccessible")))));
                }

                // Exact Success was handled earlier, so reaching this point means the Success flag
                // is set together with others, which reports partial success.
                if (result.HasFlag(PasswordChangeResults.Success))
                {
                    list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_SuccessForSome")))));
                }
                // Each of the four partial-failure flags also sets warnAboutReadOnly, which adds a
                // shared warning line after all the flag lines.
                if (result.HasFlag(PasswordChangeResults.AccessDeniedForSome))
                {
                    warnAboutReadOnly = true;
                    list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_AccessDeniedForSome")))));
                }
                if (result.HasFlag(PasswordChangeResults.InaccessibleDevicesExist))
                {
                    warnAboutReadOnly = true;
                    list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_InaccessibleDevicesExist")))));
                }
                if (result.HasFlag(PasswordChangeResults.FailedForSome))
                {
                    warnAboutReadOnly = true;
                    list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_FailedForSome")))));
                }
                if (result.HasFlag(PasswordChangeResults.FailedPCSideForSome))
                {
                    warnAboutReadOnly = true;
                    list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_FailedPCSideForSome")))));
                }
                if (result.HasFlag(PasswordChangeResults.FailedForAll) || result.HasFlag(PasswordChangeResults.UnknownError))
                {
                    list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_UnexpectedError")))));
                }
            }

            // Added once at the end, however many partial-failure flags were set.
            if (warnAboutReadOnly)
            {
                list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_CanCauseReadOnly")))));
            }

            // Fallback when none of the tested flags is present, so the message never shows an
            // empty list.
            if (list.ListItems.Count == 0)
            {
                list.ListItems.Add(new System.Windows.Documents.ListItem(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(StringProvider.LoadString("PasswordChangeResult_UnexpectedError")))));
            }

            // Bullets appear only when there is more than one line; a single message shows without
            // a marker.
            if (list.ListItems.Count > 1)
                list.MarkerStyle = System.Windows.TextMarkerStyle.Disc;

            UIHelper.ShowRichMessage(
               StringProvider.LoadString("PasswordChangeTitle"),
               StringProvider.LoadString("PasswordChangeResult_Heading"),
               list: list,
               imageSource: null,
               owner: this);

            Close();

            viewModel.TaskCompletion.TrySetResult(true);
        }


    }
}
