// Stand-in for DevExpress.Xpf.Editors.Validation.ValidationEventArgs and ValidateEventHandler
// (DevExpress WPF): the arguments of an editor's Validate event.
using System.Windows;
using DevExpress.XtraEditors.DXErrorProvider;

namespace DevExpress.Xpf.Editors.Validation
{
    /// <summary>Handles an editor's Validate event.</summary>
    public delegate void ValidateEventHandler(object sender, ValidationEventArgs e);

    /// <summary>
    /// The value an editor is about to accept. A handler sets <see cref="IsValid"/> to false, and
    /// may give <see cref="ErrorContent"/>, to refuse it; the editor then shows the error and keeps
    /// its previous edit value.
    /// </summary>
    public class ValidationEventArgs : RoutedEventArgs
    {
        internal ValidationEventArgs(RoutedEvent routedEvent, object source, object value, bool isValid, object errorContent)
            : base(routedEvent, source)
        {
            Value = value;
            IsValid = isValid;
            ErrorContent = errorContent;
            ErrorType = isValid ? ErrorType.None : ErrorType.Critical;
        }

        /// <summary>Gets the value being validated (for a text editor, its text).</summary>
        public object Value { get; }

        /// <summary>Gets or sets whether the value is accepted. It starts as the editor's own check.</summary>
        public bool IsValid { get; set; }

        /// <summary>Gets or sets what the editor shows (as a tool tip) while the value is refused.</summary>
        public object ErrorContent { get; set; }

        /// <summary>Gets or sets the kind of the error.</summary>
        public ErrorType ErrorType { get; set; }
    }
}
