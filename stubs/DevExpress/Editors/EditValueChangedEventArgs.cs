// Stand-in for DevExpress.Xpf.Editors.EditValueChangedEventArgs and EditValueChangedEventHandler
// (DevExpress WPF): the arguments of an editor's EditValueChanged event.
using System.Windows;

namespace DevExpress.Xpf.Editors
{
    /// <summary>Handles an editor's EditValueChanged event.</summary>
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    /// <summary>The previous and the new edit value of an editor.</summary>
    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        internal EditValueChangedEventArgs(RoutedEvent routedEvent, object source, object oldValue, object newValue)
            : base(routedEvent, source)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>Gets the edit value before the change.</summary>
        public object OldValue { get; }

        /// <summary>Gets the edit value after the change.</summary>
        public object NewValue { get; }
    }
}
