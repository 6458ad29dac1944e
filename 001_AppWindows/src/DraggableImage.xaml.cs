/*
 * Makes an image control a copy-only drag source whose payload is the control itself under the
 * Bitmap data format, which is the payload DragDropThumbnailPreview.DropHandler accepts. A
 * left-button move raises this class's own static DragStarted, shows an adorner with the image in
 * ParentView's adorner layer and runs the blocking DoDragDrop. Afterwards it removes the adorner
 * and raises DragEnded, and PreviewGiveFeedback keeps the adorner centred on the cursor in
 * between.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace AppWindows
{
    public partial class DraggableImage : UserControl
    {
        DraggableAdorner adornment;
        NativeMethods.Win32Point pointRef;

        public DraggableImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static and separate from the preview control's events of the same name, so only
        /// subscribers of DraggableImage hear these.
        /// </summary>
        public static event EventHandler<EventArgs> DragStarted;

        public static event EventHandler<EventArgs> DragEnded;

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        static readonly DependencyProperty ImageSourceProperty =
          DependencyProperty.Register("ImageSource", typeof(ImageSource),
            typeof(DraggableImage), new PropertyMetadata(null));

        public FrameworkElement ParentView
        {
            get { return (FrameworkElement)GetValue(ParentViewProperty); }
            set { SetValue(ParentViewProperty, value); }
        }
        static readonly DependencyProperty ParentViewProperty =
          DependencyProperty.Register("ParentView", typeof(FrameworkElement), typeof(DraggableImage), new PropertyMetadata(null));

        #region Event Handler Functions
        void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Handling Mouse Event here
            if ((e.LeftButton == MouseButtonState.Pressed) && (DataContext != null))
            {
                // A drag starts only when the routed event's Source is a DraggableImage.
                var fe = e.Source as DraggableImage;

                if (fe != null)
                {
                    var dataObj = new DataObject(DataFormats.Bitmap, fe);

                    var adornerLayer = AdornerLayer.GetAdornerLayer(ParentView);
                    DragStarted?.Invoke(this, new EventArgs());
                    adornment = new DraggableAdorner(this);
                    adornerLayer.Add(adornment);
                    // Blocks until the drop finishes or is cancelled, so the adorner is removed
                    // only after the target has handled the drop.
                    DragDrop.DoDragDrop(this, dataObj, DragDropEffects.Copy);
                    adornerLayer.Remove(adornment);

                    DragEnded?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Adds the adorner's negative half-size offset to the screen cursor position, converts the
        /// result to this control's coordinates and arranges the adorner there.
        /// </summary>
        void UserControl_PreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            NativeMethods.GetCursorPos(ref pointRef);
            var point = PointFromScreen(new Point(pointRef.X + adornment.CenterOffset.X, pointRef.Y +
              adornment.CenterOffset.Y));
            adornment.Arrange(new Rect(point, new Size(adornment.Width, adornment.Height)));
        }
        #endregion

        public class DraggableAdorner : Adorner
        {
            Rect renderRect;

            public DraggableAdorner(DraggableImage draggableImage)
              : base(draggableImage)
            {
                // The size is taken once at creation, and hit testing is off so that drop targets
                // beneath still receive the drag events.
                renderRect = new Rect(draggableImage.RenderSize);
                IsHitTestVisible = false;
                Width = draggableImage.ActualWidth;
                Height = draggableImage.ActualHeight;
                CenterOffset = new Point(-renderRect.Width / 2, -renderRect.Height / 2);
            }

            public Point CenterOffset
            {
                get;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var element = AdornedElement as DraggableImage;

                // Nothing is drawn while ImageSource is null.
                if ((element != null) && (element.ImageSource != null))
                {
                    drawingContext.DrawImage(element.ImageSource, renderRect);
                }
            }
        }
    }
}
