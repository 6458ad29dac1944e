namespace QUALETRO.Types
{
    /// <summary>
    /// How a picture is fitted into its region.
    /// </summary>
    public enum ScalingType
    {
        None,
        Keep,
        ScaleToFit,
        Fill,
        Stretch,
    }
}
