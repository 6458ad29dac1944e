/*
 * Plain data classes forming the persisted user record: a root with credentials, proxy info and
 * one settings block per streaming provider. Each block holds a host URL and a key, and Wowza's
 * block adds an access key. Properties are public get/set with no validation. Blocks stay null
 * until provider code creates them.
 */
namespace AppCommon
{
    public class ContentDeliveryProviderSettings
    {
        public string HostServerUrl { get; set; }

        public string ApiKey { get; set; }
    }

    public class Maevex2ProxyInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Address { get; set; }
    }
    
    /// <summary>
    /// Provides Persistence Controller with all of the data it needs to store and re-store user settings.
    /// </summary>
    public class Maevex2UserPersistedInfo
    {
        public KVMClient.Credentials Credentials { get; set; }
        public WowzaSettings WowzaSettings { get; set; }
        public ContentDeliveryProviderSettings FacebookSettings { get; set; }
        public ContentDeliveryProviderSettings YouTubeSettings { get; set; }
        public ContentDeliveryProviderSettings AkamaiSettings { get; set; }
        public ContentDeliveryProviderSettings RestreamSettings { get; set; }
        public ContentDeliveryProviderSettings TwitchSettings { get; set; }
        public ContentDeliveryProviderSettings UStreamSettings { get; set; }
        public ContentDeliveryProviderSettings VimeoSettings { get; set; }
        public ContentDeliveryProviderSettings LiveScaleSettings { get; set; }

        public Maevex2ProxyInfo ProxyInfo { get; set; }
    }

    /// <summary>
    /// Derives from the common block, so it carries the URL and key plus the extra access key.
    /// </summary>
    public class WowzaSettings : ContentDeliveryProviderSettings
    {
        public string AccessKey { get; set; }
    }
}
