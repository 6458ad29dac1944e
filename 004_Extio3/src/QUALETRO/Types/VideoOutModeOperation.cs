namespace QUALETRO.Types
{
    /// <summary>
    /// Whether an output takes the mode of its display or a forced one.
    /// </summary>
    public enum VideoOutModeOperation
    {
        VideoOutModeOperationDefault,
        VideoOutModeOperationForced,
    }
}
