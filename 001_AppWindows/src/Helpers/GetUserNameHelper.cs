/*
 * Builds "user@domain" names, either for the signed-in Windows user from GetUserNameEx or for a
 * given domain user via a DNS lookup of its domain part. Failures return null, or an empty string
 * for the domain name.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Utilities.Internal.Shared;

namespace AppWindows.Helpers
{
	public static class GetUserNameHelper
	{
		public static async Task<String> GetUserFullNameAsync(string userName)
		{
			if (ADUtils.IsDomainUser(userName))
			{
				try
				{
					// The DNS lookup blocks, so it runs on the thread pool. Socket or argument
					// failures fall through to null.
					return await Task.Run(() => 
						ADUtils.UserNameFragment(userName) + "@" +
					                      Dns.GetHostEntry(ADUtils.DomainNameFragment(userName)).HostName);
				}
				catch (System.Net.Sockets.SocketException)
				{
				}
				catch (ArgumentException)
				{
				}
			}
			return null;
		}

		public static String GetUserFullName()
		{
			return GetUserName(NativeMethods.EXTENDED_NAME_FORMAT.NameDnsDomain);
		}

		public static String GetDomainName()
		{
			try
			{
				var nip = IPGlobalProperties.GetIPGlobalProperties();
				return nip.DomainName;
			}
			catch (NetworkInformationException)
			{
				// A failed network query gives an empty string, not null, unlike the other methods
				// here.
				return String.Empty;
			}
		}

		static String GetUserName(NativeMethods.EXTENDED_NAME_FORMAT nameFormat)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				// not supported
				return null;
			}

			var sb = new StringBuilder(1024);
			var size = sb.Capacity;
			if (NativeMethods.GetUserNameEx(nameFormat, sb, ref size) != 0)
			{
				var parts = sb.ToString().ToLower().Split('\\');
				if (parts.Length != 2)
				{
					return null;
				}
				return parts[1] + "@" + parts[0];
			}
			return null;
		}
	}
}
