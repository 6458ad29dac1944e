// Stand-in for DevExpress.Xpf.Editors.PasswordBoxEdit (DevExpress WPF): a WPF PasswordBox wrapped
// in an editor with Password/Text, an EditValue, EditValueChanged, and Validate with an error
// display.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors.Validation;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// A password editor. <see cref="Password"/> (and <see cref="Text"/>) is what the box holds;
    /// each change is validated (<see cref="Validate"/>) and, when accepted, posted to
    /// <see cref="EditValue"/>. A refused password gets a red border with the error as tool tip.
    /// </summary>
    public class PasswordBoxEdit : UserControl
    {
        /// <summary>Identifies <see cref="Password"/>; two-way by default.</summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            nameof(Password), typeof(string), typeof(PasswordBoxEdit),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        /// <summary>Identifies <see cref="EditValue"/>; two-way by default.</summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(PasswordBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValuePropertyChanged));

        private static readonly DependencyPropertyKey HasValidationErrorPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(HasValidationError), typeof(bool), typeof(PasswordBoxEdit), new PropertyMetadata(false));

        /// <summary>Identifies <see cref="HasValidationError"/>.</summary>
        public static readonly DependencyProperty HasValidationErrorProperty = HasValidationErrorPropertyKey.DependencyProperty;

        /// <summary>Identifies <see cref="EditValueChanged"/>.</summary>
        public static readonly RoutedEvent EditValueChangedEvent = EditorSupport.EditValueChangedEvent.AddOwner(typeof(PasswordBoxEdit));

        /// <summary>Identifies <see cref="Validate"/>.</summary>
        public static readonly RoutedEvent ValidateEvent = EditorSupport.ValidateEvent.AddOwner(typeof(PasswordBoxEdit));

        private readonly PasswordBox passwordBox;
        private readonly ErrorDisplay errorDisplay;

        // Set while the editor itself writes the box or its properties, so the change is not
        // handled a second time.
        private bool syncing;

        /// <summary>Initializes a new instance of the <see cref="PasswordBoxEdit"/> class.</summary>
        public PasswordBoxEdit()
        {
            passwordBox = new PasswordBox();
            passwordBox.PasswordChanged += OnBoxPasswordChanged;
            errorDisplay = new ErrorDisplay(passwordBox);
            Content = passwordBox;

            // Focus() on the editor is passed on to the box (see OnGotKeyboardFocus); Tab goes
            // straight to the box.
            Focusable = true;
            IsTabStop = false;
        }

        /// <summary>Raised after <see cref="EditValue"/> has changed.</summary>
        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        /// <summary>Raised before a password is accepted; a handler may refuse it.</summary>
        public event ValidateEventHandler Validate
        {
            add { AddHandler(ValidateEvent, value); }
            remove { RemoveHandler(ValidateEvent, value); }
        }

        /// <summary>Gets or sets the password in the box.</summary>
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>Gets or sets the password in the box (the same as <see cref="Password"/>).</summary>
        public string Text
        {
            get { return Password; }
            set { Password = value; }
        }

        /// <summary>Gets or sets the editor's value: the last accepted password.</summary>
        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <summary>Gets whether the last validation refused the password.</summary>
        public bool HasValidationError
        {
            get { return (bool)GetValue(HasValidationErrorProperty); }
            private set { SetValue(HasValidationErrorPropertyKey, value); }
        }

        /// <summary>
        /// Validates the password in the box and, when it is accepted, posts it to
        /// <see cref="EditValue"/>.
        /// </summary>
        /// <returns>Whether the password was accepted.</returns>
        public bool DoValidate()
        {
            var password = passwordBox.Password;
            bool isValid = EditorSupport.Validate(this, errorDisplay, password, true, null);
            HasValidationError = !isValid;
            if (isValid && !Equals(EditValue, password))
            {
                Sync(() => SetCurrentValue(EditValueProperty, password));
            }

            return isValid;
        }

        /// <inheritdoc/>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (Equals(e.NewFocus, this))
            {
                passwordBox.Focus();
                e.Handled = true;
            }
        }

        private void OnBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (syncing)
            {
                return;
            }

            Sync(() => SetCurrentValue(PasswordProperty, passwordBox.Password));
            DoValidate();
        }

        private void Sync(System.Action action)
        {
            syncing = true;
            try
            {
                action();
            }
            finally
            {
                syncing = false;
            }
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (PasswordBoxEdit)d;
            if (!editor.syncing)
            {
                // A password set from outside: put it in the box and validate it.
                editor.Sync(() => editor.passwordBox.Password = (string)e.NewValue ?? string.Empty);
                editor.DoValidate();
            }
        }

        private static void OnEditValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (PasswordBoxEdit)d;
            if (!editor.syncing)
            {
                // A value set from outside: it becomes the password.
                editor.SetCurrentValue(PasswordProperty, e.NewValue as string ?? e.NewValue?.ToString() ?? string.Empty);
            }

            EditorSupport.RaiseEditValueChanged(editor, e.OldValue, e.NewValue);
        }
    }
}
