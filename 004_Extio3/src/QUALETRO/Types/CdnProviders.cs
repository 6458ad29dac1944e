namespace QUALETRO.Types
{
    /// <summary>
    /// Content delivery networks and streaming services an encoder streams to.
    /// </summary>
    public enum CdnProviders
    {
        Cdn_Undefined,
        CDN_Unknown,
        CustomByUser,
        AkamaiFms,
        AkamaiFolder,
        CDN_Akamai,
        CDN_GoogleYouTubeLive,
        CDN_Twitch,
        CdnProvider_Ustream,
        CdnProvider_Vimeo,
        CdnProvider_FacebookLive,
        CdnProvider_Restream,
        CdnProvider_WowzaVa8,
        LiveScale,
        LimeHD,
        SamsungMediaHub,
        HLS,
        CustomS3,
        StreamingCloudS3,
    }
}
