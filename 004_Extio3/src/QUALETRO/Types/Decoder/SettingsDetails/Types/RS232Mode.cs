namespace QUALETRO.Types.Decoder.SettingsDetails.Types
{
    /// <summary>
    /// Use of a decoder's RS-232 port.
    /// </summary>
    public enum RS232Mode
    {
        DISABLED,
        CONDUIT,
        TCP
    }
}
