namespace AppCommon.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Low bits describe the address kind, while bits under WarningMask (0xF0) are problems that
    /// make IsValid reject the address.
    /// </summary>
    [Flags]
    public enum IPAddressAttribute : int
    {
        None = 0,
        WarningMask = 0xF0,
        Host = 0x0001,
        Multicast = 0x0002,
        SpecialPurpose = 0x0004,
        ExoticNotation = 0x0010,
        Reserved = 0x0020,
        InvalidSubnet = 0x0040, 
        InvalidAddress = 0x0080
    }

    /// <summary>Validation helper for IP addresses</summary>
    public static class IPAddressExtensions
    {
        /// <summary>Check if an IP netmask is valid</summary>
        /// <param name="netMask">IP address</param>
        /// <returns>Returns true if the address is valid</returns>
        public static bool IsValidMask(this IPAddress netMask)
        {
            bool valid = true;

            var family = netMask.AddressFamily;

            switch(family)
            {
                case AddressFamily.InterNetwork:
                    // IPv4
                    {
                    // Holds the host-order value, so the leftmost octet is the most significant
                    // byte.
                    var asNumber = netMask.IPV4AddressValue();

                    var netBitsCount = 32 - LSBPosition(asNumber);

                    var subnetBitsIPV4 = uint.MaxValue << (32 - netBitsCount);

                    if (asNumber == 0 || netBitsCount == 0 || asNumber != subnetBitsIPV4)
                    {
                        valid = false;
                    }
                    }
                    break;

                default:

                    throw new Exception("Unsupported address family");
            }

            return valid;
        }

        /// <summary>Using the mask value, compare two ip addresses to see if they are in the same subnet.</summary>
        /// <param name="ipAddress">One of two addresses to compare</param>
        /// <param name="otherIpAddress">The second IP address to compare</param>
        /// <param name="netMask">The mask to use in order to make the comparison</param>
        /// <returns>Returns true if the target IP address is in the same network.</returns>
        public static bool IsInSameSubNet(this IPAddress ipAddress, IPAddress otherIpAddress, IPAddress netMask)
        {
            long ipAddressValue = 0;

            switch(ipAddress.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    ipAddressValue = ipAddress.IPV4AddressValue();
                    break;
                default:
                    throw new Exception("Unsupported address family");
            }

            long otherIpAddressValue = 0;
            switch(otherIpAddress.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    otherIpAddressValue = otherIpAddress.IPV4AddressValue();
                    break;

                default:
                    throw new Exception("Unsupported address family");
            }

            bool isInSameSubNet = false;

            switch(netMask.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                {
                    uint maskAddressValue = netMask.IPV4AddressValue();
                    // Both addresses are in host order, so masking keeps the same leading network
                    // bits of each.
                    isInSameSubNet = (ipAddressValue & maskAddressValue) == (otherIpAddressValue & maskAddressValue);
                }
                break;

                default:
                    throw new Exception("Unsupported address family");
            }

            return isInSameSubNet;
        }

        /// <summary>List of IPV4 special addresses, these are reserved address spaces</summary>
        private static readonly Tuple<int, int, IPAddressAttribute>[] IPV4InvalidAddressRanges = new Tuple<int, int, IPAddressAttribute>[]
                {
                    Tuple.Create(0, 8, IPAddressAttribute.None),
                    Tuple.Create(0x7F, 8, IPAddressAttribute.None),
                    Tuple.Create(224, 4, IPAddressAttribute.Multicast)
                };

        /// <summary>Analyze the given IP</summary>
        /// <param name="ipAddress">The IPAddress to analyze relative to the netMask</param>
        /// <param name="netMask">The IPAddress netmask to use as a reference for the analysis</param>
        /// <returns>Address attribute, if address is valid it will return Host bit so validation should check for the appropriate bit to be set)</returns>
        public static IPAddressAttribute Analyze(this IPAddress ipAddress, IPAddress netMask)
        {
            var retVal = IPAddressAttribute.None;

            if (ipAddress != null)
            {
                if (ipAddress.AddressFamily != netMask.AddressFamily)
                {
                    throw new Exception("Unsupported address family");
                }

                long ipAddressValue = 0;

                switch (ipAddress.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        ipAddressValue = ipAddress.IPV4AddressValue();

                        // Each entry is a prefix and a prefix length; the address matches when its
                        // top bits, masked by that length, equal the prefix value.
                        var invalidRange = IPV4InvalidAddressRanges.FirstOrDefault(p =>
                        {
                            var netMaskValue = (uint.MaxValue << (32 - p.Item2));
                            var invalidAddress = new IPAddress(p.Item1).IPV4AddressValue();
                            return (ipAddressValue & netMaskValue) == invalidAddress;
                        });

                        // A reserved match also carries the attribute in the third item, such as
                        // Multicast for the 224/4 range.
                        if (invalidRange != null)
                        {
                            retVal |= IPAddressAttribute.Reserved;
                            retVal |= invalidRange.Item3;
                        }

                        break;

                    default:

                        throw new Exception("Unsupported address family");
                }

                switch (netMask.AddressFamily)
                {
                    case AddressFamily.InterNetwork:

                        var maskValue = netMask.IPV4AddressValue();
                        var netBitsCount = 32 - LSBPosition(maskValue);
                        var subNetValue = (uint.MaxValue << (32 - netBitsCount));

                        if (maskValue == 0 || netBitsCount == 0 || maskValue != subNetValue)
                        {
                            retVal |= IPAddressAttribute.InvalidSubnet;
                        }
                        else if (netBitsCount < 31)
                        {
                            // Refer to RFC-3021
                            // This applies only if the prefix length is less than 31 bits as this implies we have a subnet (OR) the IPAddress is at least composed of 2 host bits (x.x.x.x/30)
                            // Check that the network prefix for IP addressses is not all zeroes (this means it refers to the local network) 
                            // Check that the host prefix for the address is not all zeroes (this means it refers to the network as whole)
                            int hostLSBMask = 0x0001; // all bits zero except 0 (lsb)

                            long prefixFree = (ipAddressValue & ~maskValue);

                            // Host parts 0 or 1, or all ones, are flagged SpecialPurpose instead
                            // of Host.
                            if (prefixFree <= hostLSBMask || prefixFree == ~maskValue)
                            {
                                retVal |= IPAddressAttribute.SpecialPurpose;
                            }
                            else
                            {
                                retVal |= IPAddressAttribute.Host;
                            }
                        }
                        else
                        {
                            retVal |= IPAddressAttribute.Host;
                        }

                        break;

                    default:

                        throw new Exception("Unsupported address family");
                }
            }
            else
            {
                // A null address is reported as invalid instead of throwing, but a null mask with
                // a non-null address would throw.
                retVal |= IPAddressAttribute.InvalidAddress;
            }

            return retVal;
        }


        /// <summary>Verify of the IP address is a valid host address or a special address that is allowed over the current IP configuration.</summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="netMask">Network mask</param>
        /// <param name="isGateway">True if this address is to be used as a gateway</param>
        /// <param name="isDNS">True is this address is to be used as a DNS</param>
        /// <returns>True if the address is valid</returns>
        public static bool IsValid(this IPAddress ipAddress, IPAddress netMask, bool isGateway = false, bool isDNS = false)
        {
            bool retVal = false;

            var attr = Analyze(ipAddress, netMask);

            // Any warning bit, such as Reserved, InvalidSubnet or ExoticNotation, rejects the
            // address even when Host is also set.
            if ((attr & IPAddressAttribute.WarningMask) == 0)
            {
                if (attr.HasFlag(IPAddressAttribute.Host))
                {
                    retVal = true;
                }
                else if ((isGateway || isDNS) && attr.HasFlag(IPAddressAttribute.SpecialPurpose))
                {
                    retVal = true;
                }
            }

            return retVal;
        }


        /// <summary>The integer representation of an IP V4 address (UInt)</summary>
        /// <param name="ipAddress">IP address to convert</param>
        /// <returns>UInt representation of the given IP address.</returns>
        public static uint IPV4AddressValue(this IPAddress ipAddress)
        {
            var adressBytes = ipAddress.GetAddressBytes();

            uint networkValue = 0;

            switch (ipAddress.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    // The address bytes are in network order, so on little-endian machines they
                    // are reversed before conversion to get a numeric value with the first octet
                    // highest.
                    if (BitConverter.IsLittleEndian)
                    {
                        adressBytes = Enumerable.Reverse(adressBytes).ToArray();
                    }

                    networkValue = BitConverter.ToUInt32(adressBytes, 0);

                    break;

                default:

                    throw new Exception("Unsupported address family");
            }

            return networkValue;
        }

        /// <summary>Get the position of the least significative bit</summary>
        /// <param name="value">Value to inspect</param>
        /// <returns>Zero-based position of the lowest set bit</returns>
        private static int LSBPosition(long value)
        {
            var count = 0;
            // Negative input and zero both return 0; zero would otherwise loop forever because it
            // has no set bit.
            for (var c = value >= 0 ? value : 0; c != 0 && ((c & 0x0001) == 0); c = c >> 1)
            {
                count++;
            }

            return count;
        }
    }

    /// <summary>Useful through helper functions for IPAddress class</summary>
    public static class IPAddressHelper
    {
        // ExoticNotation detection
        // 1. If the number of components is not 4
        // 192.1.168                = Valid
        // 192.1.168.1.1            = Exotic/Invalid
        // 192.1                    = Valid
        // no spaces allowed, string is expected to be trimmed prior to call

        // 2. Numbers with leading zeros (implying octal or hex notation) are invalid, matching only numbers that start with 0x or 0x or are followed with decimal number(s)
        private static readonly Regex ExoticIPv4RegExp = new Regex("(^|\\.)0[x0-9]");

        /// <summary>Check if the value is valid, report reasons why the address might not be valid.</summary>
        /// <param name="ipAddressString">The IPaddress to analyze relative to the netMask</param>
        /// <param name="netMask">The IPAddress netmask to use as a reference for the analysis</param>
        public static IPAddressAttribute Analyze(string ipAddressString, IPAddress netMask)
        {
            bool isIPAddress = IPAddress.TryParse(ipAddressString, out var ipAddress);
            var validationResult = IPAddressAttribute.None;

            if (isIPAddress)
            {
                switch (ipAddress.AddressFamily)
                {
                    case AddressFamily.InterNetwork:

                        // Check for IPv4 shortcut notations
                        if (ipAddressString.Trim().Split('.').Count() != 4)
                        {
                            validationResult |= IPAddressAttribute.ExoticNotation;
                        }

                        break;

                    default:
                        break;
                }

                // Adds the value-based analysis after the notation check, so both kinds of flags
                // can appear together.
                validationResult |= ipAddress.Analyze(netMask);
            }
            else
            {
                validationResult |= IPAddressAttribute.InvalidAddress;
            }

            return validationResult;
        }

        /// <summary>Detect if address is not in "standard" IP notation</summary>
        /// <param name="ipAddressString">Address text to inspect</param>
        /// <returns>True if the address parses but is not in standard dotted notation</returns>
        public static bool IsExoticNotation(string ipAddressString)
        {
            // Starts as the parse result, so text that does not parse is never reported as exotic.
            bool isExotic = IPAddress.TryParse(ipAddressString, out var ipAddress);
            if (isExotic)
            {
                switch(ipAddress.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        // Adds the leading-zero check on top of the component count, which Analyze
                        // on strings does not do.
                        isExotic = ipAddressString.Trim().Split('.').Count() != 4 ||
                                                        ExoticIPv4RegExp.Match(ipAddressString).Success;
                        break;
                }
            }

            return isExotic;
        }
    }
}
