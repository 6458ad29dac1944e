using System.Collections.Generic;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Copy helpers for the sets held by the Unit records.
    /// </summary>
    internal static class HashSetExtensions
    {
        /// <summary>
        /// Gets a new set with the same strings and the same comparer; changes to either set do not
        /// affect the other (strings are immutable, so the copy is deep).
        /// </summary>
        public static HashSet<string> DeepClone(this HashSet<string> set)
        {
            return new HashSet<string>(set, set.Comparer);
        }
    }
}
