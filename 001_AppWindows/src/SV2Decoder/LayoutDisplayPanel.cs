using System;
using System.Windows;
using System.Windows.Controls;
using AppCommon.ViewModels.Decoder;
using AppCommon.ViewModels.Decoder.Extensions;

namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// Shows a monitor layout: each item, an <see cref="OutputViewModel"/>, is placed at its
    /// layout rectangle, whose position and size are fractions (0 to 1) of the panel's size.
    /// Later items are drawn over earlier ones.
    /// </summary>
    public class LayoutDisplayPanel : ItemsControl
    {
        private static readonly ItemsPanelTemplate RegionsPanelTemplate = CreateRegionsPanelTemplate();

        public LayoutDisplayPanel()
        {
            ItemsPanel = RegionsPanelTemplate;
        }

        private static ItemsPanelTemplate CreateRegionsPanelTemplate()
        {
            var template = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(LayoutRegionsPanel)));
            template.Seal();
            return template;
        }

        /// <summary>
        /// The items host: arranges each item container in the rectangle of its output.
        /// </summary>
        private sealed class LayoutRegionsPanel : Panel
        {
            protected override Size MeasureOverride(Size availableSize)
            {
                // Without a bound on a side there is nothing to take fractions of; that side
                // is then sized by the largest item.
                var frame = new Size(
                    double.IsPositiveInfinity(availableSize.Width) ? 0 : availableSize.Width,
                    double.IsPositiveInfinity(availableSize.Height) ? 0 : availableSize.Height);
                var desired = frame;
                foreach (UIElement child in InternalChildren)
                {
                    var rect = GetChildRect(child, frame);
                    child.Measure(rect.Size);
                    desired.Width = Math.Max(desired.Width, child.DesiredSize.Width);
                    desired.Height = Math.Max(desired.Height, child.DesiredSize.Height);
                }

                return desired;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                foreach (UIElement child in InternalChildren)
                {
                    child.Arrange(GetChildRect(child, finalSize));
                }

                return finalSize;
            }

            private Rect GetChildRect(UIElement child, Size frame)
            {
                var owner = ItemsControl.GetItemsOwner(this);
                var output = (owner?.ItemContainerGenerator.ItemFromContainer(child) ?? (child as FrameworkElement)?.DataContext) as OutputViewModel;
                if (output == null)
                {
                    return new Rect(frame);
                }

                var fraction = output.GetRect();
                return new Rect(
                    fraction.Left * frame.Width,
                    fraction.Top * frame.Height,
                    Math.Max(0, fraction.Width * frame.Width),
                    Math.Max(0, fraction.Height * frame.Height));
            }
        }
    }
}
