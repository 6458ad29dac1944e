namespace AppCommon.Extensions
{
    using QUALETRO.Types;
    using KVMClient;

    public static class StreamSourceAddressAutomaticExtensions
    {
        /// <summary>
        /// Unwraps the unit's URIs and passes them to the QUALETRO.Types version of AutoIPFilter.
        /// </summary>
        public static string AutoIPFilter(this string address, NetworkInterfaceId lanId, UnitUri unitUri, params EthernetInterfaceInformation[] interfaces)
        {
            return QUALETRO.Types.Extensions.StreamSourceAddressAutomaticExtensions.AutoIPFilter(address, lanId, unitUri.Uris, interfaces);
        }
    }
}
