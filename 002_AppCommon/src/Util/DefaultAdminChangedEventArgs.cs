/*
 * Event data recording, for the unit with the given identifier, whether its default-admin flag was
 * set before and after a change; the values are read-only after construction.
 */
using System;

namespace AppCommon.Util
{
    public class DefaultAdminChangedEventArgs : EventArgs
    {
        #region Constructors
        public DefaultAdminChangedEventArgs(string uuid, bool oldDefaultAdmin, bool newDefaultAdmin)
        {
            this.Uuid = uuid;
            this.OldDefaultAdmin = oldDefaultAdmin;
            this.NewDefaultAdmin = newDefaultAdmin;
        }
        #endregion

        #region Properties
        public string Uuid { get; }
        public bool OldDefaultAdmin { get; }
        public bool NewDefaultAdmin { get; }
        #endregion
    }
}
