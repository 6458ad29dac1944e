namespace QUALETRO.Types
{
    /// <summary>
    /// What the user asked for a module.
    /// </summary>
    public enum UserAction
    {
        None,
        Add,
        On,
        Execute,
        PreferEnabled,
        Rec,
    }
}
