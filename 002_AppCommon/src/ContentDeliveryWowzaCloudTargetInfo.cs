/*
 * Binds the Wowza cloud target to the WowzaSettings and ProxyInfo sections of the persisted user
 * blob. It differs from the RTMP targets in three ways: the default host URL is an HTTPS API
 * address, two key slots are kept (slot 0 for ApiKey, slot 1 for AccessKey), and no RTMP servers
 * are listed. Proxy settings go through their own load and save methods, apart from Save, which
 * persists only the keys and the host URL.
 */
using QUALETRO;
using QUALETRO.Types;
using System.Collections.Generic;

namespace AppCommon
{
    public class ContentDeliveryWowzaCloudTargetInfo : ContentDeliveryProviderTargetInfo
    {
        // This is how many API keys we are storing (ApiKey, AccessKey)
        private static readonly int MaxKeyCount = 2;

        public ContentDeliveryWowzaCloudTargetInfo(IUserPersistedInfoController userPersistedInfoController)
           : base(userPersistedInfoController, CdnProviders.CdnProvider_WowzaVa8, MaxKeyCount)
        {
            SetDefaultHostServerUrl("https://api.cloud.wowza.com/api/v1.5/live_streams");

            Maevex2UserPersistedInfo blob = LoadUserPersistedInfo();
            // Each missing section is created and saved on its own, so a blob lacking both
            // sections is saved twice in one construction.
            if (blob.WowzaSettings == null)
            {
                blob.WowzaSettings = new WowzaSettings();
                SaveUserPersistedInfo(blob);
            }

            if (blob.ProxyInfo == null)
            {
                blob.ProxyInfo = new Maevex2ProxyInfo();
                SaveUserPersistedInfo(blob);
            }

            if (string.IsNullOrWhiteSpace(blob.WowzaSettings.HostServerUrl))
            {
                SetHostServerUrl(GetDefaultHostServerUrl());
            }
            else
            {
                SetHostServerUrl(blob.WowzaSettings.HostServerUrl);
            }

            SetKey(blob.WowzaSettings.ApiKey);
            // Slot 1 exists only because MaxKeyCount is 2. Adding a third key means raising that
            // count and extending Save to match.
            SetKey(1, blob.WowzaSettings.AccessKey);
        }

        public override bool Save()
        {
            Maevex2UserPersistedInfo userBlob = LoadUserPersistedInfo();
            userBlob.WowzaSettings.ApiKey = GetKey(0);
            userBlob.WowzaSettings.AccessKey = GetKey(1);
            userBlob.WowzaSettings.HostServerUrl = GetHostServerUrl();

            return SaveUserPersistedInfo(userBlob);
        }

        public override List<AVFastEncodingPresets> GetEncodingPresetsList()
        {
            return new List<AVFastEncodingPresets> { AVFastEncodingPresets.UHD2160p, AVFastEncodingPresets.QHD1440p, AVFastEncodingPresets.UHD1080p,
            AVFastEncodingPresets.FullHD1080p,AVFastEncodingPresets.HD720p, AVFastEncodingPresets.HD720p_Low, AVFastEncodingPresets.HD540p, AVFastEncodingPresets.SD480p, AVFastEncodingPresets.SD360p
             };
        }

        public override AVFastEncodingPresets GetDefaultEncodingPreset()
        {
            return AVFastEncodingPresets.UHD1080p;
        }

        public override List<ViewModels.CdnServerInfo> GetRtmpServers()
        {
            // Empty because the default host URL here is an HTTPS API address, not an RTMP ingest
            // point.
            return new List<ViewModels.CdnServerInfo>();       
        }

        public Maevex2ProxyInfo LoadProxyInfo()
        {
            // Falls back to a new, unsaved instance, so callers get a non-null object even if the
            // section was cleared after construction.
            Maevex2ProxyInfo proxyInfo = LoadUserPersistedInfo().ProxyInfo ?? new Maevex2ProxyInfo();

            return proxyInfo;
        }

        public bool SaveProxyInfo(Maevex2ProxyInfo proxyInfo)
        {
            Maevex2UserPersistedInfo userBlob = LoadUserPersistedInfo();
            userBlob.ProxyInfo = proxyInfo;

            return SaveUserPersistedInfo(userBlob);
        }
    }
}
