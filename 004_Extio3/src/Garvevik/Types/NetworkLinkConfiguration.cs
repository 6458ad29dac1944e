namespace Garvevik.Types
{
    /// <summary>
    /// Speed and duplex a network link is set to.
    /// </summary>
    public enum NetworkLinkConfiguration
    {
        Automatic,
        At100MbpsFullDuplex,
        At100MbpsHalfDuplex,
        At10MbpsFullDuplex,
        At10MbpsHalfDuplex,
    }
}
