using System.Windows;
using System.Windows.Media;

namespace AppWindows
{
    /// <summary>
    /// Searches of the element tree.
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// Returns the nearest element of type <typeparamref name="T"/> at or above
        /// <paramref name="current"/>, or null when there is none. The search goes up the visual
        /// tree; elements that are not visuals (text content, for example) are left through their
        /// logical parent.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T found)
                {
                    return found;
                }

                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }

            return null;
        }
    }
}
