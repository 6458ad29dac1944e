namespace QUALETRO.Types
{
    /// <summary>
    /// How a frame rate divider applies to a source; NotApplicable when the source takes none.
    /// </summary>
    public enum FrameRateDividerMode
    {
        NotApplicable,
        Divide1,
        Divide2,
        Divide3,
        Divide4,
        Divide5,
        Divide6,
    }
}
