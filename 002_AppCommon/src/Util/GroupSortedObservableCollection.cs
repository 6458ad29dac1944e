using AppCommon.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace AppCommon.Util
{
    /// <summary>
    /// A sorted generic <see cref="ObservableCollection{DeviceTileViewModel}"/> based on grouping .
    /// </summary>
    /// <typeparam name="T"> Type which one wants to sort. </typeparam>
    /// <remarks>
    /// 'Grouping' criterium is one from all ones a specific unit can bring depending on its state. <br/>
    /// The basic idea is: <br/>
    /// -find the target group, <br/>
    /// - make insertion of item to the closest group to the target group (if needed) <br/>
    /// </remarks>
    public class GroupSortedObservableCollection<T> : Collection<T>, INotifyCollectionChanged, INotifyPropertyChanged where T : IGroupable
    {
        #region events

        public event PropertyChangedEventHandler PropertyChanged;
        
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Variables definition

        /// <summary>
        /// Maps section index to a map from position within that section to the index in the flat
        /// list, so after rebuilding it holds exactly one entry per item.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, int>> itemsBySection = new Dictionary<int, Dictionary<int, int>>(5);

        #endregion

        #region Public properties

        /// <summary>
        /// Number of groups currently mapped in the collection.
        /// </summary>
        public int GroupCount
        {
            // Sections are numbered by runs of equal groups in list order, so an unsorted list can
            // count one group as several sections.
            get => itemsBySection.Count;
        }

        private bool NotificationSuspended { get; set; }

        #endregion

        #region Observable collection methods definition

        /// <summary>
        /// Returns what is the item count for group on index <paramref name="groupIndex"/> starting from 0.
        /// </summary>
        /// <param name="groupIndex"> Index of the group we cant count items in. </param>
        /// <returns> Count of those items. </returns>
        public int ItemCountForGroup(int groupIndex)
        {
            // Throws KeyNotFoundException for a group index with no section; valid indexes run
            // from 0 to GroupCount minus 1.
            return itemsBySection[groupIndex].Count;
        }

        /// <summary>
        /// For sectioned list, return item at index <paramref name="itemIndex"/> within the section at index <paramref name="section"/>.
        /// </summary>
        /// <param name="section"> Section of choise. </param>
        /// <param name="itemIndex"> Item in choosen section. </param>
        /// <returns> Item in a particular section. </returns>
        public T GetItem(int section, int itemIndex)
        {
            // Negative indexes give default(T), but indexes too large still throw from the
            // dictionary lookup.
            if (section < 0 || itemIndex < 0)
            {
                return default(T);
            }

            int index = this.itemsBySection[section][itemIndex];
            return this.Items[index];
        }

        /// <summary>
        /// 'Grouping' aware version of standard <see cref="Add"/> method.
        /// </summary>
        /// <param name="item"> Item to add. </param>
        public new void Add(T item)
        {
            // Inserts before the first item whose group sorts after the new one, so items with
            // equal groups keep their arrival order. Each call scans from the start, so adding n
            // items costs about n squared comparisons.
            for (int i = 0; i < this.Count; i++)
            {
                // string.Compare here is culture-sensitive, and a null group sorts before every
                // non-null one.
                if (string.Compare(item.Group, this.Items[i].Group) < 0)
                {
                    InsertItem(i, item);
                    ReBuildItemsCache();
                    return;
                }
            }

            // item has the highest group of all, enter on the end of the list
            base.Add(item);
            ReBuildItemsCache();
        }

        /// <summary>
        /// Adds the elements of the specified collection to the <see cref="GroupSortedObservableCollection&lt;T&gt;"/> in a 'grouping' way.
        /// </summary>
        /// <param name="range"> The collection whose elements should be added to the end of the <see cref="ObservableCollection&lt;T&gt;"/>.</param>
        public void AddRange(IEnumerable<T> range, bool checkForDuplicates = false)
        {
            // Suspension stops the per-item Add events; one Reset is raised at the end in their
            // place.
            SuspendNotification();

            foreach (T item in range)
            {
                // The duplicate check goes through Contains, a linear scan, so each added item
                // costs O(n) more.
                if (!checkForDuplicates || !this.Items.Contains(item))
                {
                    Add(item);
                }
            }

            // Notification is resumed even when suspension was already on before the call, so a
            // nested suspend ends here.
            this.RestoreNotification(notifyNow: true);
        }

        /// <summary>
        /// Move item from index <paramref name="oldIndex"/> to index <paramref name="newIndex"/>, with appropriate notifications.
        /// </summary>
        /// <param name="oldIndex"> Actual index of item. </param>
        /// <param name="newIndex"> New index of item. </param>
        public void Move(int oldIndex, int newIndex)
        {
            // Removing and then inserting means newIndex counts positions in the list after the
            // removal.
            T item = this[oldIndex];

            // The base methods are called directly so no Remove or Add events fire; only the
            // single Move event below is raised.
            base.RemoveItem(oldIndex);
            base.InsertItem(newIndex, item);
            this.ReBuildItemsCache();

            this.NotifyPropertyChanged("Item[]");
            this.NotifyCollectionChanged(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex);
        }

        /// <summary>
        /// Empties the collection and its section map.
        /// </summary>
        public void Reset()
        {
            this.Clear();
            this.itemsBySection.Clear();
        }

        public void SuspendNotification()
        {
            this.NotificationSuspended = true;
        }

        /// <summary>
        /// Passing notifyNow false drops every change made while suspended; listeners get no
        /// catch-up event.
        /// </summary>
        public void RestoreNotification(bool notifyNow)
        {
            this.NotificationSuspended = false;

            if (notifyNow)
            {
                this.NotifyPropertyChanged("Count");
                this.NotifyPropertyChanged("Item[]");
                this.NotifyCollectionChanged(NotifyCollectionChangedAction.Reset);
            }
        }

        /// <summary>
        /// Arrange collection inside by groups using <see cref="MergeSort{T}(IList{T}, IComparer{T})"/> sorting algorithm and <see cref="CompareGroup"/> comparer.
        /// </summary>
        public void Sort()
        {
            // MergeSort clears and refills Items, the inner list, so the overrides do not run and
            // no per-item events fire; the single Reset below covers them. The merge is stable, so
            // items with equal groups keep their relative order.
            Items.MergeSort(new CompareGroup());
            this.ReBuildItemsCache();

            this.NotifyPropertyChanged("Item[]");
            this.NotifyCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// The section map is cleared with the items, before Reset is raised.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            this.itemsBySection.Clear();

            this.NotifyPropertyChanged("Count");
            this.NotifyPropertyChanged("Item[]");
            this.NotifyCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        /// <summary>
        /// Only the append path in Add rebuilds the section map; a direct Insert leaves it stale.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);

            this.NotifyPropertyChanged("Count");
            this.NotifyPropertyChanged("Item[]");
            this.NotifyCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        /// <summary>
        /// The section map is rebuilt after the item is removed.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            this.ReBuildItemsCache();

            this.NotifyPropertyChanged("Count");
            this.NotifyPropertyChanged("Item[]");
            this.NotifyCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
        }

        protected override void SetItem(int index, T item)
        {
            T oldValue = this[index];
            base.SetItem(index, item);

            this.NotifyPropertyChanged("Item[]");
            this.NotifyCollectionChanged(NotifyCollectionChangedAction.Replace, oldValue, item, index);
        }

        #endregion

        #region Events and notification

        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (!this.NotificationSuspended)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void NotifyCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }

        private void NotifyCollectionChanged(NotifyCollectionChangedAction action, object item, int index, int oldIndex)
        {
            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));
        }

        private void NotifyCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
        {
            // NotifyCollectionChangedEventArgs takes its Replace arguments as new item first, then
            // old, which is why the order is swapped here.
            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
        }

        private void NotifyCollectionChanged(NotifyCollectionChangedAction action)
        {
            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(action));
        }

        private void NotifyCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!this.NotificationSuspended)
            {
                this.CollectionChanged?.Invoke(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Ensures that the cached item map contains a set of dictionaries across all groups.
        /// </summary>
        /// <remarks>
        /// We basically rebuild the entire item map each time the UI might possibly be working with a set of data.
        /// </remarks>
        private void ReBuildItemsCache()
        {
            // The map is rebuilt from scratch each time, which costs O(n) per call.
            itemsBySection.Clear();

            int itemInSectionIndex = -1;
            int currentSection     = -1;
            // The first item always starts section 0, whatever its group. For example, groups
            // "", "A", "A" map to sections 0:{0→0} and 1:{0→1, 1→2}.
            string previousGroup   = string.Empty;

            for (int i = 0; i < Count; i++)
            {
                var item = Items[i];

                // A new section has started, we store the number of its items and start again from zero
                if (i == 0 || string.Compare(item.Group, previousGroup) != 0)
                {
                    previousGroup = item.Group;
                    currentSection++;
                    itemInSectionIndex = 0;
                }
                else
                {
                    itemInSectionIndex++;
                }

                // add a dictionary if it's the first time it's needed
                if (!itemsBySection.ContainsKey(currentSection))
                {
                    itemsBySection[currentSection] = new Dictionary<int,int>(5);
                }

                // anyway, map actual index in collection to i.e: 2nd item in 3rd group
                itemsBySection[currentSection].Add(itemInSectionIndex, i);
            }
        }

        /// <summary>
        /// The standard comparer which will be used for sorting.
        /// </summary>
        public class CompareGroup : IComparer<T>
        {
            /// <summary>
            /// Non-null items sort before null ones. For example, comparing (a, null) gives -1.
            /// </summary>
            public int Compare(T x, T y)
            {
                if (x != null && y != null)
                {
                    return string.Compare(x.Group, y.Group);
                }
                else if (x != null)
                {
                    return -1;
                }
                else if (y != null)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
