/*
 * Builds multicast addresses for a device from a local ID and the machine's own address. IPv4 uses
 * the last two bytes of the local IP, and IPv6 uses the MAC address. Both write into
 * caller-supplied arrays in reverse order, with index 0 holding the last part of the address. Both
 * return false without writing when the array is too short or the ID is out of range.
 */
using System;
using AppShared;

namespace Utilities.Internal.Shared
{
    internal static class MulticastHelper
    {
        public static bool GenerateMultiCastAddressBytes(uint deviceLocalID, ref byte[] addressBytes, out string addressAsString)
        {
            if (addressBytes == null || addressBytes.Length < 4 || deviceLocalID > 255)
            {
                addressAsString = null;
                return false;
            }

            var localBytes = IPAddressHelper.LocalIP?.GetAddressBytes();
            if (localBytes == null)
            {
                localBytes = new byte[4];
                var random = new Random(DateTime.Now.Millisecond);
                // Without a local IP, the two bytes are random in 1 to 253, since Next excludes
                // its upper bound; the seed is the current millisecond.
                for (int i = 2; i < 4; i++)
                {
                    localBytes[i] = (byte)random.Next(1, 254);
                }
            }

            addressBytes[0] = localBytes[3];
            addressBytes[1] = localBytes[2];
            addressBytes[2] = (byte)deviceLocalID;
            addressBytes[3] = 239;
            addressAsString = string.Format("{0}.{1}.{2}.{3}", addressBytes[3], addressBytes[2], addressBytes[1], addressBytes[0]);
            return true;
        }

        public static bool GenerateMultiCastAddressBytes(uint deviceLocalID, ref byte[] addressBytes)
        {
            return GenerateMultiCastAddressBytes(deviceLocalID, ref addressBytes, out _);
        }

        public static bool GenerateMultiCastAddressWordsIPv6(uint deviceLocalID, ref ushort[] addressWords, out string addressAsString)
        {
            if (addressWords == null || addressWords.Length < 8 || deviceLocalID > 65535)
            {
                addressAsString = null;
                return false;
            }

            var macBytes = IPAddressHelper.LocalPhysicalAddress?.GetAddressBytes();
            if (macBytes == null)
            {
                macBytes = new byte[6];
                new Random(DateTime.Now.Millisecond).NextBytes(macBytes);
            }

            addressWords[7] = 0xFF18;
            addressWords[6] = 0;
            addressWords[5] = 0;
            addressWords[4] = 0;
            // For MAC 00-11-22-33-44-55 and ID 1 the text is 'FF18::11:2233:4455:1'; the three
            // zero words are written as '::'.
            addressWords[3] = (ushort)(macBytes[0] << 8 | macBytes[1]);
            addressWords[2] = (ushort)(macBytes[2] << 8 | macBytes[3]);
            addressWords[1] = (ushort)(macBytes[4] << 8 | macBytes[5]);
            addressWords[0] = (ushort)(deviceLocalID & 0xFFFF);
            addressAsString = string.Format("{0:X}::{1:X}:{2:X}:{3:X}:{4:X}", addressWords[7], addressWords[3], addressWords[2], addressWords[1], addressWords[0]);
            return true;
        }

        public static bool GenerateMultiCastAddressWordsIPv6(uint deviceLocalID, ref ushort[] addressWords)
        {
            return GenerateMultiCastAddressWordsIPv6(deviceLocalID, ref addressWords, out _);
        }
    }
}
