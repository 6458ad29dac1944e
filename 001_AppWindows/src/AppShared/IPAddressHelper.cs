/*
 * Extension and static helpers for IPv4 addresses: they pick and cache the machine's own address,
 * compare addresses as 32-bit numbers, derive network and broadcast addresses from a mask, and
 * test reachability with a ping. The comparison and mask helpers first pass their arguments
 * through IsValidIPv4Address and return false, zero or null instead of throwing when an argument
 * is null or not IPv4. LocalPhysicalAddress, GetSubnetMask and IsInSameSubnet query
 * NetworkInterface on every call. LocalIP instead keeps the first address it settles on in a
 * static field.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Utilities.Internal.Shared;

namespace AppShared
{
    public static class IPAddressHelper
    {
        /// <summary>
        /// Cache for LocalIP. Once it is non-null it is returned without scanning the interfaces
        /// again, so later network changes are not picked up.
        /// </summary>
        private static IPAddress localIP;

        public static IPAddress LocalIP
        {
            get
            {
                // Walks interfaces in the order NetworkInterface reports them, skipping interfaces
                // that are not Up and addresses whose duplicate-address-detection state is not
                // Preferred. The first non-loopback IPv4 address wins. So does the first IPv6
                // address the helper does not report as link-local.
                if (localIP == null)
                {
                    //// Get network interfaces
                    var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (var netInterface in interfaces)
                    {
                        if (netInterface.OperationalStatus != OperationalStatus.Up)
                        {
                            continue;
                        }

                        var ipAdresses = netInterface.GetIPProperties().UnicastAddresses;
                        foreach (var ipAddress in ipAdresses)
                        {
                            if (ipAddress.DuplicateAddressDetectionState != DuplicateAddressDetectionState.Preferred)
                            {
                                continue;
                            }

                            if (!IPAddress.IsLoopback(ipAddress.Address))
                            {
                                if (ipAddress.Address.AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    // A scope suffix such as the %12 in fe80::1%12 is stripped
                                    // before the link-local check.
                                    string ipString = ipAddress.Address.ToString();

                                    // Exclude link local address
                                    if (IPAddressStringHelper.IsIPv6LinkLocalAddress(Regex.Replace(ipString, @"\%.*", string.Empty)))
                                    {
                                        // A link-local address is stored but the search goes on,
                                        // so it is returned only when nothing better turns up.
                                        // Because it is cached, it then sticks for later calls.
                                        localIP = ipAddress.Address;
                                        continue;
                                    }

                                    localIP = ipAddress.Address;
                                    return localIP;
                                }
                                else
                                {
                                    localIP = ipAddress.Address;
                                    return localIP;
                                }
                            }
                        }
                    }
                }

                // Null when no interface offers a usable address; in that case the next call scans
                // again.
                return localIP;
            }
        }

        /// <summary>
        /// The hardware address of the interface that holds <see cref="LocalIP"/>; null when there
        /// is no local address.
        /// </summary>
        public static PhysicalAddress LocalPhysicalAddress
        {
            get
            {
                var address = LocalIP;
                if (address == null)
                {
                    return null;
                }

                // Takes the first interface whose unicast list holds an address equal to LocalIP,
                // or returns null if none does.
                return NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(netInterface => netInterface.GetIPProperties().UnicastAddresses.Any(unicast => unicast.Address.Equals(address)))
                    ?.GetPhysicalAddress();
            }
        }

        /// <summary>
        /// Compares the numeric values from IPAddressToValue. It returns false, rather than
        /// throwing, when either side is null or not IPv4.
        /// </summary>
        public static bool IsGreaterOrEqual(this IPAddress address1, IPAddress address2)
        {
            if (!IPAddressHelper.IsValidIPv4Address(address1, "address1")
                || !IPAddressHelper.IsValidIPv4Address(address2, "address2"))
            {
                return false;
            }

            return address1.IPAddressToValue() >= address2.IPAddressToValue();
        }

        public static bool IsLowerOrEqual(this IPAddress address1, IPAddress address2)
        {
            if (!IPAddressHelper.IsValidIPv4Address(address1, "address1")
                || !IPAddressHelper.IsValidIPv4Address(address2, "address2"))
            {
                return false;
            }

            return address1.IPAddressToValue() <= address2.IPAddressToValue();
        }

        public static uint IPAddressToValue(this IPAddress address)
        {
            if (!IPAddressHelper.IsValidIPv4Address(address, "address"))
            {
                return 0;
            }

            return BitConverter.ToUInt32(Enumerable.Reverse(address.GetAddressBytes()).ToArray(), 0);
        }

        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            if (!IPAddressHelper.IsValidIPv4Address(address, "address")
                || !IPAddressHelper.IsValidIPv4Address(subnetMask, "subnetMask"))
            {
                return null;
            }

            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                return null;
            }

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }

            return new IPAddress(broadcastAddress);
        }

        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            if (!IPAddressHelper.IsValidIPv4Address(address, "address")
                || !IPAddressHelper.IsValidIPv4Address(subnetMask, "subnetMask"))
            {
                return null;
            }

            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                return null;
            }

            byte[] networkAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < networkAddress.Length; i++)
            {
                networkAddress[i] = (byte)(ipAdressBytes[i] & subnetMaskBytes[i]);
            }

            return new IPAddress(networkAddress);
        }

        /// <summary>
        /// The mask comes from GetSubnetMask on address2, so address2 must be an IPv4 address held
        /// by one of this machine's interfaces, or the result is false. Both addresses are then
        /// compared byte by byte under that mask.
        /// </summary>
        public static bool IsInSameSubnet(this IPAddress address1, IPAddress address2)
        {
            if (!IPAddressHelper.IsValidIPv4Address(address1, "address1")
                || !IPAddressHelper.IsValidIPv4Address(address2, "address2"))
            {
                return false;
            }

            byte[] ip1 = address1.GetAddressBytes();
            byte[] ip2 = address2.GetAddressBytes();

            IPAddress mask = address2.GetSubnetMask();
            if (mask == null)
            {
                return false;
            }

            byte[] subnetMask = mask.GetAddressBytes();

            if (ip1.Length != ip2.Length)
            {
                return false;
            }

            for (int i = 0; i < ip1.Length; i++)
            {
                if ((ip1[i] & subnetMask[i]) != (ip2[i] & subnetMask[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsIPv4Address(this IPAddress address)
        {
            return address == null ? false : address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// Finds an interface holding exactly this IPv4 address and returns that unicast entry's
        /// IPv4Mask, or null when no interface matches.
        /// </summary>
        public static IPAddress GetSubnetMask(this IPAddress localInterface)
        {
            var networkinterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkinterface in networkinterfaces)
            {
                var properties = networkinterface.GetIPProperties();
                var unicastAddresses = properties.UnicastAddresses;
                foreach (var unicastAddress in unicastAddresses)
                {
                    if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork && localInterface.Equals(unicastAddress.Address))
                    {
                        return unicastAddress.IPv4Mask;
                    }
                }
            }

            return null;
        }

        public static bool IsDecentIPv4Address(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            bool result = true;

            string[] octets = address.Split('.');
            if (octets.Length != 4)
            {
                result = false;
            }
            else
            {
                int[] octetValues = new int[4];
                for (int i = 0; i < 4; ++i)
                {
                    if (!int.TryParse(octets[i], out octetValues[i]))
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        if (octetValues[i] < 0 || octetValues[i] > 255)
                        {
                            result = false;
                            break;
                        }
                    }
                }

                if (result == true)
                {
                    // Rejects every 0.x.x.x address, including 0.0.0.0.
                    result = octetValues[0] > 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Pings only text that passes IsDecentIPv4Address and waits up to 10000 ms. It reports
        /// true only for a Success reply, and any exception counts as not in use. The caller is
        /// blocked for up to the timeout.
        /// </summary>
        public static bool IsIPAddressInUse(string address)
        {
            bool result = false;
            if (IsDecentIPv4Address(address))
            {
                try
                {
                    using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
                    {
                        if (ping.Send(address, 10000).Status == IPStatus.Success)
                        {
                            result = true;
                        }
                    }
                }
                catch (System.Exception)
                {
                    // Nothing to be carried for
                }
            }

            return result;
        }

        /// <summary>
        /// Works like the string overload but skips the format check. Exceptions thrown by Ping,
        /// including the one for a null address, are caught and give false.
        /// </summary>
        public static bool IsIPAddressInUse(IPAddress address)
        {
            bool result = false;
            try
            {
                using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
                {
                    if (ping.Send(address, 10000).Status == IPStatus.Success)
                    {
                        result = true;
                    }
                }
            }
            catch (System.Exception)
            {
                // Nothing to be carried for
            }

            return result;
        }

        /// <summary>
        /// Passes only non-null addresses of the InterNetwork family.
        /// </summary>
        private static bool IsValidIPv4Address(IPAddress address, string addressName)
        {
            if (address == null)
            {
                return false;
            }

            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            return true;
        }
    }
}
