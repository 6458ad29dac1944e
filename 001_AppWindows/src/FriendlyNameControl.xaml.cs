/*
 * Declares the bindable settings of a name display: its text plus a brush and a thickness for each
 * of the inner, middle and outer borders. Each property wraps GetValue and SetValue on a
 * dependency property registered at the bottom of the class, so it can be set through bindings,
 * styles or XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppWindows
{
    public partial class FriendlyNameControl
    {
        public FriendlyNameControl()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => (string)GetValue(textProperty);
            set => SetValue(textProperty, value);
        }

        public Brush InnerBorderBrush
        {
            get => (Brush)GetValue(innerBorderBrushProperty);
            set => SetValue(innerBorderBrushProperty, value);
        }

        public Brush MiddleBorderBrush
        {
            get => (Brush)GetValue(middleBorderBrushProperty);
            set => SetValue(middleBorderBrushProperty, value);
        }

        public Brush OuterBorderBrush
        {
            get => (Brush)GetValue(outerBorderBrushProperty);
            set => SetValue(outerBorderBrushProperty, value);
        }

        public Thickness InnerBorderThickness
        {
            get { return (Thickness)GetValue(innerBorderThicknessProperty); }
            set { SetValue(innerBorderThicknessProperty, value); }
        }

        public Thickness MiddleBorderThickness
        {
            get { return (Thickness)GetValue(middleBorderThicknessProperty); }
            set { SetValue(middleBorderThicknessProperty, value); }
        }

        public Thickness OuterBorderThickness
        {
            get { return (Thickness)GetValue(outerBorderThicknessProperty); }
            set { SetValue(outerBorderThicknessProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so Text and the brushes default to null and the thicknesses
        /// default to a Thickness of zero on every side. The registered names must match the
        /// wrapper property names for XAML bindings to resolve.
        /// </summary>
        static DependencyProperty textProperty = DependencyProperty.Register("Text", typeof(string), typeof(FriendlyNameControl));

        static DependencyProperty innerBorderBrushProperty = DependencyProperty.Register("InnerBorderBrush", typeof(Brush), typeof(FriendlyNameControl));

        static DependencyProperty middleBorderBrushProperty = DependencyProperty.Register("MiddleBorderBrush", typeof(Brush), typeof(FriendlyNameControl));

        static DependencyProperty outerBorderBrushProperty = DependencyProperty.Register("OuterBorderBrush", typeof(Brush), typeof(FriendlyNameControl));

        static DependencyProperty innerBorderThicknessProperty = DependencyProperty.Register("InnerBorderThickness", typeof(Thickness), typeof(FriendlyNameControl));

        static DependencyProperty middleBorderThicknessProperty = DependencyProperty.Register("MiddleBorderThickness", typeof(Thickness), typeof(FriendlyNameControl));

        static DependencyProperty outerBorderThicknessProperty = DependencyProperty.Register("OuterBorderThickness", typeof(Thickness), typeof(FriendlyNameControl));
    }
}
