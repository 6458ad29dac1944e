namespace QUALETRO.Types
{
    /// <summary>
    /// Whether an output takes the pixel format of its display or a forced one.
    /// </summary>
    public enum PixelFormatModeOperation
    {
        PixelFormatModeOperationDefault,
        PixelFormatModeOperationForced,
    }
}
