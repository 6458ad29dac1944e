/*
 * Event data holding a unit's identifier and its DevicePermissions before and after a change, so a
 * handler can compare the two; the values cannot change after construction.
 */
namespace AppCommon.Util
{
    using System;

    public class PermissionsChangedEventArgs: EventArgs
    {
        #region Constructors
        public PermissionsChangedEventArgs(string uuid, DevicePermissions oldPermissions, DevicePermissions newPermissions)
        {
            this.Uuid = uuid;
            this.OldPermissions = oldPermissions;
            this.NewPermissions = newPermissions;
        }
        #endregion

        #region Properties
        public string Uuid { get; }
        public DevicePermissions OldPermissions { get; }
        public DevicePermissions NewPermissions { get; }
        #endregion
    }
}
