namespace AppCommon.ViewModels
{
    using QUALETRO.Types;

    /// <summary>
    /// Read-only view of a decoder's settings: what can be edited, what is dirty or invalid, and
    /// which components the unit supports.
    /// </summary>
    public interface ISv2DecoderSettingsViewModel
    {
        /// <summary>Gets a value indicating whether this view supports multiple units</summary>
        bool IsMultiUnit { get; }

        /// <summary>Gets a value indicating whether this view has credentials</summary>
        bool HasCredentials { get; }

        /// <summary>Gets a value indicating whether the user has appropriate privilege to modify basic settings on the unit.</summary>
        /// <remarks>
        /// This impacts the capability of the user to edit network and time settings.
        /// </remarks>
        bool HasDoBasicEditPrivilege { get; }

        /// <summary>Gets a value indicating if the network settings are modifiable.</summary>
        bool IsNetworkSettingsModifiable { get; }

        /// <summary>Gets a value indicating if the RS232 settings are modifiable.</summary>
        bool IsRs232SettingsModifiable { get; }

        /// <summary>Gets a value indicating if the date and time settings are modifiable.</summary>
        bool IsDateTimeModifiable { get; }

        /// <summary>Gets a value indicating if the other settings are modifiable.</summary>
        bool IsOtherSettingsModifiable { get; }

        /// <summary>Gets a value indicating if the ens settings are modifiable.</summary>
        bool IsENSSettingsModifiable { get; }

        /// <summary>Gets a value indicating if RS232 settings are dirty.</summary>
        bool IsRs232SettingsDirty { get; }

        /// <summary>Gets a value indicating if date and time settings are dirty.</summary>
        bool IsDateTimeSettingsDirty { get; }

        /// <summary>Gets a value indicating if ENS settings are dirty.</summary>
        bool IsENSSettingsDirty { get; }

        /// <summary>Gets the RS232 setting details</summary>
        Sv2DecRs232SettingsViewModel Rs232SettingsViewModel { get; }

        /// <summary>Gets the Date and time view settings</summary>
        Sv2DecDateTimeViewModel DateTimeViewModel { get; }

        /// <summary>Gets a value indicating if any of the settings in the current unit is invalid.</summary>
        bool HasInvalidSettings { get; }

        /// <summary>Information about the components that are supported by the device</summary>
        UnitComponents UnitComponents { get; }

        /// <summary>Gets a value indicating if unit name shall be used as hostname</summary>
        bool RequestFriendlyNameAsHostname { get; }
    }
}
