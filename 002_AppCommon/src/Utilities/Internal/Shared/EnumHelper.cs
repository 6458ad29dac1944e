using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Helpers over the values of enumeration types.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Gets every value of <typeparamref name="T"/>, in declaration order, except the ones given.
        /// </summary>
        public static IEnumerable<T> GetValuesExcept<T>(params T[] excluded) where T : struct, Enum
        {
            var left = excluded ?? new T[0];
            return Enum.GetValues(typeof(T)).Cast<T>().Where(v => !left.Contains(v)).ToList();
        }
    }
}
