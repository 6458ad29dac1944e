namespace AppCommon {
    public partial class Resource {
        
        public static string RxRS232Destination_DefinedInAggregation {
            get {
                return ResourceManager.GetString("RxRS232Destination_DefinedInAggregation", resourceCulture);
            }
        }
        
        public static string RxRS232Destination_None {
            get {
                return ResourceManager.GetString("RxRS232Destination_None", resourceCulture);
            }
        }
        
        public static string RxRS232Destination_TxOnMonitor1 {
            get {
                return ResourceManager.GetString("RxRS232Destination_TxOnMonitor1", resourceCulture);
            }
        }
        
        public static string RxRS232Destination_TxOnMonitor2 {
            get {
                return ResourceManager.GetString("RxRS232Destination_TxOnMonitor2", resourceCulture);
            }
        }
        
        public static string RxRS232Destination_TxOnMonitor3 {
            get {
                return ResourceManager.GetString("RxRS232Destination_TxOnMonitor3", resourceCulture);
            }
        }
        
        public static string RxRS232Destination_TxOnMonitor4 {
            get {
                return ResourceManager.GetString("RxRS232Destination_TxOnMonitor4", resourceCulture);
            }
        }
        
        public static string RxSource_TxFixedWithNoMonitor {
            get {
                return ResourceManager.GetString("RxSource_TxFixedWithNoMonitor", resourceCulture);
            }
        }
        
        public static string RxStatisticsViewModel_Headphone {
            get {
                return ResourceManager.GetString("RxStatisticsViewModel_Headphone", resourceCulture);
            }
        }
        
        public static string RxStatisticsViewModel_Lineout {
            get {
                return ResourceManager.GetString("RxStatisticsViewModel_Lineout", resourceCulture);
            }
        }
        
        public static string RxStatisticsViewModel_MonitorFormat {
            get {
                return ResourceManager.GetString("RxStatisticsViewModel_MonitorFormat", resourceCulture);
            }
        }
        
        public static string RxUnmappedDisplayOutputBehaviour_Activate {
            get {
                return ResourceManager.GetString("RxUnmappedDisplayOutputBehaviour_Activate", resourceCulture);
            }
        }
        
        public static string RxUnmappedDisplayOutputBehaviour_Deactivate {
            get {
                return ResourceManager.GetString("RxUnmappedDisplayOutputBehaviour_Deactivate", resourceCulture);
            }
        }
        
        public static string ScalingType_NoScalingAtCenter {
            get {
                return ResourceManager.GetString("ScalingType_NoScalingAtCenter", resourceCulture);
            }
        }
        
        public static string ScalingType_NoScalingAtTopLeft {
            get {
                return ResourceManager.GetString("ScalingType_NoScalingAtTopLeft", resourceCulture);
            }
        }
        
        public static string ScalingType_ScaleToFillButKeepContentAspectRatio {
            get {
                return ResourceManager.GetString("ScalingType_ScaleToFillButKeepContentAspectRatio", resourceCulture);
            }
        }
        
        public static string ScalingType_ScaleToFitAllContent {
            get {
                return ResourceManager.GetString("ScalingType_ScaleToFitAllContent", resourceCulture);
            }
        }
        
        public static string ScalingType_ScaleToFitDestination {
            get {
                return ResourceManager.GetString("ScalingType_ScaleToFitDestination", resourceCulture);
            }
        }
        
        public static string ScrollLock {
            get {
                return ResourceManager.GetString("ScrollLock", resourceCulture);
            }
        }
        
        public static string SelectAuditDownloadFolderTitle {
            get {
                return ResourceManager.GetString("SelectAuditDownloadFolderTitle", resourceCulture);
            }
        }

        public static string SelectLogDownloadFolderTitle {
            get {
                return ResourceManager.GetString("SelectLogDownloadFolderTitle", resourceCulture);
            }
        }
        
        public static string SendWoL {
            get {
                return ResourceManager.GetString("SendWoL", resourceCulture);
            }
        }
        
        public static string SendWoL_ConfirmMultipleDevicesFormat {
            get {
                return ResourceManager.GetString("SendWoL_ConfirmMultipleDevicesFormat", resourceCulture);
            }
        }
        
        public static string SendWoL_ConfirmOneDeviceFormat {
            get {
                return ResourceManager.GetString("SendWoL_ConfirmOneDeviceFormat", resourceCulture);
            }
        }
        
        public static string SendWoL_UnitsNotAffected {
            get {
                return ResourceManager.GetString("SendWoL_UnitsNotAffected", resourceCulture);
            }
        }
        
        public static string SettingsChangedDetails {
            get {
                return ResourceManager.GetString("SettingsChangedDetails", resourceCulture);
            }
        }
        
        public static string SettingsChangedMessage {
            get {
                return ResourceManager.GetString("SettingsChangedMessage", resourceCulture);
            }
        }
        
        public static string ShiftLeft_ {
            get {
                return ResourceManager.GetString("ShiftLeft+", resourceCulture);
            }
        }
        
        public static string ShiftRight_ {
            get {
                return ResourceManager.GetString("ShiftRight+", resourceCulture);
            }
        }
        
        public static string ShowHelpFileFailed {
            get {
                return ResourceManager.GetString("ShowHelpFileFailed", resourceCulture);
            }
        }
        
        public static string ShowLessTileInformation_Tooltip {
            get {
                return ResourceManager.GetString("ShowLessTileInformation_Tooltip", resourceCulture);
            }
        }
        
        public static string ShowMoreTileInformation_Tooltip {
            get {
                return ResourceManager.GetString("ShowMoreTileInformation_Tooltip", resourceCulture);
            }
        }
        
        public static string StartInProgress {
            get {
                return ResourceManager.GetString("StartInProgress", resourceCulture);
            }
        }
        
        public static string StopBits_1 {
            get {
                return ResourceManager.GetString("StopBits_1", resourceCulture);
            }
        }
        
        public static string StopBits_2 {
            get {
                return ResourceManager.GetString("StopBits_2", resourceCulture);
            }
        }
        
        public static string StreamAddressHint {
            get {
                return ResourceManager.GetString("StreamAddressHint", resourceCulture);
            }
        }
        
        public static string StreamingProtocol_MPEG2TS {
            get {
                return ResourceManager.GetString("StreamingProtocol_MPEG2TS", resourceCulture);
            }
        }
        
        public static string StreamingProtocol_RTMP {
            get {
                return ResourceManager.GetString("StreamingProtocol_RTMP", resourceCulture);
            }
        }
        
        public static string StreamingProtocol_RTP {
            get {
                return ResourceManager.GetString("StreamingProtocol_RTP", resourceCulture);
            }
        }
        
        public static string StreamingProtocol_RTSP {
            get {
                return ResourceManager.GetString("StreamingProtocol_RTSP", resourceCulture);
            }
        }
        
        public static string StreamingProtocol_UdpMulticast {
            get {
                return ResourceManager.GetString("StreamingProtocol_UdpMulticast", resourceCulture);
            }
        }
        
        public static string StreamingProtocol_UdpUnicast {
            get {
                return ResourceManager.GetString("StreamingProtocol_UdpUnicast", resourceCulture);
            }
        }
        
        public static string StreamingSettings_AudioInFormat {
            get {
                return ResourceManager.GetString("StreamingSettings_AudioInFormat", resourceCulture);
            }
        }
        
        public static string StreamingSettings_LineIn {
            get {
                return ResourceManager.GetString("StreamingSettings_LineIn", resourceCulture);
            }
        }
        
        public static string StreamingSettings_LineOut {
            get {
                return ResourceManager.GetString("StreamingSettings_LineOut", resourceCulture);
            }
        }
        
        public static string StreamingSettings_VideoInFormat {
            get {
                return ResourceManager.GetString("StreamingSettings_VideoInFormat", resourceCulture);
            }
        }
        
        public static string TiledAggregationInstructions {
            get {
                return ResourceManager.GetString("TiledAggregationInstructions", resourceCulture);
            }
        }
        
        public static string TileMenuAdminRights {
            get {
                return ResourceManager.GetString("TileMenuAdminRights", resourceCulture);
            }
        }
        
        public static string TileMenuCreateCluster {
            get {
                return ResourceManager.GetString("TileMenuCreateCluster", resourceCulture);
            }
        }
        
        public static string TileMenuCreateNewDeviceGroupSubMenu {
            get {
                return ResourceManager.GetString("TileMenuCreateNewDeviceGroupSubMenu", resourceCulture);
            }
        }
        
        public static string TileMenuHotkeys {
            get {
                return ResourceManager.GetString("TileMenuHotkeys", resourceCulture);
            }
        }
        
        public static string TileMenuMoveBefore {
            get {
                return ResourceManager.GetString("TileMenuMoveBefore", resourceCulture);
            }
        }
        
        public static string TileMenuMoveToGroup {
            get {
                return ResourceManager.GetString("TileMenuMoveToGroup", resourceCulture);
            }
        }
        
        public static string TileMenuMoveToLast {
            get {
                return ResourceManager.GetString("TileMenuMoveToLast", resourceCulture);
            }
        }
        
        public static string TileMenuRemoveCluster {
            get {
                return ResourceManager.GetString("TileMenuRemoveCluster", resourceCulture);
            }
        }
        
        public static string TileMenuRemoveLost {
            get {
                return ResourceManager.GetString("TileMenuRemoveLost", resourceCulture);
            }
        }
        
        public static string TimeZone_Adelaide {
            get {
                return ResourceManager.GetString("TimeZone_Adelaide", resourceCulture);
            }
        }
        
        public static string TimeZone_Alaska {
            get {
                return ResourceManager.GetString("TimeZone_Alaska", resourceCulture);
            }
        }
        
        public static string TimeZone_Amman {
            get {
                return ResourceManager.GetString("TimeZone_Amman", resourceCulture);
            }
        }
        
        public static string TimeZone_Amsterdam {
            get {
                return ResourceManager.GetString("TimeZone_Amsterdam", resourceCulture);
            }
        }
        
        public static string TimeZone_Arizona {
            get {
                return ResourceManager.GetString("TimeZone_Arizona", resourceCulture);
            }
        }
        
        public static string TimeZone_Asuncion {
            get {
                return ResourceManager.GetString("TimeZone_Asuncion", resourceCulture);
            }
        }
        
        public static string TimeZone_Athens {
            get {
                return ResourceManager.GetString("TimeZone_Athens", resourceCulture);
            }
        }
        
        public static string TimeZone_AtlanticTime {
            get {
                return ResourceManager.GetString("TimeZone_AtlanticTime", resourceCulture);
            }
        }
        
        public static string TimeZone_Auckland {
            get {
                return ResourceManager.GetString("TimeZone_Auckland", resourceCulture);
            }
        }
        
        public static string TimeZone_Azores {
            get {
                return ResourceManager.GetString("TimeZone_Azores", resourceCulture);
            }
        }
        
        public static string TimeZone_Baghdad {
            get {
                return ResourceManager.GetString("TimeZone_Baghdad", resourceCulture);
            }
        }
        
        public static string TimeZone_BajaCalifornia {
            get {
                return ResourceManager.GetString("TimeZone_BajaCalifornia", resourceCulture);
            }
        }
        
        public static string TimeZone_Baku {
            get {
                return ResourceManager.GetString("TimeZone_Baku", resourceCulture);
            }
        }
        
        public static string TimeZone_Bangkok {
            get {
                return ResourceManager.GetString("TimeZone_Bangkok", resourceCulture);
            }
        }
        
        public static string TimeZone_Beirut {
            get {
                return ResourceManager.GetString("TimeZone_Beirut", resourceCulture);
            }
        }
        
        public static string TimeZone_Belgrade {
            get {
                return ResourceManager.GetString("TimeZone_Belgrade", resourceCulture);
            }
        }
        
        public static string TimeZone_Bogota {
            get {
                return ResourceManager.GetString("TimeZone_Bogota", resourceCulture);
            }
        }
        
        public static string TimeZone_Brisbane {
            get {
                return ResourceManager.GetString("TimeZone_Brisbane", resourceCulture);
            }
        }
        
        public static string TimeZone_Brussels {
            get {
                return ResourceManager.GetString("TimeZone_Brussels", resourceCulture);
            }
        }
        
        public static string TimeZone_BuenosAires {
            get {
                return ResourceManager.GetString("TimeZone_BuenosAires", resourceCulture);
            }
        }
        
        public static string TimeZone_Cairo {
            get {
                return ResourceManager.GetString("TimeZone_Cairo", resourceCulture);
            }
        }
        
        public static string TimeZone_Calcutta {
            get {
                return ResourceManager.GetString("TimeZone_Calcutta", resourceCulture);
            }
        }
        
        public static string TimeZone_Canberra {
            get {
                return ResourceManager.GetString("TimeZone_Canberra", resourceCulture);
            }
        }
        
        public static string TimeZone_CapeVerde {
            get {
                return ResourceManager.GetString("TimeZone_CapeVerde", resourceCulture);
            }
        }
        
        public static string TimeZone_Caracas {
            get {
                return ResourceManager.GetString("TimeZone_Caracas", resourceCulture);
            }
        }
        
        public static string TimeZone_Casablanca {
            get {
                return ResourceManager.GetString("TimeZone_Casablanca", resourceCulture);
            }
        }
        
        public static string TimeZone_Cayenne {
            get {
                return ResourceManager.GetString("TimeZone_Cayenne", resourceCulture);
            }
        }
        
        public static string TimeZone_CentralTime {
            get {
                return ResourceManager.GetString("TimeZone_CentralTime", resourceCulture);
            }
        }
        
        public static string TimeZone_Chihuahua {
            get {
                return ResourceManager.GetString("TimeZone_Chihuahua", resourceCulture);
            }
        }
        
        public static string TimeZone_CoordinatedUniversalTime {
            get {
                return ResourceManager.GetString("TimeZone_CoordinatedUniversalTime", resourceCulture);
            }
        }
        
        public static string TimeZone_CoordinatedUniversalTimeMinus02 {
            get {
                return ResourceManager.GetString("TimeZone_CoordinatedUniversalTimeMinus02", resourceCulture);
            }
        }
        
        public static string TimeZone_CoordinatedUniversalTimeMinus11 {
            get {
                return ResourceManager.GetString("TimeZone_CoordinatedUniversalTimeMinus11", resourceCulture);
            }
        }
        
        public static string TimeZone_CoordinatedUniversalTimePlus12 {
            get {
                return ResourceManager.GetString("TimeZone_CoordinatedUniversalTimePlus12", resourceCulture);
            }
        }
        
        public static string TimeZone_Cuiaba {
            get {
                return ResourceManager.GetString("TimeZone_Cuiaba", resourceCulture);
            }
        }
        
        public static string TimeZone_Damascus {
            get {
                return ResourceManager.GetString("TimeZone_Damascus", resourceCulture);
            }
        }
        
        public static string TimeZone_Darwin {
            get {
                return ResourceManager.GetString("TimeZone_Darwin", resourceCulture);
            }
        }
        
        public static string TimeZone_Dhaka {
            get {
                return ResourceManager.GetString("TimeZone_Dhaka", resourceCulture);
            }
        }
        
        public static string TimeZone_EasternTime {
            get {
                return ResourceManager.GetString("TimeZone_EasternTime", resourceCulture);
            }
        }
        
        public static string TimeZone_Ekaterinburg {
            get {
                return ResourceManager.GetString("TimeZone_Ekaterinburg", resourceCulture);
            }
        }
        
        public static string TimeZone_Fiji {
            get {
                return ResourceManager.GetString("TimeZone_Fiji", resourceCulture);
            }
        }
        
        public static string TimeZone_Greenwich {
            get {
                return ResourceManager.GetString("TimeZone_Greenwich", resourceCulture);
            }
        }
        
        public static string TimeZone_Guam {
            get {
                return ResourceManager.GetString("TimeZone_Guam", resourceCulture);
            }
        }
        
        public static string TimeZone_Harare {
            get {
                return ResourceManager.GetString("TimeZone_Harare", resourceCulture);
            }
        }
        
        public static string TimeZone_Hawaii {
            get {
                return ResourceManager.GetString("TimeZone_Hawaii", resourceCulture);
            }
        }
        
        public static string TimeZone_HelperPopupDescription {
            get {
                return ResourceManager.GetString("TimeZone_HelperPopupDescription", resourceCulture);
            }
        }
        
        public static string TimeZone_HelperPopupDetails {
            get {
                return ResourceManager.GetString("TimeZone_HelperPopupDetails", resourceCulture);
            }
        }
        
        public static string TimeZone_HelperPopupTitle {
            get {
                return ResourceManager.GetString("TimeZone_HelperPopupTitle", resourceCulture);
            }
        }
        
        public static string TimeZone_Helsinki {
            get {
                return ResourceManager.GetString("TimeZone_Helsinki", resourceCulture);
            }
        }
        
        public static string TimeZone_Hobart {
            get {
                return ResourceManager.GetString("TimeZone_Hobart", resourceCulture);
            }
        }
        
        public static string TimeZone_HongKong {
            get {
                return ResourceManager.GetString("TimeZone_HongKong", resourceCulture);
            }
        }
        
        public static string TimeZone_IndianaEast {
            get {
                return ResourceManager.GetString("TimeZone_IndianaEast", resourceCulture);
            }
        }
        
        public static string TimeZone_InternationalDateLineWest {
            get {
                return ResourceManager.GetString("TimeZone_InternationalDateLineWest", resourceCulture);
            }
        }
        
        public static string TimeZone_Irkutsk {
            get {
                return ResourceManager.GetString("TimeZone_Irkutsk", resourceCulture);
            }
        }
        
        public static string TimeZone_Istanbul {
            get {
                return ResourceManager.GetString("TimeZone_Istanbul", resourceCulture);
            }
        }
        
        public static string TimeZone_Jerusalem {
            get {
                return ResourceManager.GetString("TimeZone_Jerusalem", resourceCulture);
            }
        }
        
        public static string TimeZone_Kabul {
            get {
                return ResourceManager.GetString("TimeZone_Kabul", resourceCulture);
            }
        }
        
        public static string TimeZone_Kaliningrad {
            get {
                return ResourceManager.GetString("TimeZone_Kaliningrad", resourceCulture);
            }
        }
        
        public static string TimeZone_Karachi {
            get {
                return ResourceManager.GetString("TimeZone_Karachi", resourceCulture);
            }
        }
        
        public static string TimeZone_Kathmandu {
            get {
                return ResourceManager.GetString("TimeZone_Kathmandu", resourceCulture);
            }
        }
        
        public static string TimeZone_Krasnoyarsk {
            get {
                return ResourceManager.GetString("TimeZone_Krasnoyarsk", resourceCulture);
            }
        }
        
        public static string TimeZone_KualaLumpur {
            get {
                return ResourceManager.GetString("TimeZone_KualaLumpur", resourceCulture);
            }
        }
        
        public static string TimeZone_Kuwait {
            get {
                return ResourceManager.GetString("TimeZone_Kuwait", resourceCulture);
            }
        }
        
        public static string TimeZone_Magadan {
            get {
                return ResourceManager.GetString("TimeZone_Magadan", resourceCulture);
            }
        }
        
        public static string TimeZone_Manaus {
            get {
                return ResourceManager.GetString("TimeZone_Manaus", resourceCulture);
            }
        }
        
        public static string TimeZone_MexicoCity {
            get {
                return ResourceManager.GetString("TimeZone_MexicoCity", resourceCulture);
            }
        }
        
        public static string TimeZone_Monrovia {
            get {
                return ResourceManager.GetString("TimeZone_Monrovia", resourceCulture);
            }
        }
        
        public static string TimeZone_Montevideo {
            get {
                return ResourceManager.GetString("TimeZone_Montevideo", resourceCulture);
            }
        }
        
        public static string TimeZone_Moscow {
            get {
                return ResourceManager.GetString("TimeZone_Moscow", resourceCulture);
            }
        }
        
        public static string TimeZone_MountainTime {
            get {
                return ResourceManager.GetString("TimeZone_MountainTime", resourceCulture);
            }
        }
        
        public static string TimeZone_Muscat {
            get {
                return ResourceManager.GetString("TimeZone_Muscat", resourceCulture);
            }
        }
        
        public static string TimeZone_Nairobi {
            get {
                return ResourceManager.GetString("TimeZone_Nairobi", resourceCulture);
            }
        }
        
        public static string TimeZone_Newfoundland {
            get {
                return ResourceManager.GetString("TimeZone_Newfoundland", resourceCulture);
            }
        }
        
        public static string TimeZone_Novosibirsk {
            get {
                return ResourceManager.GetString("TimeZone_Novosibirsk", resourceCulture);
            }
        }
        
        public static string TimeZone_PacificTime {
            get {
                return ResourceManager.GetString("TimeZone_PacificTime", resourceCulture);
            }
        }
        
        public static string TimeZone_Perth {
            get {
                return ResourceManager.GetString("TimeZone_Perth", resourceCulture);
            }
        }
        
        public static string TimeZone_Rangoon {
            get {
                return ResourceManager.GetString("TimeZone_Rangoon", resourceCulture);
            }
        }
        
        public static string TimeZone_Salvador {
            get {
                return ResourceManager.GetString("TimeZone_Salvador", resourceCulture);
            }
        }
        
        public static string TimeZone_Samoa {
            get {
                return ResourceManager.GetString("TimeZone_Samoa", resourceCulture);
            }
        }
        
        public static string TimeZone_Santiago {
            get {
                return ResourceManager.GetString("TimeZone_Santiago", resourceCulture);
            }
        }
        
        public static string TimeZone_Sarajevo {
            get {
                return ResourceManager.GetString("TimeZone_Sarajevo", resourceCulture);
            }
        }
        
        public static string TimeZone_Saskatchewan {
            get {
                return ResourceManager.GetString("TimeZone_Saskatchewan", resourceCulture);
            }
        }
        
        public static string TimeZone_Seoul {
            get {
                return ResourceManager.GetString("TimeZone_Seoul", resourceCulture);
            }
        }
        
        public static string TimeZone_Taipei {
            get {
                return ResourceManager.GetString("TimeZone_Taipei", resourceCulture);
            }
        }
        
        public static string TimeZone_Tashkent {
            get {
                return ResourceManager.GetString("TimeZone_Tashkent", resourceCulture);
            }
        }
        
        public static string TimeZone_Tbilisi {
            get {
                return ResourceManager.GetString("TimeZone_Tbilisi", resourceCulture);
            }
        }
        
        public static string TimeZone_Tehran {
            get {
                return ResourceManager.GetString("TimeZone_Tehran", resourceCulture);
            }
        }
        
        public static string TimeZone_Tokyo {
            get {
                return ResourceManager.GetString("TimeZone_Tokyo", resourceCulture);
            }
        }
        
        public static string TimeZone_Ulaanbaatar {
            get {
                return ResourceManager.GetString("TimeZone_Ulaanbaatar", resourceCulture);
            }
        }
        
        public static string TimeZone_Unknown {
            get {
                return ResourceManager.GetString("TimeZone_Unknown", resourceCulture);
            }
        }
        
        public static string TimeZone_Vladivostok {
            get {
                return ResourceManager.GetString("TimeZone_Vladivostok", resourceCulture);
            }
        }
        
        public static string TimeZone_Windhoek {
            get {
                return ResourceManager.GetString("TimeZone_Windhoek", resourceCulture);
            }
        }
        
        public static string TimeZone_Yakutsk {
            get {
                return ResourceManager.GetString("TimeZone_Yakutsk", resourceCulture);
            }
        }
        
        public static string TimeZone_Yerevan {
            get {
                return ResourceManager.GetString("TimeZone_Yerevan", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Abidjan {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Abidjan", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Accra {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Accra", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Addis_Ababa {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Addis_Ababa", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Algiers {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Algiers", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Asmara {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Asmara", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Bamako {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Bamako", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Bangui {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Bangui", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Banjul {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Banjul", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Bissau {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Bissau", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Blantyre {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Blantyre", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Brazzaville {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Brazzaville", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Bujumbura {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Bujumbura", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Cairo {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Cairo", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Casablanca {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Casablanca", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Ceuta {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Ceuta", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Conakry {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Conakry", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Dakar {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Dakar", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Dar_es_Salaam {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Dar_es_Salaam", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Djibouti {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Djibouti", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Douala {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Douala", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_El_Aaiun {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_El_Aaiun", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Freetown {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Freetown", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Gaborone {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Gaborone", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Harare {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Harare", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Johannesburg {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Johannesburg", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Juba {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Juba", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Kampala {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Kampala", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Khartoum {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Khartoum", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Kigali {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Kigali", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Kinshasa {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Kinshasa", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Lagos {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Lagos", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Libreville {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Libreville", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Lome {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Lome", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Luanda {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Luanda", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Lubumbashi {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Lubumbashi", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Lusaka {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Lusaka", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Malabo {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Malabo", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Maputo {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Maputo", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Maseru {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Maseru", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Mbabane {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Mbabane", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Mogadishu {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Mogadishu", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Monrovia {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Monrovia", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Nairobi {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Nairobi", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Ndjamena {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Ndjamena", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Niamey {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Niamey", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Nouakchott {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Nouakchott", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Ouagadougou {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Ouagadougou", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Porto_Novo {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Porto_Novo", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Sao_Tome {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Sao_Tome", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Tripoli {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Tripoli", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Tunis {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Tunis", resourceCulture);
            }
        }
        
        public static string TimeZone2_Africa_Windhoek {
            get {
                return ResourceManager.GetString("TimeZone2_Africa_Windhoek", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Adak {
            get {
                return ResourceManager.GetString("TimeZone2_America_Adak", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Anchorage {
            get {
                return ResourceManager.GetString("TimeZone2_America_Anchorage", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Anguilla {
            get {
                return ResourceManager.GetString("TimeZone2_America_Anguilla", resourceCulture);
            }
        }
    }
}
