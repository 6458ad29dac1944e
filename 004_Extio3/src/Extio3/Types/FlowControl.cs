namespace Extio3.Types
{
    /// <summary>
    /// Flow control of an RS-232 port. Explicit values keep stored or transmitted numbers stable.
    /// </summary>
    public enum FlowControl
    {
        /// <summary>No flow control.</summary>
        None = 0,

        /// <summary>Hardware flow control through the RTS and CTS lines.</summary>
        RtsCts = 1,
    }
}
