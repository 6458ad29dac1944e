namespace AppCommon {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resource {
        
        public static string DeviceAccessibilityFoundByUpnp {
            get {
                return ResourceManager.GetString("DeviceAccessibilityFoundByUpnp", resourceCulture);
            }
        }
        
        public static string DeviceAccessibilityLost {
            get {
                return ResourceManager.GetString("DeviceAccessibilityLost", resourceCulture);
            }
        }
        
        public static string DeviceAccessibilityRemoved {
            get {
                return ResourceManager.GetString("DeviceAccessibilityRemoved", resourceCulture);
            }
        }
        
        public static string DeviceAuditsDownloadedResultFormat {
            get {
                return ResourceManager.GetString("DeviceAuditsDownloadedResultFormat", resourceCulture);
            }
        }
        
        public static string DeviceLogsDownloadedResultFormat {
            get {
                return ResourceManager.GetString("DeviceLogsDownloadedResultFormat", resourceCulture);
            }
        }
        
        public static string Devices {
            get {
                return ResourceManager.GetString("Devices", resourceCulture);
            }
        }
        
        public static string DeviceSecretValididy_InvalidCharacter {
            get {
                return ResourceManager.GetString("DeviceSecretValididy_InvalidCharacter", resourceCulture);
            }
        }
        
        public static string DeviceSecretValididy_Length {
            get {
                return ResourceManager.GetString("DeviceSecretValididy_Length", resourceCulture);
            }
        }
        
        public static string DeviceSecretValididy_NoError {
            get {
                return ResourceManager.GetString("DeviceSecretValididy_NoError", resourceCulture);
            }
        }
        
        public static string DeviceSecretValididy_StringIsEmpty {
            get {
                return ResourceManager.GetString("DeviceSecretValididy_StringIsEmpty", resourceCulture);
            }
        }
        
        public static string DeviceSecretValididy_Uninitialized {
            get {
                return ResourceManager.GetString("DeviceSecretValididy_Uninitialized", resourceCulture);
            }
        }
        
        public static string DeviceSecretValididy_Whitespace {
            get {
                return ResourceManager.GetString("DeviceSecretValididy_Whitespace", resourceCulture);
            }
        }
        
        public static string DeviceSettingsUpdated {
            get {
                return ResourceManager.GetString("DeviceSettingsUpdated", resourceCulture);
            }
        }
        
        public static string DeviceStartStopFailed {
            get {
                return ResourceManager.GetString("DeviceStartStopFailed", resourceCulture);
            }
        }
        
        public static string DeviceStateAwaitingConnection {
            get {
                return ResourceManager.GetString("DeviceStateAwaitingConnection", resourceCulture);
            }
        }
        
        public static string DeviceStateConnecting {
            get {
                return ResourceManager.GetString("DeviceStateConnecting", resourceCulture);
            }
        }
        
        public static string DeviceStateDecoding {
            get {
                return ResourceManager.GetString("DeviceStateDecoding", resourceCulture);
            }
        }
        
        public static string DeviceStateEncoding {
            get {
                return ResourceManager.GetString("DeviceStateEncoding", resourceCulture);
            }
        }
        
        public static string DeviceStateInitializing {
            get {
                return ResourceManager.GetString("DeviceStateInitializing", resourceCulture);
            }
        }
        
        public static string DeviceStateLocalDecoding {
            get {
                return ResourceManager.GetString("DeviceStateLocalDecoding", resourceCulture);
            }
        }
        
        public static string DeviceStateReady {
            get {
                return ResourceManager.GetString("DeviceStateReady", resourceCulture);
            }
        }
        
        public static string DeviceStateRecording {
            get {
                return ResourceManager.GetString("DeviceStateRecording", resourceCulture);
            }
        }
        
        public static string DeviceStateTryConnecting {
            get {
                return ResourceManager.GetString("DeviceStateTryConnecting", resourceCulture);
            }
        }
        
        public static string DeviceType_Receiver {
            get {
                return ResourceManager.GetString("DeviceType_Receiver", resourceCulture);
            }
        }
        
        public static string DeviceType_Transmitter {
            get {
                return ResourceManager.GetString("DeviceType_Transmitter", resourceCulture);
            }
        }
        
        public static string DialogErrorTitle {
            get {
                return ResourceManager.GetString("DialogErrorTitle", resourceCulture);
            }
        }
        
        public static string DialogTitle {
            get {
                return ResourceManager.GetString("DialogTitle", resourceCulture);
            }
        }
        
        public static string DisableIdentifyBoardLEDTitle {
            get {
                return ResourceManager.GetString("DisableIdentifyBoardLEDTitle", resourceCulture);
            }
        }
        
        public static string DisplayOutputPort_Both {
            get {
                return ResourceManager.GetString("DisplayOutputPort_Both", resourceCulture);
            }
        }
        
        public static string DisplayOutputPort_Hdmi {
            get {
                return ResourceManager.GetString("DisplayOutputPort_Hdmi", resourceCulture);
            }
        }
        
        public static string DisplayOutputPort_None {
            get {
                return ResourceManager.GetString("DisplayOutputPort_None", resourceCulture);
            }
        }
        
        public static string DisplayOutputPort_Vga {
            get {
                return ResourceManager.GetString("DisplayOutputPort_Vga", resourceCulture);
            }
        }
        
        public static string DisplayRegionAudioSourceFormat {
            get {
                return ResourceManager.GetString("DisplayRegionAudioSourceFormat", resourceCulture);
            }
        }
        
        public static string DisplayScaling_Center {
            get {
                return ResourceManager.GetString("DisplayScaling_Center", resourceCulture);
            }
        }
        
        public static string DisplayScaling_Fill {
            get {
                return ResourceManager.GetString("DisplayScaling_Fill", resourceCulture);
            }
        }
        
        public static string DisplayScaling_Stretch {
            get {
                return ResourceManager.GetString("DisplayScaling_Stretch", resourceCulture);
            }
        }

        public static string DownloadAuditsTitle {
            get {
                return ResourceManager.GetString("DownloadAuditsTitle", resourceCulture);
            }
        }

        public static string DownloadLogs {
            get {
                return ResourceManager.GetString("DownloadLogs", resourceCulture);
            }
        }

        public static string DownloadLogsTitle {
            get {
                return ResourceManager.GetString("DownloadLogsTitle", resourceCulture);
            }
        }
        
        public static string EdidManagement {
            get {
                return ResourceManager.GetString("EdidManagement", resourceCulture);
            }
        }
        
        public static string EdidManagement_ExternalSettingsChangesDetailsFormat {
            get {
                return ResourceManager.GetString("EdidManagement_ExternalSettingsChangesDetailsFormat", resourceCulture);
            }
        }
        
        public static string EdidManagement_ExternalSettingsChangesMessage {
            get {
                return ResourceManager.GetString("EdidManagement_ExternalSettingsChangesMessage", resourceCulture);
            }
        }
        
        public static string EdidManagement_InvalidEdid_Details {
            get {
                return ResourceManager.GetString("EdidManagement_InvalidEdid_Details", resourceCulture);
            }
        }
        
        public static string EdidManagement_InvalidEdid_Message {
            get {
                return ResourceManager.GetString("EdidManagement_InvalidEdid_Message", resourceCulture);
            }
        }

        public static string EdidManagement_UnableToOpenDetails {
            get {
                return ResourceManager.GetString("EdidManagement_UnableToOpenDetails", resourceCulture);
            }
        }
        
        public static string EdidManagement_UnableToOpenMsg {
            get {
                return ResourceManager.GetString("EdidManagement_UnableToOpenMsg", resourceCulture);
            }
        }
        
        public static string EmptyValue {
            get {
                return ResourceManager.GetString("EmptyValue", resourceCulture);
            }
        }
        
        public static string EnableIdentifyBoardLEDTitle {
            get {
                return ResourceManager.GetString("EnableIdentifyBoardLEDTitle", resourceCulture);
            }
        }
        
        public static string EncoderBitRateValidRangeMultipleFormat {
            get {
                return ResourceManager.GetString("EncoderBitRateValidRangeMultipleFormat", resourceCulture);
            }
        }
        
        public static string EncoderState_AwaitingConnection {
            get {
                return ResourceManager.GetString("EncoderState_AwaitingConnection", resourceCulture);
            }
        }
        
        public static string EncoderState_Encoding {
            get {
                return ResourceManager.GetString("EncoderState_Encoding", resourceCulture);
            }
        }
        
        public static string EncoderState_Initializing {
            get {
                return ResourceManager.GetString("EncoderState_Initializing", resourceCulture);
            }
        }

        public static string EncoderState_Ready {
            get {
                return ResourceManager.GetString("EncoderState_Ready", resourceCulture);
            }
        }
        
        public static string EncoderState_Recoding {
            get {
                return ResourceManager.GetString("EncoderState_Recoding", resourceCulture);
            }
        }
        
        public static string EncodingPreset_BetterQuality {
            get {
                return ResourceManager.GetString("EncodingPreset_BetterQuality", resourceCulture);
            }
        }
        
        public static string EncodingPreset_BetterSpeed {
            get {
                return ResourceManager.GetString("EncodingPreset_BetterSpeed", resourceCulture);
            }
        }
        
        public static string EncodingQualityLevel_High {
            get {
                return ResourceManager.GetString("EncodingQualityLevel_High", resourceCulture);
            }
        }
        
        public static string EncodingQualityLevel_Low {
            get {
                return ResourceManager.GetString("EncodingQualityLevel_Low", resourceCulture);
            }
        }
        
        public static string EncodingQualityLevel_Mid {
            get {
                return ResourceManager.GetString("EncodingQualityLevel_Mid", resourceCulture);
            }
        }
        
        public static string EncodingQualityLevel_VeryHigh {
            get {
                return ResourceManager.GetString("EncodingQualityLevel_VeryHigh", resourceCulture);
            }
        }
        
        public static string EraseLogs_ConfirmMultipleDevicesFormat {
            get {
                return ResourceManager.GetString("EraseLogs_ConfirmMultipleDevicesFormat", resourceCulture);
            }
        }
        
        public static string EraseLogs_ConfirmOneDeviceFormat {
            get {
                return ResourceManager.GetString("EraseLogs_ConfirmOneDeviceFormat", resourceCulture);
            }
        }
        
        public static string EraseLogs_Title {
            get {
                return ResourceManager.GetString("EraseLogs_Title", resourceCulture);
            }
        }
        
        public static string Error_FileMustBeLocalToPC {
            get {
                return ResourceManager.GetString("Error_FileMustBeLocalToPC", resourceCulture);
            }
        }
        
        public static string Error_ImageFileInvalid {
            get {
                return ResourceManager.GetString("Error_ImageFileInvalid", resourceCulture);
            }
        }
        
        public static string Error_ImageFileInvalid_Details {
            get {
                return ResourceManager.GetString("Error_ImageFileInvalid_Details", resourceCulture);
            }
        }
        
        public static string Error_NotEnoughSpaceOnDevice {
            get {
                return ResourceManager.GetString("Error_NotEnoughSpaceOnDevice", resourceCulture);
            }
        }
        
        public static string ErrorOnSomeDevices {
            get {
                return ResourceManager.GetString("ErrorOnSomeDevices", resourceCulture);
            }
        }
        
        public static string ExportConnectionStrings_Error {
            get {
                return ResourceManager.GetString("ExportConnectionStrings_Error", resourceCulture);
            }
        }
        
        public static string ExportConnectionStringsTitle {
            get {
                return ResourceManager.GetString("ExportConnectionStringsTitle", resourceCulture);
            }
        }
        
        public static string ExportDeviceSettingsToFileTitle {
            get {
                return ResourceManager.GetString("ExportDeviceSettingsToFileTitle", resourceCulture);
            }
        }
        
        public static string ExportEdid_FileType_DisplayName {
            get {
                return ResourceManager.GetString("ExportEdid_FileType_DisplayName", resourceCulture);
            }
        }
        
        public static string ExportEdid_FileType_Extensions {
            get {
                return ResourceManager.GetString("ExportEdid_FileType_Extensions", resourceCulture);
            }
        }
        
        public static string ExportEdid_Title {
            get {
                return ResourceManager.GetString("ExportEdid_Title", resourceCulture);
            }
        }
        
        public static string ExportEdidResult {
            get {
                return ResourceManager.GetString("ExportEdidResult", resourceCulture);
            }
        }
        
        public static string ExportExtioStreamAddresses_ResultFormat {
            get {
                return ResourceManager.GetString("ExportExtioStreamAddresses_ResultFormat", resourceCulture);
            }
        }
        
        public static string ExportExtioStreamAddresses_Title {
            get {
                return ResourceManager.GetString("ExportExtioStreamAddresses_Title", resourceCulture);
            }
        }
        
        public static string ExportSettings_Title {
            get {
                return ResourceManager.GetString("ExportSettings_Title", resourceCulture);
            }
        }
        
        public static string ExportSettingsFailed {
            get {
                return ResourceManager.GetString("ExportSettingsFailed", resourceCulture);
            }
        }
        
        public static string ExportSettingsResultFormat {
            get {
                return ResourceManager.GetString("ExportSettingsResultFormat", resourceCulture);
            }
        }
        
        public static string ExternalStorage_LabelFormat {
            get {
                return ResourceManager.GetString("ExternalStorage_LabelFormat", resourceCulture);
            }
        }
        
        public static string ExternalStorage_NotConnected_Label {
            get {
                return ResourceManager.GetString("ExternalStorage_NotConnected_Label", resourceCulture);
            }
        }
        
        public static string FilenameInvalidChars {
            get {
                return ResourceManager.GetString("FilenameInvalidChars", resourceCulture);
            }
        }
        
        public static string FilterMethod_All {
            get {
                return ResourceManager.GetString("FilterMethod_All", resourceCulture);
            }
        }
        
        public static string FilterMethod_ByGroups {
            get {
                return ResourceManager.GetString("FilterMethod_ByGroups", resourceCulture);
            }
        }
        
        public static string FilterMethod_ByKeyword {
            get {
                return ResourceManager.GetString("FilterMethod_ByKeyword", resourceCulture);
            }
        }
        
        public static string FilterMethod_SelectedOnly {
            get {
                return ResourceManager.GetString("FilterMethod_SelectedOnly", resourceCulture);
            }
        }
        
        public static string FilterSourcesList_FilterAllTransmitters {
            get {
                return ResourceManager.GetString("FilterSourcesList_FilterAllTransmitters", resourceCulture);
            }
        }
        
        public static string FilterSourcesList_FilterConnectedSources {
            get {
                return ResourceManager.GetString("FilterSourcesList_FilterConnectedSources", resourceCulture);
            }
        }
        
        public static string FilterSourcesList_FilterIncompleteAggregations {
            get {
                return ResourceManager.GetString("FilterSourcesList_FilterIncompleteAggregations", resourceCulture);
            }
        }
        
        public static string FilterSourcesList_NoFilter {
            get {
                return ResourceManager.GetString("FilterSourcesList_NoFilter", resourceCulture);
            }
        }
        
        public static string FirmwareNotSupportedMessage {
            get {
                return ResourceManager.GetString("FirmwareNotSupportedMessage", resourceCulture);
            }
        }
        
        public static string FirstBoot_AdminMessageNo {
            get {
                return ResourceManager.GetString("FirstBoot_AdminMessageNo", resourceCulture);
            }
        }
        
        public static string FirstBoot_AdminMessageYes {
            get {
                return ResourceManager.GetString("FirstBoot_AdminMessageYes", resourceCulture);
            }
        }
        
        public static string FirstBoot_AdminQuestion {
            get {
                return ResourceManager.GetString("FirstBoot_AdminQuestion", resourceCulture);
            }
        }
        
        public static string FixedEdidOnTxInputsMessage {
            get {
                return ResourceManager.GetString("FixedEdidOnTxInputsMessage", resourceCulture);
            }
        }
        
        public static string Flip_BothAxis {
            get {
                return ResourceManager.GetString("Flip_BothAxis", resourceCulture);
            }
        }
        
        public static string Flip_Horizontal {
            get {
                return ResourceManager.GetString("Flip_Horizontal", resourceCulture);
            }
        }
        
        public static string Flip_None {
            get {
                return ResourceManager.GetString("Flip_None", resourceCulture);
            }
        }
        
        public static string Flip_Vertical {
            get {
                return ResourceManager.GetString("Flip_Vertical", resourceCulture);
            }
        }
        
        public static string FlowControl_RtsCts {
            get {
                return ResourceManager.GetString("FlowControl_RtsCts", resourceCulture);
            }
        }
        
        public static string FolderToDownloadLogsNotFound {
            get {
                return ResourceManager.GetString("FolderToDownloadLogsNotFound", resourceCulture);
            }
        }
        
        public static string ForcedReboot_MustBeEnabled {
            get {
                return ResourceManager.GetString("ForcedReboot_MustBeEnabled", resourceCulture);
            }
        }
        
        public static string ForceReboot {
            get {
                return ResourceManager.GetString("ForceReboot", resourceCulture);
            }
        }
        
        public static string FrameSizeHeightLimitFormat {
            get {
                return ResourceManager.GetString("FrameSizeHeightLimitFormat", resourceCulture);
            }
        }
        
        public static string FrameSizeHeightMultipleFormat {
            get {
                return ResourceManager.GetString("FrameSizeHeightMultipleFormat", resourceCulture);
            }
        }
        
        public static string FrameSizeWidthLimitFormat {
            get {
                return ResourceManager.GetString("FrameSizeWidthLimitFormat", resourceCulture);
            }
        }
        
        public static string FrameSizeWidthMultipleFormat {
            get {
                return ResourceManager.GetString("FrameSizeWidthMultipleFormat", resourceCulture);
            }
        }
        
        public static string FWMismatch_WarningFormat {
            get {
                return ResourceManager.GetString("FWMismatch_WarningFormat", resourceCulture);
            }
        }
        
        public static string GigabitsPerSecond {
            get {
                return ResourceManager.GetString("GigabitsPerSecond", resourceCulture);
            }
        }
        
        public static string GroupContextItem_CopyGroupsListIP {
            get {
                return ResourceManager.GetString("GroupContextItem_CopyGroupsListIP", resourceCulture);
            }
        }
        
        public static string GroupFilterDescription_All {
            get {
                return ResourceManager.GetString("GroupFilterDescription_All", resourceCulture);
            }
        }
        
        public static string GroupFilterDescription_None {
            get {
                return ResourceManager.GetString("GroupFilterDescription_None", resourceCulture);
            }
        }
        
        public static string GroupFilterDescription_SomeFormat {
            get {
                return ResourceManager.GetString("GroupFilterDescription_SomeFormat", resourceCulture);
            }
        }
        
        public static string GuestConnectionConstraint_GuestsAllowed {
            get {
                return ResourceManager.GetString("GuestConnectionConstraint_GuestsAllowed", resourceCulture);
            }
        }
        
        public static string GuestConnectionConstraint_GuestsAllowedWithUsb {
            get {
                return ResourceManager.GetString("GuestConnectionConstraint_GuestsAllowedWithUsb", resourceCulture);
            }
        }
        
        public static string GuestConnectionConstraint_NoGuest {
            get {
                return ResourceManager.GetString("GuestConnectionConstraint_NoGuest", resourceCulture);
            }
        }
        
        public static string HeadphoneIdentifier {
            get {
                return ResourceManager.GetString("HeadphoneIdentifier", resourceCulture);
            }
        }
        
        public static string HIDPreConnectionMaximumReached_Tooltip {
            get {
                return ResourceManager.GetString("HIDPreConnectionMaximumReached_Tooltip", resourceCulture);
            }
        }
        
        public static string HIDPreConnectionThresholdReached_Tooltip {
            get {
                return ResourceManager.GetString("HIDPreConnectionThresholdReached_Tooltip", resourceCulture);
            }
        }
        
        public static string Hotkey_Empty {
            get {
                return ResourceManager.GetString("Hotkey_Empty", resourceCulture);
            }
        }
        
        public static string IGMPv3_Auto {
            get {
                return ResourceManager.GetString("IGMPv3_Auto", resourceCulture);
            }
        }
        
        public static string IGMPv3_Off {
            get {
                return ResourceManager.GetString("IGMPv3_Off", resourceCulture);
            }
        }
        
        public static string ImportDeviceSettingsFromFile_IncompatibleDetails {
            get {
                return ResourceManager.GetString("ImportDeviceSettingsFromFile_IncompatibleDetails", resourceCulture);
            }
        }
        
        public static string ImportDeviceSettingsFromFile_IncompatibleMsg {
            get {
                return ResourceManager.GetString("ImportDeviceSettingsFromFile_IncompatibleMsg", resourceCulture);
            }
        }
        
        public static string ImportDeviceSettingsFromFileTitle {
            get {
                return ResourceManager.GetString("ImportDeviceSettingsFromFileTitle", resourceCulture);
            }
        }
        
        public static string ImportSettings_FileType_DisplayName {
            get {
                return ResourceManager.GetString("ImportSettings_FileType_DisplayName", resourceCulture);
            }
        }
        
        public static string ImportSettings_FileType_Extensions {
            get {
                return ResourceManager.GetString("ImportSettings_FileType_Extensions", resourceCulture);
            }
        }
        
        public static string ImportUsersDetailsFormat {
            get {
                return ResourceManager.GetString("ImportUsersDetailsFormat", resourceCulture);
            }
        }
        
        public static string ImportUsersMessage {
            get {
                return ResourceManager.GetString("ImportUsersMessage", resourceCulture);
            }
        }
        
        public static string Input {
            get {
                return ResourceManager.GetString("Input", resourceCulture);
            }
        }
        
        public static string InputIdentifierDefaultFormat {
            get {
                return ResourceManager.GetString("InputIdentifierDefaultFormat", resourceCulture);
            }
        }
        
        public static string InputStatisticsViewModel_InputFormat {
            get {
                return ResourceManager.GetString("InputStatisticsViewModel_InputFormat", resourceCulture);
            }
        }

        public static string InvalidCredentials {
            get {
                return ResourceManager.GetString("InvalidCredentials", resourceCulture);
            }
        }
        
        public static string InvalidData {
            get {
                return ResourceManager.GetString("InvalidData", resourceCulture);
            }
        }
        
        public static string InvalidDomainUserName {
            get {
                return ResourceManager.GetString("InvalidDomainUserName", resourceCulture);
            }
        }
        
        public static string InvalidProperty_AddressNotInSubnet {
            get {
                return ResourceManager.GetString("InvalidProperty_AddressNotInSubnet", resourceCulture);
            }
        }
        
        public static string InvalidProperty_AudioBitrate_BelowMin {
            get {
                return ResourceManager.GetString("InvalidProperty_AudioBitrate_BelowMin", resourceCulture);
            }
        }
        
        public static string InvalidProperty_BadMulticastAddressIPv4 {
            get {
                return ResourceManager.GetString("InvalidProperty_BadMulticastAddressIPv4", resourceCulture);
            }
        }
        
        public static string InvalidProperty_BadMulticastAddressIPv6 {
            get {
                return ResourceManager.GetString("InvalidProperty_BadMulticastAddressIPv6", resourceCulture);
            }
        }
        
        public static string InvalidProperty_BasePort_AlreadyInUse {
            get {
                return ResourceManager.GetString("InvalidProperty_BasePort_AlreadyInUse", resourceCulture);
            }
        }
        
        public static string InvalidProperty_BasePort_BadGranularity {
            get {
                return ResourceManager.GetString("InvalidProperty_BasePort_BadGranularity", resourceCulture);
            }
        }
        
        public static string InvalidProperty_BasePort_OutOfRange {
            get {
                return ResourceManager.GetString("InvalidProperty_BasePort_OutOfRange", resourceCulture);
            }
        }
        
        public static string InvalidProperty_ContentTypesUsage_NoAudioSource {
            get {
                return ResourceManager.GetString("InvalidProperty_ContentTypesUsage_NoAudioSource", resourceCulture);
            }
        }
        
        public static string InvalidProperty_Decoding_CroppingHeight_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_Decoding_CroppingHeight_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_Decoding_CroppingLeft_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_Decoding_CroppingLeft_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_Decoding_CroppingTop_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_Decoding_CroppingTop_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_Decoding_CroppingWidth_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_Decoding_CroppingWidth_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_Decoding_StreamAddress_Empty {
            get {
                return ResourceManager.GetString("InvalidProperty_Decoding_StreamAddress_Empty", resourceCulture);
            }
        }
        
        public static string InvalidProperty_DelayedDuration_InvalidDuration {
            get {
                return ResourceManager.GetString("InvalidProperty_DelayedDuration_InvalidDuration", resourceCulture);
            }
        }
        
        public static string InvalidProperty_DuplicatedAddesses {
            get {
                return ResourceManager.GetString("InvalidProperty_DuplicatedAddesses", resourceCulture);
            }
        }
        
        public static string InvalidProperty_DuplicatedMulticastAddress {
            get {
                return ResourceManager.GetString("InvalidProperty_DuplicatedMulticastAddress", resourceCulture);
            }
        }
        
        public static string InvalidProperty_EncodingSizeHeight_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_EncodingSizeHeight_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_EncodingSizeWidth_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_EncodingSizeWidth_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_FileNamePrefix_InvalidChar {
            get {
                return ResourceManager.GetString("InvalidProperty_FileNamePrefix_InvalidChar", resourceCulture);
            }
        }
        
        public static string InvalidProperty_FileNamePrefix_TooLong {
            get {
                return ResourceManager.GetString("InvalidProperty_FileNamePrefix_TooLong", resourceCulture);
            }
        }
        
        public static string InvalidProperty_FrameHeight {
            get {
                return ResourceManager.GetString("InvalidProperty_FrameHeight", resourceCulture);
            }
        }
        
        public static string InvalidProperty_FrameWidth {
            get {
                return ResourceManager.GetString("InvalidProperty_FrameWidth", resourceCulture);
            }
        }
        
        public static string InvalidProperty_FriendlyName {
            get {
                return ResourceManager.GetString("InvalidProperty_FriendlyName", resourceCulture);
            }
        }
        
        public static string InvalidProperty_FriendlyName_Empty {
            get {
                return ResourceManager.GetString("InvalidProperty_FriendlyName_Empty", resourceCulture);
            }
        }
        
        public static string InvalidProperty_FriendlyName_InvalidChar {
            get {
                return ResourceManager.GetString("InvalidProperty_FriendlyName_InvalidChar", resourceCulture);
            }
        }
        
        public static string InvalidProperty_GroupName_Empty {
            get {
                return ResourceManager.GetString("InvalidProperty_GroupName_Empty", resourceCulture);
            }
        }
        
        public static string InvalidProperty_H264Level {
            get {
                return ResourceManager.GetString("InvalidProperty_H264Level", resourceCulture);
            }
        }
        
        public static string InvalidProperty_HDMIInputName {
            get {
                return ResourceManager.GetString("InvalidProperty_HDMIInputName", resourceCulture);
            }
        }
        
        public static string InvalidProperty_IFrameInterval {
            get {
                return ResourceManager.GetString("InvalidProperty_IFrameInterval", resourceCulture);
            }
        }
        
        public static string InvalidProperty_IFrameInterval_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_IFrameInterval_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_InvalidDnsAddresses {
            get {
                return ResourceManager.GetString("InvalidProperty_InvalidDnsAddresses", resourceCulture);
            }
        }
        
        public static string InvalidProperty_InvalidEapolVersion {
            get {
                return ResourceManager.GetString("InvalidProperty_InvalidEapolVersion", resourceCulture);
            }
        }
        
        public static string InvalidProperty_InvalidMtu {
            get {
                return ResourceManager.GetString("InvalidProperty_InvalidMtu", resourceCulture);
            }
        }
        
        public static string InvalidProperty_InvalidServerAddress {
            get {
                return ResourceManager.GetString("InvalidProperty_InvalidServerAddress", resourceCulture);
            }
        }
        
        public static string InvalidProperty_InvalidServerPort {
            get {
                return ResourceManager.GetString("InvalidProperty_InvalidServerPort", resourceCulture);
            }
        }
        
        public static string InvalidProperty_InvalidStaticIpv4Address {
            get {
                return ResourceManager.GetString("InvalidProperty_InvalidStaticIpv4Address", resourceCulture);
            }
        }
        
        public static string InvalidProperty_InvalidStaticIpv4Gateway {
            get {
                return ResourceManager.GetString("InvalidProperty_InvalidStaticIpv4Gateway", resourceCulture);
            }
        }
        
        public static string InvalidProperty_InvalidStaticIpv4NetMask {
            get {
                return ResourceManager.GetString("InvalidProperty_InvalidStaticIpv4NetMask", resourceCulture);
            }
        }
        
        public static string InvalidProperty_InvalidStaticIpv6Gateway {
            get {
                return ResourceManager.GetString("InvalidProperty_InvalidStaticIpv6Gateway", resourceCulture);
            }
        }
        
        public static string InvalidProperty_KeyCombinationDuplicated {
            get {
                return ResourceManager.GetString("InvalidProperty_KeyCombinationDuplicated", resourceCulture);
            }
        }
        
        public static string InvalidProperty_KeyCombinationNotSet {
            get {
                return ResourceManager.GetString("InvalidProperty_KeyCombinationNotSet", resourceCulture);
            }
        }
        
        public static string InvalidProperty_KeyCombinationNotValid {
            get {
                return ResourceManager.GetString("InvalidProperty_KeyCombinationNotValid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_MaxFileDuration_InvalidDuration {
            get {
                return ResourceManager.GetString("InvalidProperty_MaxFileDuration_InvalidDuration", resourceCulture);
            }
        }
        
        public static string InvalidProperty_MulticastAddress_InvalidFormat {
            get {
                return ResourceManager.GetString("InvalidProperty_MulticastAddress_InvalidFormat", resourceCulture);
            }
        }
        
        public static string InvalidProperty_MulticastAddress_InvalidRange {
            get {
                return ResourceManager.GetString("InvalidProperty_MulticastAddress_InvalidRange", resourceCulture);
            }
        }
        
        public static string InvalidProperty_NtpServerUrl_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_NtpServerUrl_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_NtpUrl_Empty {
            get {
                return ResourceManager.GetString("InvalidProperty_NtpUrl_Empty", resourceCulture);
            }
        }
        
        public static string InvalidProperty_PathSuffix_AlreadyInUse {
            get {
                return ResourceManager.GetString("InvalidProperty_PathSuffix_AlreadyInUse", resourceCulture);
            }
        }
        
        public static string InvalidProperty_PathSuffix_InvalidChar {
            get {
                return ResourceManager.GetString("InvalidProperty_PathSuffix_InvalidChar", resourceCulture);
            }
        }
        
        public static string InvalidProperty_PFrameInterval_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_PFrameInterval_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_Profile {
            get {
                return ResourceManager.GetString("InvalidProperty_Profile", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RecordingDestination_Empty {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingDestination_Empty", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RecordingFileLocation_NotUnique {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingFileLocation_NotUnique", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RecordingPath_AlreadyExist {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingPath_AlreadyExist", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RecordingPath_CredentialsNotSet {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingPath_CredentialsNotSet", resourceCulture);
            }
        }
    }
}
