namespace Extio3.Types
{
    /// <summary>
    /// What a transmitter asks of the receiver that sent it a keep-alive (RxKeepAliveResponse).
    /// Explicit values keep transmitted numbers stable.
    /// </summary>
    public enum KeepAliveAction
    {
        /// <summary>
        /// Zero: nothing, the connection goes on.
        /// </summary>
        None = 0,
        /// <summary>
        /// The receiver is to disconnect from the transmitter.
        /// </summary>
        Disconnect = 1,
    }
}
