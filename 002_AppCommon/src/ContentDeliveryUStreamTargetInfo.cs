/*
 * Describes the UStream target with the same constructor and Save flow as the Twitch and Vimeo
 * targets, but with an empty default host URL and no listed ingest servers. The host URL therefore
 * comes only from stored settings or from SetHostServerUrl. It offers nine presets from 1080p down
 * to 270p, defaulting to 576p at 25 fps.
 */
using AppCommon.ViewModels;
using QUALETRO.Types;
using System.Collections.Generic;

namespace AppCommon
{
    public class ContentDeliveryUStreamTargetInfo : ContentDeliveryProviderTargetInfo
    {
        public ContentDeliveryUStreamTargetInfo(IUserPersistedInfoController userPersistedInfoController) 
            : base(userPersistedInfoController, CdnProviders.CdnProvider_Ustream)
        {
            // Empty default: when no URL is stored, the fallback below sets the current URL to an
            // empty string rather than to an ingest address.
            SetDefaultHostServerUrl(string.Empty);

            var userPersistedInfo = LoadUserPersistedInfo();

            // Creates and saves an empty UStream block when none is stored, so the reload in Save
            // finds it.
            if (userPersistedInfo.UStreamSettings == null)
            {
                userPersistedInfo.UStreamSettings = new ContentDeliveryProviderSettings();
                SaveUserPersistedInfo(userPersistedInfo);
            }

            if (string.IsNullOrWhiteSpace(userPersistedInfo.UStreamSettings.HostServerUrl))
            {
                SetHostServerUrl(GetDefaultHostServerUrl());
            }
            else
            {
                SetHostServerUrl(userPersistedInfo.UStreamSettings.HostServerUrl);
            }

            SetKey(userPersistedInfo.UStreamSettings.ApiKey);
        }

        public override bool Save()
        {
            var userPersistedInfo = LoadUserPersistedInfo();
            // Writes the key at index 0 and the current URL, which may be empty.
            userPersistedInfo.UStreamSettings.ApiKey = GetKey();
            userPersistedInfo.UStreamSettings.HostServerUrl = GetHostServerUrl();

            return SaveUserPersistedInfo(userPersistedInfo);
        }

        public override List<AVFastEncodingPresets> GetEncodingPresetsList()
        {
            return new List<AVFastEncodingPresets>()
            {
                AVFastEncodingPresets.HKEncodeUStreamPreset_1080p_30p,
                AVFastEncodingPresets.HKEncodeUStreamPreset_1080p_60p,
                AVFastEncodingPresets.HKEncodeUStreamPreset_720p_30p,
                AVFastEncodingPresets.HKEncodeUStreamPreset_720p_60p,
                AVFastEncodingPresets.HKEncodeUStreamPreset_576p_25p,
                AVFastEncodingPresets.HKEncodeUStreamPreset_480p_30p,
                AVFastEncodingPresets.HKEncodeUStreamPreset_432p_25p,
                AVFastEncodingPresets.HKEncodeUStreamPreset_360p_25p,
                AVFastEncodingPresets.HKEncodeUStreamPreset_270p_25p
            };
        }

        public override AVFastEncodingPresets GetDefaultEncodingPreset()
        {
            return AVFastEncodingPresets.HKEncodeUStreamPreset_576p_25p;
        }

        public override List<CdnServerInfo> GetRtmpServers()
        {
            // An empty list: this provider offers no server choices, leaving the URL to persisted
            // or entered values.
            return new List<CdnServerInfo>
            {
                
            };
        }
    }
}
