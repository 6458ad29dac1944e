/*
 * A reusable WPF toggle control that exposes left and right labels, a description, two tooltips
 * and a checked flag as dependency properties, so its XAML and its host can bind to them. The
 * code-behind holds no toggle logic of its own. It only re-raises the inner click as its own Click
 * event, with this control as the sender. The checked state changes only through whoever sets or
 * binds IsChecked.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for CustomToggleButton.xaml
    /// </summary>
    public partial class CustomToggleButton : UserControl
    {
        #region DependencyProperty
        /// <summary>
        /// Each text property defaults to string.Empty. An unset label therefore reads back as an
        /// empty string rather than null, and bindings display nothing.
        /// </summary>
        private static readonly DependencyProperty LeftLabelTextProperty = DependencyProperty.Register("LeftLabelText", typeof(string), typeof(CustomToggleButton), new PropertyMetadata(string.Empty));
        private static readonly DependencyProperty RightLabelTextProperty = DependencyProperty.Register("RightLabelText", typeof(string), typeof(CustomToggleButton), new PropertyMetadata(string.Empty));
        /// <summary>
        /// IsChecked defaults to false. Nothing in this code-behind flips it on click, so its value
        /// comes only from a setter or a binding.
        /// </summary>
        private static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(CustomToggleButton), new PropertyMetadata(false));
        private static readonly DependencyProperty DescriptionLabelTextProperty = DependencyProperty.Register("DescriptionLabelText", typeof(string), typeof(CustomToggleButton), new PropertyMetadata(string.Empty));
        private static readonly DependencyProperty LeftTooltipTextProperty = DependencyProperty.Register("LeftTooltipText", typeof(string), typeof(CustomToggleButton), new PropertyMetadata(string.Empty));
        private static readonly DependencyProperty RightTooltipTextProperty = DependencyProperty.Register("RightTooltipText", typeof(string), typeof(CustomToggleButton), new PropertyMetadata(string.Empty));
        #endregion

        #region CLR properties
        /// <summary>
        /// The CLR wrappers only forward to GetValue and SetValue. WPF bindings, styles and XAML
        /// setters write the dependency property directly, so any logic added inside these
        /// accessors would be skipped in those cases.
        /// </summary>
        public string LeftLabelText
        {
            get => (string)GetValue(LeftLabelTextProperty);
            set => SetValue(LeftLabelTextProperty, value);
        }

        public string RightLabelText
        {
            get => (string)GetValue(RightLabelTextProperty);
            set => SetValue(RightLabelTextProperty, value);
        }

        public string DescriptionLabelText
        {
            get => (string)GetValue(DescriptionLabelTextProperty);
            set => SetValue(DescriptionLabelTextProperty, value);
        }

        public string LeftTooltipText
        {
            get => (string)GetValue(LeftTooltipTextProperty);
            set => SetValue(LeftTooltipTextProperty, value);
        }
        public string RightTooltipText
        {
            get => (string)GetValue(RightTooltipTextProperty);
            set => SetValue(RightTooltipTextProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
        #endregion

        public CustomToggleButton()
        {
            InitializeComponent();
        }

        #region Events
        /// <summary>
        /// This is a plain CLR event, not a routed event. Subscribers must attach to this control
        /// directly, and it does not bubble further up the tree.
        /// </summary>
        public event RoutedEventHandler Click;
        #endregion

        #region Events handler
        /// <summary>
        /// Passes on the RoutedEventArgs it received but replaces the sender with this control, so
        /// handlers see the toggle button and not the inner element. The null-conditional call does
        /// nothing when there are no subscribers.
        /// </summary>
        private void OnClicked(object sender, RoutedEventArgs e)
        {
            this.Click?.Invoke(this, e);
        }
        #endregion
    }
}
