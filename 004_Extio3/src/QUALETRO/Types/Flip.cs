namespace QUALETRO.Types
{
    /// <summary>
    /// Mirroring of a picture.
    /// </summary>
    public enum Flip
    {
        None,
        Horizontal,
        Vertical,
        Both,
    }
}
