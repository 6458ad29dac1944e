using System.Collections.Generic;

namespace AppWindows
{
    /// <summary>
    /// Index look-up on lists.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Gets the element at <paramref name="index"/>; false when the index is out of range.
        /// </summary>
        public static bool TryGetValue<T>(this IList<T> list, int index, out T value)
        {
            if (index >= 0 && index < list.Count)
            {
                value = list[index];
                return true;
            }

            value = default(T);
            return false;
        }
    }
}
