/*
 * Inside a context menu, this menu item closes the menu first and raises the normal click only
 * after the menu's Closed event. The click handler therefore runs with the menu already gone.
 * Outside a context menu it clicks at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    internal class MenuItemEx : MenuItem
    {
        protected override void OnClick()
        {
            var parentContextMenu = this.GetParentContextMenu();
            if (parentContextMenu != null)
            {
                // Subscribes before closing so the handler is in place whenever Closed is raised.
                parentContextMenu.Closed += this.ContextMenu_Closed;
                parentContextMenu.IsOpen = false;
            }
            else
            {
                base.OnClick();
            }
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            var parentContextMenu = this.GetParentContextMenu();
            if (parentContextMenu != null)
            {
                // Unsubscribes so that later closings of the same menu do not click this item
                // again.
                parentContextMenu.Closed -= this.ContextMenu_Closed;
            }

            base.OnClick();
        }

        private ContextMenu GetParentContextMenu()
        {
            // Walks up the logical Parent chain, so items in nested submenus still find the
            // enclosing ContextMenu. It returns null when the chain ends without one.
            FrameworkElement contextMenu = this;
            do
            {
                if (contextMenu is ContextMenu)
                {
                    return contextMenu as ContextMenu;
                }
                else
                {
                    contextMenu = contextMenu?.Parent as FrameworkElement;
                }
            }
            while (contextMenu != null);

            return null;
        }
    }
}
