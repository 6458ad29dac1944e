namespace Extio3.Types
{
    /// <summary>
    /// General type of a unit. Explicit values keep stored or transmitted numbers stable. The
    /// values are single bits so that they can be combined into a <see cref="DetailedDeviceType"/>,
    /// which shares them.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Zero, so default-initialized values read as Unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>Same value as <see cref="Unknown"/>.</summary>
        DeviceTypeUnknown = Unknown,

        /// <summary>
        /// A receiver.
        /// </summary>
        Receiver = 0x1,
        /// <summary>Same value as <see cref="Receiver"/>.</summary>
        Rx = Receiver,
        /// <summary>Same value as <see cref="Receiver"/>.</summary>
        RX = Receiver,
        /// <summary>Same value as <see cref="Receiver"/>.</summary>
        RECEIVER = Receiver,
        /// <summary>Same value as <see cref="Receiver"/>.</summary>
        Extio3Rx = Receiver,
        /// <summary>Same value as <see cref="Receiver"/>.</summary>
        EXTIO3RX = Receiver,
        /// <summary>Same value as <see cref="Receiver"/>.</summary>
        Extio3RxUnit = Receiver,

        /// <summary>
        /// A transmitter.
        /// </summary>
        Transmitter = 0x2,
        /// <summary>Same value as <see cref="Transmitter"/>.</summary>
        Tx = Transmitter,
        /// <summary>Same value as <see cref="Transmitter"/>.</summary>
        TX = Transmitter,
        /// <summary>Same value as <see cref="Transmitter"/>.</summary>
        TRANSMITTER = Transmitter,
        /// <summary>Same value as <see cref="Transmitter"/>.</summary>
        Extio3Tx = Transmitter,
        /// <summary>Same value as <see cref="Transmitter"/>.</summary>
        EXTIO3TX = Transmitter,
        /// <summary>Same value as <see cref="Transmitter"/>.</summary>
        Txs = Transmitter,

        /// <summary>
        /// A UC port unit.
        /// </summary>
        UCPort = 0x4,
        /// <summary>
        /// A controller.
        /// </summary>
        Controller = 0x8,
        /// <summary>
        /// A network switch.
        /// </summary>
        Switch = 0x10,
    }
}
