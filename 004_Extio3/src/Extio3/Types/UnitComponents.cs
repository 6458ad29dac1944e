using System;

namespace Extio3.Types
{
    /// <summary>
    /// Optional components of a unit; the settings tied to a component are shown and applied
    /// only when the unit has it.
    /// </summary>
    [Flags]
    public enum UnitComponents
    {
        /// <summary>No optional component.</summary>
        None = 0,

        /// <summary>A power button and power recovery (DisablePowerButton, PowerRecoveryPolicy).</summary>
        Power = 0x1,

        /// <summary>Network power control (EnableWakeOnLan, AllowForceReboot).</summary>
        Network = 0x2,

        /// <summary>HDCP encryption (EnableHdcp).</summary>
        HDCPEncryption = 0x4,
    }
}
