using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace AppCommon
{
    /// <summary>
    /// Watches an observable collection and the items in it: calls one handler when the
    /// collection changes and another when a property of any item changes, hooking items as they
    /// are added and unhooking them as they are removed. It can also keep "driven" collections
    /// in step: each holds, in source order, what its predicate returns for the source items
    /// (items for which it returns null are left out).
    /// </summary>
    /// <typeparam name="T">Type of the items.</typeparam>
    public sealed class CollectionPropertyChangeHelper<T> : IDisposable where T : class, INotifyPropertyChanged
    {
        /// <summary>
        /// A collection kept in step with the watched one.
        /// </summary>
        public class DrivenCollectionInfo
        {
            /// <summary>Gets or sets the collection to fill.</summary>
            public ObservableCollection<T> Collection { get; set; }

            /// <summary>
            /// Gets or sets what to put in <see cref="Collection"/> for a source item; null leaves
            /// the item out.
            /// </summary>
            public Func<T, T> Predicate { get; set; }
        }

        private readonly ObservableCollection<T> collection;
        private readonly NotifyCollectionChangedEventHandler collectionChanged;
        private readonly PropertyChangedEventHandler itemPropertyChanged;
        private readonly DrivenCollectionInfo[] drivenCollections;
        private readonly List<T> hookedItems = new List<T>();
        private bool disposed;

        /// <summary>
        /// Starts watching <paramref name="collection"/> and the items already in it.
        /// </summary>
        /// <param name="collection">The collection to watch.</param>
        /// <param name="collectionChanged">Called after the collection changed (and the driven collections were updated).</param>
        /// <param name="itemPropertyChanged">Called when a property of an item changes; the sender is the item.</param>
        /// <param name="drivenCollections">Collections to keep in step; may be null.</param>
        public CollectionPropertyChangeHelper(
            ObservableCollection<T> collection,
            NotifyCollectionChangedEventHandler collectionChanged,
            PropertyChangedEventHandler itemPropertyChanged,
            IEnumerable<DrivenCollectionInfo> drivenCollections = null)
        {
            this.collection = collection ?? throw new ArgumentNullException(nameof(collection));
            this.collectionChanged = collectionChanged;
            this.itemPropertyChanged = itemPropertyChanged;
            this.drivenCollections = drivenCollections?.Where(d => d?.Collection != null && d.Predicate != null).ToArray() ?? new DrivenCollectionInfo[0];

            foreach (var item in collection)
            {
                Hook(item);
            }

            RebuildDrivenCollections();
            collection.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Stops watching the collection and its items; the driven collections keep their content.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            collection.CollectionChanged -= OnCollectionChanged;
            foreach (var item in hookedItems)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }

            hookedItems.Clear();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset says nothing about the removed items, so all hooks are renewed from the
            // current content.
            foreach (var item in hookedItems.ToList())
            {
                if (!collection.Contains(item))
                {
                    item.PropertyChanged -= OnItemPropertyChanged;
                    hookedItems.Remove(item);
                }
            }

            foreach (var item in collection)
            {
                if (!hookedItems.Contains(item))
                {
                    Hook(item);
                }
            }

            RebuildDrivenCollections();
            collectionChanged?.Invoke(sender, e);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            itemPropertyChanged?.Invoke(sender, e);
        }

        private void Hook(T item)
        {
            if (item == null)
            {
                return;
            }

            item.PropertyChanged += OnItemPropertyChanged;
            hookedItems.Add(item);
        }

        /// <summary>
        /// Makes each driven collection hold the predicate results of the source items, changing
        /// only what differs so that bound views keep their state.
        /// </summary>
        private void RebuildDrivenCollections()
        {
            foreach (var driven in drivenCollections)
            {
                var wanted = collection.Select(driven.Predicate).Where(i => i != null).ToList();
                var target = driven.Collection;

                for (var i = 0; i < wanted.Count; i++)
                {
                    if (i < target.Count && ReferenceEquals(target[i], wanted[i]))
                    {
                        continue;
                    }

                    var existing = target.IndexOf(wanted[i]);
                    if (existing > i)
                    {
                        target.Move(existing, i);
                    }
                    else
                    {
                        target.Insert(i, wanted[i]);
                    }
                }

                while (target.Count > wanted.Count)
                {
                    target.RemoveAt(target.Count - 1);
                }
            }
        }
    }
}
