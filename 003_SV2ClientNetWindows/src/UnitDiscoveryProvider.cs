using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SV2Client;
using KVMClient;
using UPNPLib;
using System.Net.NetworkInformation;

namespace SV2Client.Net.Windows
{
    /// <summary>
    /// Provides methods and data for discovery of DLNA units (places).
    /// </summary>
    public class UnitDiscoveryProvider : IUPnPDeviceFinderCallback, IBackgroundUnitDiscoveryProvider, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitDiscoveryProvider"/> class.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// Thrown if <paramref name="supportedUnitTypeUrns"/> is null.
        /// </exception>
        /// <param name="supportedUnitTypeUrns">
        /// A list of URN type identifiers for DLNA units that could be discovered by the instance
        /// of <see cref="UnitDiscoveryProvider"/>.
        /// </param>
        public UnitDiscoveryProvider(IEnumerable<string> supportedUnitTypeUrns)
        {
            // The keys of supportedUnitTypeUrns fix the set of searches for the life of the
            // instance; an empty sequence is accepted and then no search is ever started.
            if (supportedUnitTypeUrns == null)
            {
                throw new ArgumentException("Valid unit type URN must be provided", "supportedUnitTypeUrn");
            }

            // Prepare search ID storage for IPv4 and IPv6 searches
            foreach (string unitType in supportedUnitTypeUrns)
            {
                // Duplicate URNs collapse into one key, so each unit type gets at most one search
                // per address family.
                unitIPv4SearchID[unitType] = 0;
                unitIPv6SearchID[unitType] = 0;
            }

            BackgroundMonitoringActive = false;

            // Create UPnP device finder instance and enforce a particular IP protocol version (if supported)
            upnpDeviceFinderIPv4 = new UPnPDeviceFinder();
            // The cast succeeds only where the finder exposes address family control; otherwise
            // this finder searches with its default family and the same device may be reported by
            // both finders.
            if (upnpDeviceFinderIPv4 is IUPnPAddressFamilyControl iUPnPAddressFamilyControlV4)
            {
                // See https://docs.microsoft.com/en-us/windows/desktop/api/upnp/nn-upnp-iupnpaddressfamilycontrol
                iUPnPAddressFamilyControlV4.SetAddressFamily(1);  // 1 = IPv4 only
            }
            // A second finder is needed because one finder is bound to a single address family
            // once it is set.
            upnpDeviceFinderIPv6 = new UPnPDeviceFinder();
            if (upnpDeviceFinderIPv6 is IUPnPAddressFamilyControl iUPnPAddressFamilyControlV6)
            {
                // See https://docs.microsoft.com/en-us/windows/desktop/api/upnp/nn-upnp-iupnpaddressfamilycontrol
                iUPnPAddressFamilyControlV6.SetAddressFamily(2);  // 2 = IPv6 only
            }
        }

        /// <inheritdoc/>
        public bool BackgroundMonitoringActive { get; private set; }

        /// <inheritdoc/>
        public void ActivateBackgroundMonitoring(IProgress<UnitDiscoveryEntry> progress)
        {
            if (progress == null)
            {
                throw new ArgumentNullException(nameof(progress));
            }

            // Calling this again while active keeps the first progress instance; the new one is
            // ignored until monitoring is deactivated.
            if (!BackgroundMonitoringActive)
            {
                // Store the IProgress<> instance so it can be called back.
                this.progress = progress;
                // Only the keys of the old map are read; its values are replaced by the
                // identifiers returned here, which DeactivateBackgroundMonitoring later passes to
                // CancelAsyncFind.
                Dictionary<string, int> newUnitSearchID = new Dictionary<string, int>();

                // Start an async search operation for each supported device type using IPv4
                foreach (KeyValuePair<string, int> deviceType in unitIPv4SearchID)
                {
                    // 0 => no search flags
                    int asyncSearchID = upnpDeviceFinderIPv4.CreateAsyncFind(deviceType.Key, 0, this);
                    // If starting a search throws, the flag stays false and searches already
                    // started are not recorded in the stored map, so they cannot be cancelled
                    // through this class.
                    upnpDeviceFinderIPv4.StartAsyncFind(asyncSearchID);
                    newUnitSearchID[deviceType.Key] = asyncSearchID;
                }

                // Save the new search identifiers.
                unitIPv4SearchID = newUnitSearchID;

                // Start an async search operation for each supported device type using IPv6
                newUnitSearchID = new Dictionary<string, int>();
                foreach (KeyValuePair<string, int> deviceType in unitIPv6SearchID)
                {
                    // 0 => no search flags
                    int asyncSearchID = upnpDeviceFinderIPv6.CreateAsyncFind(deviceType.Key, 0, this);
                    upnpDeviceFinderIPv6.StartAsyncFind(asyncSearchID);
                    newUnitSearchID[deviceType.Key] = asyncSearchID;
                }

                // Save the new search identifiers.
                unitIPv6SearchID = newUnitSearchID;

                // The flag is set only after both maps hold live identifiers, so a deactivate call
                // never cancels the zero placeholders.
                BackgroundMonitoringActive = true;
            }
        }

        /// <inheritdoc/>
        void IBackgroundUnitDiscoveryProvider.ActivateBackgroundMonitoring(UnitDiscoveryEntryDelegate unitDiscoveryEntryDelegate)
        {
            if (unitDiscoveryEntryDelegate == null)
            {
                throw new ArgumentNullException(nameof(unitDiscoveryEntryDelegate));
            }

            ActivateBackgroundMonitoring(new DelegateProgress(unitDiscoveryEntryDelegate));
        }

        /// <inheritdoc/>
        public void DeactivateBackgroundMonitoring()
        {
            // Outstanding searches are cancelled only while active; the progress reference is
            // kept, so a late DeviceAdded callback can still report until Dispose clears it.
            if (BackgroundMonitoringActive)
            {
                Dictionary<string, int> newUnitSearchID = new Dictionary<string, int>();

                // Cancel all of the outstanding IPv4 asynch searches.
                foreach (KeyValuePair<string, int> asyncSearch in unitIPv4SearchID)
                {
                    upnpDeviceFinderIPv4.CancelAsyncFind(asyncSearch.Value);
                    // Zero marks a type with no running search while keeping the key for the next
                    // activation.
                    newUnitSearchID[asyncSearch.Key] = 0;
                }

                // Reset the search identifiers.
                unitIPv4SearchID = newUnitSearchID;

                // Cancel all of the outstanding IPv6 asynch searches.
                newUnitSearchID = new Dictionary<string, int>();
                foreach (KeyValuePair<string, int> asyncSearch in unitIPv6SearchID)
                {
                    upnpDeviceFinderIPv6.CancelAsyncFind(asyncSearch.Value);
                    newUnitSearchID[asyncSearch.Key] = 0;
                }

                // Reset the search identifiers.
                unitIPv6SearchID = newUnitSearchID;

                BackgroundMonitoringActive = false;
            }
        }

        /// <summary>
        /// A new device (unit) has been discovered.
        /// </summary>
        /// <param name="searchID">
        /// The ID assigned to the asynchronous search by <see cref="UPnPDeviceFinder"/> class.
        /// </param>
        /// <param name="upnpDevice">
        /// The UPnP device that has been discovered.
        /// </param>
        public void DeviceAdded(int searchID, UPnPDevice upnpDevice)
        {
            // The same device can arrive once per finder and once per matching type, so the
            // listener may see duplicates.
            string uuid = GetUUIDFromUDN(upnpDevice.UniqueDeviceName);
            // A UDN without the uuid: prefix is passed through unchanged and still reported; only
            // an empty or missing name is dropped.
            if (!string.IsNullOrEmpty(uuid))
            {
                // Obtain the device description URI
                if (upnpDevice is IUPnPDeviceDocumentAccess upnpDocAccess)
                {
                    string descriptionUri = upnpDocAccess.GetDocumentURL();
                    // Devices that give no description address are skipped because the entry needs
                    // a UnitUri.
                    if (!string.IsNullOrEmpty(descriptionUri))
                    {
                        // Reporting goes through the stored progress instance, which may be null
                        // after Dispose.
                        this.progress?.Report(new UnitDiscoveryEntry(upnpDevice.Type, uuid, new UnitUri(descriptionUri)));
                    }
                }
            }
        }

        /// <summary>
        /// One device (unit) that was previous discovered has gone away (e.g. network interface has
        /// been disabled or the device has been powered off).
        /// </summary>
        /// <param name="searchID">
        /// The ID assigned to the asynchronous search by <see cref="UPnPDeviceFinder"/> class.
        /// </param>
        /// <param name="uniqueDeviceName">
        /// The uniqe device name that was provided in the call to the <see cref="DeviceAdded"/>
        /// method previously.
        /// </param>
        public void DeviceRemoved(int searchID, string uniqueDeviceName)
        {
            // Not interested in this event
        }

        /// <summary>
        /// An asynchronous search operation has completed.
        /// </summary>
        /// <param name="searchID">
        /// The ID assigned to the asynchronous search by <see cref="UPnPDeviceFinder"/> class.
        /// </param>
        public void SearchComplete(int searchID)
        {
            // Not interested in this event
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            // Dispose runs once; further calls do nothing, so the finders are not released twice.
            if (!isDisposed)
            {
                isDisposed = true;

                // Make sure the background monitoring has been disabled.
                DeactivateBackgroundMonitoring();
                progress = null;

                // Release the underlying COM objects.
                Marshal.FinalReleaseComObject(upnpDeviceFinderIPv4);
                upnpDeviceFinderIPv4 = null;

                Marshal.FinalReleaseComObject(upnpDeviceFinderIPv6);
                upnpDeviceFinderIPv6 = null;
            }
        }

        /// <summary>
        /// Gets the UUID from a value of the unique device name.
        /// </summary>
        /// <returns>The UUID part of the unique device name.</returns>
        /// <param name="uniqueDeviceName">The unique device name (with UUID).</param>
        private static string GetUUIDFromUDN(string uniqueDeviceName)
        {
            if (!string.IsNullOrEmpty(uniqueDeviceName) && uniqueDeviceName.StartsWith(UDNPrefix, StringComparison.OrdinalIgnoreCase))
            {
                // For example "uuid:1234-abcd" gives "1234-abcd"; the prefix match ignores case,
                // so "UUID:" is removed too.
                return uniqueDeviceName.Remove(0, UDNPrefix.Length);
            }

            return uniqueDeviceName;
        }

        /// <summary>
        /// Reports each entry to a <see cref="UnitDiscoveryEntryDelegate"/> on the reporting thread.
        /// </summary>
        private sealed class DelegateProgress : IProgress<UnitDiscoveryEntry>
        {
            private readonly UnitDiscoveryEntryDelegate unitDiscoveryEntryDelegate;

            public DelegateProgress(UnitDiscoveryEntryDelegate unitDiscoveryEntryDelegate)
            {
                this.unitDiscoveryEntryDelegate = unitDiscoveryEntryDelegate;
            }

            public void Report(UnitDiscoveryEntry value) => unitDiscoveryEntryDelegate(value);
        }

        #region Local data

        // Prefix of a unique device name preceding the UUID
        private const string UDNPrefix = "uuid:";

        // Datatype used to perform IP-based service discovery on Windows; used for IPv4 network search
        private UPnPDeviceFinder upnpDeviceFinderIPv4;

        // Datatype used to perform IP-based service discovery on Windows; used for IPv6 network search
        private UPnPDeviceFinder upnpDeviceFinderIPv6;

        // Unit type identifiers (keys) and active UPnP search identifiers (used to cancel searches), scoped to IPv4
        private Dictionary<string, int> unitIPv4SearchID = new Dictionary<string, int>();

        // Unit type identifiers (keys) and active UPnP search identifiers (used to cancel searches), scoped to IPv6
        private Dictionary<string, int> unitIPv6SearchID = new Dictionary<string, int>();

        // Consumer for discovery events
        private IProgress<UnitDiscoveryEntry> progress;

        // Is the instance disposed?
        private bool isDisposed;

        #endregion
    }
}
