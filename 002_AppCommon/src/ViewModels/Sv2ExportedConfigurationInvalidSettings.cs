namespace AppCommon.ViewModels
{
    using System;

    /// <summary>Invalid export settings</summary>
    [Flags]
    public enum Sv2ExportedConfigurationInvalidSettings : int
    {
        /// <summary>No invalid settings</summary>
        None = 0x0000,

        /// <summary>Invalid settings</summary>
        Settings_Invalid = 0x0001,

        /// <summary>Invalid pipeline settings</summary>
        Pipeline_Invalid = 0x0002,

        /// <summary>RS232 is not supported on this device</summary>
        RS232_NotSupported = 0x0004,

        /// <summary>Local preview is not supported on this device</summary>
        LocalPreview_NotSupported = 0x0008,

        /// <summary>Power recovery is not supported on this device</summary>
        PowerRecoveryPolicy_NotSupported = 0x0010,

        /// <summary>Wake on lan is not supported on this device</summary>
        WakeOnLan_NotSupported = 0x0020,

        /// <summary>Number of video inputs exceeds number of supported modules on the device.</summary>
        VideoCapture_ModuleCountHigh = 0x0040,

        /// <summary>Number of analog audio inputs exceeds the number of analog audio capture modules on the device.</summary>
        AnalogAudioCapture_ModuleCountHigh = 0x0080,

        /// <summary>Number of microphone inputs exceeds the number of microphone capture modules on the device.</summary>
        MicrophoneCapture_ModuleCountHigh = 0x0100,

        /// <summary>Number of analog audio outputs exceeds the number of audio output modules on the device.</summary>
        AnalogAudioOutput_ModuleCountHigh = 0x0200,

        /// <summary>Audio is disabled on this device</summary>
        Audio_DisabledOnDevice = 0x0400,

        /// <summary>Audio is not supported on this device</summary>
        Audio_NotSupported = 0x0800,

        /// <summary>Configuration is not supported on this device</summary>
        Configuration_NotSupported = 0x1000,

        /// <summary>Audio support mode is not compatible with the target device.</summary>
        AudioSupportModeNotCompatible = 0x2000,

        /// <summary>HDCP Configuration is not supported on this device</summary>
        HDCP_NotSupported = 0x4000
    }
}
