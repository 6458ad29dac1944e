/*
 * Checks a password typed into an audit-log editor and exposes the outcome for binding:
 * HasInvalidSettings gives the pass or fail state and Message gives a localized reason. The
 * Password setter passes ValidatePassword to SetField. ValidatePassword applies its checks in a
 * fixed order, stops at the first failure, and appends the general requirement text to each
 * specific error.
 */
using System;
using System.Text.RegularExpressions;

namespace AppCommon.ViewModels
{
    public class AuditLogPasswordEditorViewModel : ObservableObject
    {
        private string password;

        private bool hasInvalidSettings;
        private string message;

        /// <summary>
        /// Both bounds are inclusive: 8 and 16 characters pass, 7 and 17 fail.
        /// </summary>
        private readonly int minPasswordLength = 8;
        private readonly int maxPasswordLength = 16;

        public AuditLogPasswordEditorViewModel()
        {
            Password = string.Empty;
        }

        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            private set
            {
                SetField(ref hasInvalidSettings, value, null, null, null, nameof(HasInvalidSettings));
            }
        }

        public string Password
        {
            get { return password; }

            set
            {
                SetField(ref password, value, null,
                    ValidatePassword, null, nameof(Password));
            }
        }

        public string Message
        {
            get { return message; }
            private set
            {
                SetField(ref message, value, null, null, null, nameof(Message));
            }
        }

        /// <summary>
        /// HasInvalidSettings is reset first, but Message is assigned only on failure, so after a
        /// valid entry it still holds the last error text. Callers should go by HasInvalidSettings.
        /// </summary>
        private void ValidatePassword()
        {
            HasInvalidSettings = false;

            // Order decides which message appears. "pass word" is reported for its space, not its
            // length of 9, and "abc" is reported as too short before the character check runs.
            if (String.IsNullOrWhiteSpace(password))
            {
                Message = StringProvider.LoadString("Password_Empty_Error_Msg") + "\n"
                          + StringProvider.LoadString("Password_Requirement_Msg");
                HasInvalidSettings = true;
            }
            else if (password.Contains(" "))
            {
                Message = StringProvider.LoadString("Password_Space_Found_Error_Msg") + "\n"
                          + StringProvider.LoadString("Password_Requirement_Msg"); ;
                HasInvalidSettings = true;
            }
            else if (password.Length < minPasswordLength)
            {
                Message = StringProvider.LoadString("Password_TooShort_Error_Msg") + "\n"
                          + StringProvider.LoadString("Password_Requirement_Msg"); ;
                HasInvalidSettings = true;
            }
            else if (password.Length > maxPasswordLength)
            {
                Message = StringProvider.LoadString("Password_ExceedsMaximumLength_Error_Msg") + "\n"
                          + StringProvider.LoadString("Password_Requirement_Msg"); ;
                HasInvalidSettings = true;
            }
            else
            {
                // The pattern accepts ASCII letters, digits and spaces, but spaces were already
                // rejected above, so in effect only letters and digits pass: "abc12345" passes and
                // "abc_1234" fails.
                var digitsOnly = new Regex("^[a-zA-Z0-9 ]*$");
                if (!digitsOnly.Match(password).Success)
                {
                    Message = StringProvider.LoadString("Password_AlphaNumbericOnly_Error_Msg") + "\n"
                              + StringProvider.LoadString("Password_Requirement_Msg");
                    HasInvalidSettings = true;
                }
            }
        }
    }
}
