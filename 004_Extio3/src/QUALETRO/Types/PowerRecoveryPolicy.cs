namespace QUALETRO.Types
{
    /// <summary>
    /// What a unit does when its power comes back.
    /// </summary>
    public enum PowerRecoveryPolicy
    {
        Unspecified,
        AlwaysOn,
        AlwaysOff,
        LastState,
        Invalid,
    }
}
