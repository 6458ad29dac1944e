namespace QUALETRO.Types.Decoder.SettingsDetails
{
    /// <summary>
    /// Parity check of an RS-232 port.
    /// </summary>
    public enum RS232ParityCheck
    {
        None,
        Odd,
        Even,
        Mark,
        Space,
    }
}
