/*
 * Base for per-provider streaming targets. It holds the provider value, a current and a default
 * host server URL, and streaming keys by index, and routes loading and saving of the persisted
 * user record through an injected controller. BuildProviderInfo picks the concrete subclass for a
 * provider value. Subclass constructors set the default URL first, then load the record and take
 * the current URL and key from it. Their Save copies the key and URL back into the record. Key
 * indexes at or above maxKeyCount are rejected with ArgumentException.
 */
using System;
using System.Collections.Generic;
using AppCommon.ViewModels;
using QUALETRO.Types;

namespace AppCommon
{
    public abstract class ContentDeliveryProviderTargetInfo
    {
        private readonly CdnProviders cDNProvider;
        /// <summary>
        /// May be null; loading then yields an empty record and saving yields false.
        /// </summary>
        private IUserPersistedInfoController userPersistedInfoController;

        public abstract List<AVFastEncodingPresets> GetEncodingPresetsList();
        public abstract AVFastEncodingPresets GetDefaultEncodingPreset();
        public abstract List<CdnServerInfo> GetRtmpServers();
        public abstract bool Save();

        private string currentRestHostServerUrl = string.Empty;
        private string defaultRestHostServerUrl = string.Empty;
        /// <summary>
        /// Keys by index. An index stays absent until SetKey stores it, and GetKey returns null for
        /// it meanwhile.
        /// </summary>
        private IDictionary<int, string> streamingKeys;
        private int maxKeyCount = 1;

        public ContentDeliveryProviderTargetInfo(IUserPersistedInfoController userPersistedInfoController, CdnProviders cdnProvider, int maxKeyCount = 1)
        {
            this.userPersistedInfoController = userPersistedInfoController;
            this.maxKeyCount = maxKeyCount;
            streamingKeys = new Dictionary<int, string>();
            cDNProvider = cdnProvider;
        }

        /// <summary>
        /// Maps a provider value to its target-info subclass: CDN_Unknown gives the custom
        /// streamer, and any value without a case gives null, so callers must check the result.
        /// Building a subclass such as the Twitch one loads, and may save, persisted settings at
        /// once.
        /// </summary>
        public static ContentDeliveryProviderTargetInfo BuildProviderInfo(CdnProviders cdnTarget, IUserPersistedInfoController userPersistedInfoController)
        {
            switch(cdnTarget)
            {
                case CdnProviders.CdnProvider_FacebookLive:
                    return new ContentDeliveryFacebokLiveTargetInfo(userPersistedInfoController);
                case CdnProviders.CdnProvider_WowzaVa8:
                    return new ContentDeliveryWowzaCloudTargetInfo(userPersistedInfoController);
                case CdnProviders.CDN_GoogleYouTubeLive:
                    return new ContentDeliveryYouTubeTargetInfo(userPersistedInfoController);
                case CdnProviders.CDN_Unknown:
                    return new CustomStreamerTargetInfo(userPersistedInfoController);
                case CdnProviders.CDN_Akamai:
                    return new ContentDeliveryAkamaiTargetInfo(userPersistedInfoController);
                case CdnProviders.CdnProvider_Restream:
                    return new ContentDeliveryRestreamTargetInfo(userPersistedInfoController);
                case CdnProviders.CDN_Twitch:
                    return new ContentDeliveryTwitchTargetInfo(userPersistedInfoController);
                case CdnProviders.CdnProvider_Ustream:
                    return new ContentDeliveryUStreamTargetInfo(userPersistedInfoController);
                case CdnProviders.CdnProvider_Vimeo:
                    return new ContentDeliveryVimeoTargetInfo(userPersistedInfoController);
                default:
                    return null;
            }
        }

        public virtual string GetKey(int index = 0)
        {
            ValidateIndex(index);

            var findStreamingKey = string.Empty;

            // An index that was never set returns null, just like a key that was stored as null.
            if (!streamingKeys.TryGetValue(index, out findStreamingKey))
            {
                return null;
            }

            return findStreamingKey;
        }

        public virtual CdnProviders GetProvider()
        {
            return cDNProvider;
        }

        public virtual void SetKey(int index, string key)
        {
            ValidateIndex(index);

            // Remove then Add replaces any existing key, where Add alone would throw on a
            // duplicate index. Validation runs first, so a rejected index leaves the map
            // untouched.
            streamingKeys.Remove(index);
            streamingKeys.Add(index, key);
        }

        public virtual void SetKey(string key)
        {
            SetKey(0, key);
        }

        /// <summary>
        /// A null controller and a null load result both give a fresh empty record, so callers can
        /// dereference the result. Its provider blocks may still be null.
        /// </summary>
        public virtual Maevex2UserPersistedInfo LoadUserPersistedInfo()
        {
            var userPersistedInfo = userPersistedInfoController?.Load();

            if (userPersistedInfo == null)
            {
                return new Maevex2UserPersistedInfo();
            }

            return userPersistedInfo;
        }

        public virtual bool SaveUserPersistedInfo(Maevex2UserPersistedInfo userPersistedInfo)
        {
            return userPersistedInfoController?.Save(userPersistedInfo) ?? false;
        }
        public virtual string GetHostServerUrl()
        {
            return currentRestHostServerUrl;
        }

        public virtual string GetDefaultHostServerUrl()
        {
            return defaultRestHostServerUrl;
        }

        public virtual string GetProviderName()
        {
            return StringProvider.LoadString(cDNProvider);
        }

        public virtual void SetHostServerUrl(string hostServerUrl)
        {
            currentRestHostServerUrl = hostServerUrl;
        }
        /// <summary>
        /// Protected so subclasses set the default at the start of their constructors, before the
        /// current URL falls back to it.
        /// </summary>
        protected virtual void SetDefaultHostServerUrl(string defaultRestHostServerUrl)
        {
            this.defaultRestHostServerUrl = defaultRestHostServerUrl;
        }

        /// <summary>
        /// Only the upper bound is checked. With the default maxKeyCount of 1, index 0 passes and
        /// index 1 throws.
        /// </summary>
        private void ValidateIndex(int index)
        {
            if (index >= maxKeyCount)
            {
                throw new ArgumentException("The key index is out of expected range.", "index");
            }
        }
    }
}
