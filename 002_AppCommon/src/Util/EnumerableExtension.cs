#region Imports

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace AppCommon.Util
{
    /// <summary>
    /// Static class that holds extensions for <see cref="IEnumerable{T}"/> collections.
    /// </summary>
    public static class EnumerableExtension
    {
        /// <summary>
        /// Performs <paramref name="action"/> on each item of <paramref name="source"/>, in order.
        /// </summary>
        /// <typeparam name="T"> Type of the items. </typeparam>
        /// <param name="source"> Collection to walk through. </param>
        /// <param name="action"> Action performed on each item. </param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // A snapshot is walked, so the action may add to or remove from the source.
            foreach (T item in source.ToList())
            {
                action(item);
            }
        }

        /// <summary>
        /// Tells whether <paramref name="source"/> is <see langword="null"/> or holds no item.
        /// </summary>
        /// <typeparam name="T"> Type of the items. </typeparam>
        /// <param name="source"> Collection to check; may be <see langword="null"/>. </param>
        /// <returns> <see langword="true"/> if the collection is null or empty. </returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }
    }
}
