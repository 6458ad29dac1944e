/*
 * WPF view code-behind that holds a bool expanded state, which a button toggles; disabling the
 * view collapses its expander.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AppWindows
{
    public partial class MaevexDecoderDetailsView
    {
        /// <summary>
        /// Registered as a dependency property so XAML can bind it; the default is false.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool),
                    typeof(MaevexDecoderDetailsView), new PropertyMetadata(false));

        public MaevexDecoderDetailsView()
        {
            InitializeComponent();
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Each click flips the stored value, false to true and back.
            IsExpanded = !IsExpanded;
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only on becoming disabled; re-enabling does not reopen the expander.
            if (!(bool)e.NewValue) {
                expander.IsExpanded = false;
            }
        }
    }
}
