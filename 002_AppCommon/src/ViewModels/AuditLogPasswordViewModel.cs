/*
 * Checks a password entered for the audit log and publishes the result through two bindable
 * properties. Setting Password runs UpdateValidity before the Password change notification is
 * raised, so IsValid and InvalidProperty already hold the new result when listeners hear about the
 * new text. Each setter raises its notification only when the value actually changes.
 */
using System.Text.RegularExpressions;

using AppAndDevice;

namespace AppCommon.ViewModels
{
    public class AuditLogPasswordViewModel : ObservableObject
    {
        private readonly int minPasswordLength = 6;
        private readonly int maxPasswordLength = 16;

        private string password = string.Empty;
        private bool isValid = true;

        private PasswordInvalidProperty invalidProperty = PasswordInvalidProperty.None;

        public enum PasswordInvalidProperty
        {
            None,
            Empty,
            ContainsSpaces,
            InvalidLength,
            ContainsInvalidCharacters
        };

        public PasswordInvalidProperty InvalidProperty
        {
            get { return invalidProperty; }
            protected set
            {
                if (invalidProperty != value)
                {
                    invalidProperty = value;
                    SignalPropertyChanged("InvalidProperty");
                }
            }
        }

        public bool IsValid
        {
            get { return isValid; }
            set
            {
                if (value != isValid)
                {
                    isValid = value;
                    SignalPropertyChanged("IsValid");
                }
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (password != value)
                {
                    password = value;
                    UpdateValidity();
                    SignalPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure wins: empty or whitespace-only,
        /// then any space, then a length outside 6 to 16, then any character other than an ASCII
        /// letter or digit. For example "abc" reports InvalidLength rather than a character
        /// problem, and "abc def" reports ContainsSpaces.
        /// </summary>
        public void UpdateValidity()
        {
            bool validity = true;
            PasswordInvalidProperty invalidProp = PasswordInvalidProperty.None;

            // Evaluate validity
            string local = Password;
            if (string.IsNullOrWhiteSpace(local))
            {
                invalidProp = PasswordInvalidProperty.Empty;
                validity = false;
            }
            else if (local.Contains(" "))
            {
                invalidProp = PasswordInvalidProperty.ContainsSpaces;
                validity = false;
            }
            else if (local.Length < minPasswordLength || local.Length > maxPasswordLength)
            {
                invalidProp = PasswordInvalidProperty.InvalidLength;
                validity = false;
            }
            else
            {
                var r = new Regex(@"^[a-zA-Z0-9 ]*$");
                if (!r.Match(local).Success)
                {
                    invalidProp = PasswordInvalidProperty.ContainsInvalidCharacters;
                    validity = false;
                }
            }
            // Update validity
            IsValid = validity;
            // InvalidProperty is assigned after IsValid, so a listener reacting to the IsValid
            // notification can still read the previous reason.
            InvalidProperty = invalidProp;
        }
    }
}
