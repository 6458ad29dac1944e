namespace Extio3.Types
{
    /// <summary>
    /// Outputs of a receiver whose transmitter gets the RS-232 port; flags, several can be combined. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    [System.Flags]
    public enum RxRS232Destination
    {
        NONE = 0,
        PhysicalOutput3 = 0x1,
        PhysicalOutput4 = 0x2,
        TILED_LAYOUT = 0x4,
        CONFIGURED_DISPLAY_OUTPUT_BREAK = 0x8,
        CONFIGURED_DISPLAY_OUTPUT_BREAK_AWARE = 0x10,
        EXTENDED_CONTENT_BREAK = 0x20,
        EXTENDED_CONTENT_BREAK_AWARE = 0x40,
    }
}
