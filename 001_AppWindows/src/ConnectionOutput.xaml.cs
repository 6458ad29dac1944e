/*
 * User control that stores connection, video-input, image and status values as dependency
 * properties so that markup and bindings can set them. The values live in the WPF property system,
 * and each CLR property below only reads or writes its registered property. OnClicked, a handler
 * with the routed-event signature, re-raises the incoming event arguments as the control's Click
 * event. The control holds no other state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for ConnectionOutput.xaml
    /// </summary>
    public partial class ConnectionOutput : UserControl
    {

        #region Public Fields
        /// <summary>
        /// Each registered name must match its CLR wrapper below, because bindings and XAML read
        /// and write through the registered property and bypass the wrapper. The string properties
        /// default to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(
            "Output", typeof(string),
            typeof(ConnectionOutput), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ConnectionNameProperty = DependencyProperty.Register(
            "ConnectionName", typeof(string),
            typeof(ConnectionOutput), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty VideoInputProperty = DependencyProperty.Register(
            "VideoInput", typeof(string),
            typeof(ConnectionOutput), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Both image sources default to null, so code that reads ImageSource or DefaultSource
        /// before a value is set gets null.
        /// </summary>
        private static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(ImageSource),
            typeof(ConnectionOutput), new PropertyMetadata(null));

        private static readonly DependencyProperty DefaultSourceProperty = DependencyProperty.Register(
            "DefaultSource", typeof(ImageSource),
            typeof(ConnectionOutput), new PropertyMetadata(null));

        /// <summary>
        /// ShowVideoInput, ShowConnectionInfo, UseDefaultImage and IsMonitorConnected start as true
        /// on a new control until something sets them.
        /// </summary>
        private static readonly DependencyProperty ShowVideoInputProperty = DependencyProperty.Register(
            "ShowVideoInput", typeof(bool),
            typeof(ConnectionOutput), new PropertyMetadata(true));

        private static readonly DependencyProperty ShowConnectionInfoProperty = DependencyProperty.Register(
            "ShowConnectionInfo", typeof(bool),
            typeof(ConnectionOutput), new PropertyMetadata(true));

        private static readonly DependencyProperty UseDefaultImageProperty = DependencyProperty.Register(
            "UseDefaultImage", typeof(bool),
            typeof(ConnectionOutput), new PropertyMetadata(true));

        private static readonly DependencyProperty IsMonitorConnectedProperty = DependencyProperty.Register(
            "IsMonitorConnected", typeof(bool),
            typeof(ConnectionOutput), new PropertyMetadata(true));

        /// <summary>
        /// These flags, like IsTxPresent and IsPartOfPhysicalMonitorsLayout below, start as false.
        /// </summary>
        private static readonly DependencyProperty AggregationUnusedOutputProperty = DependencyProperty.Register(
            "AggregationUnusedOutput", typeof(bool),
            typeof(ConnectionOutput), new PropertyMetadata(false));

        private static readonly DependencyProperty InputSourceNotAllowedProperty = DependencyProperty.Register(
            "InputSourceNotAllowed", typeof(bool),
            typeof(ConnectionOutput), new PropertyMetadata(false));

        private static readonly DependencyProperty GuestNotAllowedProperty = DependencyProperty.Register(
            "GuestNotAllowed", typeof(bool),
            typeof(ConnectionOutput), new PropertyMetadata(false));

        private static readonly DependencyProperty ConnectedAsGuestProperty = DependencyProperty.Register(
            "ConnectedAsGuest", typeof(bool),
            typeof(ConnectionOutput), new PropertyMetadata(false));

        private static readonly DependencyProperty IsDynamicSourceProperty = DependencyProperty.Register(
            "IsDynamicSource", typeof(bool),
            typeof(ConnectionOutput), new PropertyMetadata(false));

        private static readonly DependencyProperty TooltipTextProperty = DependencyProperty.Register(
         "TooltipText", typeof(string),
         typeof(ConnectionOutput), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The default must be a value of the registered enum type; registration throws if the
        /// default's type does not match.
        /// </summary>
        private static readonly DependencyProperty SourceTypeProperty = DependencyProperty.Register(
         "SourceType", typeof(AppCommon.ViewModels.RxSourceType),
         typeof(ConnectionOutput), new PropertyMetadata(AppCommon.ViewModels.RxSourceType.InputSelection));

        private static readonly DependencyProperty IsTxPresentProperty = DependencyProperty.Register(
         "IsTxPresent", typeof(bool),
         typeof(ConnectionOutput), new PropertyMetadata(false));

        private static readonly DependencyProperty IsPartOfPhysicalMonitorsLayoutProperty = DependencyProperty.Register(
       "IsPartOfPhysicalMonitorsLayout", typeof(bool),
       typeof(ConnectionOutput), new PropertyMetadata(false));

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// The registered defaults come from the metadata and not from instance fields, so every
        /// property already holds its default before InitializeComponent builds the markup.
        /// </summary>
        public ConnectionOutput()
        {
            InitializeComponent();
        }

        #endregion Public Constructors

        #region Public Events

        /// <summary>
        /// Plain CLR event, not a registered routed event, so handlers attach to this control
        /// directly and it does not bubble.
        /// </summary>
        public event RoutedEventHandler Click;

        #endregion Public Events

        #region Public Properties
        /// <summary>
        /// WPF sets bound values through SetValue without calling these accessors, so any logic
        /// added inside a wrapper would be skipped for bound and styled values.
        /// </summary>
        public string Output
        {
            get => (string)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
        public string ConnectionName
        {
            get => (string)GetValue(ConnectionNameProperty);
            set => SetValue(ConnectionNameProperty, value);
        }
        public string VideoInput
        {
            get { return (string)GetValue(VideoInputProperty); }
            set { SetValue(VideoInputProperty, value); }
        }
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
        public ImageSource DefaultSource
        {
            get => (ImageSource)GetValue(DefaultSourceProperty);
            set => SetValue(DefaultSourceProperty, value);
        }
        public bool ShowVideoInput
        {
            get => (bool)GetValue(ShowVideoInputProperty);
            set => SetValue(ShowVideoInputProperty, value);
        }
        public bool ShowConnectionInfo
        {
            get => (bool)GetValue(ShowConnectionInfoProperty);
            set => SetValue(ShowConnectionInfoProperty, value);
        }
        public bool UseDefaultImage
        {
            get => (bool)GetValue(UseDefaultImageProperty);
            set => SetValue(UseDefaultImageProperty, value);
        }
        public bool IsMonitorConnected
        {
            get => (bool)GetValue(IsMonitorConnectedProperty);
            set => SetValue(IsMonitorConnectedProperty, value);
        }
        public bool AggregationUnusedOutput
        {
            get => (bool)GetValue(AggregationUnusedOutputProperty);
            set => SetValue(AggregationUnusedOutputProperty, value);
        }
        public bool InputSourceNotAllowed
        {
            get => (bool)GetValue(InputSourceNotAllowedProperty);
            set => SetValue(InputSourceNotAllowedProperty, value);
        }
        public bool GuestNotAllowed
        {
            get => (bool)GetValue(GuestNotAllowedProperty);
            set => SetValue(GuestNotAllowedProperty, value);
        }
        public bool ConnectedAsGuest
        {
            get => (bool)GetValue(ConnectedAsGuestProperty);
            set => SetValue(ConnectedAsGuestProperty, value);
        }
        public bool IsDynamicSource 
        {
            get => (bool)GetValue(IsDynamicSourceProperty);
            set => SetValue(IsDynamicSourceProperty, value);
        }
        public string TooltipText
        {
            get => (string)GetValue(TooltipTextProperty);
            set => SetValue(TooltipTextProperty, value);
        }
        /// <summary>
        /// The getter unboxes the stored enum. SetValue checks the value against the registered
        /// type and throws for a value of another type.
        /// </summary>
        public AppCommon.ViewModels.RxSourceType SourceType
        {
            get => (AppCommon.ViewModels.RxSourceType)GetValue(SourceTypeProperty);
            set => SetValue(SourceTypeProperty, value);
        }
        public bool IsTxPresent
        {
            get => (bool)GetValue(IsTxPresentProperty);
            set => SetValue(IsTxPresentProperty, value);
        }

        public bool IsPartOfPhysicalMonitorsLayout
        {
            get => (bool)GetValue(IsPartOfPhysicalMonitorsLayoutProperty);
            set => SetValue(IsPartOfPhysicalMonitorsLayoutProperty, value);
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// The sender becomes this control, while the original RoutedEventArgs, with its Source and
        /// Handled state, pass through unchanged. The null-conditional skips the call when Click
        /// has no subscribers.
        /// </summary>
        private void OnClicked(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }
        #endregion Private Methods
    }
}
