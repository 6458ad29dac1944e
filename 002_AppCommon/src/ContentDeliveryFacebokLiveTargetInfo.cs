/*
 * Binds the Facebook Live target to the FacebookSettings section of the persisted user blob,
 * loading in the constructor and writing back in Save like the other provider targets. One key
 * slot is used, stored as ApiKey. Six encoding presets are offered with HD720p as the default, and
 * the only RTMP server listed matches the default host URL, which uses the rtmps scheme on port
 * 443.
 */
using QUALETRO;
using QUALETRO.Types;
using System.Collections.Generic;

namespace AppCommon
{
    public class ContentDeliveryFacebokLiveTargetInfo : ContentDeliveryProviderTargetInfo
    {
        public ContentDeliveryFacebokLiveTargetInfo(IUserPersistedInfoController userPersistedInfoController)
            : base(userPersistedInfoController, CdnProviders.CdnProvider_FacebookLive, 1)
        {
            SetDefaultHostServerUrl("rtmps://live-api-s.facebook.com:443/rtmp/");

            Maevex2UserPersistedInfo blob = LoadUserPersistedInfo();
            // Saving the new empty section right away keeps later loads, including the one in
            // Save, from returning null here.
            if (blob.FacebookSettings == null)
            {
                blob.FacebookSettings = new ContentDeliveryProviderSettings();
                SaveUserPersistedInfo(blob);
            }

            // Whitespace-only counts as blank. The default then applies in memory only and reaches
            // storage on the next Save.
            if (string.IsNullOrWhiteSpace(blob.FacebookSettings.HostServerUrl))
            {
                SetHostServerUrl(GetDefaultHostServerUrl());
            }
            else
            {
                SetHostServerUrl(blob.FacebookSettings.HostServerUrl);
            }

            SetKey(blob.FacebookSettings.ApiKey);
        }

        public override bool Save()
        {
            Maevex2UserPersistedInfo userBlob = LoadUserPersistedInfo();
            userBlob.FacebookSettings.ApiKey = GetKey(0);
            userBlob.FacebookSettings.HostServerUrl = GetHostServerUrl();

            return SaveUserPersistedInfo(userBlob);
        }

        public override List<AVFastEncodingPresets> GetEncodingPresetsList()
        {
            return new List<AVFastEncodingPresets> { AVFastEncodingPresets.FullHD1080p, AVFastEncodingPresets.HD720p,
            AVFastEncodingPresets.HD720p_Low,AVFastEncodingPresets.HD540p, AVFastEncodingPresets.SD480p, AVFastEncodingPresets.SD360p
             };      
        }

        public override AVFastEncodingPresets GetDefaultEncodingPreset()
        {
            return AVFastEncodingPresets.HD720p;
        }

        public override List<ViewModels.CdnServerInfo> GetRtmpServers()
        {
            return new List<ViewModels.CdnServerInfo>()
            {
                new ViewModels.CdnServerInfo("Default", "rtmps://live-api-s.facebook.com:443/rtmp/"),
            };     
        }
    }
}
