namespace Maevex.Types
{
    /// <summary>
    /// Streams a decoder decodes.
    /// </summary>
    public enum DecodeStreamId
    {
        Stream0,
    }
}
