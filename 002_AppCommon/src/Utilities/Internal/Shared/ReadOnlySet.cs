using System;
using System.Collections;
using System.Collections.Generic;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// A read-only view over a live set, so changes to the wrapped set show through.
    /// </summary>
    internal class ReadOnlySet<T> : IReadOnlyCollection<T>
    {
        readonly ISet<T> set;

        public ReadOnlySet(ISet<T> set)
        {
            this.set = set ?? throw new ArgumentNullException(nameof(set));
        }

        public int Count => set.Count;

        public bool Contains(T item) => set.Contains(item);

        public IEnumerator<T> GetEnumerator() => set.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)set).GetEnumerator();
    }
}
