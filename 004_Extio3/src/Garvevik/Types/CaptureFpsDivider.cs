namespace Garvevik.Types
{
    /// <summary>
    /// Divider of the captured frame rate.
    /// </summary>
    public enum CaptureFpsDivider
    {
        Divide_1,
        Divide_2,
        Divide_3,
        Divide_5,
        Divide_6,
        Divide_10,
        Divide_15,
        Divide_30,
    }
}
