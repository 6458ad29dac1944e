/*
 * Recolors the inherited multi-selection adorner while the mouse moves with the left button held
 * over a selection of more than one item. It matches the color to the accessibility of the device
 * tile under the pointer.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;

using AppCommon.ViewModels;
using System.Windows;

namespace AppWindows
{
    public class DeviceListView : ExtendedListView<DeviceTileViewModel>
    {
        public DeviceListView()
        {
            this.PreviewMouseMove += new MouseEventHandler(DeviceListView_PreviewMouseMove);
        }

        private void DeviceListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // While either Ctrl or Shift is down, the adorner color stays unchanged.
            if ((Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl)) ||
                (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed && SelectedItems.Count > 1)
            {
                ListView listView = sender as ListView;

                // The event source may be an element inside the item template, so this walks up to
                // the enclosing ListViewItem. It is null when the pointer is not over an item.
                ListViewItem listViewItem = TreeHelper.FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);

                if (listViewItem != null)
                {
                    object draggedItem = listView.ItemContainerGenerator.ItemFromContainer(listViewItem);

                    AccessibilityToBackgroundBrushConverter converter = new AccessibilityToBackgroundBrushConverter();
                    // If the converted value is not a SolidColorBrush, the adorner color becomes
                    // null.
                    object obj = converter.Convert((draggedItem as DeviceTileViewModel).CommonDeviceProperties.Accessibility, null, null, null); ;

                    MultiSelectAdornerInnerColor = obj as System.Windows.Media.SolidColorBrush;
                }
            }
        }
    }
}
