#region Imports

using AppCommon.Util;
using System;

#endregion

namespace AppCommon.Util
{
    /// <summary>
    /// Static class that holds global data extensions for <see cref="string"/>
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Class equals of two parameters with a possibility of at least one being empty or null.
        /// </summary>
        /// <param name="left"> First paramtere. </param>
        /// <param name="right"> Second parameter. </param>
        /// <returns> <see langword="true"/> if one equals another. </returns>
        public static bool FunctionalEquals(this string left, string right)
        {
            // Null, empty and whitespace-only strings all count as equal to each other. For
            // example, null equals "  " gives true.
            if (string.IsNullOrWhiteSpace(left))
            {
                return string.IsNullOrWhiteSpace(right);
            }

            if (string.IsNullOrWhiteSpace(right))
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive, with no trimming, so "a " does not
            // equal "a".
            return left.Equals(right);
        }
    }
}
