/*
 * Draws a DisplayOutputLayoutRegions as a 50×30 canvas of outlined rectangles inside a thin black
 * border. Each region's fractional position and size are scaled by the canvas dimensions. Any
 * other input yields an empty Border, and conversion back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Extio3.Types;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace AppWindows
{
    public class TiledLayoutToCanvasConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DisplayOutputLayoutRegions drop)
            {
                var width = 50.0;
                var height = 30.0;

                var border = new Border { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0.5), Margin = new Thickness(5) };
                var canvas = new Canvas { Width = width, Height = height };

                // Rectangles are added in the dictionary's value order, and where they overlap the
                // later ones are drawn on top.
                foreach (RectangleFloat region in drop.RegionsByIndex.Values)
                {
                    // Region values are fractions of the whole layout. For example, Left 0.5, Top
                    // 0 and size 0.5×1 give a 25×30 rectangle at (25, 0). The cast throws if the
                    // fill resource is a non-solid brush.
                    var rectangle = new Rectangle { Width = region.GetSize().Width * width, Height = region.GetSize().Height * height, Fill = (SolidColorBrush)Application.Current.Resources["OEM.AggregationEditor.TilingBackground.Key"], Stroke = Brushes.Black, StrokeThickness = 1, AllowDrop = true };
                    
                    canvas.Children.Add(rectangle);
                    Canvas.SetLeft(rectangle, region.Left * width);
                    Canvas.SetTop(rectangle, region.Top * height);

                    // With no regions this never runs, so the border is returned without a child.
                    border.Child = canvas;
                }

                return border;
            }

            return new Border();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Public Methods
    }
}
