/*
 * Binds the YouTube Live target to the YouTubeSettings section of the persisted user blob, using
 * one key slot for ApiKey. The constructor ensures the section exists and loads the host URL,
 * using the default when the stored value is blank; Save reloads the blob and writes the key and
 * URL back. It offers the widest preset list of these targets, reaching the 4320p variants,
 * defaults to UHD1080p, and lists a primary and a backup ingest server.
 */
using QUALETRO;
using QUALETRO.Types;
using System.Collections.Generic;

namespace AppCommon
{
    public class ContentDeliveryYouTubeTargetInfo : ContentDeliveryProviderTargetInfo
    {
        public ContentDeliveryYouTubeTargetInfo(IUserPersistedInfoController userPersistedInfoController)
            : base(userPersistedInfoController, CdnProviders.CDN_GoogleYouTubeLive, 1)
        {
            SetDefaultHostServerUrl("rtmp://a.rtmp.youtube.com/live2");

            Maevex2UserPersistedInfo blob = LoadUserPersistedInfo();
            // Created and saved straight away when missing, so Save can assign into
            // YouTubeSettings without a null check.
            if (blob.YouTubeSettings == null)
            {
                blob.YouTubeSettings = new ContentDeliveryProviderSettings();
                SaveUserPersistedInfo(blob);
            }

            if (string.IsNullOrWhiteSpace(blob.YouTubeSettings.HostServerUrl))
            {
                SetHostServerUrl(GetDefaultHostServerUrl());
            }
            else
            {
                SetHostServerUrl(blob.YouTubeSettings.HostServerUrl);
            }

            SetKey(blob.YouTubeSettings.ApiKey);
        }

        public override bool Save()
        {
            Maevex2UserPersistedInfo userBlob = LoadUserPersistedInfo();
            userBlob.YouTubeSettings.ApiKey = GetKey(0);
            userBlob.YouTubeSettings.HostServerUrl = GetHostServerUrl();

            return SaveUserPersistedInfo(userBlob);
        }

        public override List<AVFastEncodingPresets> GetEncodingPresetsList()
        {
            return new List<AVFastEncodingPresets> { AVFastEncodingPresets.UHD4320p, AVFastEncodingPresets.UHD4320p50FPS, AVFastEncodingPresets.UHD4320p30FPS,
            AVFastEncodingPresets.UHD2160p, AVFastEncodingPresets.QHD1440p, AVFastEncodingPresets.UHD1080p,
            AVFastEncodingPresets.FullHD1080p,AVFastEncodingPresets.HD720p, AVFastEncodingPresets.HD720p_Low, AVFastEncodingPresets.HD540p, AVFastEncodingPresets.SD480p, AVFastEncodingPresets.SD360p
             };
        }

        public override AVFastEncodingPresets GetDefaultEncodingPreset()
        {
            return AVFastEncodingPresets.UHD1080p;
        }

        public override List<ViewModels.CdnServerInfo> GetRtmpServers()
        {
            // The backup entry differs from the primary in its host and its backup=1 query
            // parameter. Only the primary equals the default host URL.
            return new List<ViewModels.CdnServerInfo>()
            {
                new ViewModels.CdnServerInfo("Default", "rtmp://a.rtmp.youtube.com/live2"),
                new ViewModels.CdnServerInfo("Backup YouTube ingest server", "rtmp://b.rtmp.youtube.com/live2?backup=1")
            };
        }
    }
}
