/*
 * Turns Windows UNC paths into the forward-slash form used for Samba. Extract normalizes slashes,
 * drops IPv6 brackets and splits the host from the rest. ConvertWindowsHostnameToSambaHostName
 * rewrites Windows IPv6 literal host names, and ConvertWindowsFormatToSambaFormat joins the two.
 */
using System;
using System.Text.RegularExpressions;

namespace Utilities.Internal.Shared
{
    internal static class UncPathHelper
    {
        public static string ConvertWindowsFormatToSambaFormat(string uncPath)
        {
            if (uncPath == null)
            {
                throw new ArgumentNullException("uncPath");
            }

            string hostName;
            string shareName;
            UncPathHelper.Extract(uncPath, out hostName, out shareName);

            string sambaHostName = UncPathHelper.ConvertWindowsHostnameToSambaHostName(hostName);

            // For \\Server\Share\Dir this gives //server/share/dir: Extract lowercases both parts,
            // and the share keeps any deeper path.
            return "//" + sambaHostName + "/" + shareName;
        }

        public static void Extract(string uncPath, out string hostName, out string shareName)
        {
            if (uncPath == null)
            {
                throw new ArgumentNullException("uncPath");
            }

            uncPath = uncPath.Replace("\\", "/");
            uncPath = uncPath.Replace("[", string.Empty);
            uncPath = uncPath.Replace("]", string.Empty);

            // The lazy group takes the host up to the first slash after the leading //, and the
            // second group takes everything after it, which may be empty, as in //server/. A path
            // without two leading slashes after normalization throws ArgumentException.
            Match m = Regex.Match(uncPath, @"^//(.*?)/(.*)");
            if (!m.Success || m.Groups.Count != 3)
            {
                throw new ArgumentException("Invalid UNC path", "uncPath");
            }

            // Lowercasing here means that hosts arriving through ConvertWindowsFormatToSambaFormat
            // match the lowercase ipv6-literal.net test whatever case they were written in.
            hostName = m.Groups[1].Value.ToLower();
            shareName = m.Groups[2].Value.ToLower();
        }

        public static string ConvertWindowsHostnameToSambaHostName(string hostName)
        {
            if (hostName == null)
            {
                throw new ArgumentNullException("hostName");
            }

            // Maps the Windows IPv6 literal host form back to colon notation. Dashes become colons
            // and "s" becomes "%", so "fe80--1.ipv6-literal.net" becomes "fe80::1".
            if (hostName.Contains(".ipv6-literal.net"))
            {
                hostName = hostName.Replace(".ipv6-literal.net", string.Empty);
                hostName = hostName.Replace("-", ":");
                hostName = hostName.Replace("s", "%");
            }

            return hostName;
        }
    }
}
