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

        /// <summary>
        /// A receiver.
        /// </summary>
        Receiver = 0x1,

        /// <summary>
        /// A transmitter.
        /// </summary>
        Transmitter = 0x2,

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
