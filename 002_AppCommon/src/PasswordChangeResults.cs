namespace AppCommon
{
    using System;

    /// <summary>
    /// Outcome of a password change over one or several units. The values are flags: the outcome
    /// of a change on several units is the OR of the outcomes on each, and the password windows
    /// list one message for each flag set (Success alone means it worked everywhere).
    /// Several names stand for the same flag: the window of the encoder/decoder units, the window
    /// of the older units and the per-unit code each name the outcomes in their own words.
    /// </summary>
    [Flags]
    public enum PasswordChangeResults
    {
        /// <summary>The password was changed.</summary>
        Success = 0x0001,

        /// <summary>The current (old) password given was wrong.</summary>
        OldPasswordInvalid = 0x0002,

        /// <summary>Same flag as <see cref="OldPasswordInvalid"/>.</summary>
        InvalidOldPassword = OldPasswordInvalid,

        /// <summary>Same flag as <see cref="OldPasswordInvalid"/>.</summary>
        OldPasswordIsInvalid = OldPasswordInvalid,

        /// <summary>The new password does not meet the password rules.</summary>
        NewPasswordInvalid = 0x0004,

        /// <summary>Same flag as <see cref="NewPasswordInvalid"/>.</summary>
        InvalidNewPassword = NewPasswordInvalid,

        /// <summary>A unit already accepted the new password, so it needed no change.</summary>
        AlreadyAccessible = 0x0008,

        /// <summary>Same flag as <see cref="AlreadyAccessible"/>.</summary>
        DeviceIsAlreadyAccessible = AlreadyAccessible,

        /// <summary>Same flag as <see cref="AlreadyAccessible"/>.</summary>
        DevicePasswordAlreadyCorrect = AlreadyAccessible,

        /// <summary>A unit refused the credentials used to change the password.</summary>
        AccessDeniedForSome = 0x0010,

        /// <summary>Same flag as <see cref="AccessDeniedForSome"/>.</summary>
        AccessDenied = AccessDeniedForSome,

        /// <summary>Same flag as <see cref="AccessDeniedForSome"/>.</summary>
        DeviceAccessDenied = AccessDeniedForSome,

        /// <summary>A unit could not be reached.</summary>
        InaccessibleDevicesExist = 0x0020,

        /// <summary>Same flag as <see cref="InaccessibleDevicesExist"/>.</summary>
        DeviceNotAccessible = InaccessibleDevicesExist,

        /// <summary>Same flag as <see cref="InaccessibleDevicesExist"/>.</summary>
        DeviceNotConnected = InaccessibleDevicesExist,

        /// <summary>Same flag as <see cref="InaccessibleDevicesExist"/>.</summary>
        DeviceUnavailable = InaccessibleDevicesExist,

        /// <summary>A unit was reached but failed to change its password.</summary>
        FailedForSome = 0x0040,

        /// <summary>Same flag as <see cref="FailedForSome"/>.</summary>
        Unsuccessful = FailedForSome,

        /// <summary>Same flag as <see cref="FailedForSome"/>.</summary>
        DeviceInternalError = FailedForSome,

        /// <summary>The change failed on this computer's side (e.g. the local credentials could not be saved).</summary>
        FailedPCSideForSome = 0x0080,

        /// <summary>Same flag as <see cref="FailedPCSideForSome"/>.</summary>
        UnsuccessfulOnSameRequest = FailedPCSideForSome,

        /// <summary>The change failed on every unit.</summary>
        FailedForAll = 0x0100,

        /// <summary>Same flag as <see cref="FailedForAll"/>.</summary>
        Failure = FailedForAll,

        /// <summary>An unexpected error.</summary>
        UnknownError = 0x0200,

        /// <summary>Same flag as <see cref="UnknownError"/>.</summary>
        FailureOnSameRequest = UnknownError,

        /// <summary>Same flag as <see cref="UnknownError"/>.</summary>
        Other = UnknownError,

        /// <summary>
        /// A unit reported its password as updated. Kept apart from <see cref="Success"/>, which
        /// the per-unit code reports differently.
        /// </summary>
        PasswordSucessfullyUpdated = 0x0400,
    }
}
