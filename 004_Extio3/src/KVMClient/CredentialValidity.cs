namespace KVMClient
{
    /// <summary>
    /// Result of the check of a user name or password typed for the units. Explicit values keep
    /// stored numbers stable.
    /// </summary>
    public enum CredentialValidity
    {
        /// <summary>Not checked yet.</summary>
        Uninitialized = 0,

        /// <summary>The value is valid.</summary>
        NoError = 1,

        /// <summary>The value is not asked for, so it is not checked.</summary>
        NotNeeded = 2,

        /// <summary>The value is asked for but its validity is not known yet.</summary>
        Unknown = 3,

        /// <summary>The user name does not have the required length (5 to 20 characters).</summary>
        UsernameError_Length = 10,

        /// <summary>The domain user name does not have the required length (1 to 20 characters).</summary>
        UsernameError_DomainUserLength = 11,

        /// <summary>The user name contains an invalid character.</summary>
        UsernameError_InvalidCharacter = 12,

        /// <summary>The user name starts with an invalid character.</summary>
        UsernameError_InvalidFirstCharacter = 13,

        /// <summary>The user name ends with an invalid character.</summary>
        UsernameError_InvalidLastCharacter = 14,

        /// <summary>The user name contains punctuation.</summary>
        UsernameError_Punctuation = 15,

        /// <summary>The user name contains a special character used internally.</summary>
        UsernameError_ReservedSpecialCharacter = 16,

        /// <summary>The user name is the one of a default administrator account.</summary>
        UsernameError_DefaultAdmin = 17,

        /// <summary>The user name already exists.</summary>
        UsernameError_AlreadyExists = 18,

        /// <summary>The password does not have the required length (8 to 63 characters).</summary>
        PasswordError_Length = 20,

        /// <summary>The password contains white space.</summary>
        PasswordError_Whitespace = 21,

        /// <summary>The password contains accented characters.</summary>
        PasswordError_Accent = 22,

        /// <summary>The password is the same as the user name.</summary>
        PasswordError_SameAsUserName = 23,
    }
}
