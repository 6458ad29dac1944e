using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppCommon.ViewModels.Decoder;

namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// Shows one output of a monitor layout (its data context, an <see cref="OutputViewModel"/>)
    /// as a framed tile with the output's number. With an <see cref="AspectRatio"/> above zero
    /// the tile keeps that width-to-height ratio and is centred in its space; with 0 it fills the
    /// space.
    /// </summary>
    public class DisplayOutputPanel : Decorator
    {
        /// <summary>Identifies <see cref="AspectRatio"/>.</summary>
        public static readonly DependencyProperty AspectRatioProperty = DependencyProperty.Register(
            nameof(AspectRatio), typeof(double), typeof(DisplayOutputPanel),
            new FrameworkPropertyMetadata(16.0 / 9.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        private readonly TextBlock outputNumber = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };

        public DisplayOutputPanel()
        {
            Child = new Border
            {
                BorderBrush = Brushes.DimGray,
                BorderThickness = new Thickness(1),
                Background = Brushes.LightGray,
                Child = outputNumber,
            };
            DataContextChanged += (s, e) => outputNumber.Text = (e.NewValue as OutputViewModel)?.FriendlyConnectorName ?? string.Empty;
        }

        /// <summary>Gets or sets the width-to-height ratio of the tile; 0 fills the space.</summary>
        public double AspectRatio
        {
            get { return (double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var size = Fit(constraint);
            Child.Measure(size);
            return new Size(
                double.IsPositiveInfinity(size.Width) ? Child.DesiredSize.Width : size.Width,
                double.IsPositiveInfinity(size.Height) ? Child.DesiredSize.Height : size.Height);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var size = Fit(arrangeSize);
            Child.Arrange(new Rect(
                new Point((arrangeSize.Width - size.Width) / 2, (arrangeSize.Height - size.Height) / 2),
                size));
            return arrangeSize;
        }

        /// <summary>The largest size of the aspect ratio within <paramref name="space"/>.</summary>
        private Size Fit(Size space)
        {
            var ratio = AspectRatio;
            if (ratio <= 0 || double.IsNaN(ratio) || double.IsInfinity(space.Width) || double.IsInfinity(space.Height))
            {
                return space;
            }

            return space.Width / space.Height > ratio
                ? new Size(space.Height * ratio, space.Height)
                : new Size(space.Width, space.Width / ratio);
        }
    }
}
