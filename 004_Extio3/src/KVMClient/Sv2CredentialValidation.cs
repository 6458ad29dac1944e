using System;
using System.Linq;

namespace KVMClient
{
    /// <summary>
    /// Checks the user names and passwords typed for the units before they are sent. A domain
    /// account is written "user@domain" or "DOMAIN\user"; only its user part is checked.
    /// </summary>
    public static class Sv2CredentialValidation
    {
        /// <summary>
        /// Smallest length of a local user name.
        /// </summary>
        public const int UserNameMinLength = 5;

        /// <summary>
        /// Smallest length of the user part of a domain user name.
        /// </summary>
        public const int DomainUserNameMinLength = 1;

        /// <summary>
        /// Largest length of a user name (of the user part for a domain account).
        /// </summary>
        public const int UserNameMaxLength = 20;

        /// <summary>
        /// Smallest length of a password.
        /// </summary>
        public const int PasswordMinLength = 8;

        /// <summary>
        /// Largest length of a password.
        /// </summary>
        public const int PasswordMaxLength = 63;

        /// <summary>
        /// Name of the administrator account every unit comes with; it cannot be taken.
        /// </summary>
        public const string DefaultAdminUserName = "defaultAdmin";

        private const char UpnSeparator = '@';
        private const char DownLevelSeparator = '\\';

        /// <summary>
        /// Punctuation allowed inside a user name, but not at its start or end.
        /// </summary>
        private static readonly char[] AllowedPunctuation = { '.', '-', '_' };

        /// <summary>
        /// Characters the units and the client use as separators (Basic authentication, lists,
        /// paths); a user name cannot hold them.
        /// </summary>
        private static readonly char[] ReservedCharacters = { ':', ';', ',', '/', '"', '\'' };

        /// <summary>
        /// Checks a user name. A name holding "@" or "\" is a domain account: <paramref name="isDomainUser"/>
        /// is then set to true and only the user part is checked. The first rule broken is returned.
        /// </summary>
        /// <param name="userName">The user name as typed.</param>
        /// <param name="isDomainUser">Whether the user is a domain user; set to true when the name
        /// holds a domain, left as it is otherwise.</param>
        /// <returns><see cref="CredentialValidity.NoError"/> when the name is valid.</returns>
        public static CredentialValidity ValidateUserName(string userName, ref bool isDomainUser)
        {
            string name = userName ?? string.Empty;

            if (HasDomain(name))
            {
                isDomainUser = true;
            }

            if (isDomainUser)
            {
                name = UserPart(name);
                if (name.Length < DomainUserNameMinLength || name.Length > UserNameMaxLength)
                {
                    return CredentialValidity.UsernameError_DomainUserLength;
                }
            }
            else if (name.Length < UserNameMinLength || name.Length > UserNameMaxLength)
            {
                return CredentialValidity.UsernameError_Length;
            }

            foreach (char c in name)
            {
                if (ReservedCharacters.Contains(c) || c == UpnSeparator || c == DownLevelSeparator)
                {
                    return CredentialValidity.UsernameError_ReservedSpecialCharacter;
                }

                if (c > '~' || char.IsWhiteSpace(c) || char.IsControl(c))
                {
                    return CredentialValidity.UsernameError_InvalidCharacter;
                }

                if (!char.IsLetterOrDigit(c) && !AllowedPunctuation.Contains(c))
                {
                    return CredentialValidity.UsernameError_Punctuation;
                }
            }

            if (!char.IsLetterOrDigit(name[0]))
            {
                return CredentialValidity.UsernameError_InvalidFirstCharacter;
            }

            if (!char.IsLetterOrDigit(name[name.Length - 1]))
            {
                return CredentialValidity.UsernameError_InvalidLastCharacter;
            }

            if (!isDomainUser && string.Equals(name, DefaultAdminUserName, StringComparison.OrdinalIgnoreCase))
            {
                return CredentialValidity.UsernameError_DefaultAdmin;
            }

            return CredentialValidity.NoError;
        }

        /// <summary>
        /// Checks a password: between <see cref="PasswordMinLength"/> and <see cref="PasswordMaxLength"/>
        /// characters, no white space, no accented (non-ASCII) character, not the user name (nor
        /// its user part, case ignored). The first rule broken is returned.
        /// </summary>
        /// <param name="userName">The user name the password is for; may be null.</param>
        /// <param name="password">The password as typed.</param>
        /// <returns><see cref="CredentialValidity.NoError"/> when the password is valid.</returns>
        public static CredentialValidity ValidatePassword(string userName, string password)
        {
            string value = password ?? string.Empty;

            if (value.Length < PasswordMinLength || value.Length > PasswordMaxLength)
            {
                return CredentialValidity.PasswordError_Length;
            }

            if (value.Any(char.IsWhiteSpace))
            {
                return CredentialValidity.PasswordError_Whitespace;
            }

            if (value.Any(c => c > '~' || char.IsControl(c)))
            {
                return CredentialValidity.PasswordError_Accent;
            }

            if (!string.IsNullOrEmpty(userName) &&
                (string.Equals(value, userName, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(value, UserPart(userName), StringComparison.OrdinalIgnoreCase)))
            {
                return CredentialValidity.PasswordError_SameAsUserName;
            }

            return CredentialValidity.NoError;
        }

        private static bool HasDomain(string userName)
        {
            return userName.IndexOf(UpnSeparator) >= 0 || userName.IndexOf(DownLevelSeparator) >= 0;
        }

        /// <summary>
        /// The user part of "user@domain" or "DOMAIN\user", trimmed; a local name as it is.
        /// </summary>
        private static string UserPart(string userName)
        {
            int at = userName.LastIndexOf(UpnSeparator);
            if (at >= 0)
            {
                return userName.Substring(0, at).Trim();
            }

            int backslash = userName.IndexOf(DownLevelSeparator);
            return backslash >= 0 ? userName.Substring(backslash + 1).Trim() : userName;
        }
    }
}
