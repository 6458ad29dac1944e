/*
 * Describes the Vimeo target. One global ingest URL serves as both the default host and the only
 * listed server, and nine presets are offered with 1080p at 30 fps as the default. Settings load
 * and save through VimeoSettings in the persisted record, following the same flow as the other
 * provider targets.
 */
using AppCommon.ViewModels;
using QUALETRO.Types;
using System.Collections.Generic;

namespace AppCommon
{
    public class ContentDeliveryVimeoTargetInfo : ContentDeliveryProviderTargetInfo
    {
        /// <summary>
        /// Default host URL. GetRtmpServers repeats the same string literally, so both must change
        /// together to stay consistent.
        /// </summary>
        private const string ProviderDefaultHostServerUrl = "rtmp://rtmp-global.cloud.vimeo.com/live";

        public ContentDeliveryVimeoTargetInfo(IUserPersistedInfoController userPersistedInfoController) 
            : base(userPersistedInfoController, CdnProviders.CdnProvider_Vimeo)
        {
            SetDefaultHostServerUrl(ProviderDefaultHostServerUrl);

            var userPersistedInfo = LoadUserPersistedInfo();

            if (userPersistedInfo.VimeoSettings == null)
            {
                userPersistedInfo.VimeoSettings = new ContentDeliveryProviderSettings();
                SaveUserPersistedInfo(userPersistedInfo);
            }

            // Blank stored URLs fall back to the constant above, while a stored custom URL takes
            // precedence over it.
            if (string.IsNullOrWhiteSpace(userPersistedInfo.VimeoSettings.HostServerUrl))
            {
                SetHostServerUrl(GetDefaultHostServerUrl());
            }
            else
            {
                SetHostServerUrl(userPersistedInfo.VimeoSettings.HostServerUrl);
            }

            SetKey(userPersistedInfo.VimeoSettings.ApiKey);
        }

        /// <summary>
        /// Reloads the record and overwrites only the Vimeo key and URL. Returns false when no
        /// controller is set.
        /// </summary>
        public override bool Save()
        {
            var userPersistedInfo = LoadUserPersistedInfo();
            userPersistedInfo.VimeoSettings.ApiKey = GetKey();
            userPersistedInfo.VimeoSettings.HostServerUrl = GetHostServerUrl();

            return SaveUserPersistedInfo(userPersistedInfo);
        }

        /// <summary>
        /// Presets run from 1080p down to 540p, with the 1080p 60 fps variants carrying suffixes 36
        /// and 40 listed first.
        /// </summary>
        public override List<AVFastEncodingPresets> GetEncodingPresetsList()
        {
            return new List<AVFastEncodingPresets>()
            {
                AVFastEncodingPresets.HKEncodeVimeoPreset_1080p_60p_36,
                AVFastEncodingPresets.HKEncodeVimeoPreset_1080p_60p_40,
                AVFastEncodingPresets.HKEncodeVimeoPreset_1080p_60p,
                AVFastEncodingPresets.HKEncodeVimeoPreset_1080p_30p_36,
                AVFastEncodingPresets.HKEncodeVimeoPreset_1080p_30p,
                AVFastEncodingPresets.HKEncodeVimeoPreset_720p_60p,
                AVFastEncodingPresets.HKEncodeVimeoPreset_720p_30p,
                AVFastEncodingPresets.HKEncodeVimeoPreset_540p_60p,
                AVFastEncodingPresets.HKEncodeVimeoPreset_540p_30p
            };
        }

        public override AVFastEncodingPresets GetDefaultEncodingPreset()
        {
            return AVFastEncodingPresets.HKEncodeVimeoPreset_1080p_30p;
        }

        public override List<CdnServerInfo> GetRtmpServers()
        {
            return new List<CdnServerInfo>
            {
                new CdnServerInfo("Default", "rtmp://rtmp-global.cloud.vimeo.com/live")
            };
        }
    }
}
