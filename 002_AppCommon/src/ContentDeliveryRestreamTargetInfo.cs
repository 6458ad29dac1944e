/*
 * Binds the Restream target to the RestreamSettings section of the persisted user blob.
 * Construction ensures the section exists, takes the stored host URL or the default when it is
 * blank, and loads one API key; Save reloads the blob and writes the key and URL back. It offers
 * twenty ingest server choices, nine encoding presets and UHD1080p as the default.
 */
using QUALETRO;
using QUALETRO.Types;
using System.Collections.Generic;

namespace AppCommon
{
    public class ContentDeliveryRestreamTargetInfo : ContentDeliveryProviderTargetInfo
    {
        public ContentDeliveryRestreamTargetInfo(IUserPersistedInfoController userPersistedInfoController)
            : base(userPersistedInfoController, CdnProviders.CdnProvider_Restream, 1)
        {
            SetDefaultHostServerUrl("rtmp://live.restream.io/live");

            // When the section is missing, a fresh one is created and saved before anything reads
            // from it, so the reads below do not meet a null section.
            Maevex2UserPersistedInfo blob = LoadUserPersistedInfo();
            if (blob.RestreamSettings == null)
            {
                blob.RestreamSettings = new ContentDeliveryProviderSettings();
                SaveUserPersistedInfo(blob);
            }

            // A stored URL that is null, empty or whitespace is replaced by the default here, but
            // only in memory; storage keeps the blank value until Save.
            if (string.IsNullOrWhiteSpace(blob.RestreamSettings.HostServerUrl))
            {
                SetHostServerUrl(GetDefaultHostServerUrl());
            }
            else
            {
                SetHostServerUrl(blob.RestreamSettings.HostServerUrl);
            }

            SetKey(blob.RestreamSettings.ApiKey); 
        }

        public override bool Save()
        {
            // The blob is loaded afresh on each Save and only the two Restream fields are changed,
            // so other sections are written back as that load returned them.
            Maevex2UserPersistedInfo userBlob = LoadUserPersistedInfo();
            userBlob.RestreamSettings.ApiKey = GetKey(0);
            userBlob.RestreamSettings.HostServerUrl = GetHostServerUrl();

            return SaveUserPersistedInfo(userBlob);
        }

        public override List<AVFastEncodingPresets> GetEncodingPresetsList()
        {
            // Nine presets are offered; the default returned below, UHD1080p, is one of them.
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
            // The first entry, Autodetect, carries the same address as the default host URL, so a
            // new configuration already matches it. The other nineteen are fixed regional
            // alternatives for the user to pick from.
            return new List<ViewModels.CdnServerInfo>()
            {
                new ViewModels.CdnServerInfo("Autodetect", "rtmp://live.restream.io/live"),
                new ViewModels.CdnServerInfo("EU-West (London, GB)", "rtmp://eu-london.restream.io/live"),
                new ViewModels.CdnServerInfo("EU-West (Amsterdam, NL)", "rtmp://eu-ams.restream.io/live"),
                new ViewModels.CdnServerInfo("EU-West (Luxembourg)", "rtmp://eu-luxembourg.restream.io/live"),
                new ViewModels.CdnServerInfo("EU-West (Paris, FR)", "rtmp://eu-paris.restream.io/live"),
                new ViewModels.CdnServerInfo("EU-Central (Frankfurt, DE)", "rtmp://eu-central.restream.io/live"),
                new ViewModels.CdnServerInfo("EU-East (Falkenstein, DE)", "rtmp://eu-east.restream.io/live"),
                new ViewModels.CdnServerInfo("EU-South (Madrid, Spain)", "rtmp://eu-madrid.restream.io/live"),
                new ViewModels.CdnServerInfo("Russia (Moscow)", "rtmp://ru.restream.io/live"),
                new ViewModels.CdnServerInfo("US-West (Seattle, WA)", "rtmp://us-seattle.restream.io/live"),
                new ViewModels.CdnServerInfo("US-West (San Jose, CA)", "rtmp://us-west.restream.io/live"),
                new ViewModels.CdnServerInfo("US-Central (Dallas, TX)", "rtmp://us-central.restream.io/live"),
                new ViewModels.CdnServerInfo("US-East (Washington, DC)", "rtmp://us-east.restream.io/live"),
                new ViewModels.CdnServerInfo("US-East (Miami, FL)", "rtmp://us-miami.restream.io/live"),
                new ViewModels.CdnServerInfo("NA-East (Toronto, Canada)", "rtmp://na-toronto.restream.io/live"),
                new ViewModels.CdnServerInfo("SA (Saint Paul, Brazil)", "rtmp://sa.restream.io/live"),
                new ViewModels.CdnServerInfo("Asia (Singapore)", "rtmp://singapore.restream.io/live"),
                new ViewModels.CdnServerInfo("Asia (Seoul, South Korea)", "rtmp://seoul.restream.io/live"),
                new ViewModels.CdnServerInfo("Asia (Tokyo, Japan)", "rtmp://tokyo.restream.io/live"),
                new ViewModels.CdnServerInfo("Australia (Sydney)", "rtmp://au.restream.io/live")
            };
        }
    }
}
