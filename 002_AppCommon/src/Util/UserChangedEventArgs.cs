/*
 * Describes a change to one user account by name, with seven permission and role flags captured
 * both before and after the change, so a handler can compare each Previous flag with its New
 * counterpart.
 */
namespace AppCommon.Util
{
    using System;

    public class UserChangedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// The fourteen flags are positional: first the seven previous values, then the seven new
        /// ones in the same order. Any flag not passed is false, so an omitted flag looks the same
        /// as one explicitly cleared, and passing only a name gives an event in which every flag is
        /// false both before and after.
        /// </summary>
        public UserChangedEventArgs(string name, bool previousCanReboot = false, bool previousCanDoBasicEdit = false, bool previousCanChangeOtherPassword = false,
                                    bool previousCanEditUsers = false, bool previousIsAdmin = false, bool previousIsDefaultAdmin = false, bool previousOverwritePassword = false,
                                    bool newCanReboot = false, bool newCanDoBasicEdit = false, bool newCanChangeOtherPassword = false,
                                    bool newCanEditUsers = false, bool newIsAdmin = false, bool newIsDefaultAdmin = false, bool newOverwritePassword = false)
        {
            // Name and every flag property are assigned here.
            this.Name = name;
            this.PreviousCanReboot = previousCanReboot;
            this.PreviousCanDoBasicEdit = previousCanDoBasicEdit;
            this.PreviousCanChangeOtherPassword = previousCanChangeOtherPassword;
            this.PreviousCanEditUsers = previousCanEditUsers;
            this.PreviousIsAdmin = previousIsAdmin;
            this.PreviousIsDefaultAdmin = previousIsDefaultAdmin;
            this.PreviousOverwritePassword = previousOverwritePassword;
            this.NewCanReboot = newCanReboot;
            this.NewCanDoBasicEdit = newCanDoBasicEdit;
            this.NewCanChangeOtherPassword = newCanChangeOtherPassword;
            this.NewCanEditUsers = newCanEditUsers;
            this.NewIsAdmin = newIsAdmin;
            this.NewIsDefaultAdmin = newIsDefaultAdmin;
            this.NewOverwritePassword = newOverwritePassword;
        }
        #endregion

        #region Properties
        public string Name { get; }

        public bool PreviousCanReboot { get; }

        public bool PreviousCanDoBasicEdit { get; }

        public bool PreviousCanChangeOtherPassword { get; }

        public bool PreviousCanEditUsers { get; }

        public bool PreviousIsAdmin { get; }

        /// <summary>
        /// The default-admin flags are separate from the admin flags and nothing here keeps them
        /// consistent; e.g. default admin true with admin false is accepted.
        /// </summary>
        public bool PreviousIsDefaultAdmin { get; }

        public bool PreviousOverwritePassword { get; }

        public bool NewCanReboot { get; }

        public bool NewCanDoBasicEdit { get; }

        public bool NewCanChangeOtherPassword { get; }

        public bool NewCanEditUsers { get; }

        public bool NewIsAdmin { get; }

        public bool NewIsDefaultAdmin { get; }

        public bool NewOverwritePassword { get; }
        #endregion
    }
}
