namespace AppCommon {
    public partial class Resource {
        
        public static string FailingFixedLatencyWarning {
            get {
                return ResourceManager.GetString("FailingFixedLatencyWarning", resourceCulture);
            }
        }
        
        public static string InvalidProperty_FriendlyName_AlreadyExists {
            get {
                return ResourceManager.GetString("InvalidProperty_FriendlyName_AlreadyExists", resourceCulture);
            }
        }
    }
}
