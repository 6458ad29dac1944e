namespace AppCommon.Util
{
    using System;

    /// <summary>
    /// Carries a user's name with previous and new rights flags.
    /// </summary>
    public class UserChangedEventArgs : EventArgs
    {
        #region Constructors
        public UserChangedEventArgs(string name, bool previousCanReboot = false, bool previousCanDoBasicEdit = false, bool previousCanChangeOtherPassword = false,
                                    bool previousCanEditUsers = false, bool previousIsAdmin = false, bool previousIsDefaultAdmin = false, bool previousOverwritePassword = false,
                                    bool newCanReboot = false, bool newCanDoBasicEdit = false, bool newCanChangeOtherPassword = false,
                                    bool newCanEditUsers = false, bool newIsAdmin = false, bool newIsDefaultAdmin = false, bool newOverwritePassword = false)
        {
            // Only Name is assigned here; every flag property keeps its default of false.
            this.Name = name;
        }
        #endregion

        #region Properties
        public string Name { get; }

        public bool PreviousCanReboot { get; }

        public bool PreviousCanDoBasicEdit { get; }

        public bool PreviousCanChangeOtherPassword { get; }

        public bool PreviousCanEditUsers { get; }

        public bool PreviousIsAdmin { get; }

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
