namespace AppCommon.ViewModels
{
    using QUALETRO.Types;

    /// <summary>Delegate to validate an octet of an IP address</summary>
    /// <param name="sender">Object making the request</param>
    /// <param name="octet">Octet in question</param>
    /// <param name="isValid">True if the an octet is valid</param>
    /// <param name="errorContent">Error content to show if an octet is not valid</param>
    public delegate void PartValidationDelegate(IPAddressOctetViewModel sender, int octet, out bool isValid, out string errorContent);
}
