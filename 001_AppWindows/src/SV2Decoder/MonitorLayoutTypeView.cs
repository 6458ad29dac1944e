/*
 * Shows a preview of a monitor layout by hosting one LayoutDisplayPanel. Its items are clones of
 * the bound outputs, or of four default outputs, and each clone gets a rectangle computed by the
 * MonitorLayoutType for a 16:9 area. Changing either dependency property, or changing the contents
 * of a bound ObservableCollection, rebuilds the whole item list through RefreshView. Measuring and
 * arranging are passed straight to that single child.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppCommon.ViewModels.Decoder;
using AppCommon.ViewModels.Decoder.Extensions;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;
using Size = System.Windows.Size;

namespace AppWindows.SV2Decoder
{
    public class MonitorLayoutTypeView : Panel
    {
        /// <summary>
        /// Layout type values are never collections, so a change here only leads to RefreshView in
        /// OnViewchanged.
        /// </summary>
        public static readonly DependencyProperty MonitorLayoutTypeProperty = DependencyProperty.Register("MonitorLayoutType", typeof(MonitorLayoutType), typeof(MonitorLayoutTypeView),
            new PropertyMetadata
            {
                PropertyChangedCallback = (s, e) => (s as MonitorLayoutTypeView)?.OnViewchanged(s, e)
            });

        /// <summary>
        /// Only values that are ObservableCollection instances get their CollectionChanged
        /// subscribed to in OnViewchanged; other sequences are read once per refresh.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<OutputViewModel>), typeof(MonitorLayoutTypeView), new PropertyMetadata
        {
            PropertyChangedCallback = (s, e) => (s as MonitorLayoutTypeView)?.OnViewchanged(s, e)
        });

        private LayoutDisplayPanel layoutPanel = new LayoutDisplayPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };

        public MonitorLayoutTypeView()
        {
            // Each layout item is drawn by a DisplayOutputPanel created from this factory.
            var frameworkElementFactory = new FrameworkElementFactory(typeof(DisplayOutputPanel));
            frameworkElementFactory.SetValue(DisplayOutputPanel.AspectRatioProperty, 0.0);

            var template = new DataTemplate { VisualTree = frameworkElementFactory };
            // Seal makes the template read-only before it is handed to the panel.
            template.Seal();
            layoutPanel.ItemTemplate = template;
            layoutPanel.DataContext = DataContext;
            layoutPanel.ItemsSource = OutputItems;
            Children.Add(layoutPanel);
            // The empty event args carry null old and new values, so no subscription changes and
            // the panel starts with the four default outputs.
            OnViewchanged(this, new DependencyPropertyChangedEventArgs());
        }

        public MonitorLayoutType MonitorLayoutType
        {
            get => (MonitorLayoutType) GetValue(MonitorLayoutTypeProperty);
            set => SetValue(MonitorLayoutTypeProperty, value);
        }

        public ObservableCollection<OutputViewModel> ItemsSource
        {
            get => (ObservableCollection<OutputViewModel>) GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ObservableCollection<OutputViewModel> OutputItems { get; private set; }

        /// <summary>
        /// A new list is built on every access, so refreshes never share default instances.
        /// </summary>
        private static List<OutputViewModel> DefaultOutputItems => new List<OutputViewModel>
        {
            new OutputViewModel {Index = 0},
            new OutputViewModel {Index = 1},
            new OutputViewModel {Index = 2},
            new OutputViewModel {Index = 3},
        };

        /// <summary>
        /// The Select is lazy and runs once, when RefreshView passes it to the ObservableCollection
        /// constructor; ToList takes a snapshot of the source first.
        /// </summary>
        private IEnumerable<OutputViewModel> CloneDefaultLayoutForPlacement
        {
            get
            {
                var current = (GetValue(ItemsSourceProperty) as IEnumerable<OutputViewModel>)?.ToList() ?? DefaultOutputItems;
                return current.Select(p =>
                {
                    // Each clone gets its own LocalVideoOut, and the layout callback then writes
                    // the rectangle onto that object.
                    var output = new OutputViewModel();
                    output.DeepClone(p);
                    output.VideoOut = new LocalVideoOut();
                    return output;
                });
            }
        }

        /// <summary>
        /// A finite size is used as is. If only one side is infinite, the panel becomes a square of
        /// the finite side, so 300 by infinity is measured as 300 by 300. If both sides are
        /// infinite, an exception is thrown.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var minSize = new Size();
            var minDimension = Math.Min(availableSize.Width, availableSize.Height);
            if (!double.IsPositiveInfinity(availableSize.Width) && !double.IsPositiveInfinity(availableSize.Height))
                minSize = availableSize;
            else if (!double.IsPositiveInfinity(minDimension))
                minSize = new Size(minDimension, minDimension);
            else
                throw new InvalidOperationException("Cannot resolve desired size!");

            // Children[0] is the layoutPanel added in the constructor, the panel's only child.
            Children[0].Measure(minSize);
            return Children[0].DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Children[0].Arrange(new Rect(finalSize));
            return finalSize;
        }

        private void OnOutputCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshView();
        }

        private void OnViewchanged(DependencyObject sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (eventArgs.OldValue is ObservableCollection<OutputViewModel> oldObservable)
                oldObservable.CollectionChanged -= OnOutputCollectionChanged;
            if (eventArgs.NewValue is ObservableCollection<OutputViewModel> newObservable)
                newObservable.CollectionChanged += OnOutputCollectionChanged;
            RefreshView();
        }

        private void RefreshView()
        {
            var aspectRatio = new SizeDouble {Width = 16, Height = 9};

            // OutputItems is replaced rather than edited, so the panel's ItemsSource has to be
            // assigned again below.
            OutputItems = new ObservableCollection<OutputViewModel>(CloneDefaultLayoutForPlacement);
            // The same 16:9 size is passed as both size arguments, and each computed rectangle is
            // stored in the clone's OrigLayoutRect.
            MonitorLayoutType.ApplyToList(OutputItems, aspectRatio, aspectRatio,
                (output, rectangle) => output.VideoOut.Settings.OrigLayoutRect = rectangle);
            OutputItems.Normalize();
            layoutPanel.ItemsSource = OutputItems;

            // UpdateLayout forces a layout pass at once, so the new items are measured without
            // waiting.
            UpdateLayout();
        }
    }
}
