/*
 * Code-behind for a clickable legend entry that shows a text, details, a device-type symbol and an
 * optional indicator, with separate border brush and thickness for the active and inactive states.
 * The appearance settings are dependency properties so XAML can bind and style them, while
 * IsActive is a plain field announced through INotifyPropertyChanged. Each click toggles IsActive
 * and then raises Click, so the active state flips with every click unless a caller sets it back.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Extio3.Types;

namespace AppWindows
{
    public partial class LegendControl : INotifyPropertyChanged
    {
        #region Public DependencyProperties

        /// <summary>
        /// Text and Details default to empty strings rather than null, so an unset control reads
        /// back an empty text.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(LegendControl),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register(
            "Details", typeof(string), typeof(LegendControl),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Both active and inactive borders default to black at uniform thickness 1, so the two
        /// states look the same until one pair is set.
        /// </summary>
        public static readonly DependencyProperty ActiveBorderBrushProperty = DependencyProperty.Register(
            "ActiveBorderBrush", typeof(Brush), typeof(LegendControl), new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty ActiveBorderThicknessProperty = DependencyProperty.Register(
            "ActiveBorderThickness", typeof(Thickness), typeof(LegendControl), new PropertyMetadata(new Thickness(1)));

        public static readonly DependencyProperty InactiveBorderBrushProperty = DependencyProperty.Register(
            "InactiveBorderBrush", typeof(Brush), typeof(LegendControl), new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty InactiveBorderThicknessProperty = DependencyProperty.Register(
            "InactiveBorderThickness", typeof(Thickness), typeof(LegendControl),
            new PropertyMetadata(new Thickness(1)));

        public static readonly DependencyProperty DeviceTypeSymbolProperty = DependencyProperty.Register(
            "DeviceTypeSymbol", typeof(DeviceType), typeof(LegendControl),
            new PropertyMetadata(default(DeviceType)));

        /// <summary>
        /// The indicator is shown unless this is set to false.
        /// </summary>
        public static readonly DependencyProperty ShowIndicatorProperty = DependencyProperty.Register(
            "ShowIndicator", typeof(bool), typeof(LegendControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty DetailsHorizontalAlignmentProperty = DependencyProperty.Register(
            "DetailsHorizontalAlignment", typeof(HorizontalAlignment), typeof(LegendControl), new PropertyMetadata(HorizontalAlignment.Left));

        /// <summary>
        /// Registered under the same name as the CLR wrapper UseActiveState, so bindings and
        /// triggers resolve it by name. The default true lets the active border apply.
        /// </summary>
        public static readonly DependencyProperty UseActiveStateProperty = DependencyProperty.Register(
            "UseActiveState", typeof(bool), typeof(LegendControl), new PropertyMetadata(true));

        #endregion

        /// <summary>
        /// Backing field for IsActive; not a dependency property, so it cannot be styled or
        /// animated, and bindings learn of changes only through PropertyChanged.
        /// </summary>
        private bool isActive;

        public LegendControl()
        {
            InitializeComponent();
        }

        #region Click Event

        /// <summary>
        /// A plain CLR event with a routed-event signature; it is invoked directly, so it reaches
        /// only direct subscribers and does not bubble.
        /// </summary>
        public event RoutedEventHandler Click;

        #endregion

        #region CLR Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        public string Details
        {
            get { return (string)GetValue(DetailsProperty); }
            set { this.SetValue(DetailsProperty, value); }
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                // Raising only on an actual change avoids redundant notifications when the same
                // value is assigned.
                if (isActive != value)
                {
                    isActive = value;
                    // The literal name "IsActive" must match the property for bindings to refresh.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive"));
                }
            }
        }

        public Brush ActiveBorderBrush
        {
            get { return (Brush)GetValue(ActiveBorderBrushProperty); }
            set { SetValue(ActiveBorderBrushProperty, value); }
        }

        public Thickness ActiveBorderThickness
        {
            get { return (Thickness)GetValue(ActiveBorderThicknessProperty); }
            set { SetValue(ActiveBorderThicknessProperty, value); }
        }

        public Brush InactiveBorderBrush
        {
            get { return (Brush)GetValue(InactiveBorderBrushProperty); }
            set { SetValue(InactiveBorderBrushProperty, value); }
        }

        public Thickness InactiveBorderThickness
        {
            get { return (Thickness)GetValue(InactiveBorderThicknessProperty); }
            set { SetValue(InactiveBorderThicknessProperty, value); }
        }

        public DeviceType DeviceTypeSymbol
        {
            get { return (DeviceType)GetValue(DeviceTypeSymbolProperty); }
            set { this.SetValue(DeviceTypeSymbolProperty, value); }
        }

        public bool ShowIndicator
        {
            get { return (bool)GetValue(ShowIndicatorProperty); }
            set { this.SetValue(ShowIndicatorProperty, value); }
        }

        /// <summary>
        /// Horizontal position of description.<br/>
        /// Défault value = HorizontalAlignment.Left
        /// </summary>
        public HorizontalAlignment DetailsHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(DetailsHorizontalAlignmentProperty); }
            set { this.SetValue(DetailsHorizontalAlignmentProperty, value); }
        }

        /// <summary>
        /// Use DataTriggers for the button
        /// </summary>
        public bool UseActiveState
        {
            get { return (bool)this.GetValue(UseActiveStateProperty); }
            set { this.SetValue(UseActiveStateProperty, value); }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised only by the IsActive setter; the dependency properties notify through WPF
        /// instead.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// The state is toggled first so Click subscribers already see the new IsActive, and the
        /// original event args are passed on with this control as sender.
        /// </summary>
        private void OnLegendControlClick(object sender, RoutedEventArgs e)
        {
            IsActive = !IsActive;

            Click?.Invoke(this, e);
        }
    }
}
