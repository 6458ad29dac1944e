namespace Extio3.Types
{
    /// <summary>
    /// Whether a receiver can connect to a source, and if not why; flags, several reasons can be
    /// combined. Zero (<see cref="Connectable"/>) means no reason prevents the connection.
    /// Explicit values keep stored or transmitted numbers stable.
    /// </summary>
    [System.Flags]
    public enum ConnectableState
    {
        /// <summary>Nothing prevents the connection.</summary>
        Connectable = 0,

        /// <summary>The state is not known yet.</summary>
        Unknown = 0x1,

        /// <summary>The firmware versions of the receiver and the transmitter do not work together.</summary>
        FirmwareVersionMismatch = 0x2,

        /// <summary>The white lists of the receiver and the transmitter do not allow each other.</summary>
        WhiteListMismatch = 0x4,

        /// <summary>The transmitter does not respond.</summary>
        Unresponsive = 0x8,

        /// <summary>The transmitter is no longer seen on the network.</summary>
        Lost = 0x10,

        /// <summary>The transmitter has had no video signal for a long time.</summary>
        LongTimeNoSignal = 0x20,

        /// <summary>The receiver was disconnected by the keep-alive action of the transmitter.</summary>
        KeepAliveKickOut = 0x40,

        /// <summary>The receiver is running a network bandwidth test.</summary>
        ReceiverNetworkBandwidthTest = 0x80,

        /// <summary>The transmitter is running a network bandwidth test.</summary>
        TransmitterNetworkBandwidthTest = 0x100,

        /// <summary>None of the transmitters of the aggregation can be connected to.</summary>
        AggregationAllTxUnconnectable = 0x200,

        /// <summary>The transmitter is in use and does not allow guests.</summary>
        GuestNotAllowed = 0x400,
    }

    /// <summary>
    /// Helpers for <see cref="ConnectableState"/>.
    /// </summary>
    public static class ConnectableStateExtensions
    {
        /// <summary>
        /// Indicates whether no reason prevents the connection.
        /// </summary>
        public static bool IsConnectable(this ConnectableState state)
        {
            return state == ConnectableState.Connectable;
        }
    }
}
