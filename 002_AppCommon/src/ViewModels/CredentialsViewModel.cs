/*
 * Backs a form for unit credentials. It holds the user name, the domain, and the current, new and
 * retyped passwords, and re-validates them through Sv2CredentialValidation whenever one of them
 * changes. Setters raise a notification only on a real change and then cascade: editing the user
 * name or the domain flag re-checks the password validities against the effective name built by
 * GetEffectiveUserName. The constructor decides, for the two Extio3 unit URNs only, whether this
 * is a first credential setup or a change of existing credentials, and that choice controls which
 * fields are shown and which validities count. The async methods push a new password to authorized
 * transmitters and receivers, or set one user's password on the unit named by Uuid, and translate
 * controller results into PasswordChangeResults and localized messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KVMClient;
using Extio3.Types;
using DeviceType = Extio3.Types.DeviceType;
using AppAndDevice;
using AppCommon.Util;

namespace AppCommon.ViewModels
{
    public partial class CredentialsViewModel : ObservableObject
    {
        private bool isFirstTime;
        private bool newPasswordsMatch;
        private bool showCurrentPassword;
        private bool showUsername;
        private bool editUsername;
        private bool updateLocalPassword;
        private bool updateUnitsPassword;
        private bool useCurrentCredentials;
        private bool displayResult;
        private string userName;
        private string domainName;
        private bool isDomainUser;
        private CredentialValidity userNameValidity;
        private string currentPassword;
        private CredentialValidity currentPasswordValidity;
        private string newPassword;
        private CredentialValidity newPasswordValidity;
        private string retypePassword;
        private bool passwordSeemsValid;

        /// <summary>
        /// The event is static, so a single subscription receives the notifications raised by every
        /// instance.
        /// </summary>
        public static event EventHandler<EventArgs<OnBoardingSettingsType>> CredentialsUpdated;

        /// <summary>
        /// The optional flags are applied first and are then overridden for the Extio3 transmitter
        /// and receiver URNs. When the controller reports that no credentials are set, the form
        /// becomes a first-time setup: the user name is editable, the current password is hidden,
        /// the local update is forced on and the units update is forced off. Otherwise the current
        /// password is required, the new password is marked NotNeeded and the match flag starts
        /// true. For any other URN, ShowUsername and ShowCurrentPassword keep their default of
        /// false.
        /// </summary>
        public CredentialsViewModel(string urn, bool updateLocalPassword = false, bool updateUnitsPassword = false, bool displayResult = true)
        {
            Urn = urn;
            UpdateLocalPassword = updateLocalPassword;
            UpdateUnitsPassword = updateUnitsPassword;
            DisplayResult = displayResult;

            if (Urn == UnitURN.Extio3Tx || Urn == UnitURN.Extio3Rx)
            {
                ShowUsername = true;

                // IsFirstTime is decided here, and both ChangePasswordOnDevicesAsync and
                // UnlockMaevex2DeviceAsync skip all device work while it is true.
                IsFirstTime = !UnitAccess.Instance.SV2Controller.AreCredentialsSet;

                if (IsFirstTime)
                {
                    EditUsername = true;
                    ShowCurrentPassword = false;
                    UpdateLocalPassword = true;
                    UpdateUnitsPassword = false;
                    CurrentPasswordValidity = CredentialValidity.NotNeeded;
                    NewPasswordValidity = CredentialValidity.Unknown;
                }
                else
                {
                    ShowCurrentPassword = true;
                    CurrentPasswordValidity = CredentialValidity.Unknown;
                    NewPasswordValidity = CredentialValidity.NotNeeded;
                    NewPasswordsMatch = true;
                }
            }
        }

        #region Properties

        public string Urn { get; private set; }

        /// <summary>
        /// Selects the monitored unit that UnlockMaevex2DeviceAsync acts on; the constructor does
        /// not set it.
        /// </summary>
        public string Uuid { get; set; }

        /// <summary>
        /// Toggling the domain flag changes the effective user name, so the user name and the
        /// visible passwords are re-validated here. The backing field is passed by ref to
        /// ValidateUserName, so the validator can overwrite the value just assigned.
        /// NewPasswordsMatch is announced as well because its getter depends on this flag.
        /// </summary>
        public bool IsDomainUser
        {
            get { return isDomainUser; }
            set
            {
                if (isDomainUser != value)
                {
                    isDomainUser = value;

                    // Make sure you re-evaluate the username validity after IsDomainUser is updated
                    UserNameValidity = Sv2CredentialValidation.ValidateUserName(userName, ref isDomainUser);

                    SignalPropertyChanged("IsDomainUser");
                    SignalPropertyChanged("NewPasswordsMatch");

                    string usernameToUse = GetEffectiveUserName();

                    // Evaluate password validity according to current flags
                    if (ShowCurrentPassword)
                    {
                        CurrentPasswordValidity = Sv2CredentialValidation.ValidatePassword(usernameToUse, CurrentPassword);
                    }
                    if (UpdateLocalPassword)
                    {
                        NewPasswordValidity = Sv2CredentialValidation.ValidatePassword(usernameToUse, NewPassword);
                    }
                }
            }
        }

        public bool IsFirstTime
        {
            get { return isFirstTime; }
            set
            {
                if (isFirstTime != value)
                {
                    isFirstTime = value;
                    SignalPropertyChanged("IsFirstTime");
                }
            }
        }

        /// <summary>
        /// For domain users the getter always reports a match, whatever is stored. For local users
        /// it returns the comparison last stored by the NewPassword or RetypePassword setter.
        /// </summary>
        public bool NewPasswordsMatch
        {
            get { return IsDomainUser || newPasswordsMatch; }
            set
            {
                if (newPasswordsMatch != value)
                {
                    newPasswordsMatch = value;
                    SignalPropertyChanged("NewPasswordsMatch");
                }
            }
        }
        
        /// <summary>
        /// Hiding the current password forces its validity to NotNeeded. Showing it again leaves
        /// that validity in place until the password or the user name changes.
        /// </summary>
        public bool ShowCurrentPassword
        {
            get { return showCurrentPassword; }
            set
            {
                if (showCurrentPassword != value)
                {
                    showCurrentPassword = value;
                    SignalPropertyChanged("ShowCurrentPassword");
                    if (!showCurrentPassword)
                    {
                        CurrentPasswordValidity = CredentialValidity.NotNeeded;
                    }
                }
            }
        }

        /// <summary>
        /// Hiding the user name forces UserNameValidity to NotNeeded; showing it again does not
        /// re-validate the name.
        /// </summary>
        public bool ShowUsername
        {
            get { return showUsername; }
            set
            {
                if (showUsername != value)
                {
                    showUsername = value;
                    SignalPropertyChanged("ShowUsername");
                    if (!showUsername)
                    {
                        UserNameValidity = CredentialValidity.NotNeeded;
                    }
                }
            }
        }

        public bool EditUsername
        {
            get { return editUsername; }
            set
            {
                if (value != editUsername)
                {
                    editUsername = value;
                    SignalPropertyChanged("EditUsername");
                }
            }
        }

        public bool UpdateLocalPassword
        {
            get { return updateLocalPassword; }
            set
            {
                if (value != updateLocalPassword)
                {
                    updateLocalPassword = value;
                    SignalPropertyChanged("UpdateLocalPassword");
                }
            }
        }

        /// <summary>
        /// The getter masks the stored flag with the domain flag, so a domain user always reads
        /// false even when true was stored. The stored value comes back once IsDomainUser turns
        /// false. Only this setter raises the change notification.
        /// </summary>
        public bool UpdateUnitsPassword
        {
            get { return !IsDomainUser && updateUnitsPassword; }
            set
            {
                if (value != updateUnitsPassword)
                {
                    updateUnitsPassword = value;
                    SignalPropertyChanged("UpdateUnitsPassword");
                }
            }
        }

        public bool UseCurrentCredentials
        {
            get { return useCurrentCredentials; }
            set
            {
                if (value != useCurrentCredentials)
                {
                    useCurrentCredentials = value;
                    SignalPropertyChanged("UseCurrentCredentials");
                }
            }
        }

        /// <summary>
        /// Created once per instance, so every read of TaskCompletion returns the same source.
        /// </summary>
        readonly TaskCompletionSource<bool> taskCompletion = new TaskCompletionSource<bool>();
        public TaskCompletionSource<bool> TaskCompletion { get { return taskCompletion; } }

        public bool DisplayResult
        {
            get { return displayResult; }
            set
            {
                if (value != displayResult)
                {
                    displayResult = value;
                    SignalPropertyChanged("DisplayResult");
                }
            }
        }

        /// <summary>
        /// When the user name already contains a domain part, the getter reads the domain from the
        /// user name and ignores the stored field. The setter first reduces such a name to its user
        /// part through the UserName setter, which re-runs validation, and then stores the new
        /// domain, so the stored field is used from then on.
        /// </summary>
        public string DomainName
        {
            get { return Utilities.Internal.Shared.ADUtils.IsDomainUser(userName) ? Utilities.Internal.Shared.ADUtils.DomainNameFragment(userName) : domainName; }
            set
            {
                if (domainName != value)
                {
                    if (Utilities.Internal.Shared.ADUtils.IsDomainUser(userName))
                    {
                        UserName = Utilities.Internal.Shared.ADUtils.UserNameFragment(userName);
                    }
                    domainName = value;
                    SignalPropertyChanged("DomainName");
                }
            }
        }

        /// <summary>
        /// Every change re-validates the name and can update isDomainUser through the ref argument.
        /// DomainName and IsDomainUser are announced because both can be derived from the name. The
        /// passwords are then re-checked against the new effective name, under the same conditions
        /// as in IsDomainUser.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set
            {
                if (userName != value)
                {
                    userName = value;
                    UserNameValidity = Sv2CredentialValidation.ValidateUserName(userName, ref isDomainUser);
                    SignalPropertyChanged("UserName");
                    SignalPropertyChanged("DomainName");
                    SignalPropertyChanged("IsDomainUser");

                    string usernameToUse = GetEffectiveUserName();

                    // Evaluate password validity according to current flags
                    if (ShowCurrentPassword)
                    {
                        CurrentPasswordValidity = Sv2CredentialValidation.ValidatePassword(usernameToUse, CurrentPassword);
                    }
                    if (UpdateLocalPassword)
                    {
                        NewPasswordValidity = Sv2CredentialValidation.ValidatePassword(usernameToUse, NewPassword);
                    }
                }
            }
        }

        public CredentialValidity UserNameValidity
        {
            get { return userNameValidity; }
            set
            {
                if (userNameValidity != value)
                {
                    userNameValidity = value;
                    SignalPropertyChanged("UserNameValidity");
                }
            }
        }

        /// <summary>
        /// The current password is re-validated on every change, whatever ShowCurrentPassword says.
        /// The new password is re-checked only while the current password is shown and a local
        /// update is requested.
        /// </summary>
        public string CurrentPassword
        {
            get { return currentPassword; }
            set
            {
                if (currentPassword != value)
                {
                    currentPassword = value;
                    SignalPropertyChanged("CurrentPassword");

                    string usernameToUse = GetEffectiveUserName();

                    CurrentPasswordValidity = Sv2CredentialValidation.ValidatePassword(usernameToUse, CurrentPassword);
                    if (ShowCurrentPassword && UpdateLocalPassword)
                    {
                        NewPasswordValidity = Sv2CredentialValidation.ValidatePassword(usernameToUse, NewPassword);
                    }
                }
            }
        }

        public CredentialValidity CurrentPasswordValidity
        {
            get { return currentPasswordValidity; }
            set
            {
                if (currentPasswordValidity != value)
                {
                    currentPasswordValidity = value;
                    SignalPropertyChanged("CurrentPasswordValidity");
                }
            }
        }

        /// <summary>
        /// Validates the new password against the effective user name and recomputes the match with
        /// RetypePassword. String == compares contents, so two null passwords also count as a
        /// match.
        /// </summary>
        public string NewPassword
        {
            get { return newPassword; }
            set
            {
                if (newPassword != value)
                {
                    newPassword = value;
                    SignalPropertyChanged("NewPassword");

                    NewPasswordValidity = Sv2CredentialValidation.ValidatePassword(GetEffectiveUserName(), NewPassword);

                    NewPasswordsMatch = (NewPassword == RetypePassword);
                }
            }
        }

        public CredentialValidity NewPasswordValidity
        {
            get { return newPasswordValidity; }
            set
            {
                if (newPasswordValidity != value)
                {
                    newPasswordValidity = value;
                    SignalPropertyChanged("NewPasswordValidity");
                }
            }
        }

        /// <summary>
        /// Only the match flag is recomputed here; the retyped text itself is never validated.
        /// </summary>
        public string RetypePassword
        {
            get { return retypePassword; }
            set
            {
                if (retypePassword != value)
                {
                    retypePassword = value;
                    SignalPropertyChanged("RetypePassword");
                    NewPasswordsMatch = (NewPassword == RetypePassword);
                }
            }
        }

        public bool PasswordSeemsValid
        {
            get { return passwordSeemsValid; }
            set
            {
                if (passwordSeemsValid != value)
                {
                    passwordSeemsValid = value;
                    SignalPropertyChanged("PasswordSeemsValid");
                }
            }
        }

        #endregion // Properties

        /// <summary>
        /// Starts one password-change task per unit and returns the tasks, each keyed to a display
        /// name, without awaiting any of them. During a first-time setup, or when the controller
        /// says currentCredentials do not match, nothing is started and the returned dictionary is
        /// empty. Each task runs on its own, so the transmitter-then-receiver order decides only
        /// the start order, not the completion order.
        /// </summary>
        public Dictionary<Task<TaskCompletionInfo>, TaskInfo> ChangePasswordOnDevicesAsync(Credentials currentCredentials,
                                                                              string newPassword,
                                                                              bool tryNewPasswordFirst,
                                                                              CancellationToken cancellationToken)
        {
            var units = UnitAccess.Instance.Monitor.Units;

            // The capacity is only a sizing hint: zero during a first-time setup, otherwise the
            // unit count.
            var tasksWithInfo =
                        new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(IsFirstTime ? 0 : units.Count());

            bool credentialsMatch = UnitAccess.Instance.SV2Controller.DoCredentialsMatch(currentCredentials);

            if (!IsFirstTime && credentialsMatch)
            {
                foreach (var unit in units.Where((u) => u.DeviceType == DeviceType.Transmitter))
                {
                    // credentialsMatch is always true at this point, so calls from here never
                    // reach the OldPasswordIsInvalid branch of the per-unit method.
                    var task = ChangePasswordOnDevicesAsync(unit, currentCredentials, newPassword, tryNewPasswordFirst, cancellationToken, credentialsMatch);
                    if (task != null)
                    {
                        // Tasks still running, and tasks already finished with a non-null result,
                        // are kept; a task already completed with null is dropped. The label falls
                        // back to the unit's primary host when no friendly name is known.
                        if ((task.IsCompleted && task.Result != null) || !task.IsCompleted)
                        {
                            tasksWithInfo.Add(task, new TaskInfo(string.IsNullOrWhiteSpace(unit.LastKnownFriendlyName) ? unit.UnitUri.Primary.Host : unit.LastKnownFriendlyName));
                        }
                    }
                }
                // Receivers are started after all transmitters, with the same arguments.
                foreach (var unit in units.Where((u) => u.DeviceType == DeviceType.Receiver))
                {
                    var task = ChangePasswordOnDevicesAsync(unit, currentCredentials, newPassword, tryNewPasswordFirst, cancellationToken, credentialsMatch);
                    if (task != null)
                    {
                        if ((task.IsCompleted && task.Result != null) || !task.IsCompleted)
                        {
                            tasksWithInfo.Add(task, new TaskInfo(string.IsNullOrWhiteSpace(unit.LastKnownFriendlyName) ? unit.UnitUri.Primary.Host : unit.LastKnownFriendlyName));
                        }
                    }
                }

                //Update SV2Password for new devices
                UnitAccess.Instance.SV2Password = newPassword;
            }

            return tasksWithInfo;
        }

        /// <summary>
        /// An unauthorized unit gets an already completed task carrying
        /// default(TaskCompletionInfo), and no work is queued for it. For other units the checks
        /// run on the thread pool: the result starts as DeviceAccessDenied, is updated step by
        /// step, and is finally turned into a localized message with IsSuccess set. Trace: if the
        /// unit is present and responding, tryNewPasswordFirst is true and the new password is
        /// accepted, the result is DevicePasswordAlreadyCorrect with the success text, and
        /// ChangeCurrentPasswordAsync is never called.
        /// </summary>
        public Task<TaskCompletionInfo> ChangePasswordOnDevicesAsync(UnitSnapshot unit, Credentials currentCredentials, string newPassword, bool tryNewPasswordFirst, CancellationToken cancellationToken, bool oldPasswordIsValid)
        {
            if (unit.UserPrivileges?.IsAuthorized != true)
            {
                return Task.FromResult(default(TaskCompletionInfo));
            }

            var controller = UnitAccess.Instance.SV2Controller;

            return Task.Run(
                    async () =>
                    {
                        var changeResult = PasswordChangeResults.DeviceAccessDenied;

                        if (unit.IsPresent && oldPasswordIsValid)
                        {
                            if (unit.Responsiveness == UnitResponsiveness.Responding)
                            {
                                if (tryNewPasswordFirst)
                                {
                                    await Task.Delay(0);
                                    var privileges = await controller.GetUserPrivilegesAsync(unit.Uuid, unit.UnitUri, newPassword, cancellationToken);
                                    if (privileges != null && privileges.IsAuthorized)
                                    {
                                        changeResult = PasswordChangeResults.DevicePasswordAlreadyCorrect;
                                    }
                                }

                                // The result is still DeviceAccessDenied when the new-password
                                // probe was skipped or refused, so the current credentials are
                                // checked before any change is attempted. If they are refused too,
                                // the result stays DeviceAccessDenied.
                                if (changeResult == PasswordChangeResults.DeviceAccessDenied)
                                {
                                    var privileges = await controller.GetUserPrivilegesAsync(unit.Uuid, unit.UnitUri, currentCredentials, cancellationToken);
                                    if (privileges != null && privileges.IsAuthorized)
                                    {
                                        changeResult = GetPasswordChangeResultFromDeviceResult(await controller.ChangeCurrentPasswordAsync(unit.Uuid, unit.UnitUri, currentCredentials, newPassword, cancellationToken));
                                    }
                                }

                            }
                            else
                            {
                                // A present unit that is not responding is reported as not
                                // connected, and no request is sent to it.
                                changeResult = PasswordChangeResults.DeviceNotConnected;
                            }
                        }
                        else
                        {
                            // Reached when the unit is absent or the old password is flagged
                            // invalid; an invalid old password takes precedence.
                            if (!oldPasswordIsValid)
                            {
                                changeResult = PasswordChangeResults.OldPasswordIsInvalid;
                            }
                            else
                            {
                                changeResult |= PasswordChangeResults.DeviceNotConnected;
                            }
                        }

                        var result = new TaskCompletionInfo();

                        // Outcomes without a case of their own, such as DeviceInternalError or
                        // Other, fall to default, which appends the enum name to the failure text.
                        switch (changeResult)
                        {
                            case PasswordChangeResults.PasswordSucessfullyUpdated:
                                result.Details = StringProvider.LoadString("PasswordUpdateSuccess");
                                result.IsSuccess = true;
                                break;
                            case PasswordChangeResults.Success:
                            case PasswordChangeResults.OldPasswordIsInvalid:
                                result.Details = StringProvider.LoadString("PasswordUpdateFailed") + Environment.NewLine + StringProvider.LoadString("PasswordChangeResult_OldPasswordInvalid");
                                result.IsSuccess = false;
                                break;
                            case PasswordChangeResults.DevicePasswordAlreadyCorrect:
                                result.Details = StringProvider.LoadString("PasswordUpdateDeviceAlreadyAccessible");
                                result.IsSuccess = true;
                                break;
                            case PasswordChangeResults.DeviceAccessDenied:
                                result.Details = StringProvider.LoadString("PasswordUpdateAccessDenied");
                                result.IsSuccess = false;
                                break;
                            case PasswordChangeResults.DeviceNotConnected:
                                result.Details = StringProvider.LoadString("PasswordUpdateInaccessibleDevicesExist");
                                result.IsSuccess = false;
                                break;
                            default:
                                result.Details = StringProvider.LoadString("PasswordUpdateFailed") + Environment.NewLine + changeResult.ToString();
                                result.IsSuccess = false;
                                break;
                        }
                        return result;
                    });
        }

        /// <summary>
        /// During a first-time setup this returns Success without contacting any device. Otherwise
        /// it finds the unit whose Uuid matches the Uuid property. If that unit is present and
        /// responding, it logs in as credentials.UserName with devicePassword and asks the device
        /// to set that same user's password to credentials.Password. A unit that is not found,
        /// absent or unresponsive yields DeviceUnavailable, and exceptions from the controller are
        /// not caught.
        /// </summary>
        public async Task<PasswordChangeResults> UnlockMaevex2DeviceAsync(string devicePassword, Credentials credentials, CancellationToken cancellationToken)
        {
            var controller = UnitAccess.Instance.SV2Controller;

            if (IsFirstTime)
            {
                return PasswordChangeResults.Success;
            }

            var unitState = UnitAccess.Instance.Monitor.Units.FirstOrDefault(item => item.Uuid == Uuid);

            if (unitState != null)
            {
                if (unitState.IsPresent && unitState.Responsiveness == UnitResponsiveness.Responding)
                {
                    var devCredentials = new Credentials
                    {
                        UserName = credentials.UserName,
                        Password = devicePassword
                    };
                    return GetPasswordChangeResultFromDeviceResult(await controller.ChangeUserPasswordAsync(unitState.Uuid, unitState.UnitUri, devCredentials, credentials.UserName, credentials.Password, cancellationToken));
                }
                return PasswordChangeResults.DeviceUnavailable;
            }
            return PasswordChangeResults.DeviceUnavailable;
        }

        /// <summary>
        /// Raises the static CredentialsUpdated event with this instance as sender and
        /// SetAdminPassword as the settings type; if there are no subscribers, nothing happens.
        /// </summary>
        public void InvokeCredentialsUpdate()
        {
            CredentialsUpdated?.Invoke(this, new EventArgs<OnBoardingSettingsType>(OnBoardingSettingsType.SetAdminPassword));
        }

        /// <summary>
        /// Maps a controller Result to an outcome of this view model. Success becomes
        /// PasswordSucessfullyUpdated and a failed login becomes DeviceAccessDenied. Connection,
        /// timeout and device-side failures become DeviceInternalError, and every other value,
        /// listed or not, becomes Other.
        /// </summary>
        private static PasswordChangeResults GetPasswordChangeResultFromDeviceResult(Result result)
        {
            switch (result.Value)
            {
                case ResultValue.Success:
                    return PasswordChangeResults.PasswordSucessfullyUpdated;
                
                case ResultValue.AuthenticationFailed:
                    return PasswordChangeResults.DeviceAccessDenied;
                
                case ResultValue.ConnectionError:
                case ResultValue.ConnectionTimeout:
                case ResultValue.InternalError:
                case ResultValue.IOError:
                case ResultValue.OperationAborted:
                case ResultValue.OperationInProgressError:
                case ResultValue.Timeout:
                case ResultValue.UploadFailure:
                case ResultValue.NotEnoughSpace:
                case ResultValue.UnknownOperation:
                case ResultValue.SendOperationError:
                    return PasswordChangeResults.DeviceInternalError;
                
                case ResultValue.ConnectionRefused:
                case ResultValue.DummyAuthenticationFailure:
                case ResultValue.VCDownloadFailure:
                case ResultValue.UnknownResultError:
                case ResultValue.UnsupportedDevice:
                case ResultValue.UnsupportedOperationException:
                default:
                    return PasswordChangeResults.Other;
            }
        }

        /// <summary>
        /// Builds the name used for validation. A domain user whose name has no domain part gets
        /// "@" and DomainName appended, so "admin" with domain "corp" becomes "admin@corp". A name
        /// that already has a domain part, or any name of a local user, is returned unchanged. In
        /// the appended case DomainName returns the stored field, because the name has no domain
        /// part to derive it from.
        /// </summary>
        private string GetEffectiveUserName()
        {
            return IsDomainUser && !Utilities.Internal.Shared.ADUtils.IsDomainUser(UserName) ? UserName + "@" + DomainName : UserName;
        }
    }
}
