namespace QUALETRO.Types
{
    /// <summary>
    /// Rotation of a picture.
    /// </summary>
    public enum Pivot
    {
        None,
        Rotate90,
        Rotate180,
        Rotate270,
    }
}
