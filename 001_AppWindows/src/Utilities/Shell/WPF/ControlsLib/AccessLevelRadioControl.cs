using System.Windows;
using System.Windows.Controls;

namespace Utilities.Shell.WPF.ControlsLib
{
    /// <summary>
    /// A round mark that shows whether a user holds an access level on a unit (checked) and
    /// whether the user is associated with it. It does not take clicks itself: the element that
    /// hosts it (a button of a table cell) handles them.
    /// </summary>
    public class AccessLevelRadioControl : RadioButton
    {
        /// <summary>Identifies <see cref="IsAssociatedToUser"/>.</summary>
        public static readonly DependencyProperty IsAssociatedToUserProperty = DependencyProperty.Register(
            nameof(IsAssociatedToUser), typeof(bool), typeof(AccessLevelRadioControl), new PropertyMetadata(false));

        public AccessLevelRadioControl()
        {
            IsHitTestVisible = false;
            Focusable = false;
        }

        /// <summary>Gets or sets whether the mark stands for an access level of a user.</summary>
        public bool IsAssociatedToUser
        {
            get { return (bool)GetValue(IsAssociatedToUserProperty); }
            set { SetValue(IsAssociatedToUserProperty, value); }
        }
    }
}
