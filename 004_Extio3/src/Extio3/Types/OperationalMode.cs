namespace Extio3.Types
{
    /// <summary>
    /// Mode in which a unit operates on the network, as reported in
    /// <see cref="CommonInformation.OperationalMode"/>. Explicit values keep stored or transmitted
    /// numbers stable.
    /// </summary>
    public enum OperationalMode
    {
        /// <summary>
        /// Zero, so default-initialized values read as Unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Ordinary receiver on the local network.
        /// </summary>
        Receiver = 1,
        /// <summary>
        /// Receiver that also forwards what it receives.
        /// </summary>
        CasterReceiver = 2,
        /// <summary>
        /// Connected over one WAN link.
        /// </summary>
        SingleWan = 3,
        /// <summary>
        /// Connected over two WAN links.
        /// </summary>
        DualWan = 4,
        /// <summary>
        /// Local network carried over a WAN.
        /// </summary>
        LAN_Over_WAN = 5,
        /// <summary>
        /// Receives on its WAN side and transmits on its LAN side.
        /// </summary>
        WAN_Side_Receives_LAN_Side_Transmits = 6,
        /// <summary>
        /// Stands by as the backup of another unit.
        /// </summary>
        RedundancyBackup = 7,
    }

    /// <summary>
    /// Temporary mode a unit is in, as reported in
    /// <see cref="CommonInformation.TemporaryOperationalMode"/>.
    /// </summary>
    public enum TemporaryOperationalMode
    {
        /// <summary>
        /// Zero: no temporary mode.
        /// </summary>
        None = 0,
        /// <summary>
        /// A network bandwidth test runs.
        /// </summary>
        NetworkBandwidthTest = 1,
    }
}
