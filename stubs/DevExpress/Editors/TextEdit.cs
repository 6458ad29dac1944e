// Stand-in for DevExpress.Xpf.Editors.TextEdit (DevExpress WPF): a WPF TextBox with an EditValue
// kept in step with its text, EditValueChanged, and Validate with an error display.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Validation;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// A text editor. Typed text is validated (<see cref="Validate"/>) and, when accepted, posted
    /// to <see cref="EditValue"/>; a refused text stays on screen with a red border and the error
    /// as tool tip, and <see cref="HasValidationError"/> is true. An EditValue set from outside
    /// (e.g. by a binding) replaces the text and is validated for display.
    /// </summary>
    public class TextEdit : TextBox
    {
        /// <summary>Identifies <see cref="EditValue"/>; two-way by default.</summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(TextEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValuePropertyChanged));

        private static readonly DependencyPropertyKey HasValidationErrorPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(HasValidationError), typeof(bool), typeof(TextEdit), new PropertyMetadata(false));

        /// <summary>Identifies <see cref="HasValidationError"/>.</summary>
        public static readonly DependencyProperty HasValidationErrorProperty = HasValidationErrorPropertyKey.DependencyProperty;

        /// <summary>Identifies <see cref="EditValueChanged"/>.</summary>
        public static readonly RoutedEvent EditValueChangedEvent = EditorSupport.EditValueChangedEvent.AddOwner(typeof(TextEdit));

        /// <summary>Identifies <see cref="Validate"/>.</summary>
        public static readonly RoutedEvent ValidateEvent = EditorSupport.ValidateEvent.AddOwner(typeof(TextEdit));

        private readonly ErrorDisplay errorDisplay;

        // Set while the editor itself writes Text, so OnTextChanged does not post it back.
        private bool writingText;

        // Set while the editor posts a value it has already validated and shown.
        private bool postingValue;

        /// <summary>Initializes a new instance of the <see cref="TextEdit"/> class.</summary>
        public TextEdit()
        {
            errorDisplay = new ErrorDisplay(this);
        }

        /// <summary>Raised after <see cref="EditValue"/> has changed.</summary>
        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        /// <summary>Raised before a value is accepted; a handler may refuse it.</summary>
        public event ValidateEventHandler Validate
        {
            add { AddHandler(ValidateEvent, value); }
            remove { RemoveHandler(ValidateEvent, value); }
        }

        /// <summary>Gets or sets the editor's value (for a text editor, the accepted text).</summary>
        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <summary>Gets whether the last validation refused the value.</summary>
        public bool HasValidationError
        {
            get { return (bool)GetValue(HasValidationErrorProperty); }
            private set { SetValue(HasValidationErrorPropertyKey, value); }
        }

        /// <summary>Gets the text the editor shows.</summary>
        public string DisplayText => Text;

        /// <summary>
        /// Validates the value the editor shows now and, when it is accepted, posts it to
        /// <see cref="EditValue"/>.
        /// </summary>
        /// <returns>Whether the value was accepted.</returns>
        public bool DoValidate()
        {
            return PostText();
        }

        /// <summary>Turns text into the value it stands for (a text editor keeps the text).</summary>
        protected virtual object ParseText(string text)
        {
            return text;
        }

        /// <summary>Turns a value into the text shown for it.</summary>
        protected virtual string FormatValue(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// The editor's own check of a value, before the Validate handlers see it. Every text is
        /// accepted by a plain text editor.
        /// </summary>
        protected virtual bool CheckValue(object value, out object errorContent)
        {
            errorContent = null;
            return true;
        }

        /// <summary>Called after <see cref="EditValue"/> changed, before EditValueChanged is raised.</summary>
        protected virtual void OnEditValueChanged(object oldValue, object newValue)
        {
        }

        /// <summary>
        /// Validates <paramref name="value"/> and, when accepted, posts it to
        /// <see cref="EditValue"/> and shows its text.
        /// </summary>
        /// <returns>Whether the value was accepted.</returns>
        protected bool PostValue(object value)
        {
            if (!RunValidation(value))
            {
                return false;
            }

            SetEditValue(value);
            WriteText(FormatValue(value));
            return true;
        }

        /// <inheritdoc/>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!writingText)
            {
                PostText();
            }
        }

        private bool PostText()
        {
            var value = ParseText(Text);
            if (!RunValidation(value))
            {
                return false;
            }

            // The text stays as typed; only the value is posted.
            if (!Equals(value, EditValue))
            {
                SetEditValue(value);
            }

            return true;
        }

        private bool RunValidation(object value)
        {
            bool isValid = CheckValue(value, out var errorContent);
            isValid = EditorSupport.Validate(this, errorDisplay, value, isValid, errorContent);
            HasValidationError = !isValid;
            return isValid;
        }

        private void SetEditValue(object value)
        {
            postingValue = true;
            try
            {
                // SetCurrentValue keeps any binding on EditValue and updates its source.
                SetCurrentValue(EditValueProperty, value);
            }
            finally
            {
                postingValue = false;
            }
        }

        private void WriteText(string text)
        {
            if (Text == text)
            {
                return;
            }

            writingText = true;
            try
            {
                Text = text;
            }
            finally
            {
                writingText = false;
            }
        }

        private static void OnEditValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (TextEdit)d;
            if (!editor.postingValue)
            {
                // A value from outside: show it, and show whether it is valid.
                editor.WriteText(editor.FormatValue(e.NewValue));
                editor.RunValidation(editor.ParseText(editor.Text));
            }

            editor.OnEditValueChanged(e.OldValue, e.NewValue);
            EditorSupport.RaiseEditValueChanged(editor, e.OldValue, e.NewValue);
        }
    }
}
