// Stand-in for DevExpress.Xpf.Editors.DateEdit (DevExpress WPF): a WPF DatePicker whose EditValue
// follows SelectedDate.
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    /// <summary>A date editor; <see cref="EditValue"/> (a DateTime or null) and SelectedDate are kept equal.</summary>
    public class DateEdit : DatePicker
    {
        /// <summary>Identifies <see cref="EditValue"/>; two-way by default.</summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(DateEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValuePropertyChanged));

        /// <summary>Identifies <see cref="EditValueChanged"/>.</summary>
        public static readonly RoutedEvent EditValueChangedEvent = EditorSupport.EditValueChangedEvent.AddOwner(typeof(DateEdit));

        // Set while SelectedDate is written from EditValue, so the change is not posted back.
        private bool syncing;

        /// <summary>Raised after <see cref="EditValue"/> has changed.</summary>
        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        /// <summary>Gets or sets the editor's value: the date (a DateTime), or null for none.</summary>
        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <inheritdoc/>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedDateProperty && !syncing && !Equals(EditValue, e.NewValue))
            {
                SetCurrentValue(EditValueProperty, e.NewValue);
            }
        }

        private static void OnEditValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (DateEdit)d;
            DateTime? date = null;
            if (EditorSupport.TryConvert<DateTime>(e.NewValue, out var value))
            {
                date = value;
            }

            if (editor.SelectedDate != date)
            {
                editor.syncing = true;
                try
                {
                    editor.SetCurrentValue(SelectedDateProperty, date);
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
