/*
 * Puts a space before every capital except a leading one: 'DeviceType' becomes 'Device Type'.
 */
using System.Text.RegularExpressions;

namespace Utilities.Internal.Shared
{
    internal static class StringExtensions
    {
        public static string SplitOnCamelCase(this string input)
        {
            return Regex.Replace(input, "(?!^)([A-Z])", " $1");
        }
    }
}
