namespace AppCommon {
    public partial class Resource {
        
        public static string UnknownUUID {
            get {
                return ResourceManager.GetString("UnknownUUID", resourceCulture);
            }
        }
        
        public static string Unmute {
            get {
                return ResourceManager.GetString("Unmute", resourceCulture);
            }
        }
        
        public static string USBProductIdentifier {
            get {
                return ResourceManager.GetString("USBProductIdentifier", resourceCulture);
            }
        }
        
        public static string USBSettings_ConfirmDeleteMsg {
            get {
                return ResourceManager.GetString("USBSettings_ConfirmDeleteMsg", resourceCulture);
            }
        }
        
        public static string USBSettings_ConfirmDeleteTitle {
            get {
                return ResourceManager.GetString("USBSettings_ConfirmDeleteTitle", resourceCulture);
            }
        }
        
        public static string USBSettings_ConfirmMultipleDeleteMsg {
            get {
                return ResourceManager.GetString("USBSettings_ConfirmMultipleDeleteMsg", resourceCulture);
            }
        }
        
        public static string USBVendorIdentifier {
            get {
                return ResourceManager.GetString("USBVendorIdentifier", resourceCulture);
            }
        }
        
        public static string USBWarning_NoHIDDevicesAuthorized {
            get {
                return ResourceManager.GetString("USBWarning_NoHIDDevicesAuthorized", resourceCulture);
            }
        }
        
        public static string UserManagement_AboutToDeleteCurrentUser_Warning {
            get {
                return ResourceManager.GetString("UserManagement_AboutToDeleteCurrentUser_Warning", resourceCulture);
            }
        }
        
        public static string UserManagement_ConfirmDeleteUserFormat {
            get {
                return ResourceManager.GetString("UserManagement_ConfirmDeleteUserFormat", resourceCulture);
            }
        }
        
        public static string UserManagement_DeleteUserTitle {
            get {
                return ResourceManager.GetString("UserManagement_DeleteUserTitle", resourceCulture);
            }
        }
        
        public static string UserManagement_SummaryHeader {
            get {
                return ResourceManager.GetString("UserManagement_SummaryHeader", resourceCulture);
            }
        }
        
        public static string UserManagement_UserSummaryFormat {
            get {
                return ResourceManager.GetString("UserManagement_UserSummaryFormat", resourceCulture);
            }
        }
        
        public static string UserManagementFilter_All {
            get {
                return ResourceManager.GetString("UserManagementFilter_All", resourceCulture);
            }
        }
        
        public static string UserMessage_No {
            get {
                return ResourceManager.GetString("UserMessage_No", resourceCulture);
            }
        }
        
        public static string UserMessage_Yes {
            get {
                return ResourceManager.GetString("UserMessage_Yes", resourceCulture);
            }
        }
        
        public static string VideoEncodingMode_RateControlDesktop {
            get {
                return ResourceManager.GetString("VideoEncodingMode_RateControlDesktop", resourceCulture);
            }
        }
        
        public static string VideoEncodingMode_RateControlHighQuality {
            get {
                return ResourceManager.GetString("VideoEncodingMode_RateControlHighQuality", resourceCulture);
            }
        }
        
        public static string VideoEncodingMode_RateControlLowLatency {
            get {
                return ResourceManager.GetString("VideoEncodingMode_RateControlLowLatency", resourceCulture);
            }
        }
        
        public static string VideoEncodingMode_Undefined {
            get {
                return ResourceManager.GetString("VideoEncodingMode_Undefined", resourceCulture);
            }
        }
        
        public static string VideoEncodingProfile_Baseline {
            get {
                return ResourceManager.GetString("VideoEncodingProfile_Baseline", resourceCulture);
            }
        }
        
        public static string VideoEncodingProfile_Cavlc444Intra {
            get {
                return ResourceManager.GetString("VideoEncodingProfile_Cavlc444Intra", resourceCulture);
            }
        }
        
        public static string VideoEncodingProfile_High {
            get {
                return ResourceManager.GetString("VideoEncodingProfile_High", resourceCulture);
            }
        }
        
        public static string VideoEncodingProfile_High10 {
            get {
                return ResourceManager.GetString("VideoEncodingProfile_High10", resourceCulture);
            }
        }
        
        public static string VideoEncodingProfile_High422 {
            get {
                return ResourceManager.GetString("VideoEncodingProfile_High422", resourceCulture);
            }
        }
        
        public static string VideoEncodingProfile_High444 {
            get {
                return ResourceManager.GetString("VideoEncodingProfile_High444", resourceCulture);
            }
        }
        
        public static string VideoEncodingProfile_Main {
            get {
                return ResourceManager.GetString("VideoEncodingProfile_Main", resourceCulture);
            }
        }
        
        public static string WhiteList_MinimumRequirementsMessage {
            get {
                return ResourceManager.GetString("WhiteList_MinimumRequirementsMessage", resourceCulture);
            }
        }
        
        public static string Whitelist_MixedSetting {
            get {
                return ResourceManager.GetString("Whitelist_MixedSetting", resourceCulture);
            }
        }
        
        public static string WhiteList_UnableToOpenSettings {
            get {
                return ResourceManager.GetString("WhiteList_UnableToOpenSettings", resourceCulture);
            }
        }
        
        public static string Whitelist_UnknownSettings {
            get {
                return ResourceManager.GetString("Whitelist_UnknownSettings", resourceCulture);
            }
        }
        
        public static string WhiteList_Warning_RX {
            get {
                return ResourceManager.GetString("WhiteList_Warning_RX", resourceCulture);
            }
        }
        
        public static string WhiteList_Warning_TX {
            get {
                return ResourceManager.GetString("WhiteList_Warning_TX", resourceCulture);
            }
        }
        
        public static string WhitelistClosed_Title {
            get {
                return ResourceManager.GetString("WhitelistClosed_Title", resourceCulture);
            }
        }
        
        public static string WhiteListTableFormat_ReceiverColumns {
            get {
                return ResourceManager.GetString("WhiteListTableFormat_ReceiverColumns", resourceCulture);
            }
        }
        
        public static string WhiteListTableFormat_TransmitterColumns {
            get {
                return ResourceManager.GetString("WhiteListTableFormat_TransmitterColumns", resourceCulture);
            }
        }
        
        public static string WoL {
            get {
                return ResourceManager.GetString("WoL", resourceCulture);
            }
        }
    }
}
