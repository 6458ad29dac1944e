/*
 * Lists the cloud broadcast regions as explicitly numbered int values from 1 to 15, so zero
 * matches no named location.
 */
namespace AppCommon.ExternalAPIs.Wowza
{
    /// <summary>Broadcast locations available for cloud streaming</summary>
    public enum WowzaBroadcastLocations : int
    {
        /// <summary>
        /// Each value is set explicitly, so adding a region elsewhere leaves existing numbers
        /// unchanged.
        /// </summary>
        asia_pacific_australia = 1,
        asia_pacific_india = 2,
        asia_pacific_japan = 3,
        asia_pacific_s_korea = 4,
        asia_pacific_singapore = 5,
        asia_pacific_taiwan = 6,
        eu_belgium = 7,
        eu_germany = 8,
        eu_ireland = 9,
        south_america_brazil = 10,
        us_central_iowa = 11,
        us_east_s_carolina = 12,
        us_east_virginia = 13,
        us_west_california = 14,
        us_west_oregon = 15,
    }
}
