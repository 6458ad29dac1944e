/*
 * Describes the Twitch streaming target: a default ingest URL, ten encoding presets with one
 * default, and a table of regional ingest servers. The constructor sets the default URL, loads the
 * persisted record and creates and saves an empty TwitchSettings block if it is missing. It then
 * adopts the stored host URL, or the default when that is blank, and the stored key at index 0.
 * Save later reloads the record, copies the current key and URL into TwitchSettings and persists
 * the whole record, leaving the other providers' blocks as loaded.
 */
using AppCommon.ViewModels;
using QUALETRO.Types;
using System.Collections.Generic;

namespace AppCommon
{
    /// <summary>
    /// Uses the base default of one streaming key, so only index 0 is valid for GetKey and SetKey;
    /// an index of 1 or more throws ArgumentException.
    /// </summary>
    public class ContentDeliveryTwitchTargetInfo : ContentDeliveryProviderTargetInfo
    {
        public ContentDeliveryTwitchTargetInfo(IUserPersistedInfoController userPersistedInfoController) 
            : base(userPersistedInfoController, CdnProviders.CDN_Twitch)
        {
            // Must run before the fallback below, which reads this value through
            // GetDefaultHostServerUrl; without it the fallback would yield the base class's empty
            // string. The value matches the NA: Canada, Quebec entry in GetRtmpServers.
            SetDefaultHostServerUrl("rtmp://ymq.contribute.live-video.net/app");

            // Never null: a missing controller or a null load both give a new empty record, whose
            // TwitchSettings is then null.
            var userPersistedInfo = LoadUserPersistedInfo();

            // When no Twitch block is stored yet, an empty one is created and saved at once, so
            // later loads, such as the one in Save, find it.
            if (userPersistedInfo.TwitchSettings == null)
            {
                userPersistedInfo.TwitchSettings = new ContentDeliveryProviderSettings();
                SaveUserPersistedInfo(userPersistedInfo);
            }

            // Null, empty and whitespace-only URLs all count as unset, so a stored "   " gives the
            // Quebec default. Any other stored text is used as is, without trimming or validation.
            if(string.IsNullOrWhiteSpace(userPersistedInfo.TwitchSettings.HostServerUrl))
            {
                SetHostServerUrl(GetDefaultHostServerUrl());
            }
            else
            {
                SetHostServerUrl(userPersistedInfo.TwitchSettings.HostServerUrl);
            }
            
            // The one-argument SetKey writes index 0. A stored null key is kept, so GetKey later
            // returns null just as it does for an unset index.
            SetKey(userPersistedInfo.TwitchSettings.ApiKey);
        }

        /// <summary>
        /// Works from a fresh load rather than a record held by this object, so only the two Twitch
        /// fields written here change and everything else stays as last stored. Returns the
        /// controller's result, or false when there is no controller.
        /// </summary>
        public override bool Save()
        {
            var userPersistedInfo = LoadUserPersistedInfo();
            // Relies on the reloaded record holding the TwitchSettings block that the constructor
            // creates and saves when none exists.
            userPersistedInfo.TwitchSettings.ApiKey = GetKey();
            // Writes the current URL even when it equals the default, so after a save the stored
            // URL is no longer blank and later constructions use it directly instead of the
            // fallback.
            userPersistedInfo.TwitchSettings.HostServerUrl = GetHostServerUrl();
            return SaveUserPersistedInfo(userPersistedInfo);
        }

        /// <summary>
        /// Builds a new list on each call, ordered from 1080p at 60 fps down to 480p at 30 fps,
        /// with the Max variant first within each resolution and rate. The default returned below
        /// is the second entry.
        /// </summary>
        public override List<AVFastEncodingPresets> GetEncodingPresetsList()
        {
            return new List<AVFastEncodingPresets>()
            {
                AVFastEncodingPresets.HKEncodeTwitchPreset_1080p_60p_Max,
                AVFastEncodingPresets.HKEncodeTwitchPreset_1080p_60p_High,
                AVFastEncodingPresets.HKEncodeTwitchPreset_1080p_60p,
                AVFastEncodingPresets.HKEncodeTwitchPreset_1080p_30p_Max,
                AVFastEncodingPresets.HKEncodeTwitchPreset_1080p_30p,
                AVFastEncodingPresets.HKEncodeTwitchPreset_720p_60p_Max,
                AVFastEncodingPresets.HKEncodeTwitchPreset_720p_60p,
                AVFastEncodingPresets.HKEncodeTwitchPreset_720p_30p_Max,
                AVFastEncodingPresets.HKEncodeTwitchPreset_720p_30p,
                AVFastEncodingPresets.HKEncodeTwitchPreset_480p_30p_Max
            };
        }

        public override AVFastEncodingPresets GetDefaultEncodingPreset()
        {
            // A member of GetEncodingPresetsList, the 1080p 60 fps High preset, so looking the
            // default up in that list succeeds.
            return AVFastEncodingPresets.HKEncodeTwitchPreset_1080p_60p_High;
        }
    
        public override List<CdnServerInfo> GetRtmpServers()
        {
            // Entries keep the listed order. Labels carry a region prefix such as "Asia :",
            // "Europe:" or "US West:", and numbered suffixes tell apart several servers in one
            // city, e.g. Tokyo (1), (3) and (5).
            return new List<CdnServerInfo>()
            {
                new CdnServerInfo("Asia : Hong Kong",            "rtmp://hkg.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : India, Bangalore (1)", "rtmp://blr01.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : India, Chennai",       "rtmp://maa01.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : India, Hyderabad (1)", "rtmp://hyd01.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : India, Mumbai",        "rtmp://bom01.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : Japan, Tokyo (1)",     "rtmp://tyo01.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : Japan, Tokyo (3)",     "rtmp://tyo03.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : Japan, Tokyo (5)",     "rtmp://tyo05.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : Singapore  ",          "rtmp://sin.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : South Korea, Seoul (1)","rtmp://sel01.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : South Korea, Seoul (3)","rtmp://sel03.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : Taiwan, Taipei (1)",   "rtmp://tpe01.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : Taiwan, Taipei (3)",   "rtmp://tpe03.contribute.live-video.net/app"),
                new CdnServerInfo("Asia : Thailand, Bangkok",     "rtmp://bkk.contribute.live-video.net/app"),
                new CdnServerInfo("AU: Sydney (1)",              "rtmp://syd01.contribute.live-video.net/app"),
                new CdnServerInfo("AU: Sydney (2)",              "rtmp://syd02.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Austria, Vienna (2)", "rtmp://vie02.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Czech Republic, Prague","rtmp://prg.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Denmark, Copenhagen", "rtmp://cph.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Finland, Helsinki"  , "rtmp://hel.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: France, Marseille",   "rtmp://mrs.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: France, Marseille (2)","rtmp://mrs02.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: France, Paris (10)",  "rtmp://cdg10.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: France, Paris (2)",   "rtmp://cdg02.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Germany, Berlin",     "rtmp://ber.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Germany, Düsseldorf (1)","rtmp://dus01.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Germany, Frankfurt (2)","rtmp://fra02.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Germany, Frankfurt (5)","rtmp://fra05.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Italy, Milan (2)",    "rtmp://mil02.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Netherlands, Amsterdam (2)","rtmp://ams02.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Netherlands, Amsterdam (3)","rtmp://ams03.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Norway, Oslo",        "rtmp://osl.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Poland, Warsaw",      "rtmp://waw.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Spain, Madrid",       "rtmp://mad.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: Sweden, Stockholm",   "rtmp://arn.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: UK, London (3)",      "rtmp://lhr03.contribute.live-video.net/app"),
                new CdnServerInfo("Europe: UK, London (4)",      "rtmp://lhr04.contribute.live-video.net/app"),
                new CdnServerInfo("NA: Canada, Quebec",          "rtmp://ymq.contribute.live-video.net/app"),
                new CdnServerInfo("NA: Canada, Toronto",         "rtmp://yto.contribute.live-video.net/app"),
                new CdnServerInfo("NA: Mexico, Queretaro (1)",   "rtmp://qro01.contribute.live-video.net/app"),
                new CdnServerInfo("NA: Mexico, Queretaro (2)",   "rtmp://qro02.contribute.live-video.net/app"),
                new CdnServerInfo("South America: Brazil, Fortaleza (1)","rtmp://for01.contribute.live-video.net/app"),
                new CdnServerInfo("South America: Brazil, Rio de Janeiro","rtmp://rio.contribute.live-video.net/app"),
                new CdnServerInfo("South America: Brazil, Sao Paulo","rtmp://sao.contribute.live-video.net/app"),
                new CdnServerInfo("US Central: Dallas, TX",      "rtmp://dfw.contribute.live-video.net/app"),
                new CdnServerInfo("US Central: Denver, CO",      "rtmp://den.contribute.live-video.net/app"),
                new CdnServerInfo("US Central: Houston, TX",     "rtmp://hou.contribute.live-video.net/app"),
                new CdnServerInfo("US East: Ashburn, VA (3)",    "rtmp://iad03.contribute.live-video.net/app"),
                new CdnServerInfo("US East: Ashburn, VA (5)",    "rtmp://iad05.contribute.live-video.net/app"),
                new CdnServerInfo("US East: Atlanta, GA",        "rtmp://atl.contribute.live-video.net/app"),
                new CdnServerInfo("US East: Chicago, IL (2)",    "rtmp://ord02.contribute.live-video.net/app"),
                new CdnServerInfo("US East: Chicago, IL (3)",    "rtmp://ord03.contribute.live-video.net/app"),
                new CdnServerInfo("US East: Miami, FL (5)",      "rtmp://mia05.contribute.live-video.net/app"),
                new CdnServerInfo("US East: New York, NY",       "rtmp://jfk.contribute.live-video.net/app"),
                new CdnServerInfo("US West: Los Angeles, CA",    "rtmp://lax.contribute.live-video.net/app"),
                new CdnServerInfo("US West: Phoenix, AZ",        "rtmp://phx.contribute.live-video.net/app"),
                new CdnServerInfo("US West: Portland, OR",       "rtmp://pdx.contribute.live-video.net/app"),
                new CdnServerInfo("US West: Salt Lake City, UT", "rtmp://slc.contribute.live-video.net/app"),
                new CdnServerInfo("US West: San Francisco, CA",  "rtmp://sfo.contribute.live-video.net/app"),
                new CdnServerInfo("US West: San Jose, CA (2)",   "rtmp://sjc02.contribute.live-video.net/app"),
                new CdnServerInfo("US West: San Jose, CA (5)",   "rtmp://sjc05.contribute.live-video.net/app"),
                new CdnServerInfo("US West: Seattle, WA",        "rtmp://sea.contribute.live-video.net/app")
            };
        }
    }
}
