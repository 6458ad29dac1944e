/*
 * Sorts lists and observable collections with a stable top-down merge sort that works on copies,
 * then writes the result back by clearing the target and re-adding each element. It also offers an
 * in-place bubble sort, and a linear insertion that keeps an already ordered collection ordered.
 * MergeSort and Sort both go through MergeSortSortList, which halves the list recursively and
 * hands each pair of sorted halves to MergeSortMergeList. Sort and AddSorted fall back to
 * Comparer<T>.Default when no comparer is given, while MergeSort and BubbleSort use the comparer
 * as passed. On an ObservableCollection, the write-back raises one Reset and then one Add
 * notification per element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppCommon.Util
{
    public static class SortExtension
    {
        public static void MergeSort<T>(this IList<T> unsortedList, IComparer<T> comparer)
        {
            // Sorting a ToList copy leaves the source untouched until the result is ready; the
            // source is then cleared and refilled in sorted order, so it must accept Clear and
            // Add.
            List<T> sortedList = MergeSortSortList(unsortedList.ToList(), comparer);
            unsortedList.Clear();

            foreach (T listElement in sortedList)
            {
                unsortedList.Add(listElement);
            }
        }

        /// <summary>
        /// Sorts the given ordered list with a implementation of the Bubble Sort algorithm.
        /// </summary>
        /// <param name="list"> Basic ordered list. </param>
        /// <param name="comparer"> Comparer for overall comparison. </param>
        public static void BubbleSort<T>(this IList<T> list, IComparer<T> comparer)
        {
            // Each outer pass carries the largest remaining element up to index i, so the sorted
            // tail grows by one per pass.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                for (int j = 1; j <= i; j++)
                {
                    T temp1 = list[j - 1];
                    T temp2 = list[j];
                    if (comparer.Compare(temp1, temp2) > 0)
                    {
                        list.Remove(temp1);
                        list.Insert(j, temp1);
                    }
                }
            }
        }



        public static void AddSorted<T>(this ObservableCollection<T> collection, T item, IComparer<T> comparer)
        {
            if (comparer == null)
            {
                comparer = Comparer<T>.Default;
            }

            int i = 0;

            // Stops at the first element not less than item, so item lands before any equal ones:
            // inserting 3 into [1, 3, 5] stops at i = 1 and gives [1, 3, 3, 5], and an empty
            // collection gives i = 0.
            while (i < collection.Count && comparer.Compare(collection[i], item) < 0)
            {
                i++;
            }

            collection.Insert(i, item);
        }

        public static void Sort<T>(this ObservableCollection<T> collection, IComparer<T> comparer)
        {
            if (comparer == null)
            {
                comparer = Comparer<T>.Default;
            }

            List<T> sortedCollection = collection.ToList();
            MergeSort(sortedCollection, comparer);

            collection.Clear();

            foreach (T entry in sortedCollection)
            {
                collection.Add(entry);
            }
        }

        /// <summary>
        /// Get the middle of list <paramref name="list"/> and split it over the middle.
        /// </summary>
        /// <param name="list"> List which one wants to split. </param>
        /// <param name="comparer"> Something which will help e the sorting component. </param>
        /// <returns> Sorted range. </returns>
        private static List<T> MergeSortSortList<T>(List<T> list, IComparer<T> comparer)
        {
            if (list == null)
            {
                return null;
            }

            if (list.Count <= 1)
            {
                return new List<T>(list);
            }

            // Odd counts give the extra element to the right half, so 5 items split into 2 and 3.
            int middle = list.Count / 2;
            List<T> left = new List<T>(list.GetRange(0, middle));
            List<T> right = new List<T>(list.GetRange(middle, list.Count - middle));

            List<T> leftList = MergeSortSortList(left, comparer);
            right = MergeSortSortList(right, comparer);
            return MergeSortMergeList(leftList, right, comparer);
        }

        private static List<T> MergeSortMergeList<T>(List<T> leftList, List<T> rightList, IComparer<T> comparer)
        {
            List<T> sortedList = new List<T>();
            int i = 0;
            int j = 0;

            while (i < leftList.Count && j < rightList.Count)
            {
                // Taking the left element on ties keeps equal elements in their original order,
                // which makes the sort stable.
                if (comparer.Compare(leftList[i], rightList[j]) <= 0)
                {
                    sortedList.Add(leftList[i]);
                    i++;
                }
                else
                {
                    sortedList.Add(rightList[j]);
                    j++;
                }
            }

            while (i < leftList.Count)
            {
                sortedList.Add(leftList[i]);
                i++;
            }

            while (j < rightList.Count)
            {
                sortedList.Add(rightList[j]);
                j++;
            }

            return sortedList;
        }
    }
}
