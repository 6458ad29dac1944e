/*
 * Wraps an ISet in a collection that offers count, enumeration, Contains, CopyTo and the set
 * comparisons, each forwarded to the wrapped set. The wrapper keeps a reference, not a copy, so
 * later changes to the underlying set show through it. It offers no way to add, and Remove always
 * throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utilities.Internal.Shared
{
    internal class ReadOnlySet<T> : IReadOnlyCollection<T>
    {
        readonly ISet<T> set;

        /// <summary>
        /// A null set is accepted here; every forwarding member then fails when called.
        /// </summary>
        public ReadOnlySet(ISet<T> set)
        {
            this.set = set;
        }

        public bool IsReadOnly => true;

        public int Count => set.Count;

        public IEnumerator<T> GetEnumerator() => set.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)set).GetEnumerator();

        public bool IsSubsetOf(IEnumerable<T> other) => set.IsSubsetOf(other);

        public bool IsSupersetOf(IEnumerable<T> other) => set.IsSupersetOf(other);

        public bool IsProperSupersetOf(IEnumerable<T> other) => set.IsProperSupersetOf(other);

        public bool IsProperSubsetOf(IEnumerable<T> other) => set.IsProperSubsetOf(other);

        public bool Overlaps(IEnumerable<T> other) => set.Overlaps(other);

        public bool SetEquals(IEnumerable<T> other) => set.SetEquals(other);

        public bool Contains(T item) => set.Contains(item);

        public void CopyTo(T[] array, int arrayIndex)
        {
            set.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException("this class is a read only set.");
        }
    }
}
