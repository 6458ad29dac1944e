namespace QUALETRO.Types
{
    /// <summary>
    /// Who opens an SRT connection.
    /// </summary>
    public enum SrtConnectionMode
    {
        Caller,
        Listener,
        Rendezvous,
    }
}
