/*
 * Exposes three dependency properties on a XAML user control, so markup and bindings can set which
 * device the symbol shows and the brushes it is drawn with.
 */
using System.Windows;
using System.Windows.Media;
using Extio3.Types;

namespace AppWindows
{
    public partial class DeviceSymbolControl
    {
        #region Member Variables

        /// <summary>
        /// Both brush properties default to Brushes.Black, so a symbol with neither brush set draws
        /// its fill in the same color as its outline.
        /// </summary>
        public static readonly DependencyProperty OutlineBrushProperty =
            DependencyProperty.Register(nameof(OutlineBrush), typeof(Brush), typeof(DeviceSymbolControl),
                new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty FillBrushProperty =
            DependencyProperty.Register(nameof(FillBrush), typeof(Brush), typeof(DeviceSymbolControl),
                new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// Registered under the DeviceType name with Unknown as the default; the DeviceType wrapper
        /// below reads and writes this field, so bindings and the wrapper share one stored value.
        /// </summary>
        private static DependencyProperty deviceTypeProperty =
            DependencyProperty.Register(nameof(DeviceType), typeof(DeviceType),
                                        typeof(DeviceSymbolControl), new PropertyMetadata(DeviceType.Unknown));

        #endregion

        #region Constructors

        public DeviceSymbolControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public DeviceType DeviceType
        {
            get => (DeviceType)GetValue(deviceTypeProperty);
            set => SetValue(deviceTypeProperty, value);
        }

        public Brush OutlineBrush
        {
            get => (Brush)GetValue(OutlineBrushProperty);
            set => SetValue(OutlineBrushProperty, value);
        }

        public Brush FillBrush
        {
            get => (Brush)GetValue(FillBrushProperty);
            set => SetValue(FillBrushProperty, value);
        }

        #endregion
    }
}
