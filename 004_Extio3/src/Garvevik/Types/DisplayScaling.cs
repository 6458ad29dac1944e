namespace Garvevik.Types
{
    /// <summary>
    /// How a decoded picture is fitted to the display.
    /// </summary>
    public enum DisplayScaling
    {
        Stretch,
        Fill,
        Center,
    }
}
