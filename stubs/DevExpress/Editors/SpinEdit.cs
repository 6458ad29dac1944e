// Stand-in for DevExpress.Xpf.Editors.SpinEdit and SpinEventArgs (DevExpress WPF): a numeric
// TextEdit with a decimal Value, optional MinValue/MaxValue, an Increment, spin buttons, and a
// Spin event that may replace the editor's own step.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace DevExpress.Xpf.Editors
{
    /// <summary>Handles a SpinEdit's Spin event.</summary>
    public delegate void SpinEventHandler(object sender, SpinEventArgs e);

    /// <summary>
    /// A spin request (button, Up/Down key or mouse wheel). A handler that sets Handled stops the
    /// editor from applying its own step.
    /// </summary>
    public class SpinEventArgs : RoutedEventArgs
    {
        internal SpinEventArgs(RoutedEvent routedEvent, object source, bool isSpinUp)
            : base(routedEvent, source)
        {
            IsSpinUp = isSpinUp;
        }

        /// <summary>Gets whether the value is to go up (true) or down (false).</summary>
        public bool IsSpinUp { get; }
    }

    /// <summary>
    /// A numeric editor. The edit value is a decimal (null when the text is empty); typed text that
    /// is not a number, or lies outside MinValue..MaxValue, is refused. Spinning raises
    /// <see cref="Spin"/> and, unless a handler handled it, steps the value by
    /// <see cref="Increment"/> within the limits.
    /// </summary>
    public class SpinEdit : TextEdit
    {
        /// <summary>Identifies <see cref="Value"/>; two-way by default.</summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(decimal), typeof(SpinEdit),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

        /// <summary>Identifies <see cref="MinValue"/>.</summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(decimal?), typeof(SpinEdit), new PropertyMetadata(null));

        /// <summary>Identifies <see cref="MaxValue"/>.</summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(decimal?), typeof(SpinEdit), new PropertyMetadata(null));

        /// <summary>Identifies <see cref="Increment"/>.</summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(decimal), typeof(SpinEdit), new PropertyMetadata(1m));

        /// <summary>Identifies <see cref="Spin"/>.</summary>
        public static readonly RoutedEvent SpinEvent = EventManager.RegisterRoutedEvent(
            nameof(Spin), RoutingStrategy.Direct, typeof(SpinEventHandler), typeof(SpinEdit));

        // A text box with two repeat buttons (up, down) on its right.
        private const string TemplateXaml =
            "<ControlTemplate TargetType='TextBox' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
            "<Border BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}' Background='{TemplateBinding Background}' SnapsToDevicePixels='True'>" +
            "<DockPanel>" +
            "<UniformGrid DockPanel.Dock='Right' Rows='2' Width='16'>" +
            "<RepeatButton x:Name='PART_SpinUp' Focusable='False' Padding='0' FontSize='7' Content='&#x25B2;' />" +
            "<RepeatButton x:Name='PART_SpinDown' Focusable='False' Padding='0' FontSize='7' Content='&#x25BC;' />" +
            "</UniformGrid>" +
            "<ScrollViewer x:Name='PART_ContentHost' Focusable='False' HorizontalScrollBarVisibility='Hidden' VerticalScrollBarVisibility='Hidden' VerticalAlignment='Center' />" +
            "</DockPanel>" +
            "</Border>" +
            "</ControlTemplate>";

        private static ControlTemplate spinTemplate;

        private ButtonBase spinUpButton;
        private ButtonBase spinDownButton;

        // Set while Value is written from EditValue, so the change is not posted back.
        private bool syncingValue;

        /// <summary>Initializes a new instance of the <see cref="SpinEdit"/> class.</summary>
        public SpinEdit()
        {
            if (spinTemplate == null)
            {
                spinTemplate = (ControlTemplate)XamlReader.Parse(TemplateXaml);
            }

            Template = spinTemplate;

            // Starts at 0, as Value does, so a Value bound to 0 is shown; a binding on EditValue
            // replaces this.
            SetCurrentValue(EditValueProperty, 0m);
        }

        /// <summary>Raised when the value is to be stepped; see <see cref="SpinEventArgs"/>.</summary>
        public event SpinEventHandler Spin
        {
            add { AddHandler(SpinEvent, value); }
            remove { RemoveHandler(SpinEvent, value); }
        }

        /// <summary>Gets or sets the numeric value (0 while the edit value is empty).</summary>
        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>Gets or sets the smallest accepted value (null: no limit).</summary>
        public decimal? MinValue
        {
            get { return (decimal?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>Gets or sets the largest accepted value (null: no limit).</summary>
        public decimal? MaxValue
        {
            get { return (decimal?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>Gets or sets the step of one spin.</summary>
        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            if (spinUpButton != null)
            {
                spinUpButton.Click -= OnSpinUpClick;
            }

            if (spinDownButton != null)
            {
                spinDownButton.Click -= OnSpinDownClick;
            }

            base.OnApplyTemplate();
            spinUpButton = GetTemplateChild("PART_SpinUp") as ButtonBase;
            spinDownButton = GetTemplateChild("PART_SpinDown") as ButtonBase;
            if (spinUpButton != null)
            {
                spinUpButton.Click += OnSpinUpClick;
            }

            if (spinDownButton != null)
            {
                spinDownButton.Click += OnSpinDownClick;
            }
        }

        /// <inheritdoc/>
        protected override object ParseText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var number))
            {
                return number;
            }

            // Not a number: the text itself is validated, and CheckValue refuses it.
            return text;
        }

        /// <inheritdoc/>
        protected override string FormatValue(object value)
        {
            if (EditorSupport.TryConvert<decimal>(value, out var number))
            {
                return number.ToString(CultureInfo.CurrentCulture);
            }

            return base.FormatValue(value);
        }

        /// <inheritdoc/>
        protected override bool CheckValue(object value, out object errorContent)
        {
            errorContent = null;
            if (value == null)
            {
                return true;
            }

            if (!EditorSupport.TryConvert<decimal>(value, out var number))
            {
                errorContent = "The value must be a number.";
                return false;
            }

            if ((MinValue.HasValue && number < MinValue.Value) || (MaxValue.HasValue && number > MaxValue.Value))
            {
                errorContent = string.Format(CultureInfo.CurrentCulture, "The value must be between {0} and {1}.", MinValue, MaxValue);
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            EditorSupport.TryConvert<decimal>(newValue, out var number);
            syncingValue = true;
            try
            {
                SetCurrentValue(ValueProperty, number);
            }
            finally
            {
                syncingValue = false;
            }
        }

        /// <inheritdoc/>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!IsReadOnly && (e.Key == Key.Up || e.Key == Key.Down))
            {
                DoSpin(e.Key == Key.Up);
                e.Handled = true;
                return;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <inheritdoc/>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Only the focused editor spins; otherwise the wheel scrolls the page.
            if (!IsReadOnly && IsKeyboardFocusWithin && e.Delta != 0)
            {
                DoSpin(e.Delta > 0);
                e.Handled = true;
                return;
            }

            base.OnMouseWheel(e);
        }

        private void OnSpinUpClick(object sender, RoutedEventArgs e)
        {
            if (!IsReadOnly)
            {
                DoSpin(true);
            }
        }

        private void OnSpinDownClick(object sender, RoutedEventArgs e)
        {
            if (!IsReadOnly)
            {
                DoSpin(false);
            }
        }

        private void DoSpin(bool isSpinUp)
        {
            var args = new SpinEventArgs(SpinEvent, this, isSpinUp);
            RaiseEvent(args);
            if (args.Handled)
            {
                return;
            }

            // Steps from the shown number (the typed one, if it is a number), else from Value.
            var current = ParseText(Text) is decimal shown ? shown : Value;
            var next = current + (isSpinUp ? Increment : -Increment);
            if (MaxValue.HasValue && next > MaxValue.Value)
            {
                next = MaxValue.Value;
            }

            if (MinValue.HasValue && next < MinValue.Value)
            {
                next = MinValue.Value;
            }

            PostValue(next);
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (SpinEdit)d;
            if (!editor.syncingValue && !Equals(editor.EditValue, e.NewValue))
            {
                // A Value set from outside (e.g. by its binding) becomes the edit value.
                editor.SetCurrentValue(EditValueProperty, e.NewValue);
            }
        }
    }
}
