// Stand-in for UPNPLib.UPnPDevice (Windows' COM UPnP API): a device found by UPnPDeviceFinder,
// filled from its description document.
namespace UPNPLib
{
    /// <summary>A UPnP device: the values its description document gives for it.</summary>
    public class UPnPDevice : IUPnPDeviceDocumentAccess
    {
        private readonly string documentUrl;

        internal UPnPDevice(string uniqueDeviceName, string type, string documentUrl)
        {
            UniqueDeviceName = uniqueDeviceName;
            Type = type;
            this.documentUrl = documentUrl;
        }

        /// <summary>Gets the device's unique device name (UDN), e.g. "uuid:1234-abcd".</summary>
        public string UniqueDeviceName { get; }

        /// <summary>Gets the device type URN (deviceType).</summary>
        public string Type { get; }

        /// <summary>Gets the URL of the description document the device was read from (LOCATION).</summary>
        public string GetDocumentURL()
        {
            return documentUrl;
        }
    }
}
