/*
 * Holds stored settings. SecuredSettings keeps a user-management map, and DeepClone copies that
 * map into a new instance.
 */
using System.Collections.Generic;
using Extio3.Types;

namespace AppCommon
{
    public class UserPersistedInfo
    {
        public KVMClient.Credentials Credentials { get; set; }
    }

    public class SecuredSettings : IDeepCloneable
    {
        public virtual object DeepClone()
        {
            return DeepClone(new SecuredSettings());
        }

        protected virtual object DeepClone(object obj)
        {
            var other = obj as SecuredSettings;
            if (other != null)
            {
                // Builds a separate dictionary, so adding or removing entries on the clone leaves
                // the original unchanged.
                other.UserManagementUsers = new Dictionary<string, string>(UserManagementUsers);
            }
            return obj;
        }

        public Dictionary<string, string> UserManagementUsers { get; set; } = new Dictionary<string, string>(10);
    }
}
