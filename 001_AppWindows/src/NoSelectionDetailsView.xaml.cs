/*
 * A user control holding an IsExpanded flag that a button click flips. When the control is
 * disabled, its expander is collapsed, so the control never reopens in an expanded state.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for NoSelectionDetailsView.xaml
    /// </summary>
    public partial class NoSelectionDetailsView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered as a dependency property so XAML can bind to it. The metadata makes it false
        /// until something sets it.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool),
            typeof(NoSelectionDetailsView), new PropertyMetadata(false));

        public NoSelectionDetailsView()
        {
            InitializeComponent();
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            IsExpanded = !IsExpanded;
        }

        /// <summary>
        /// Clear up the expanded state whenever this control becomes disabled
        /// </summary>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to disabled acts; re-enabling leaves the expander collapsed. This sets
            // expander.IsExpanded directly and does not change the IsExpanded property.
            if (!(bool)e.NewValue) expander.IsExpanded = false;
        }
    }
}
