namespace AppCommon {
    public partial class Resource {
        
        public static string InvalidProperty_RecordingPath_Empty {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingPath_Empty", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RecordingPath_InvalidChar {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingPath_InvalidChar", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RecordingPath_InvalidPath {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingPath_InvalidPath", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RecordingTime_StartTimePassed {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingTime_StartTimePassed", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RecordingTime_StopTimeBeforeStartTime {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingTime_StopTimeBeforeStartTime", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RecordingTime_StopTimePassed {
            get {
                return ResourceManager.GetString("InvalidProperty_RecordingTime_StopTimePassed", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RS232_TargetInvalid {
            get {
                return ResourceManager.GetString("InvalidProperty_RS232_TargetInvalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RtmpPasswordInvalid {
            get {
                return ResourceManager.GetString("InvalidProperty_RtmpPasswordInvalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RtmpPasswordRequired {
            get {
                return ResourceManager.GetString("InvalidProperty_RtmpPasswordRequired", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RtmpPushLocationInvalid {
            get {
                return ResourceManager.GetString("InvalidProperty_RtmpPushLocationInvalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RtmpPushLocationRequired {
            get {
                return ResourceManager.GetString("InvalidProperty_RtmpPushLocationRequired", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RtmpUserNameInvalid {
            get {
                return ResourceManager.GetString("InvalidProperty_RtmpUserNameInvalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RtmpUserNameRequired {
            get {
                return ResourceManager.GetString("InvalidProperty_RtmpUserNameRequired", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RTSPPort {
            get {
                return ResourceManager.GetString("InvalidProperty_RTSPPort", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RtspStreamAddressPath_InvalidChar {
            get {
                return ResourceManager.GetString("InvalidProperty_RtspStreamAddressPath_InvalidChar", resourceCulture);
            }
        }
        
        public static string InvalidProperty_RtspStreamAddressPath_TooLong {
            get {
                return ResourceManager.GetString("InvalidProperty_RtspStreamAddressPath_TooLong", resourceCulture);
            }
        }
        
        public static string InvalidProperty_StartRecordingTime_InvalidDateTime {
            get {
                return ResourceManager.GetString("InvalidProperty_StartRecordingTime_InvalidDateTime", resourceCulture);
            }
        }
        
        public static string InvalidProperty_StopRecordingTime_InvalidDateTime {
            get {
                return ResourceManager.GetString("InvalidProperty_StopRecordingTime_InvalidDateTime", resourceCulture);
            }
        }
        
        public static string InvalidProperty_TargetBitRate_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_TargetBitRate_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_Timezone_Invalid {
            get {
                return ResourceManager.GetString("InvalidProperty_Timezone_Invalid", resourceCulture);
            }
        }
        
        public static string InvalidProperty_TransmitterInvokes {
            get {
                return ResourceManager.GetString("InvalidProperty_TransmitterInvokes", resourceCulture);
            }
        }
        
        public static string InvalidProperty_UnicastAddress {
            get {
                return ResourceManager.GetString("InvalidProperty_UnicastAddress", resourceCulture);
            }
        }
        
        public static string InvalidProperty_UserName_Empty {
            get {
                return ResourceManager.GetString("InvalidProperty_UserName_Empty", resourceCulture);
            }
        }
        
        public static string InvalidProperty_VideoMaxBitrate {
            get {
                return ResourceManager.GetString("InvalidProperty_VideoMaxBitrate", resourceCulture);
            }
        }
        
        public static string InvalidProperty_VideoProfile {
            get {
                return ResourceManager.GetString("InvalidProperty_VideoProfile", resourceCulture);
            }
        }
        
        public static string InvalidProperty_VideoTargetBitrate_OutOfRange {
            get {
                return ResourceManager.GetString("InvalidProperty_VideoTargetBitrate_OutOfRange", resourceCulture);
            }
        }
        
        public static string InvalidProperty_VideoTargetBitrate_OverMaxBitrate {
            get {
                return ResourceManager.GetString("InvalidProperty_VideoTargetBitrate_OverMaxBitrate", resourceCulture);
            }
        }
        
        public static string InvalidUserName {
            get {
                return ResourceManager.GetString("InvalidUserName", resourceCulture);
            }
        }
        
        public static string IOExceptionOccurred {
            get {
                return ResourceManager.GetString("IOExceptionOccurred", resourceCulture);
            }
        }
        
        public static string IPAddress {
            get {
                return ResourceManager.GetString("IPAddress", resourceCulture);
            }
        }
        
        public static string IPAddressFormatHint {
            get {
                return ResourceManager.GetString("IPAddressFormatHint", resourceCulture);
            }
        }
        
        public static string IPAddressNotInRangeFormat {
            get {
                return ResourceManager.GetString("IPAddressNotInRangeFormat", resourceCulture);
            }
        }
        
        public static string IPAddressOctet_Empty {
            get {
                return ResourceManager.GetString("IPAddressOctet_Empty", resourceCulture);
            }
        }
        
        public static string IPAddressOctet_NumericalValue {
            get {
                return ResourceManager.GetString("IPAddressOctet_NumericalValue", resourceCulture);
            }
        }
        
        public static string IPAddressOctet_OutOf0_255Range {
            get {
                return ResourceManager.GetString("IPAddressOctet_OutOf0_255Range", resourceCulture);
            }
        }
        
        public static string IPAddressOctet_OutOf1_255Range {
            get {
                return ResourceManager.GetString("IPAddressOctet_OutOf1_255Range", resourceCulture);
            }
        }
        
        public static string IPAddressReservedHint {
            get {
                return ResourceManager.GetString("IPAddressReservedHint", resourceCulture);
            }
        }
        
        public static string IpConfiguration_Disable {
            get {
                return ResourceManager.GetString("IpConfiguration_Disable", resourceCulture);
            }
        }
        
        public static string IpConfiguration_IPv4 {
            get {
                return ResourceManager.GetString("IpConfiguration_IPv4", resourceCulture);
            }
        }
        
        public static string IpConfiguration_IPv6 {
            get {
                return ResourceManager.GetString("IpConfiguration_IPv6", resourceCulture);
            }
        }
        
        public static string IPV4AddressRange_InvalidArgumentFormat {
            get {
                return ResourceManager.GetString("IPV4AddressRange_InvalidArgumentFormat", resourceCulture);
            }
        }
        
        public static string IPv4NotAssigned {
            get {
                return ResourceManager.GetString("IPv4NotAssigned", resourceCulture);
            }
        }
        
        public static string KeyboardShortcuts_DynamicSourcesDetails {
            get {
                return ResourceManager.GetString("KeyboardShortcuts_DynamicSourcesDetails", resourceCulture);
            }
        }
        
        public static string KeyboardShortcuts_DynamicSourcesMessage {
            get {
                return ResourceManager.GetString("KeyboardShortcuts_DynamicSourcesMessage", resourceCulture);
            }
        }
        
        public static string KeyboardShortcuts_USBSwitchingTilingDetails {
            get {
                return ResourceManager.GetString("KeyboardShortcuts_USBSwitchingTilingDetails", resourceCulture);
            }
        }
        
        public static string KeyboardShortcuts_USBSwitchingTilingMessage {
            get {
                return ResourceManager.GetString("KeyboardShortcuts_USBSwitchingTilingMessage", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_1 {
            get {
                return ResourceManager.GetString("LevelH264_Level_1", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_1_1 {
            get {
                return ResourceManager.GetString("LevelH264_Level_1_1", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_1_2 {
            get {
                return ResourceManager.GetString("LevelH264_Level_1_2", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_1_3 {
            get {
                return ResourceManager.GetString("LevelH264_Level_1_3", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_1B {
            get {
                return ResourceManager.GetString("LevelH264_Level_1B", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_2 {
            get {
                return ResourceManager.GetString("LevelH264_Level_2", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_2_1 {
            get {
                return ResourceManager.GetString("LevelH264_Level_2_1", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_2_2 {
            get {
                return ResourceManager.GetString("LevelH264_Level_2_2", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_3 {
            get {
                return ResourceManager.GetString("LevelH264_Level_3", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_3_1 {
            get {
                return ResourceManager.GetString("LevelH264_Level_3_1", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_3_2 {
            get {
                return ResourceManager.GetString("LevelH264_Level_3_2", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_4 {
            get {
                return ResourceManager.GetString("LevelH264_Level_4", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_4_1 {
            get {
                return ResourceManager.GetString("LevelH264_Level_4_1", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_4_2 {
            get {
                return ResourceManager.GetString("LevelH264_Level_4_2", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_5 {
            get {
                return ResourceManager.GetString("LevelH264_Level_5", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_5_1 {
            get {
                return ResourceManager.GetString("LevelH264_Level_5_1", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_5_2 {
            get {
                return ResourceManager.GetString("LevelH264_Level_5_2", resourceCulture);
            }
        }
        
        public static string LevelH264_Level_Invalid {
            get {
                return ResourceManager.GetString("LevelH264_Level_Invalid", resourceCulture);
            }
        }
        
        public static string LogLevel_Error {
            get {
                return ResourceManager.GetString("LogLevel_Error", resourceCulture);
            }
        }
        
        public static string LogLevel_Fatal {
            get {
                return ResourceManager.GetString("LogLevel_Fatal", resourceCulture);
            }
        }
        
        public static string LogLevel_Info {
            get {
                return ResourceManager.GetString("LogLevel_Info", resourceCulture);
            }
        }
        
        public static string LogLevel_Warn {
            get {
                return ResourceManager.GetString("LogLevel_Warn", resourceCulture);
            }
        }
        
        public static string LWin_ {
            get {
                return ResourceManager.GetString("LWin+", resourceCulture);
            }
        }
        
        public static string ManageWhitelist {
            get {
                return ResourceManager.GetString("ManageWhitelist", resourceCulture);
            }
        }
        
        public static string ManualTransmittersDiscoveryView_TextBlockInstruction_Run1 {
            get {
                return ResourceManager.GetString("ManualTransmittersDiscoveryView_TextBlockInstruction_Run1", resourceCulture);
            }
        }
        
        public static string ManualTransmittersDiscoveryView_TextBlockInstruction_Run2 {
            get {
                return ResourceManager.GetString("ManualTransmittersDiscoveryView_TextBlockInstruction_Run2", resourceCulture);
            }
        }
        
        public static string MegabitsPerSecond {
            get {
                return ResourceManager.GetString("MegabitsPerSecond", resourceCulture);
            }
        }
        
        public static string MicrophoneIdentifier {
            get {
                return ResourceManager.GetString("MicrophoneIdentifier", resourceCulture);
            }
        }
        
        public static string MigrateAggregationsDetails {
            get {
                return ResourceManager.GetString("MigrateAggregationsDetails", resourceCulture);
            }
        }
        
        public static string MigrateAggregationsMessage {
            get {
                return ResourceManager.GetString("MigrateAggregationsMessage", resourceCulture);
            }
        }
        
        public static string MigrateAggregationsTitle {
            get {
                return ResourceManager.GetString("MigrateAggregationsTitle", resourceCulture);
            }
        }
        
        public static string MonitorManufacturer {
            get {
                return ResourceManager.GetString("MonitorManufacturer", resourceCulture);
            }
        }
        
        public static string MonitorModel {
            get {
                return ResourceManager.GetString("MonitorModel", resourceCulture);
            }
        }
        
        public static string MonitorPreferredMode {
            get {
                return ResourceManager.GetString("MonitorPreferredMode", resourceCulture);
            }
        }
        
        public static string MonitorSerialNumber {
            get {
                return ResourceManager.GetString("MonitorSerialNumber", resourceCulture);
            }
        }
        
        public static string MonitorsLayout_L1x1 {
            get {
                return ResourceManager.GetString("MonitorsLayout_L1x1", resourceCulture);
            }
        }
        
        public static string MonitorsLayout_L1x2 {
            get {
                return ResourceManager.GetString("MonitorsLayout_L1x2", resourceCulture);
            }
        }
        
        public static string MonitorsLayout_L2x1 {
            get {
                return ResourceManager.GetString("MonitorsLayout_L2x1", resourceCulture);
            }
        }
        
        public static string MonitorsLayout_L2x2 {
            get {
                return ResourceManager.GetString("MonitorsLayout_L2x2", resourceCulture);
            }
        }
        
        public static string MonitorsLayout_L3x1 {
            get {
                return ResourceManager.GetString("MonitorsLayout_L3x1", resourceCulture);
            }
        }
        
        public static string MonitorsLayout_L4x1 {
            get {
                return ResourceManager.GetString("MonitorsLayout_L4x1", resourceCulture);
            }
        }
        
        public static string MonitorsLayout_Unknown {
            get {
                return ResourceManager.GetString("MonitorsLayout_Unknown", resourceCulture);
            }
        }
        
        public static string MultiAggregations_ClearAllWarningDetails {
            get {
                return ResourceManager.GetString("MultiAggregations_ClearAllWarningDetails", resourceCulture);
            }
        }
        
        public static string MultiAggregations_ClearAllWarningMessage {
            get {
                return ResourceManager.GetString("MultiAggregations_ClearAllWarningMessage", resourceCulture);
            }
        }
        
        public static string MultipleValues {
            get {
                return ResourceManager.GetString("MultipleValues", resourceCulture);
            }
        }
        
        public static string MultiSettings_UpdateMaster {
            get {
                return ResourceManager.GetString("MultiSettings_UpdateMaster", resourceCulture);
            }
        }
        
        public static string MultiSettingsTitle {
            get {
                return ResourceManager.GetString("MultiSettingsTitle", resourceCulture);
            }
        }
        
        public static string MultiUnit_OpenRxSettings {
            get {
                return ResourceManager.GetString("MultiUnit_OpenRxSettings", resourceCulture);
            }
        }
        
        public static string MultiUnit_OpenTxSettings {
            get {
                return ResourceManager.GetString("MultiUnit_OpenTxSettings", resourceCulture);
            }
        }
        
        public static string MultiUnitSettings_UpdateMaster_Message {
            get {
                return ResourceManager.GetString("MultiUnitSettings_UpdateMaster_Message", resourceCulture);
            }
        }
        
        public static string MultiUnitSettingsMixedSelection {
            get {
                return ResourceManager.GetString("MultiUnitSettingsMixedSelection", resourceCulture);
            }
        }
        
        public static string MultiUnitSettingsMixedSelectionContent {
            get {
                return ResourceManager.GetString("MultiUnitSettingsMixedSelectionContent", resourceCulture);
            }
        }
        
        public static string Mute {
            get {
                return ResourceManager.GetString("Mute", resourceCulture);
            }
        }
        
        public static string NameResolutionError {
            get {
                return ResourceManager.GetString("NameResolutionError", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTest_DownloadedResultsFormat {
            get {
                return ResourceManager.GetString("NetworkBandwidthTest_DownloadedResultsFormat", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTest_DownloadResultsTitle {
            get {
                return ResourceManager.GetString("NetworkBandwidthTest_DownloadResultsTitle", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTest_FailedMessageFormat {
            get {
                return ResourceManager.GetString("NetworkBandwidthTest_FailedMessageFormat", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTest_SelectResultsDestinationFolder {
            get {
                return ResourceManager.GetString("NetworkBandwidthTest_SelectResultsDestinationFolder", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTest_StartFailed {
            get {
                return ResourceManager.GetString("NetworkBandwidthTest_StartFailed", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTest_StartTimedOut {
            get {
                return ResourceManager.GetString("NetworkBandwidthTest_StartTimedOut", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTestAbortedDetails {
            get {
                return ResourceManager.GetString("NetworkBandwidthTestAbortedDetails", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTestAbortedTitle {
            get {
                return ResourceManager.GetString("NetworkBandwidthTestAbortedTitle", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTestMenuItem {
            get {
                return ResourceManager.GetString("NetworkBandwidthTestMenuItem", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthTestResults_Format {
            get {
                return ResourceManager.GetString("NetworkBandwidthTestResults_Format", resourceCulture);
            }
        }
        
        public static string NetworkBandwidthWindowTitle {
            get {
                return ResourceManager.GetString("NetworkBandwidthWindowTitle", resourceCulture);
            }
        }
        
        public static string NetworkCongestionControlLevel_High {
            get {
                return ResourceManager.GetString("NetworkCongestionControlLevel_High", resourceCulture);
            }
        }
        
        public static string NetworkCongestionControlLevel_Low {
            get {
                return ResourceManager.GetString("NetworkCongestionControlLevel_Low", resourceCulture);
            }
        }
        
        public static string NetworkCongestionControlLevel_Mid {
            get {
                return ResourceManager.GetString("NetworkCongestionControlLevel_Mid", resourceCulture);
            }
        }
        
        public static string NetworkCongestionControlLevel_Off {
            get {
                return ResourceManager.GetString("NetworkCongestionControlLevel_Off", resourceCulture);
            }
        }
        
        public static string NetworkCredentialsListEditorWindows_DeleteWarningMessage {
            get {
                return ResourceManager.GetString("NetworkCredentialsListEditorWindows_DeleteWarningMessage", resourceCulture);
            }
        }
        
        public static string NetworkCredentialsListEditorWindows_DeleteWarningTitle {
            get {
                return ResourceManager.GetString("NetworkCredentialsListEditorWindows_DeleteWarningTitle", resourceCulture);
            }
        }
        
        public static string NetworkDuplex_Full {
            get {
                return ResourceManager.GetString("NetworkDuplex_Full", resourceCulture);
            }
        }
        
        public static string NetworkDuplex_Half {
            get {
                return ResourceManager.GetString("NetworkDuplex_Half", resourceCulture);
            }
        }
        
        public static string NetworkPortStatus_Connected {
            get {
                return ResourceManager.GetString("NetworkPortStatus_Connected", resourceCulture);
            }
        }
        
        public static string NetworkPortStatus_Disconnected {
            get {
                return ResourceManager.GetString("NetworkPortStatus_Disconnected", resourceCulture);
            }
        }
        
        public static string NetworkRedundancy_HelperPopupDisableRedundancyDescription {
            get {
                return ResourceManager.GetString("NetworkRedundancy_HelperPopupDisableRedundancyDescription", resourceCulture);
            }
        }
        
        public static string NetworkRedundancy_HelperPopupDisableRedundancyDetails {
            get {
                return ResourceManager.GetString("NetworkRedundancy_HelperPopupDisableRedundancyDetails", resourceCulture);
            }
        }
        
        public static string NetworkRedundancy_HelperPopupEnableRedundancyDescription {
            get {
                return ResourceManager.GetString("NetworkRedundancy_HelperPopupEnableRedundancyDescription", resourceCulture);
            }
        }
        
        public static string NetworkRedundancy_HelperPopupEnableRedundancyDetails {
            get {
                return ResourceManager.GetString("NetworkRedundancy_HelperPopupEnableRedundancyDetails", resourceCulture);
            }
        }
        
        public static string NetworkRedundancy_HelperPopupTitle {
            get {
                return ResourceManager.GetString("NetworkRedundancy_HelperPopupTitle", resourceCulture);
            }
        }
        
        public static string NetworkSettings_At100MbpsFullDuplex {
            get {
                return ResourceManager.GetString("NetworkSettings_At100MbpsFullDuplex", resourceCulture);
            }
        }
        
        public static string NetworkSettings_At100MbpsHalfDuplex {
            get {
                return ResourceManager.GetString("NetworkSettings_At100MbpsHalfDuplex", resourceCulture);
            }
        }
        
        public static string NetworkSettings_Automatic {
            get {
                return ResourceManager.GetString("NetworkSettings_Automatic", resourceCulture);
            }
        }
        
        public static string NetworkViewModel_LAN_Format {
            get {
                return ResourceManager.GetString("NetworkViewModel_LAN_Format", resourceCulture);
            }
        }
        
        public static string NewDevice {
            get {
                return ResourceManager.GetString("NewDevice", resourceCulture);
            }
        }
        
        public static string NewDevices {
            get {
                return ResourceManager.GetString("NewDevices", resourceCulture);
            }
        }
        
        public static string NewUnitGroupName {
            get {
                return ResourceManager.GetString("NewUnitGroupName", resourceCulture);
            }
        }
        
        public static string NoCaptureInputSignalDetected {
            get {
                return ResourceManager.GetString("NoCaptureInputSignalDetected", resourceCulture);
            }
        }
        
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        public static string NotApplicable {
            get {
                return ResourceManager.GetString("NotApplicable", resourceCulture);
            }
        }
        
        public static string OnboardingWindowTitle {
            get {
                return ResourceManager.GetString("OnboardingWindowTitle", resourceCulture);
            }
        }
        
        public static string OpenDeviceSettings {
            get {
                return ResourceManager.GetString("OpenDeviceSettings", resourceCulture);
            }
        }
        
        public static string OpenMultiDeviceSettings {
            get {
                return ResourceManager.GetString("OpenMultiDeviceSettings", resourceCulture);
            }
        }
        
        public static string Operational_PointToPoint {
            get {
                return ResourceManager.GetString("Operational_PointToPoint", resourceCulture);
            }
        }
        
        public static string OperationalMode_Network {
            get {
                return ResourceManager.GetString("OperationalMode_Network", resourceCulture);
            }
        }
        
        public static string OperationalMode_Unknown {
            get {
                return ResourceManager.GetString("OperationalMode_Unknown", resourceCulture);
            }
        }
        
        public static string OperationalMode_Vpn {
            get {
                return ResourceManager.GetString("OperationalMode_Vpn", resourceCulture);
            }
        }
        
        public static string OperationalMode_Wan {
            get {
                return ResourceManager.GetString("OperationalMode_Wan", resourceCulture);
            }
        }
        
        public static string OperationalModeChange_Details_Format {
            get {
                return ResourceManager.GetString("OperationalModeChange_Details_Format", resourceCulture);
            }
        }
        
        public static string OperationalModeChange_MultiUnit_Description_Format {
            get {
                return ResourceManager.GetString("OperationalModeChange_MultiUnit_Description_Format", resourceCulture);
            }
        }
        
        public static string OperationalModeChange_SingleUnit_Description {
            get {
                return ResourceManager.GetString("OperationalModeChange_SingleUnit_Description", resourceCulture);
            }
        }
        
        public static string OperationalModeChange_Title {
            get {
                return ResourceManager.GetString("OperationalModeChange_Title", resourceCulture);
            }
        }
        
        public static string OptionsMenuTitle {
            get {
                return ResourceManager.GetString("OptionsMenuTitle", resourceCulture);
            }
        }
        
        public static string OSDControl_Disabled {
            get {
                return ResourceManager.GetString("OSDControl_Disabled", resourceCulture);
            }
        }
        
        public static string OSDControl_Full {
            get {
                return ResourceManager.GetString("OSDControl_Full", resourceCulture);
            }
        }
        
        public static string OSDControl_FullWithMinimizedDetails {
            get {
                return ResourceManager.GetString("OSDControl_FullWithMinimizedDetails", resourceCulture);
            }
        }
        
        public static string Output {
            get {
                return ResourceManager.GetString("Output", resourceCulture);
            }
        }
        
        public static string OutputStatisticsViewModel_OutputFormat {
            get {
                return ResourceManager.GetString("OutputStatisticsViewModel_OutputFormat", resourceCulture);
            }
        }
        
        public static string OverwritePassword_HelperPopupCurrentAdminDescription {
            get {
                return ResourceManager.GetString("OverwritePassword_HelperPopupCurrentAdminDescription", resourceCulture);
            }
        }
        
        public static string OverwritePassword_HelperPopupCurrentAdminDetails {
            get {
                return ResourceManager.GetString("OverwritePassword_HelperPopupCurrentAdminDetails", resourceCulture);
            }
        }
        
        public static string OverwritePassword_HelperPopupMultiUserDescription {
            get {
                return ResourceManager.GetString("OverwritePassword_HelperPopupMultiUserDescription", resourceCulture);
            }
        }
        
        public static string OverwritePassword_HelperPopupMultiUserDetails {
            get {
                return ResourceManager.GetString("OverwritePassword_HelperPopupMultiUserDetails", resourceCulture);
            }
        }
        
        public static string OverwritePassword_HelperPopupNoPrivilegesDescription {
            get {
                return ResourceManager.GetString("OverwritePassword_HelperPopupNoPrivilegesDescription", resourceCulture);
            }
        }
        
        public static string OverwritePassword_HelperPopupNoPrivilegesDetails {
            get {
                return ResourceManager.GetString("OverwritePassword_HelperPopupNoPrivilegesDetails", resourceCulture);
            }
        }
        
        public static string OverwritePassword_HelperPopupTitle {
            get {
                return ResourceManager.GetString("OverwritePassword_HelperPopupTitle", resourceCulture);
            }
        }
        
        public static string Parity_Even {
            get {
                return ResourceManager.GetString("Parity_Even", resourceCulture);
            }
        }
        
        public static string Parity_Odd {
            get {
                return ResourceManager.GetString("Parity_Odd", resourceCulture);
            }
        }
        
        public static string PartialApplyFailureSettingsThatFailedWereReset {
            get {
                return ResourceManager.GetString("PartialApplyFailureSettingsThatFailedWereReset", resourceCulture);
            }
        }
        
        public static string Password_AlphaNumbericOnly_Error_Msg {
            get {
                return ResourceManager.GetString("Password_AlphaNumbericOnly_Error_Msg", resourceCulture);
            }
        }
        
        public static string Password_Empty_Error_Msg {
            get {
                return ResourceManager.GetString("Password_Empty_Error_Msg", resourceCulture);
            }
        }
        
        public static string Password_Length_Error_Msg {
            get {
                return ResourceManager.GetString("Password_Length_Error_Msg", resourceCulture);
            }
        }
        
        public static string Password_Requirement_Msg {
            get {
                return ResourceManager.GetString("Password_Requirement_Msg", resourceCulture);
            }
        }
        
        public static string Password_Space_Found_Error_Msg {
            get {
                return ResourceManager.GetString("Password_Space_Found_Error_Msg", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_AccessDenied {
            get {
                return ResourceManager.GetString("PasswordChangeResult_AccessDenied", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_AccessDeniedForSome {
            get {
                return ResourceManager.GetString("PasswordChangeResult_AccessDeniedForSome", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_CanCauseReadOnly {
            get {
                return ResourceManager.GetString("PasswordChangeResult_CanCauseReadOnly", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_DeviceAddressUnknown {
            get {
                return ResourceManager.GetString("PasswordChangeResult_DeviceAddressUnknown", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_DeviceAlreadyAccessible {
            get {
                return ResourceManager.GetString("PasswordChangeResult_DeviceAlreadyAccessible", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_FailedDeviceSide {
            get {
                return ResourceManager.GetString("PasswordChangeResult_FailedDeviceSide", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_FailedForSome {
            get {
                return ResourceManager.GetString("PasswordChangeResult_FailedForSome", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_FailedPCSide {
            get {
                return ResourceManager.GetString("PasswordChangeResult_FailedPCSide", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_FailedPCSideForSome {
            get {
                return ResourceManager.GetString("PasswordChangeResult_FailedPCSideForSome", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_Heading {
            get {
                return ResourceManager.GetString("PasswordChangeResult_Heading", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_InaccessibleDevicesExist {
            get {
                return ResourceManager.GetString("PasswordChangeResult_InaccessibleDevicesExist", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_LocalOnly {
            get {
                return ResourceManager.GetString("PasswordChangeResult_LocalOnly", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_NewPasswordInvalid {
            get {
                return ResourceManager.GetString("PasswordChangeResult_NewPasswordInvalid", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_OldPasswordInvalid {
            get {
                return ResourceManager.GetString("PasswordChangeResult_OldPasswordInvalid", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_Success {
            get {
                return ResourceManager.GetString("PasswordChangeResult_Success", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_SuccessForAll {
            get {
                return ResourceManager.GetString("PasswordChangeResult_SuccessForAll", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_SuccessForSome {
            get {
                return ResourceManager.GetString("PasswordChangeResult_SuccessForSome", resourceCulture);
            }
        }
        
        public static string PasswordChangeResult_UnexpectedError {
            get {
                return ResourceManager.GetString("PasswordChangeResult_UnexpectedError", resourceCulture);
            }
        }
        
        public static string PasswordChangeTitle {
            get {
                return ResourceManager.GetString("PasswordChangeTitle", resourceCulture);
            }
        }
        
        public static string PasswordDefaultUpdateContents {
            get {
                return ResourceManager.GetString("PasswordDefaultUpdateContents", resourceCulture);
            }
        }
        
        public static string PasswordDefaultUpdateMainInstructions {
            get {
                return ResourceManager.GetString("PasswordDefaultUpdateMainInstructions", resourceCulture);
            }
        }
    }
}
