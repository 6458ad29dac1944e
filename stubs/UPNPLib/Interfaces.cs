// Stand-in for UPNPLib (Windows' COM UPnP API): the callback, address-family and
// description-document interfaces that the device finder's callers use.
namespace UPNPLib
{
    /// <summary>Receives the results of an asynchronous search of <see cref="UPnPDeviceFinder"/>.</summary>
    public interface IUPnPDeviceFinderCallback
    {
        /// <summary>A device of the searched type has been found.</summary>
        /// <param name="lFindData">The search's identifier (from CreateAsyncFind).</param>
        /// <param name="pDevice">The device.</param>
        void DeviceAdded(int lFindData, UPnPDevice pDevice);

        /// <summary>A device reported before has left the network (or stopped announcing itself).</summary>
        /// <param name="lFindData">The search's identifier.</param>
        /// <param name="bstrUDN">The device's unique device name, as reported by DeviceAdded.</param>
        void DeviceRemoved(int lFindData, string bstrUDN);

        /// <summary>
        /// The initial search has ended; the search keeps reporting devices that come and go until
        /// it is cancelled.
        /// </summary>
        /// <param name="lFindData">The search's identifier.</param>
        void SearchComplete(int lFindData);
    }

    /// <summary>Chooses the IP version(s) a device finder searches with.</summary>
    public interface IUPnPAddressFamilyControl
    {
        /// <summary>
        /// Sets the address families for searches started afterwards: 1 = IPv4, 2 = IPv6, 3 = both.
        /// </summary>
        void SetAddressFamily(int dwFlags);
    }

    /// <summary>Gives the address of a device's description document.</summary>
    public interface IUPnPDeviceDocumentAccess
    {
        /// <summary>Gets the URL of the device's description document.</summary>
        string GetDocumentURL();
    }
}
