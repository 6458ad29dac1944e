namespace Extio3.Types
{
    /// <summary>
    /// Which secret of a unit the ModifyDeviceSecretRequest request sets or removes. Explicit
    /// values keep transmitted numbers stable.
    /// </summary>
    public enum DeviceSecretType
    {
        /// <summary>
        /// The primary secret of the unit.
        /// </summary>
        ExtioPrimary = 0,
    }
}
