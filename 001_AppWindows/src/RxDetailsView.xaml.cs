/*
 * Code-behind of the receiver details view: a bool dependency property, false by default, for the
 * view to bind to, which a button click flips.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Details of one receiver (<see cref="AppCommon.ViewModels.RxDetailsViewModel"/>), the
    /// counterpart of <see cref="TxDetailsView"/>.
    /// </summary>
    public partial class RxDetailsView : UserControl
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(RxDetailsView),
            new PropertyMetadata(false));

        public RxDetailsView()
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
            // Each click inverts the current value, so two clicks restore the original state.
            IsExpanded = !IsExpanded;
        }
    }
}
