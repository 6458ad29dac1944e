namespace QUALETRO.Types
{
    /// <summary>
    /// Kind of storage a recorder writes to.
    /// </summary>
    public enum StorageType
    {
        Local,
        Network,
    }
}
