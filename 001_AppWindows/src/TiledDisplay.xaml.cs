/*
 * Lays out a tiled display on a canvas. It places one bordered DragDropThumbnailPreview per layout
 * region that has a matching view model, sized and positioned as fractions of this control's Width
 * and Height. Draw clears and rebuilds the canvas whenever the layout region or view model
 * collection property is replaced, when the control becomes visible, and when it is loaded again
 * after an unload. The control listens to static drag events on DragDropThumbnailPreview and
 * DraggableImage. While a drag runs, tile borders are hidden unless the mode is Drag, and each
 * thumbnail is told to start or end. The Unloaded and Loaded handlers detach and re-attach those
 * subscriptions, guarded by isUnloaded, so that each handler stays attached at most once.
 */
using AppAndDevice;
using AppCommon.ViewModels;
using Extio3.Types;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for TiledDisplay.xaml
    /// </summary>
    public partial class TiledDisplay : UserControl
    {
        #region Dependency property
        /// <summary>
        /// ParentView is handed to every thumbnail that Draw creates, and is not otherwise used
        /// here.
        /// </summary>
        private static readonly DependencyProperty ParentViewProperty = DependencyProperty.Register("ParentView", typeof(FrameworkElement), typeof(TiledDisplay), new PropertyMetadata(null));
        private static readonly DependencyProperty OutputIndexProperty = DependencyProperty.Register("OutputIndex", typeof(int), typeof(TiledDisplay), new PropertyMetadata(0));
        private static readonly DependencyProperty DragDropModeProperty = DependencyProperty.Register("DragDropMode", typeof(DragDropModeType), typeof(TiledDisplay), new PropertyMetadata(DragDropModeType.DragDrop));
        /// <summary>
        /// The change callback redraws only when the property gets a new value, not when the
        /// existing region object is modified in place.
        /// </summary>
        private static readonly DependencyProperty DisplayLayoutRegionProperty = DependencyProperty.Register("DisplayLayoutRegion", typeof(DisplayOutputLayoutRegions), typeof(TiledDisplay), new PropertyMetadata(DisplayOutputLayoutRegions.Default, OnDisplayLayoutRegionChanged));
        /// <summary>
        /// OnTiledViewModelsChanged fires only when a different collection instance is assigned.
        /// Adding or removing items in the current collection does not trigger a redraw.
        /// </summary>
        private static readonly DependencyProperty TiledViewModelsProperty = DependencyProperty.Register("TiledViewModels", typeof(ObservableCollection<RxThumbnailInfoViewModel>), typeof(TiledDisplay), new PropertyMetadata(new ObservableCollection<RxThumbnailInfoViewModel>(), OnTiledViewModelsChanged));
        #endregion

        #region CLR properties
        public FrameworkElement ParentView
        {
            get => (FrameworkElement)GetValue(ParentViewProperty);
            set => SetValue(ParentViewProperty, value);
        }

        public int OutputIndex
        {
            get => (int)GetValue(OutputIndexProperty);
            set => SetValue(OutputIndexProperty, value);
        }

        public DragDropModeType DragDropMode
        {
            get => (DragDropModeType)GetValue(DragDropModeProperty);
            set => SetValue(DragDropModeProperty, value);
        }

        public DisplayOutputLayoutRegions DisplayLayoutRegion
        {
            get => (DisplayOutputLayoutRegions)GetValue(DisplayLayoutRegionProperty);
            set => SetValue(DisplayLayoutRegionProperty, value);
        }

        public ObservableCollection<RxThumbnailInfoViewModel> TiledViewModels
        {
            get => (ObservableCollection<RxThumbnailInfoViewModel>)GetValue(TiledViewModelsProperty);
            set => SetValue(TiledViewModelsProperty, value);
        }
        #endregion

        #region Ctors & init funcs
        /// <summary>
        /// This enum belongs to this control. Draw reduces it to the preview's own modes, where
        /// None stays None and Drag, Drop and DragDrop all become DragDrop. The border-hiding
        /// handlers treat only Drag specially.
        /// </summary>
        public enum DragDropModeType
        {
            None = 0,
            Drag = 1,
            Drop = 2,
            DragDrop = 3
        }

        public TiledDisplay()
        {
            InitializeComponent();

            // These are static events, so drags in any preview or image raise these handlers in
            // every TiledDisplay that is subscribed.
            DragDropThumbnailPreview.DragStarted += DragStartedHandler;
            DragDropThumbnailPreview.DragEnded += DragEndedHandler;
            DraggableImage.DragStarted += DraggableImage_DragStarted;
            DraggableImage.DragEnded += DraggableImage_DragEnded;
            this.IsVisibleChanged += TiledDisplay_IsVisibleChanged;
            Unloaded += FrameworkElement_UnloadedHandler;
            Loaded += FrameworkElement_LoadedHandler;

            // This first draw runs before the host has set any properties, so it uses the
            // defaults. Later property callbacks and visibility changes repaint the canvas.
            Draw();
        }
        #endregion

        #region Private funcions
        private static void OnDisplayLayoutRegionChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TiledDisplay tiledDisplay = sender as TiledDisplay;
            tiledDisplay?.Draw();
        }

        private static void OnTiledViewModelsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TiledDisplay tiledDisplay = sender as TiledDisplay;
            tiledDisplay?.Draw();
        }

        /// <summary>
        /// Walks only Border children that wrap a DragDropThumbnailPreview, which is the exact
        /// shape Draw builds.
        /// </summary>
        private void InvokeStart()
        {
            foreach (var child in this.canvas.Children)
            {
                if (child is Border border
                    && border.Child is DragDropThumbnailPreview thumbnail)
                {
                    thumbnail.InvokeStart();
                }
            }
        }

        private void InvokeEnd()
        {
            foreach (var child in this.canvas.Children)
            {
                if (child is Border border
                    && border.Child is DragDropThumbnailPreview thumbnail)
                {
                    thumbnail.InvokeEnd();
                }
            }
        }
        #endregion

        #region Event handlers
        private void DraggableImage_DragStarted(object sender, EventArgs e)
        {
            InvokeStart();
        }

        private void DraggableImage_DragEnded(object sender, EventArgs e)
        {
            InvokeEnd();
        }

        /// <summary>
        /// In every mode except Drag, the tile borders and the outer border turn transparent while
        /// a drag runs. DragEndedHandler restores them from the same brush resource that Draw uses.
        /// </summary>
        private void DragStartedHandler(object sender, EventArgs e)
        {
            if (this.DragDropMode != DragDropModeType.Drag)
            {
                foreach (var child in this.canvas.Children)
                {
                    if (child is Border border)
                    {                     
                        border.BorderBrush = Brushes.Transparent;
                    }
                }

                this.border.BorderBrush = Brushes.Transparent;
            }
        }

        private void DragEndedHandler(object sender, EventArgs e)
        {
            // TryFindResource returns null if the key is missing, and the borders would then get a
            // null brush.
            var borderBrushResource = Application.Current.TryFindResource("OEM.AggregationEditor.TilingBorderBrush.Key") as SolidColorBrush;

            if (this.DragDropMode != DragDropModeType.Drag)
            {
                foreach (var child in this.canvas.Children)
                {
                    if (child is Border border)
                    {
                        border.BorderBrush = borderBrushResource;
                    }
                }

                this.border.BorderBrush = borderBrushResource;
            }
        }

        private void TiledDisplay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Draw();
            }
        }

        /// <summary>
        /// The scale comes from the Width and Height properties set on the control, not from
        /// ActualWidth or ActualHeight. Region coordinates are multiplied by these values: with
        /// Width 400, a region at Left 0.5 and size 0.5 is placed at x 200 and made 200 wide.
        /// </summary>
        private void Draw()
        {
            if (DisplayLayoutRegion != null)
            {
                double width = this.Width;
                double height = this.Height;

                // Clean before re-draw.
                CleanCanvasChildren();

                // Each draw starts from an empty canvas. The CleanCanvasChildren call above also
                // unsubscribes the old thumbnails, so they do not keep handling events.
                var displayLayoutRegions = this.DisplayLayoutRegion;


                this.canvas.Width = width;
                this.canvas.Height = height;

                this.border.Width = width;
                this.border.Height = height;

                var borderBrushResource = Application.Current.TryFindResource("OEM.AggregationEditor.TilingBorderBrush.Key") as SolidColorBrush;

                foreach (var pair in displayLayoutRegions.RegionsByIndex)
                {
                    var index = pair.Key;
                    var value = pair.Value;

                    var tiledThumbnailPreviewBorder = new Border()
                    {
                        BorderBrush = borderBrushResource,
                        BorderThickness = new Thickness(1),
                    };

                    // A region without a matching view model gets neither a thumbnail nor a
                    // border. The canvas can therefore hold fewer children than RegionsByIndex has
                    // entries.
                    if (TiledViewModels.TryGetValue(index, out var viewModel))
                    {
                        // The identifier joins the view model's OutputIndex with
                        // AlphabetBase.FromInt of index + 1, so region index 0 is passed to it as
                        // 1. The Tag keeps the raw region index.
                        var tiledThumbnailPreview = new DragDropThumbnailPreview
                        {
                            Width = value.GetSize().Width * width,
                            Height = value.GetSize().Height * height,
                            Tag = index,
                            DataContext = viewModel,
                            Identifier = viewModel.OutputIndex.ToString() + AlphabetBase.FromInt(index + 1),
                            DragDropMode = this.DragDropMode == DragDropModeType.None ?
                                DragDropThumbnailPreview.DragDropModeType.None :
                                DragDropThumbnailPreview.DragDropModeType.DragDrop,
                            ParentView = ParentView
                        };
                        tiledThumbnailPreviewBorder.Child = tiledThumbnailPreview;

                        this.canvas.Children.Add(tiledThumbnailPreviewBorder);

                        // The position is set on the Border and the size on the thumbnail inside
                        // it, so the 1-pixel border sits around the scaled thumbnail.
                        Canvas.SetLeft(tiledThumbnailPreviewBorder, value.Left * width);
                        Canvas.SetTop(tiledThumbnailPreviewBorder, value.Top * height);
                    }
                }
            }
        }

        /// <summary>
        /// Detaching from the static events lets this control be collected. The constructor attaches
        /// these handlers, and Loaded attaches them again after an unload.
        /// </summary>
        private void FrameworkElement_UnloadedHandler(object sender, RoutedEventArgs e)
        {
            // Setting this flag lets the next Loaded re-attach everything. The handler also
            // removes itself from Unloaded, and Loaded adds it back.
            isUnloaded = true;
            DragDropThumbnailPreview.DragStarted -= DragStartedHandler;
            DragDropThumbnailPreview.DragEnded -= DragEndedHandler;
            DraggableImage.DragStarted -= DraggableImage_DragStarted;
            DraggableImage.DragEnded -= DraggableImage_DragEnded;
            this.IsVisibleChanged -= TiledDisplay_IsVisibleChanged;
            Unloaded -= FrameworkElement_UnloadedHandler;
            CleanCanvasChildren();
        }

        /// <summary>
        /// The flag is false after construction, because the constructor has already subscribed. It
        /// becomes true only between an Unloaded and the next Loaded.
        /// </summary>
        private bool isUnloaded;

        private void FrameworkElement_LoadedHandler(object sender, RoutedEventArgs e)
        {
            // The first Loaded after construction returns here, which keeps the constructor's
            // subscriptions from being added a second time.
            if (!isUnloaded)
            {
                return;
            }

            isUnloaded = false;
            DragDropThumbnailPreview.DragStarted += DragStartedHandler;
            DragDropThumbnailPreview.DragEnded += DragEndedHandler;
            DraggableImage.DragStarted += DraggableImage_DragStarted;
            DraggableImage.DragEnded += DraggableImage_DragEnded;
            this.IsVisibleChanged += TiledDisplay_IsVisibleChanged;
            Unloaded += FrameworkElement_UnloadedHandler;
            // Redraws because the unload cleared the canvas.
            Draw();
        }

        /// <summary>
        /// Each thumbnail's handlers are removed before the canvas is emptied, so thumbnails that
        /// have been dropped from the canvas stop receiving events.
        /// </summary>
        private void CleanCanvasChildren()
        {
            foreach (var child in this.canvas.Children)
            {
                if (child is Border border && border.Child is DragDropThumbnailPreview dragDrop)
                {
                    dragDrop.UnsubscribeEventHandlers();
                }
            }

            this.canvas.Children.Clear();
        }
        #endregion
    }
}
