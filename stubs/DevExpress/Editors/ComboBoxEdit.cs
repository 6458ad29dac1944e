// Stand-in for DevExpress.Xpf.Editors.ComboBoxEdit and OpenPopupEventArgs (DevExpress WPF): a WPF
// ComboBox whose EditValue is its selected item, with DisplayMember, IsTextEditable,
// SelectedIndexChanged and PopupOpening.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    /// <summary>Handles a ComboBoxEdit's PopupOpening event.</summary>
    public delegate void OpenPopupEventHandler(object sender, OpenPopupEventArgs e);

    /// <summary>The arguments of a ComboBoxEdit's PopupOpening event.</summary>
    public class OpenPopupEventArgs : RoutedEventArgs
    {
        internal OpenPopupEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    /// <summary>
    /// A drop-down list editor. <see cref="EditValue"/> is the selected item (items may come from
    /// ItemsSource or be written inside the element); setting it selects the equal item, also when
    /// the items arrive later.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        /// <summary>Identifies <see cref="EditValue"/>; two-way by default.</summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(ComboBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValuePropertyChanged));

        /// <summary>Identifies <see cref="DisplayMember"/>.</summary>
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            nameof(DisplayMember), typeof(string), typeof(ComboBoxEdit),
            new PropertyMetadata(null, (d, e) => ((ComboBoxEdit)d).DisplayMemberPath = (string)e.NewValue));

        /// <summary>Identifies <see cref="IsTextEditable"/>.</summary>
        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(
            nameof(IsTextEditable), typeof(bool), typeof(ComboBoxEdit),
            new PropertyMetadata(true, (d, e) => ((ComboBoxEdit)d).IsEditable = (bool)e.NewValue));

        /// <summary>Identifies <see cref="EditValueChanged"/>.</summary>
        public static readonly RoutedEvent EditValueChangedEvent = EditorSupport.EditValueChangedEvent.AddOwner(typeof(ComboBoxEdit));

        /// <summary>Identifies <see cref="SelectedIndexChanged"/>.</summary>
        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedIndexChanged), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ComboBoxEdit));

        /// <summary>Identifies <see cref="PopupOpening"/>.</summary>
        public static readonly RoutedEvent PopupOpeningEvent = EventManager.RegisterRoutedEvent(
            nameof(PopupOpening), RoutingStrategy.Direct, typeof(OpenPopupEventHandler), typeof(ComboBoxEdit));

        // Set while the selection is written from EditValue, or while the items change, so the
        // selection is not posted to EditValue.
        private bool syncingSelection;

        private int lastSelectedIndex = -1;

        /// <summary>Initializes a new instance of the <see cref="ComboBoxEdit"/> class.</summary>
        public ComboBoxEdit()
        {
            IsEditable = IsTextEditable;
        }

        /// <summary>Raised after <see cref="EditValue"/> has changed.</summary>
        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        /// <summary>Raised after the selected index has changed.</summary>
        public event RoutedEventHandler SelectedIndexChanged
        {
            add { AddHandler(SelectedIndexChangedEvent, value); }
            remove { RemoveHandler(SelectedIndexChangedEvent, value); }
        }

        /// <summary>Raised when the drop-down list opens.</summary>
        public event OpenPopupEventHandler PopupOpening
        {
            add { AddHandler(PopupOpeningEvent, value); }
            remove { RemoveHandler(PopupOpeningEvent, value); }
        }

        /// <summary>Gets or sets the editor's value: the selected item.</summary>
        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <summary>Gets or sets the path of the item property shown for each item.</summary>
        public string DisplayMember
        {
            get { return (string)GetValue(DisplayMemberProperty); }
            set { SetValue(DisplayMemberProperty, value); }
        }

        /// <summary>Gets or sets whether text may be typed into the editor (default true).</summary>
        public bool IsTextEditable
        {
            get { return (bool)GetValue(IsTextEditableProperty); }
            set { SetValue(IsTextEditableProperty, value); }
        }

        /// <inheritdoc/>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!syncingSelection && !Equals(EditValue, SelectedItem))
            {
                SetCurrentValue(EditValueProperty, SelectedItem);
            }

            RaiseSelectedIndexChangedIfChanged();
        }

        /// <inheritdoc/>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Changing the items may drop the selection; the edit value is kept and selected
            // again once an equal item is there.
            syncingSelection = true;
            try
            {
                base.OnItemsChanged(e);
                if (EditValue != null)
                {
                    SelectEditValue();
                }
            }
            finally
            {
                syncingSelection = false;
            }

            RaiseSelectedIndexChangedIfChanged();
        }

        /// <inheritdoc/>
        protected override void OnDropDownOpened(System.EventArgs e)
        {
            RaiseEvent(new OpenPopupEventArgs(PopupOpeningEvent, this));
            base.OnDropDownOpened(e);
        }

        // Selects the item equal to EditValue; nothing is selected when there is none.
        private void SelectEditValue()
        {
            var value = EditValue;
            if (value != null && Items.Contains(value))
            {
                if (!Equals(SelectedItem, value))
                {
                    SelectedItem = value;
                }
            }
            else if (SelectedIndex != -1)
            {
                SelectedIndex = -1;
            }
        }

        private void RaiseSelectedIndexChangedIfChanged()
        {
            if (SelectedIndex != lastSelectedIndex)
            {
                lastSelectedIndex = SelectedIndex;
                RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
            }
        }

        private static void OnEditValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (ComboBoxEdit)d;
            if (!Equals(editor.SelectedItem, e.NewValue))
            {
                editor.syncingSelection = true;
                try
                {
                    editor.SelectEditValue();
                }
                finally
                {
                    editor.syncingSelection = false;
                }

                editor.RaiseSelectedIndexChangedIfChanged();
            }

            EditorSupport.RaiseEditValueChanged(editor, e.OldValue, e.NewValue);
        }
    }
}
