namespace QUALETRO.Types
{
    /// <summary>
    /// Content delivery networks and streaming services an encoder streams to.
    /// </summary>
    public enum CdnProviders
    {
        Cdn_Undefined,
        Unknown,
        CDN_Unknown,
        CustomByUser,
        Akamai,
        AkamaiFms,
        AkamaiFolder,
        CDN_Akamai,
        CDN_GoogleYouTubeLive,
        Youtube,
        CDN_Twitch,
        CdnProvider_Ustream,
        CdnProvider_Vimeo,
        CdnProvider_FacebookLive,
        Facebook,
        CdnProvider_Restream,
        Restream,
        CdnProvider_WowzaVa8,
        Wowza,
        LiveScale,
        LimeHD,
        SamsungMediaHub,
        HLS,
        CustomS3,
        StreamingCloudS3,
    }
}
