using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace AppWindows
{
    /// <summary>
    /// A list view of <typeparamref name="T"/> items. While the left button is held down over a
    /// selection of more than one item, a badge with the number of selected items follows the
    /// mouse; its inner colour is <see cref="MultiSelectAdornerInnerColor"/>.
    /// </summary>
    /// <typeparam name="T">The type of the listed items.</typeparam>
    public class ExtendedListView<T> : ListView
    {
        /// <summary>Identifies <see cref="MultiSelectAdornerInnerColor"/>.</summary>
        public static readonly DependencyProperty MultiSelectAdornerInnerColorProperty = DependencyProperty.Register(
            nameof(MultiSelectAdornerInnerColor), typeof(SolidColorBrush), typeof(ExtendedListView<T>),
            new PropertyMetadata(null, (d, e) => ((ExtendedListView<T>)d).multiSelectAdorner?.InvalidateVisual()));

        private MultiSelectAdorner multiSelectAdorner;

        /// <summary>
        /// Gets or sets the fill of the badge shown while several items are dragged; null draws
        /// the badge in the system highlight colour.
        /// </summary>
        public SolidColorBrush MultiSelectAdornerInnerColor
        {
            get { return (SolidColorBrush)GetValue(MultiSelectAdornerInnerColorProperty); }
            set { SetValue(MultiSelectAdornerInnerColorProperty, value); }
        }

        /// <inheritdoc/>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed && SelectedItems.Count > 1)
            {
                ShowMultiSelectAdorner(e.GetPosition(this));
            }
            else
            {
                RemoveMultiSelectAdorner();
            }
        }

        /// <inheritdoc/>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            RemoveMultiSelectAdorner();
        }

        /// <inheritdoc/>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            RemoveMultiSelectAdorner();
        }

        private void ShowMultiSelectAdorner(Point position)
        {
            if (multiSelectAdorner == null)
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                if (layer == null)
                {
                    return;
                }

                multiSelectAdorner = new MultiSelectAdorner(this);
                layer.Add(multiSelectAdorner);
            }

            multiSelectAdorner.Position = position;
            multiSelectAdorner.InvalidateVisual();
        }

        private void RemoveMultiSelectAdorner()
        {
            if (multiSelectAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(this)?.Remove(multiSelectAdorner);
                multiSelectAdorner = null;
            }
        }

        /// <summary>
        /// Draws a round badge with the number of selected items just below and to the right of
        /// the mouse position.
        /// </summary>
        private sealed class MultiSelectAdorner : Adorner
        {
            private const double Radius = 11;

            private readonly ExtendedListView<T> listView;

            public MultiSelectAdorner(ExtendedListView<T> listView)
                : base(listView)
            {
                this.listView = listView;
                IsHitTestVisible = false;
            }

            public Point Position { get; set; }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var center = new Point(Position.X + 16 + Radius, Position.Y + 16 + Radius);
                var fill = (Brush)listView.MultiSelectAdornerInnerColor ?? SystemColors.HighlightBrush;
                drawingContext.DrawEllipse(fill, new Pen(Brushes.White, 2), center, Radius, Radius);

                var text = new FormattedText(
                    listView.SelectedItems.Count.ToString(),
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"),
                    11,
                    Brushes.White,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
                drawingContext.DrawText(text, new Point(center.X - text.Width / 2, center.Y - text.Height / 2));
            }
        }
    }
}
