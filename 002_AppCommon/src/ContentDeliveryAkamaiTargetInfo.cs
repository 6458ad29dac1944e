/*
 * Binds the Akamai target to its own section of the persisted user blob. The constructor makes
 * sure that section exists, then loads into the base class the stored host URL (or the default
 * when the stored one is blank) and the single API key; Save later copies both back. The other
 * overrides offer fixed choices: a one-item preset list whose only entry is also the default, and
 * one RTMP server whose address equals the default host URL.
 */
using QUALETRO;
using QUALETRO.Types;
using System.Collections.Generic;

namespace AppCommon
{
    public class ContentDeliveryAkamaiTargetInfo : ContentDeliveryProviderTargetInfo
    {
        public ContentDeliveryAkamaiTargetInfo(IUserPersistedInfoController userPersistedInfoController)
            : base(userPersistedInfoController, CdnProviders.CDN_Akamai, 1)
        {
            SetDefaultHostServerUrl("rtmp://akamaientrypoint.net/EntryPoint");

            // A missing section is created and saved at once, so Save can write into
            // AkamaiSettings without checking it for null.
            Maevex2UserPersistedInfo blob = LoadUserPersistedInfo();
            if (blob.AkamaiSettings == null)
            {
                blob.AkamaiSettings = new ContentDeliveryProviderSettings();
                SaveUserPersistedInfo(blob);
            }

            if (string.IsNullOrWhiteSpace(blob.AkamaiSettings.HostServerUrl))
            {
                SetHostServerUrl(GetDefaultHostServerUrl());
            }
            else
            {
                SetHostServerUrl(blob.AkamaiSettings.HostServerUrl);
            }

            SetKey(blob.AkamaiSettings.ApiKey);
        }

        public override bool Save()
        {
            Maevex2UserPersistedInfo userBlob = LoadUserPersistedInfo();
            userBlob.AkamaiSettings.ApiKey = GetKey(0);
            userBlob.AkamaiSettings.HostServerUrl = GetHostServerUrl();

            return SaveUserPersistedInfo(userBlob);
        }

        public override List<AVFastEncodingPresets> GetEncodingPresetsList()
        {
            return new List<AVFastEncodingPresets> { AVFastEncodingPresets.QHD1440p };
        }

        public override AVFastEncodingPresets GetDefaultEncodingPreset()
        {
            return AVFastEncodingPresets.QHD1440p;
        }

        public override List<ViewModels.CdnServerInfo> GetRtmpServers()
        {
            return new List<ViewModels.CdnServerInfo>()
            {
                new ViewModels.CdnServerInfo("Default", "rtmp://akamaientrypoint.net/EntryPoint"),
            };
        }
    }
}
