/*
 * Event data giving a unit's identifier and its name before and after a rename; nothing checks the
 * three strings, so any of them may be null.
 */
using System;

namespace AppCommon.Util
{
    public class NameChangedEventArgs : EventArgs
    {
        #region Constructors
        public NameChangedEventArgs(string uuid, string oldName, string newName)
        {
            this.Uuid = uuid;
            this.OldName = oldName;
            this.NewName = newName;
        }
        #endregion

        #region Properties
        public string Uuid { get; }
        public string OldName { get; }
        public string NewName { get; }
        #endregion
    }
}
