namespace Maevex.Types
{
    /// <summary>
    /// Privileges of a user of a unit.
    /// </summary>
    public enum UserPrivileges
    {
    }
}
