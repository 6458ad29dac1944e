using System;

namespace KVMClient
{
    /// <summary>
    /// Outcome of a password change on the units; flags, the outcomes of several units can be
    /// combined. The Device* values describe one unit, the *ForSome / *ForAll values a change
    /// made on several units.
    /// </summary>
    [Flags]
    public enum PasswordChangeResults
    {
        /// <summary>No outcome.</summary>
        None = 0,

        /// <summary>The password was changed (on every unit when no other flag is set).</summary>
        Success = 0x1,

        /// <summary>The current password given is not valid.</summary>
        OldPasswordIsInvalid = 0x2,

        /// <summary>The new password does not follow the password rules.</summary>
        NewPasswordInvalid = 0x4,

        /// <summary>The unit already accepts the new password; nothing was changed.</summary>
        DevicePasswordAlreadyCorrect = 0x8,

        /// <summary>Some units refused the current credentials.</summary>
        AccessDeniedForSome = 0x10,

        /// <summary>Some units could not be reached.</summary>
        InaccessibleDevicesExist = 0x20,

        /// <summary>The change failed on some units.</summary>
        FailedForSome = 0x40,

        /// <summary>The new password could not be stored on this computer for some units.</summary>
        FailedPCSideForSome = 0x80,

        /// <summary>The change failed on every unit.</summary>
        FailedForAll = 0x100,

        /// <summary>An error of no known kind happened.</summary>
        UnknownError = 0x200,

        /// <summary>The unit changed its password.</summary>
        PasswordSucessfullyUpdated = 0x400,

        /// <summary>The unit refused the credentials.</summary>
        DeviceAccessDenied = 0x800,

        /// <summary>The unit is present but does not respond.</summary>
        DeviceNotConnected = 0x1000,

        /// <summary>The unit is not known, not present or not responding.</summary>
        DeviceUnavailable = 0x2000,

        /// <summary>The request failed on the way to the unit or inside it.</summary>
        DeviceInternalError = 0x4000,

        /// <summary>The unit answered with a result of another kind.</summary>
        Other = 0x8000,
    }
}
