// Stand-in for DevExpress.Xpf.Editors.CheckEdit (DevExpress WPF): a WPF CheckBox whose EditValue
// follows IsChecked (true, false, or null when indeterminate).
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    /// <summary>A check box editor; <see cref="EditValue"/> and IsChecked are kept equal.</summary>
    public class CheckEdit : CheckBox
    {
        /// <summary>Identifies <see cref="EditValue"/>; two-way by default.</summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(CheckEdit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValuePropertyChanged));

        /// <summary>Identifies <see cref="EditValueChanged"/>.</summary>
        public static readonly RoutedEvent EditValueChangedEvent = EditorSupport.EditValueChangedEvent.AddOwner(typeof(CheckEdit));

        // Set while IsChecked is written from EditValue, so the change is not posted back.
        private bool syncing;

        /// <summary>Raised after <see cref="EditValue"/> has changed.</summary>
        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        /// <summary>Gets or sets the editor's value: true, false or null (indeterminate).</summary>
        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <inheritdoc/>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsCheckedProperty && !syncing && !Equals(EditValue, e.NewValue))
            {
                SetCurrentValue(EditValueProperty, e.NewValue);
            }
        }

        private static void OnEditValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (CheckEdit)d;
            bool? isChecked = null;
            if (EditorSupport.TryConvert<bool>(e.NewValue, out var flag))
            {
                isChecked = flag;
            }

            if (editor.IsChecked != isChecked)
            {
                editor.syncing = true;
                try
                {
                    editor.SetCurrentValue(IsCheckedProperty, isChecked);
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
