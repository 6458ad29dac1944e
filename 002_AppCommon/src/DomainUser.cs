/*
 * Value type pairing a user's display name with their logon name.
 */
namespace AppCommon
{
    public struct DomainUser
    {
        public string DisplayName { get; set; }

        public string LogonName { get; set; }
    }
}
