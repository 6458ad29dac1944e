using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Helpers on <see cref="ListView"/>.
    /// </summary>
    public static class ListViewExtensions
    {
        /// <summary>
        /// The container of the item at <paramref name="index"/>; null when it has not been
        /// generated (or the index is out of range).
        /// </summary>
        public static ListViewItem GetListViewItem(this ListView listView, int index)
        {
            return listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }
    }
}
