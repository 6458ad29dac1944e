using System;

namespace QUALETRO.Types
{
    /// <summary>
    /// Hardware components a unit has.
    /// </summary>
    [Flags]
    public enum UnitComponents
    {
        None = 0,
        Network1 = 1,
        Network2 = 2,
        RS232 = 4,
        AV = 8,
        CEC = 16,
        IR = 32,
        Ethernet = 64,
        HDCP = 128,
        Capture4K60_422 = 256,
    }
}
