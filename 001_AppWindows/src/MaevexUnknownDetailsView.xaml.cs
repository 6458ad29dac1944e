/*
 * Holds a bindable IsExpanded flag, false by default, which a button click toggles; when the
 * control is disabled it collapses the expander from its markup directly, leaving that flag
 * untouched.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Details view
    /// </summary>
    public partial class MaevexUnknownDetailsView : UserControl
    {
        public MaevexUnknownDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property so the flag can be bound and styled from XAML.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(MaevexUnknownDetailsView),
            new PropertyMetadata(false));

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value);  }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            IsExpanded = !IsExpanded;
        }

        /// <summary>
        /// Collapses if control is disabled
        /// </summary>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to disabled acts; re-enabling leaves the expander's state as it is.
            if (!(bool)e.NewValue)
            {
                expander.IsExpanded = false;
            }
        }
    }
}
