using System;
using System.Collections.Generic;
using QUALETRO.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// One network shared folder that recorders can write to, with the credentials used to reach
    /// it. Edits are compared with the values at the last UpdateReference to tell whether the entry
    /// is dirty, and Revert goes back to them.
    /// </summary>
    public class NetworkCredentialsInfo : ObservableObject
    {
        /// <summary>
        /// Characters stripped from the end of a path before it is compared or stored.
        /// </summary>
        public static readonly char[] TrimmableChars = { '/', '\\', ' ' };

        /// <summary>
        /// Characters that cannot appear in a shared folder path.
        /// </summary>
        public static readonly char[] InvalidNetPathChars = { '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// A path may hold each of these only once, as its leading host marker.
        /// </summary>
        public static readonly string[] InvalidStringInPath = { "//", "\\\\" };

        private string networkPath;
        private string userName;
        private string password;
        private bool isCredentialsNeeded;
        private bool isCredentialsEdited;
        private bool isMarkedForDeletion;
        private bool isNetworkPathAlreadyExisting;
        private bool hasInvalidSettings;
        private bool areSettingsDirty;

        private string referenceNetworkPath;
        private string referenceUserName;
        private string referencePassword;
        private bool referenceIsCredentialsNeeded;

        /// <summary>
        /// Null credentials mean that none are needed to reach the folder.
        /// </summary>
        public NetworkCredentialsInfo(string networkPath, Credentials credentials)
        {
            this.networkPath = networkPath ?? string.Empty;
            userName = credentials?.UserName;
            password = credentials?.Password;
            isCredentialsNeeded = !string.IsNullOrEmpty(userName);
            UpdateReference();
        }

        public string NetworkPath
        {
            get { return networkPath; }
            set
            {
                if (networkPath != value)
                {
                    networkPath = value ?? string.Empty;
                    SignalPropertyChanged(nameof(NetworkPath));
                    UpdateState();
                }
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                if (userName != value)
                {
                    userName = value;
                    IsCredentialsEdited = true;
                    SignalPropertyChanged(nameof(UserName));
                    UpdateState();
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
                    IsCredentialsEdited = true;
                    SignalPropertyChanged(nameof(Password));
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// The credentials as entered; setting them replaces user name and password without marking
        /// an edit.
        /// </summary>
        public Credentials Credentials
        {
            get { return new Credentials { UserName = userName, Password = password }; }
            set
            {
                userName = value?.UserName;
                password = value?.Password;
                SignalPropertyChanged(nameof(UserName));
                SignalPropertyChanged(nameof(Password));
                SignalPropertyChanged(nameof(Credentials));
            }
        }

        public bool IsCredentialsNeeded
        {
            get { return isCredentialsNeeded; }
            set
            {
                if (isCredentialsNeeded != value)
                {
                    isCredentialsNeeded = value;
                    IsCredentialsEdited = true;
                    SignalPropertyChanged(nameof(IsCredentialsNeeded));
                    UpdateState();
                }
            }
        }

        public bool IsCredentialsEdited
        {
            get { return isCredentialsEdited; }
            set
            {
                if (isCredentialsEdited != value)
                {
                    isCredentialsEdited = value;
                    SignalPropertyChanged(nameof(IsCredentialsEdited));
                }
            }
        }

        public bool IsMarkedForDeletion
        {
            get { return isMarkedForDeletion; }
            set
            {
                if (isMarkedForDeletion != value)
                {
                    isMarkedForDeletion = value;
                    SignalPropertyChanged(nameof(IsMarkedForDeletion));
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Set by the editor when another entry has the same path.
        /// </summary>
        public bool IsNetworkPathAlreadyExisting
        {
            get { return isNetworkPathAlreadyExisting; }
            set
            {
                if (isNetworkPathAlreadyExisting != value)
                {
                    isNetworkPathAlreadyExisting = value;
                    SignalPropertyChanged(nameof(IsNetworkPathAlreadyExisting));
                    UpdateState();
                }
            }
        }

        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            private set
            {
                if (hasInvalidSettings != value)
                {
                    hasInvalidSettings = value;
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        public bool AreSettingsDirty
        {
            get { return areSettingsDirty; }
            private set
            {
                if (areSettingsDirty != value)
                {
                    areSettingsDirty = value;
                    SignalPropertyChanged(nameof(AreSettingsDirty));
                }
            }
        }

        /// <summary>
        /// The recorders that write to this folder.
        /// </summary>
        public List<Sv2RecorderViewModel> RecorderList { get; } = new List<Sv2RecorderViewModel>();

        /// <summary>
        /// Takes the current values as the new baseline.
        /// </summary>
        public void UpdateReference()
        {
            referenceNetworkPath = networkPath;
            referenceUserName = userName;
            referencePassword = password;
            referenceIsCredentialsNeeded = isCredentialsNeeded;
            UpdateState();
        }

        /// <summary>
        /// Goes back to the baseline and drops the edit and deletion marks.
        /// </summary>
        public void Revert()
        {
            networkPath = referenceNetworkPath;
            userName = referenceUserName;
            password = referencePassword;
            isCredentialsNeeded = referenceIsCredentialsNeeded;
            SignalPropertyChanged(nameof(NetworkPath));
            SignalPropertyChanged(nameof(UserName));
            SignalPropertyChanged(nameof(Password));
            SignalPropertyChanged(nameof(IsCredentialsNeeded));
            IsCredentialsEdited = false;
            IsMarkedForDeletion = false;
            UpdateState();
        }

        private void UpdateState()
        {
            AreSettingsDirty = isMarkedForDeletion
                || networkPath != referenceNetworkPath
                || userName != referenceUserName
                || password != referencePassword
                || isCredentialsNeeded != referenceIsCredentialsNeeded;

            HasInvalidSettings = !isMarkedForDeletion
                && (!IsNetworkPathValid(networkPath)
                    || isNetworkPathAlreadyExisting
                    || (isCredentialsNeeded && string.IsNullOrWhiteSpace(userName)));
        }

        /// <summary>
        /// A shared folder path is "//host/share" or "\\host\share", with one kind of separator,
        /// one host marker, no invalid character and no trailing dot.
        /// </summary>
        private static bool IsNetworkPathValid(string path)
        {
            string trimmedPath = path?.TrimEnd(TrimmableChars);
            if (string.IsNullOrWhiteSpace(trimmedPath) || trimmedPath.IndexOfAny(InvalidNetPathChars) != -1)
            {
                return false;
            }

            if (trimmedPath.StartsWith("//"))
            {
                return trimmedPath.Split(InvalidStringInPath, StringSplitOptions.None).Length <= 2
                       && !trimmedPath.StartsWith("///")
                       && !trimmedPath.Contains("\\")
                       && !trimmedPath.EndsWith(".")
                       && trimmedPath.IndexOf('/', 2) > 2;
            }

            if (trimmedPath.StartsWith("\\\\"))
            {
                return trimmedPath.Split(InvalidStringInPath, StringSplitOptions.None).Length <= 2
                       && !trimmedPath.StartsWith("\\\\\\")
                       && !trimmedPath.Contains("/")
                       && !trimmedPath.EndsWith(".")
                       && trimmedPath.IndexOf('\\', 2) > 2;
            }

            return false;
        }
    }
}
