/*
 * Turns a thumbnail slot into a drag source and a drop target for thumbnail view models, so slots
 * can be filled, swapped, moved or cleared while an aggregation edit is in progress. A left-button
 * drag wraps the bound view model in a custom data format and floats an adorner image that follows
 * the cursor. It also raises the static DragStarted and DragEnded events, so every loaded preview
 * switches its border into and out of a dashed drop-target style. DropHandler on the receiving
 * instance copies or swaps contents and asks the settings view model to refresh the edit; it also
 * accepts DraggableImage payloads in the Bitmap format. Loaded and Unloaded attach and detach the
 * static handlers.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppWindows
{
    public partial class DragDropThumbnailPreview : UserControl
    {
        /// <summary>
        /// Name of the custom data format that carries a dragged RxThumbnailInfoViewModel;
        /// DropHandler checks for this name to tell preview-to-preview drags apart from
        /// DraggableImage drags, which use the Bitmap format.
        /// </summary>
        const string DragDataFormat = "PreviewTypeData";
        /// <summary>
        /// Floating copy of this control shown during a drag that this instance started;
        /// UserControl_MouseMove creates it and UserControl_PreviewGiveFeedback moves it.
        /// </summary>
        DraggableAdorner adornment;
        NativeMethods.Win32Point pointRef;
        /// <summary>
        /// True when a drop lands on the same instance that started the drag, which turns the drop
        /// into a plain overwrite instead of a move or swap; it is cleared once DoDragDrop returns.
        /// </summary>
        bool droppedOntoSelf;
        /// <summary>
        /// Sender of the mouse move that began the current drag; only the source instance holds it,
        /// so comparing it with a drop's sender detects a drop onto the control itself.
        /// </summary>
        object draggingObject;
        /// <summary>
        /// Set when the left button goes down on an empty slot, so that a release on the same
        /// control counts as a click that makes the slot dynamic.
        /// </summary>
        bool leftMouseButtonDownWhileEmpty;
        /// <summary>
        /// Tracks whether the static DragStarted/DragEnded handlers are detached, so that unload
        /// and reload neither detach twice nor subscribe twice.
        /// </summary>
        bool eventHandlerUnsubscribed;

        /// <summary>
        /// None disables both roles, Drag makes the control a copy-only source that never shows
        /// drop-target styling, Drop makes it a target only, and DragDrop (the default) allows
        /// both.
        /// </summary>
        public enum DragDropModeType
        {
            None,
            Drag,
            Drop,
            DragDrop
        }

        public DragDropThumbnailPreview()
        {
            InitializeComponent();

            // The events are static, so every instance hears drags started by any other preview;
            // FrameworkElement_UnloadedHandler removes these subscriptions so that an unloaded
            // control is not kept reachable or restyled.
            DragStarted += DragStartedHandler;
            DragEnded += DragEndedHandler;
            Unloaded += FrameworkElement_UnloadedHandler;
            Loaded += FrameworkElement_LoadedHandler;
        }

        /// <summary>
        /// Shared by all instances and raised around each drag, so every subscribed preview can
        /// switch to and from its drop-target border.
        /// </summary>
        public static event EventHandler<EventArgs> DragStarted;

        public static event EventHandler<EventArgs> DragEnded;

        /// <summary>
        /// Re-raised by OnClicked with this control as the sender.
        /// </summary>
        public event RoutedEventHandler Click;

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        static readonly DependencyProperty ImageSourceProperty =
          DependencyProperty.Register("ImageSource", typeof(ImageSource),
            typeof(DragDropThumbnailPreview), new PropertyMetadata(null));

        public int OutputIndex
        {
            get { return (int)GetValue(OutputIndexProperty); }
            set { SetValue(OutputIndexProperty, value); }
        }
        static readonly DependencyProperty OutputIndexProperty =
          DependencyProperty.Register("OutputIndex", typeof(int), typeof(DragDropThumbnailPreview), new PropertyMetadata(0));

        public DragDropModeType DragDropMode
        {
            get { return (DragDropModeType)GetValue(DragDropModeProperty); }
            set { SetValue(DragDropModeProperty, value); }
        }
        static readonly DependencyProperty DragDropModeProperty = DependencyProperty.Register("DragDropMode", typeof(DragDropModeType), typeof(DragDropThumbnailPreview), new PropertyMetadata(DragDropModeType.DragDrop));

        public string Identifier
        {
            get { return (string)GetValue(IdentifierProperty); }
            set { SetValue(IdentifierProperty, value); }
        }
        static readonly DependencyProperty IdentifierProperty =
          DependencyProperty.Register("Identifier", typeof(string), typeof(DragDropThumbnailPreview), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Element whose adorner layer hosts the drag image and whose DataContext decides what a
        /// drop or delete does; it must be set, and must sit under an adorner layer, before a drag
        /// begins.
        /// </summary>
        public FrameworkElement ParentView
        {
            get { return (FrameworkElement)GetValue(ParentViewProperty); }
            set { SetValue(ParentViewProperty, value); }
        }
        static readonly DependencyProperty ParentViewProperty =
          DependencyProperty.Register("ParentView", typeof(FrameworkElement), typeof(DragDropThumbnailPreview), new PropertyMetadata(null));

        #region Event Handler Functions
        /// <summary>
        /// Lets other code raise the shared DragStarted event, putting every subscribed preview
        /// into its drop-target look without a drag from a preview.
        /// </summary>
        public void InvokeStart()
        {
            DragStarted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Counterpart of InvokeStart; subscribed previews restore their borders through
        /// DragEndedHandler.
        /// </summary>
        public void InvokeEnd()
        {
            DragEnded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Detaches the static handlers; the control reacts to drags begun elsewhere again once it
        /// is loaded again.
        /// </summary>
        public void UnsubscribeEventHandlers()
        {
            // The flag makes a second call a no-op; the Loaded handler stays attached so that
            // FrameworkElement_LoadedHandler can subscribe again.
            if (!eventHandlerUnsubscribed)
            {
                DragStarted -= DragStartedHandler;
                DragEnded -= DragEndedHandler;
                Unloaded -= FrameworkElement_UnloadedHandler;
                eventHandlerUnsubscribed = true;
            }
        }

        void OnClicked(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }

        void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Ctrl state is sampled on every move: it blocks drags of dynamic slots and, for other
            // slots, turns a move into a copy.
            bool keyPressed = Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl);
#pragma warning disable SA1119
            // No drag starts from controls that aren't sources, from tiled or empty slots, or from
            // a dynamic slot while Ctrl is held.
            if ((DragDropMode == DragDropModeType.None) || (DragDropMode == DragDropModeType.Drop) || 
                ((this.DataContext is AppCommon.ViewModels.RxThumbnailInfoViewModel vm) && 
                ( (vm.SourceType == AppCommon.ViewModels.RxSourceType.Tiled) || 
                (vm.SourceType == AppCommon.ViewModels.RxSourceType.NoSource) ||
                    ((vm.SourceType == AppCommon.ViewModels.RxSourceType.Dynamic) && keyPressed))))
#pragma warning restore SA1119
            {
                return;
            }

            if ((e.LeftButton == MouseButtonState.Pressed) && (DataContext != null))
            {
                // Stored before the type check, so a later drop onto this same control is
                // recognised as a drop onto itself.
                draggingObject = sender;

                if (DataContext is AppCommon.ViewModels.RxThumbnailInfoViewModel thumbnailInfoViewModel)
                {
                    // A present source without thumbnail bytes would leave the adorner nothing to
                    // decode, so the drag is not started.
                    if (thumbnailInfoViewModel.IsPresent && thumbnailInfoViewModel.Thumbnail == null)
                    {
                        return;
                    }

                    var dataObj = new DataObject(DragDataFormat, thumbnailInfoViewModel);

                    // GetAdornerLayer searches upward from ParentView, and placing the adorner
                    // there lets it move over the whole parent view instead of being clipped to
                    // this control.
                    var adornerLayer = AdornerLayer.GetAdornerLayer(ParentView);

                    adornment = new DraggableAdorner(this);
                    adornerLayer.Add(adornment);

                    // Raised before DoDragDrop, so every subscribed preview, this one included,
                    // shows the dashed drop border while the drag runs.
                    DragStarted?.Invoke(this, new EventArgs());

                    DragDropEffects dragDropEffect;
                    // Drag-only controls always copy; otherwise Ctrl selects copy and a plain drag
                    // allows move, which DropHandler reads from e.Effects to decide whether the
                    // source is emptied or swapped.
                    if (DragDropMode == DragDropModeType.Drag)
                    {
                        dragDropEffect = DragDropEffects.Copy;
                    }
                    else
                    {
                        dragDropEffect = ((keyPressed == true) ? DragDropEffects.Copy : DragDropEffects.Move);
                    }

                    // DoDragDrop blocks until the drop or cancel completes, so the cleanup below
                    // runs only after DropHandler on the target has finished.
                    DragDrop.DoDragDrop(this, dataObj, dragDropEffect);

                    adornerLayer.Remove(adornment);

                    DragEnded?.Invoke(this, new EventArgs());

                    // Reset here on the source instance; when the drop landed on itself,
                    // DropHandler set this flag on this same instance.
                    droppedOntoSelf = false;
                    draggingObject = null;
                }
            }
        }

        /// <summary>
        /// Raised on the source many times during a drag, placing the adorner so its centre follows
        /// the cursor. For a 120×80 control CenterOffset is (-60, -40), so a cursor at screen (500,
        /// 300) gives screen (440, 260); PointFromScreen turns that into this control's coordinates
        /// for Arrange.
        /// </summary>
        void UserControl_PreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // PointFromScreen needs the control to be shown in a presentation source, so feedback
            // is ignored while the control is hidden.
            if (!IsVisible)
            {
                return;
            }

            NativeMethods.GetCursorPos(ref pointRef);
            var point = PointFromScreen(new Point(pointRef.X + adornment.CenterOffset.X, pointRef.Y +
              adornment.CenterOffset.Y));
            adornment.Arrange(new Rect(point, new Size(adornment.Width, adornment.Height)));
        }

        void DropHandler(object sender, DragEventArgs e)
        {
            // A payload in the custom format is a thumbnail view model dragged from a preview,
            // possibly from this one.
            if (e.Data.GetData(DragDataFormat) is AppCommon.ViewModels.RxThumbnailInfoViewModel thumbnailInfoViewModel)
            {
                var droppedOnVm = DataContext as AppCommon.ViewModels.RxThumbnailInfoViewModel;

                // Only the source instance holds draggingObject, so this is true only when the
                // drag started and ended on the same control.
                droppedOntoSelf = (sender == draggingObject);

                // Restores the solid idle border on the target at once, before DragEndedHandler
                // runs for all previews.
                borderRect.StrokeDashArray = null;
                if (Application.Current.TryFindResource("OEM.AggregationEditor.DragDropPreview.EmptyPreviewBorder.Key") is SolidColorBrush emptyBrush)
                {
                    borderRect.Stroke = emptyBrush;
                }

                if (ParentView.DataContext is AppCommon.ViewModels.RxSettingsViewModel settingsViewModel)
                {
                    // Contents change only while an aggregation edit is active; otherwise the drop
                    // just refreshes the edit below.
                    if (settingsViewModel.AggregationsViewModel.EditInProgress &&
                        settingsViewModel.AggregationsViewModel.EditingConfiguration.IsViewModelActive)
                    {
                        AppCommon.ViewModels.RxThumbnailInfoViewModel replacedThumbnailInfoViewModel = null;
                        // A target that already holds a source is copied first, so that a move can
                        // hand its old contents back to the dragged slot.
                        var isNewEntry = (droppedOnVm.SourceType != AppCommon.ViewModels.RxSourceType.NoSource);
                        if (isNewEntry)
                        {
                            replacedThumbnailInfoViewModel = new AppCommon.ViewModels.RxThumbnailInfoViewModel(droppedOnVm);
                        }

                        // The target takes the dragged contents in every accepted case, whether
                        // copy or move.
                        droppedOnVm?.Update(thumbnailInfoViewModel);

                        // Without Ctrl, onto another control and with move allowed, contents are
                        // swapped or moved. If A holds X and B holds Y, dragging A onto B leaves B
                        // with X and A with Y; if B was empty, B gets X and A is reset.
                        if (((Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl)) == false) &&
                            (droppedOntoSelf == false) &&
                            (e.Effects == DragDropEffects.Move))
                        {
                            if (isNewEntry)
                            {
                                thumbnailInfoViewModel.Update(replacedThumbnailInfoViewModel);
                            }
                            else
                            {
                                thumbnailInfoViewModel.Reset();
                            }
                        }
                    }

                    // Called whenever the parent holds a settings view model, even when no change
                    // was applied.
                    settingsViewModel.AggregationsViewModel.UpdateEdit();
                }
            }
            else if (e.Data.GetData(DataFormats.Bitmap) is DraggableImage draggableImage)
            {
                // A Bitmap payload is a DraggableImage, and this control's Tag must hold a boxed
                // int, which is the index passed on in both branches.
                if (ParentView.DataContext is AppCommon.ViewModels.RxSettingsViewModel settingsViewModel)
                {
                    // While tiling, the drop selects this slot's Tag as the tiled display's audio
                    // source, and nothing else happens.
                    if (settingsViewModel.AggregationsViewModel.TilingInProgress)
                    {
                        settingsViewModel.AggregationsViewModel.SetTiledDisplayAudioSource((int)Tag);
                        return;
                    }
                }

                // Checked independently of the settings case, for parents bound directly to the
                // aggregations view model; the region update pairs the slot's output index with
                // the Tag value.
                if (ParentView.DataContext is AppCommon.ViewModels.RxAggregationsViewModel aggregationsViewModel)
                {
                    if (aggregationsViewModel.EditInProgress)
                    {
                        if (DataContext is AppCommon.ViewModels.RxThumbnailInfoViewModel droppedOnVm)
                        {
                            aggregationsViewModel.UpdateSourceRegion(droppedOnVm.OutputIndex, (int)Tag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drop-capable targets switch to the enter brush while a drag hovers over them, keeping
        /// the 4-on, 2-off dash pattern.
        /// </summary>
        void DragEnterHandler(object sender, DragEventArgs e)
        {
            if (DragDropMode != DragDropModeType.Drag)
            {
                borderRect.StrokeDashArray = new DoubleCollection(new[] { 4.0, 2.0 });
                if (Application.Current.TryFindResource("OEM.AggregationEditor.DragDropPreview.DragEnterBorder.Key") is SolidColorBrush enterBrush)
                {
                    borderRect.Stroke = enterBrush;
                }
            }
        }

        /// <summary>
        /// Returns the hovered target to the same dashed drop brush that DragStartedHandler set.
        /// </summary>
        void DragLeaveHandler(object sender, DragEventArgs e)
        {
            if (DragDropMode != DragDropModeType.Drag)
            {
                borderRect.StrokeDashArray = new DoubleCollection(new[] { 4.0, 2.0 });
                if (Application.Current.TryFindResource("OEM.AggregationEditor.DragDropPreview.DropBorder.Key") is SolidColorBrush leaveBrush)
                {
                    borderRect.Stroke = leaveBrush;
                }
            }
        }

        /// <summary>
        /// Runs on every subscribed instance when any preview starts a drag; a thickness of 2 makes
        /// even zero-width borders visible as drop targets.
        /// </summary>
        void DragStartedHandler(object sender, EventArgs e)
        {
            if (DragDropMode != DragDropModeType.Drag)
            {
                borderRect.StrokeDashArray = new DoubleCollection(new[] { 4.0, 2.0 });
                borderRect.StrokeThickness = 2;

                if (Application.Current.TryFindResource("OEM.AggregationEditor.DragDropPreview.DropBorder.Key") is SolidColorBrush leaveBrush)
                {
                    borderRect.Stroke = leaveBrush;
                }
            }
        }

        /// <summary>
        /// Restores the solid empty brush; only slots holding a present, previewable fixed source
        /// drop the border to zero, so empty and dynamic slots stay outlined.
        /// </summary>
        void DragEndedHandler(object sender, EventArgs e)
        {
            if (DragDropMode != DragDropModeType.Drag)
            {
                borderRect.StrokeDashArray = null;
                if (Application.Current.TryFindResource("OEM.AggregationEditor.DragDropPreview.EmptyPreviewBorder.Key") is SolidColorBrush emptyBrush)
                {
                    borderRect.Stroke = emptyBrush;
                }

                if (DataContext is AppCommon.ViewModels.RxThumbnailInfoViewModel thumbnailInfoViewModel)
                {
                    if ((thumbnailInfoViewModel.SourceType != AppCommon.ViewModels.RxSourceType.NoSource) &&
                        (thumbnailInfoViewModel.SourceType != AppCommon.ViewModels.RxSourceType.Dynamic) &&
                        thumbnailInfoViewModel.IsPreviewAllowed &&
                        thumbnailInfoViewModel.IsPresent)
                    {
                        borderRect.StrokeThickness = 0;
                    }
                }
            }
        }

        void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is AppCommon.ViewModels.RxThumbnailInfoViewModel thumbnailInfoViewModel)
            {
                // Captured before Reset, so the tiled case is still known after the view model is
                // cleared.
                var isStreamTile = (thumbnailInfoViewModel.SourceType == AppCommon.ViewModels.RxSourceType.Tiled);

                thumbnailInfoViewModel.Reset();

                if (isStreamTile)
                {
                    // Tiled slots also take the unused stream id's port index and uuid, on top of
                    // whatever Reset sets.
                    thumbnailInfoViewModel.PortIndex = Extio3.Types.StreamId.Unused.PortIndex;
                    thumbnailInfoViewModel.Uuid = Extio3.Types.StreamId.Unused.Uuid;
                }

                if (ParentView.DataContext is AppCommon.ViewModels.RxSettingsViewModel settingsViewModel)
                {
                    settingsViewModel.AggregationsViewModel.UpdateEdit();
                }

                // A border width of 2 keeps an emptied slot outlined.
                if (thumbnailInfoViewModel.SourceType == AppCommon.ViewModels.RxSourceType.NoSource)
                {
                    borderRect.StrokeThickness = 2;
                }
            }
        }

        /// <summary>
        /// Arms the click-to-dynamic action only when the press lands on an empty slot; any other
        /// press disarms it.
        /// </summary>
        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is AppCommon.ViewModels.RxThumbnailInfoViewModel thumbnailInfoViewModel)
            {
                if (thumbnailInfoViewModel.SourceType == AppCommon.ViewModels.RxSourceType.NoSource)
                {
                    leftMouseButtonDownWhileEmpty = true;
                    return;
                }
            }

            leftMouseButtonDownWhileEmpty = false;
        }

        /// <summary>
        /// A release completes the click only if the matching press armed the flag, so a press that
        /// starts elsewhere and is released here does nothing.
        /// </summary>
        void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!leftMouseButtonDownWhileEmpty)
            {
                return;
            }

            if (DataContext is AppCommon.ViewModels.RxThumbnailInfoViewModel thumbnailInfoViewModel)
            {
                if (ParentView.DataContext is AppCommon.ViewModels.RxSettingsViewModel settingsViewModel)
                {
                    // Checked again because the slot may have been filled between press and
                    // release.
                    if (thumbnailInfoViewModel.SourceType == AppCommon.ViewModels.RxSourceType.NoSource)
                    {
                        // A missing EditingConfiguration counts as not allowed, and tiling also
                        // blocks the switch.
                        if ((settingsViewModel.AggregationsViewModel.EditingConfiguration?.CanSetDynamicSource() ?? false) && 
                            !settingsViewModel.AggregationsViewModel.TilingInProgress)
                        {
                            thumbnailInfoViewModel.SourceType = AppCommon.ViewModels.RxSourceType.Dynamic;
                            settingsViewModel.AggregationsViewModel.UpdateEdit();
                        }
                    }
                }
            }

            // Disarmed after every armed release, whether or not the slot changed.
            leftMouseButtonDownWhileEmpty = false;
        }

        void FrameworkElement_UnloadedHandler(object sender, RoutedEventArgs e)
        {
            UnsubscribeEventHandlers();
        }

        /// <summary>
        /// The constructor already subscribes, so the first load does nothing; only a reload after
        /// Unloaded subscribes again, and the flag prevents handlers from being added twice.
        /// </summary>
        void FrameworkElement_LoadedHandler(object sender, RoutedEventArgs e)
        {
            if (eventHandlerUnsubscribed)
            {
                eventHandlerUnsubscribed = false;
                DragStarted += DragStartedHandler;
                DragEnded += DragEndedHandler;
                Unloaded += FrameworkElement_UnloadedHandler;
            }
        }
        #endregion

        /// <summary>
        /// Drag image for the preview: sized from the control at creation and drawn from either the
        /// thumbnail bytes or a fixed image chosen by source type.
        /// </summary>
        public class DraggableAdorner : Adorner
        {
            Rect renderRect;

            public DraggableAdorner(DragDropThumbnailPreview adornedElement)
              : base(adornedElement)
            {
                // The size is captured once, so resizing the control during the drag does not
                // change the adorner.
                renderRect = new Rect(adornedElement.RenderSize);
                // Not hit-testable, so the image under the cursor does not take drag-over and drop
                // events away from the controls below it.
                IsHitTestVisible = false;
                Width = adornedElement.ActualWidth;
                Height = adornedElement.ActualHeight;
                // Negative half size, added to the cursor position to centre the image on it.
                CenterOffset = new Point(-renderRect.Width/2, -renderRect.Height/2);
            }

            public Point CenterOffset
            {
                get;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (AdornedElement is DragDropThumbnailPreview droppedView)
                {
                    if (droppedView.DataContext is AppCommon.ViewModels.RxThumbnailInfoViewModel thumbnailInfoViewModel)
                    {
                        // UserControl_MouseMove refuses drags of present slots that lack thumbnail
                        // bytes, so Thumbnail holds image data here.
                        if (thumbnailInfoViewModel.IsPresent)
                        {
                            ImageSource drawSourceFromStreamIntoImage;
                            using (Stream stream = new MemoryStream(thumbnailInfoViewModel.Thumbnail))
                            {
                                var bitmap = new BitmapImage();
                                stream.Position = 0;
                                bitmap.BeginInit();
                                // OnLoad decodes the whole stream during EndInit, so the stream
                                // can be disposed when the using block ends; Freeze then makes the
                                // bitmap immutable.
                                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                                bitmap.StreamSource = stream;
                                bitmap.EndInit();
                                bitmap.Freeze();
                                drawSourceFromStreamIntoImage = bitmap;
                            }

                            drawingContext.DrawImage(drawSourceFromStreamIntoImage, renderRect);

                            return;
                        }
                        else
                        {
                            // Slots without a present source draw a packaged placeholder: one for
                            // dynamic, one for tiled, and a third for every other type.
                            string imageUri = null;
                            if (thumbnailInfoViewModel.SourceType == AppCommon.ViewModels.RxSourceType.Dynamic)
                            {
                                imageUri = "pack://application:,,,/Images/dynamic_preview.png";
                            }
                            else if (thumbnailInfoViewModel.SourceType == AppCommon.ViewModels.RxSourceType.Tiled)
                            {
                                imageUri = "pack://application:,,,/Images/tiled_preview.png";
                            }
                            else
                            {
                                imageUri = "pack://application:,,,/Images/tx_lost.png";
                            }

                            ImageSource drawSourceFromStreamIntoImage = new BitmapImage(new Uri(imageUri, UriKind.RelativeOrAbsolute));

                            drawingContext.DrawImage(drawSourceFromStreamIntoImage, renderRect);
                        }
                    }
                }
            }
        }
    }
}
