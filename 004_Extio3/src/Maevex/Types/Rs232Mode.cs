namespace Maevex.Types
{
    /// <summary>
    /// What a unit's RS-232 port is used for, in the order of the view models' RS232EnableMode.
    /// </summary>
    public enum Rs232Mode
    {
        Disabled,
        Conduit,
        TcpServer,
        Local,
    }
}
