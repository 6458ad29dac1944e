/*
 * Converts Windows UNC paths to the //host/share form. Extract normalises separators, strips
 * brackets, splits the path into host and share and lower-cases both. The host is then passed
 * through the ipv6-literal.net rewrite.
 */
using System;
using System.Text.RegularExpressions;

namespace Utilities.Internal.Shared
{
   internal static class UncPathHelper
   {
      public static string ConvertWindowsFormatToSambaFormat(string uncPath)
      {
         if (uncPath == null) throw new ArgumentNullException("uncPath");

         string hostName, shareName;
         Extract(uncPath, out hostName, out shareName);

         string sambaHostName = ConvertWindowsHostnameToSambaHostName(hostName);

         string result = "//" + sambaHostName + "/" + shareName;

         return result;
      }

      public static void Extract(string uncPath, out string hostName, out string shareName)
      {
         if (uncPath == null) throw new ArgumentNullException("uncPath");
         // Example: \\Server\Share\Dir becomes //Server/Share/Dir, giving host "server" and share
         // "share/dir", and the result "//server/share/dir". Brackets are dropped, so a host
         // written as [fe80::1] ends up plain.
         uncPath = uncPath.Replace("\\", "/").Replace("[", string.Empty).Replace("]", string.Empty);

         // The lazy first group stops at the first slash after the prefix, and the second takes
         // the rest, including further slashes, and may be empty. Input such as "//host" with no
         // slash after the host fails to match and throws.
         var m = Regex.Match(uncPath, @"^//(.*?)/(.*)");

         if (!m.Success || m.Groups.Count != 3) throw new ArgumentException("Invalid UNC path", "uncPath");

         // Lower-casing here means the case-sensitive ipv6-literal.net check later matches
         // whatever case the input used.
         hostName = m.Groups[1].Value.ToLower();
         shareName = m.Groups[2].Value.ToLower();
      }

      public static string ConvertWindowsHostnameToSambaHostName(string hostName)
      {
         if (hostName == null) throw new ArgumentNullException("hostName");

         if (hostName.Contains(".ipv6-literal.net"))
         {
            // Example: "fe80--1s4.ipv6-literal.net" becomes "fe80::1%4". Host names without that
            // suffix are returned unchanged.
            hostName = hostName.Replace(".ipv6-literal.net", string.Empty).Replace("-", ":").Replace("s", "%");
         }

         return hostName;
      }
   }
}
