namespace QUALETRO.Types
{
    /// <summary>
    /// AES encryption of a stream, by key length.
    /// </summary>
    public enum AES
    {
        None,
        AES128,
        AES192,
        AES256,
    }
}
