// Stand-in for DevExpress.Xpf.Editors.TrackBarEdit (DevExpress WPF): a WPF Slider whose EditValue
// follows Value, and which the mouse wheel moves.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// A track bar editor; <see cref="EditValue"/> and Value are kept equal. A mouse wheel notch
    /// over it moves the value by SmallChange (and is handled, so the page does not scroll).
    /// </summary>
    public class TrackBarEdit : Slider
    {
        /// <summary>Identifies <see cref="EditValue"/>; two-way by default.</summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(TrackBarEdit),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValuePropertyChanged));

        /// <summary>Identifies <see cref="EditValueChanged"/>.</summary>
        public static readonly RoutedEvent EditValueChangedEvent = EditorSupport.EditValueChangedEvent.AddOwner(typeof(TrackBarEdit));

        // Set while Value is written from EditValue, so the change is not posted back.
        private bool syncing;

        /// <summary>Raised after <see cref="EditValue"/> has changed.</summary>
        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        /// <summary>Gets or sets the editor's value: the position on the track.</summary>
        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <inheritdoc/>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (!syncing && !(EditorSupport.TryConvert<double>(EditValue, out var current) && current == newValue))
            {
                SetCurrentValue(EditValueProperty, newValue);
            }
        }

        /// <inheritdoc/>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if (!e.Handled && e.Delta != 0)
            {
                var step = e.Delta > 0 ? SmallChange : -SmallChange;
                SetCurrentValue(ValueProperty, Value + step);
                e.Handled = true;
            }
        }

        private static void OnEditValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TrackBarEdit)d;
            if (EditorSupport.TryConvert<double>(e.NewValue, out var value) && editor.Value != value)
            {
                editor.syncing = true;
                try
                {
                    // Value is coerced into Minimum..Maximum by the slider.
                    editor.SetCurrentValue(ValueProperty, value);
                }
                finally
                {
                    editor.syncing = false;
                }
            }

            EditorSupport.RaiseEditValueChanged(editor, e.OldValue, e.NewValue);
        }
    }
}
