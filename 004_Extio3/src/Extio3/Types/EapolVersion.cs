namespace Extio3.Types
{
    /// <summary>
    /// Version of the EAPOL protocol (802.1X authentication) a unit uses.
    /// </summary>
    public enum EapolVersion
    {
        EAPOLv1 = 1,
        EAPOLv2 = 2,
    }
}
