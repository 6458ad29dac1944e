namespace Maevex.Types
{
    /// <summary>
    /// Action asked on a stream.
    /// </summary>
    public enum StreamAction
    {
        Start,
        Stop,
    }
}
