// Stand-in for DevExpress WPF editors (DevExpress.Xpf.Editors): what the stand-in editors share —
// the EditValueChanged and Validate routed events, the error display, and value conversion.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Validation;

namespace DevExpress.Xpf.Editors
{
    /// <summary>The routed events and helpers that every editor of this assembly uses.</summary>
    internal static class EditorSupport
    {
        /// <summary>Raised by an editor after its EditValue has changed.</summary>
        internal static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent(
            "EditValueChanged", RoutingStrategy.Direct, typeof(EditValueChangedEventHandler), typeof(EditorSupport));

        /// <summary>Raised by an editor before it accepts a value.</summary>
        internal static readonly RoutedEvent ValidateEvent = EventManager.RegisterRoutedEvent(
            "Validate", RoutingStrategy.Direct, typeof(ValidateEventHandler), typeof(EditorSupport));

        /// <summary>
        /// Raises <see cref="ValidateEvent"/> on <paramref name="editor"/> for <paramref name="value"/>
        /// (<paramref name="isValid"/> and <paramref name="errorContent"/> are the editor's own check,
        /// which handlers may overrule) and shows or hides the error on <paramref name="display"/>.
        /// </summary>
        /// <returns>Whether the value is accepted.</returns>
        internal static bool Validate(UIElement editor, ErrorDisplay display, object value, bool isValid, object errorContent)
        {
            var args = new ValidationEventArgs(ValidateEvent, editor, value, isValid, errorContent);
            editor.RaiseEvent(args);
            if (args.IsValid)
            {
                display.Hide();
            }
            else
            {
                display.Show(args.ErrorContent ?? "Invalid value.");
            }

            return args.IsValid;
        }

        /// <summary>Raises <see cref="EditValueChangedEvent"/> on <paramref name="editor"/>.</summary>
        internal static void RaiseEditValueChanged(UIElement editor, object oldValue, object newValue)
        {
            editor.RaiseEvent(new EditValueChangedEventArgs(EditValueChangedEvent, editor, oldValue, newValue));
        }

        /// <summary>Converts an edit value to <typeparamref name="T"/>; false when it cannot be.</summary>
        internal static bool TryConvert<T>(object value, out T result)
        {
            result = default(T);
            if (value == null)
            {
                return false;
            }

            if (value is T typed)
            {
                result = typed;
                return true;
            }

            try
            {
                if (value is string text)
                {
                    if (typeof(T) == typeof(bool))
                    {
                        if (!bool.TryParse(text.Trim(), out var flag))
                        {
                            return false;
                        }

                        result = (T)(object)flag;
                        return true;
                    }

                    if (typeof(T) == typeof(DateTime))
                    {
                        if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date))
                        {
                            return false;
                        }

                        result = (T)(object)date;
                        return true;
                    }

                    if (typeof(T) == typeof(decimal) || typeof(T) == typeof(double))
                    {
                        if (!decimal.TryParse(text, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.CurrentCulture, out var number))
                        {
                            return false;
                        }

                        result = (T)Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture);
                        return true;
                    }
                }

                if (value is IConvertible)
                {
                    result = (T)Convert.ChangeType(value, typeof(T), CultureInfo.CurrentCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
            }

            return false;
        }
    }

    /// <summary>
    /// Shows a validation error on a control: a red border and the error as its tool tip. The
    /// control's own border brush and tool tip (values or bindings) come back when the error is
    /// hidden.
    /// </summary>
    internal sealed class ErrorDisplay
    {
        private static readonly Brush ErrorBrush = Brushes.Red;

        private readonly Control target;
        private bool shown;
        private object savedBorderBrush;
        private object savedToolTip;

        internal ErrorDisplay(Control target)
        {
            this.target = target;
        }

        /// <summary>Shows <paramref name="errorContent"/> as the error.</summary>
        internal void Show(object errorContent)
        {
            if (!shown)
            {
                savedBorderBrush = target.ReadLocalValue(Control.BorderBrushProperty);
                savedToolTip = target.ReadLocalValue(FrameworkElement.ToolTipProperty);
                shown = true;
            }

            target.SetValue(Control.BorderBrushProperty, ErrorBrush);
            target.SetValue(FrameworkElement.ToolTipProperty, errorContent);
        }

        /// <summary>Hides the error, if one is shown.</summary>
        internal void Hide()
        {
            if (!shown)
            {
                return;
            }

            shown = false;
            Restore(Control.BorderBrushProperty, savedBorderBrush);
            Restore(FrameworkElement.ToolTipProperty, savedToolTip);
            savedBorderBrush = null;
            savedToolTip = null;
        }

        private void Restore(DependencyProperty property, object saved)
        {
            if (saved == DependencyProperty.UnsetValue)
            {
                target.ClearValue(property);
            }
            else if (saved is BindingExpressionBase binding)
            {
                BindingOperations.SetBinding(target, property, binding.ParentBindingBase);
            }
            else
            {
                target.SetValue(property, saved);
            }
        }
    }
}
