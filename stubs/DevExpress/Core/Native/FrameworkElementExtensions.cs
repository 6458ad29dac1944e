// Stand-in for the DevExpress.Xpf.Core.Native element helper that the views use
// (GetElementByName, DevExpress WPF): finds a named element inside another one.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Core.Native
{
    /// <summary>Searches of an element's visual tree.</summary>
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Returns the first element named <paramref name="name"/> among <paramref name="root"/>
        /// and its visual descendants, nearest levels first, or null when there is none.
        /// </summary>
        public static FrameworkElement GetElementByName(this DependencyObject root, string name)
        {
            if (root == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            var pending = new Queue<DependencyObject>();
            pending.Enqueue(root);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                if (current is FrameworkElement element && element.Name == name)
                {
                    return element;
                }

                if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                {
                    int count = VisualTreeHelper.GetChildrenCount(current);
                    for (int i = 0; i < count; i++)
                    {
                        pending.Enqueue(VisualTreeHelper.GetChild(current, i));
                    }
                }
            }

            return null;
        }
    }
}
