/*
 * Makes a monitor slot both draggable and droppable. A left-button drag from a slot that holds a
 * monitor shows a floating image of it above ParentView, while target slots highlight their
 * borders and, on drop, take over the dragged port. Two static events are raised at the start and
 * end of each drag and reach every subscribed instance, so all slots restyle together. The drag
 * runs synchronously inside DoDragDrop, and the target's DropHandler sets droppedOntoSelf before
 * that call returns; the source then reads this flag to decide whether to remove the port from the
 * parent view model.
 */
using System;
using System.Windows;
using System.Windows.Media;
using AppCommon.ViewModels;

namespace AppWindows
{
    public partial class DragDropMonitor
    {
        #region Member Variables

        /// <summary>
        /// Static so that a drag begun in any instance reaches the border handlers of all
        /// instances; each instance subscribes in its constructor and Loaded handler and
        /// unsubscribes when unloaded.
        /// </summary>
        public static event EventHandler<EventArgs> DragStarted;
        public static event EventHandler<EventArgs> DragEnded;

        /// <summary>
        /// Format key shared by the DataObject built in MouseMove and the GetData lookup in
        /// DropHandler; the two must match or the drop does nothing.
        /// </summary>
        private const string DragDataFormat = "MonitorTypeData";

        private DraggableMonitorAdorner adornment;
        /// <summary>
        /// Filled by GetCursorPos in the feedback handler with the cursor's screen position.
        /// </summary>
        private NativeMethods.Win32Point pointRef;
        /// <summary>
        /// Set by DropHandler during DoDragDrop when the drop lands on the control that started the
        /// drag, and reset to false after each drag.
        /// </summary>
        private bool droppedOntoSelf;
        private object draggingObject;

        /// <summary>
        /// The element whose adorner layer hosts the drag image and whose DataContext, when it is
        /// an RxSettingsViewModel, receives added and removed outputs.
        /// </summary>
        private static readonly DependencyProperty ParentViewProperty =
            DependencyProperty.Register(nameof(ParentView), typeof(FrameworkElement), typeof(DragDropMonitor), new PropertyMetadata());

        /// <summary>
        /// Defaults to DragDrop, so a control both starts drags and shows drop-target borders
        /// unless the mode is set otherwise.
        /// </summary>
        private static readonly DependencyProperty DragDropModeProperty =
            DependencyProperty.Register(nameof(DragDropMode), typeof(DragDropModeType), typeof(DragDropMonitor), new PropertyMetadata(DragDropModeType.DragDrop));

        #endregion

        #region Constructors

        public DragDropMonitor()
        {
            InitializeComponent();

            // Subscriptions made here are removed by the Unloaded handler and restored by the
            // Loaded handler.
            DragStarted += DragStartedHandler;
            DragEnded += DragEndedHandler;

            Unloaded += FrameworkElement_UnloadedHandler;
            Loaded += FrameworkElement_LoadedHandler;
        }

        #endregion

        #region Properties

        public DragDropModeType DragDropMode
        {
            get => (DragDropModeType)GetValue(DragDropModeProperty);
            set => SetValue(DragDropModeProperty, value);
        }

        public FrameworkElement ParentView
        {
            get => (FrameworkElement)GetValue(ParentViewProperty);
            set => SetValue(ParentViewProperty, value);
        }

        #endregion

        #region Event handlers

        private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A drag starts only with the left button held, a data context present and a mode
            // other than None; Drop mode still passes this check.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && DataContext != null && DragDropMode != DragDropModeType.None)
            {
                draggingObject = sender;
                if (DataContext is MonitorConnectionViewModel monitorConnectionViewModel)
                {
                    // A visible port index of 0 marks an empty slot, which has nothing to drag.
                    if (monitorConnectionViewModel.VisiblePortIndex == 0)
                    {
                        return;
                    }

                    var dragData = new System.Windows.DataObject(DragDataFormat, monitorConnectionViewModel);

                    var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(ParentView);

                    // A new adorner is created for each drag and removed from the layer once
                    // DoDragDrop returns.
                    adornment = new DraggableMonitorAdorner(this);
                    layer.Add(adornment);

                    DragStarted?.Invoke(this, EventArgs.Empty);

                    // Only Drag mode offers Move; every other mode passes None as the allowed
                    // effects.
                    var effects = System.Windows.DragDropEffects.None;
                    if (DragDropMode == DragDropModeType.Drag)
                    {
                        effects = System.Windows.DragDropEffects.Move;
                    }

                    // DoDragDrop blocks until the drop completes or is cancelled, so the target's
                    // DropHandler has already run when the following lines execute.
                    var de = System.Windows.DragDrop.DoDragDrop(this, dragData, effects);

                    layer.Remove(adornment);

                    // If it was a move & the drop wasn't on itself, then need to remove the monitor from the ParentView's collection.
                    if (de == System.Windows.DragDropEffects.Move && !droppedOntoSelf)
                    {
                        if (ParentView.DataContext is RxSettingsViewModel rxSettingsViewModel)
                        {
                            rxSettingsViewModel.RemoveAvailableOrderedOutputs(monitorConnectionViewModel.PortIndex);
                        }
                    }

                    // Raised after the removal step, letting every subscribed instance reset its
                    // border for the end of the drag.
                    DragEnded?.Invoke(this, EventArgs.Empty);

                    // Cleared so the next drag starts with no self-drop recorded.
                    droppedOntoSelf = false;
                    draggingObject = null;
                }
            }
        }

        private void UserControl_PreviewGiveFeedback(object sender, System.Windows.GiveFeedbackEventArgs e)
        {
            // Adds CenterOffset to the screen cursor and converts the result to local coordinates
            // so the image is centered on the cursor; for an 80 by 60 control the offset is (-40,
            // -30), so a cursor at screen (500, 300) places the image's corner at screen point
            // (460, 270).
            NativeMethods.GetCursorPos(ref pointRef);
            var p = PointFromScreen(new System.Windows.Point(pointRef.X + adornment.CenterOffset.X, pointRef.Y + adornment.CenterOffset.Y));
            adornment.Arrange(new System.Windows.Rect(p, new System.Windows.Size(adornment.Width, adornment.Height)));
        }

        private void DropHandler(object sender, System.Windows.DragEventArgs e)
        {
            var monitorConnectionViewModel = DataContext as MonitorConnectionViewModel;

            // If the sender is the same as the draggingObject, then we dropped onto ourselves. In this case
            // don't remove since it will be done after DoDragDrop is called above.
            droppedOntoSelf = sender == draggingObject;

            if (e.Data.GetData(DragDataFormat) is MonitorConnectionViewModel dragData)
            {
                // Remove the dotted border.
                borderRect.StrokeDashArray = null;

                // A PortIndex of -1 skips the add; otherwise the target's view model is handed to
                // the parent before Update below overwrites its port index and connection state.
                if (monitorConnectionViewModel.PortIndex != -1)
                {
                    // Add to the parent's collection.
                    if (ParentView.DataContext is RxSettingsViewModel rxSettingsViewModel)
                    {
                        rxSettingsViewModel.AddAvailableOrderedOutputs(monitorConnectionViewModel);
                    }
                }

                // Copies the dragged port index and connection state onto this target's view
                // model.
                monitorConnectionViewModel.Update(dragData.PortIndex, dragData.IsConnected);
            }
        }

        private void DragEnterHandler(object sender, System.Windows.DragEventArgs e)
        {
            // Controls in Drag mode act only as sources, so their border never changes during
            // drag-over.
            if (DragDropMode != DragDropModeType.Drag)
            {
                // A 4-on, 2-off dash pattern marks the hovered target; if the resource key is not
                // found the stroke keeps its previous brush.
                borderRect.StrokeDashArray = new System.Windows.Media.DoubleCollection(new[] { 4.0, 2.0 });
                if (System.Windows.Application.Current.TryFindResource("OEM.Monitors.DragDropMonitor.DragEnterBorder.Key") is SolidColorBrush brush)
                {
                    borderRect.Stroke = brush;
                }
            }
        }

        private void DragLeaveHandler(object sender, System.Windows.DragEventArgs e)
        {
            if (DragDropMode != DragDropModeType.Drag)
            {
                // Leaving swaps the hover brush back to the drop-border brush that
                // DragStartedHandler applied to every target.
                borderRect.StrokeDashArray = new System.Windows.Media.DoubleCollection(new[] { 4.0, 2.0 });
                if (System.Windows.Application.Current.TryFindResource("OEM.Monitors.DragDropMonitor.DropBorder.Key") is SolidColorBrush brush)
                {
                    borderRect.Stroke = brush;
                }
            }
        }

        private void DragStartedHandler(object sender, EventArgs e)
        {
            // Runs on every subscribed instance for any drag, turning the border of each control
            // not in Drag mode into a dashed outline 2 units thick.
            if (DragDropMode != DragDropModeType.Drag)
            {
                borderRect.StrokeDashArray = new System.Windows.Media.DoubleCollection(new[] { 4.0, 2.0 });
                borderRect.StrokeThickness = 2;
                if (System.Windows.Application.Current.TryFindResource("OEM.Monitors.DragDropMonitor.DropBorder.Key") is SolidColorBrush brush)
                {
                    borderRect.Stroke = brush;
                }
            }
        }

        private void DragEndedHandler(object sender, EventArgs e)
        {
            if (DragDropMode != DragDropModeType.Drag)
            {
                borderRect.StrokeDashArray = null;

                // Resets the border according to the slot's state: an empty slot (VisiblePortIndex
                // 0) gets the empty-output brush at thickness 1, and any other slot gets a
                // transparent stroke.
                if (DataContext is MonitorConnectionViewModel monitorConnectionViewModel)
                {
                    if (monitorConnectionViewModel.VisiblePortIndex == 0) //clean up border
                    {
                        if (System.Windows.Application.Current.TryFindResource("OEM.Monitors.DragDropMonitor.EmptyOutputBorder.Key") is SolidColorBrush brush)
                        {
                            borderRect.Stroke = brush;
                            borderRect.StrokeThickness = 1;
                        }
                    }
                    else
                    {
                        borderRect.Stroke = Brushes.Transparent;
                    }
                }
            }
        }

        private void FrameworkElement_UnloadedHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            // Make sure to detach or this object reference will always keep us from getting GC'd since the class is static!
            DragStarted -= DragStartedHandler;
            DragEnded -= DragEndedHandler;

            // Also detaches itself; the Loaded handler adds it back, so a control that is unloaded
            // and loaded again still cleans up.
            Unloaded -= FrameworkElement_UnloadedHandler;
        }

        /// <summary>
        /// Reattaches the static drag handlers when the control is loaded again after an unload.
        /// Removing first keeps each handler attached only once.
        /// </summary>
        private void FrameworkElement_LoadedHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            // On the first load the constructor's subscriptions are still in place, so each
            // remove-then-add pair leaves exactly one.
            DragStarted -= DragStartedHandler;
            DragStarted += DragStartedHandler;
            DragEnded -= DragEndedHandler;
            DragEnded += DragEndedHandler;

            Unloaded -= FrameworkElement_UnloadedHandler;
            Unloaded += FrameworkElement_UnloadedHandler;
        }

        #endregion

        #region Drag drop stuff

        /// <summary>
        /// Draws the monitor image that follows the cursor during a drag, sized to the control
        /// being dragged.
        /// </summary>
        private class DraggableMonitorAdorner : System.Windows.Documents.Adorner
        {
            private System.Windows.Rect renderRect;
            public DraggableMonitorAdorner(DragDropMonitor adornedElement) : base(adornedElement)
            {
                renderRect = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(adornedElement.RenderSize)).Rect;
                // Excluded from hit testing so the image under the cursor does not block drag-over
                // and drop events on the controls beneath it.
                IsHitTestVisible = false;
                Width = adornedElement.ActualWidth;
                Height = adornedElement.ActualHeight;

                // Half the rendered size, negated, so adding it to the cursor position puts the
                // cursor at the center of the image.
                CenterOffset = new System.Windows.Point(-renderRect.Width / 2, -renderRect.Height / 2);
            }

            public System.Windows.Point CenterOffset { get; }

            protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
            {
                if (AdornedElement is DragDropMonitor dragDropMonitor &&
                    dragDropMonitor.DataContext is MonitorConnectionViewModel monitorConnectionViewModel)
                {
                    // Builds the image name from slot and connection state: VisiblePortIndex 3
                    // gives monitor_3.png when connected and monitor_3_off.png when not, loaded
                    // from the application's Images folder.
                    var connectedName = monitorConnectionViewModel.IsConnected ? ".png" : "_off.png";
                    var imageName = string.Format("monitor_{0}{1}", monitorConnectionViewModel.VisiblePortIndex, connectedName);
                    var img = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/" + imageName, UriKind.RelativeOrAbsolute));
                    drawingContext.DrawImage(img, renderRect);
                }
            }
        }

        /// <summary>
        /// None blocks starting a drag; Drag offers Move and skips all border styling; Drop and
        /// DragDrop style their borders as targets and can start drags with no allowed effects.
        /// </summary>
        public enum DragDropModeType
        {
            None = 0,
            Drag = 1,
            Drop = 2,
            DragDrop = 3
        }

        #endregion
    }
}
