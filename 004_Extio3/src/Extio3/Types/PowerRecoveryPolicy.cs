namespace Extio3.Types
{
    /// <summary>
    /// What a unit does when power comes back after a loss. Zero is None. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum PowerRecoveryPolicy
    {
        None = 0,
        AutoBoot = 1,
        NoBoot = 2,
        LastState = 3,
    }
}
