/*
 * Turns a DisplayOutputLayoutRegions value into a brush. It wraps the visual built by
 * TiledLayoutToCanvasConverter in a VisualBrush, and any other value gets an image brush of a
 * packaged preview picture. Conversion back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Extio3.Types;

namespace AppWindows
{
    public class TiledLayoutToBrushConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DisplayOutputLayoutRegions _)
            {
                // The cast to Visual holds because the canvas converter returns a Border for any
                // input.
                return new VisualBrush { Visual = (Visual)new TiledLayoutToCanvasConverter().Convert(value, targetType, parameter, culture) };
            }

            ImageBrush brush = new ImageBrush();
            BitmapImage bitmapImage = new BitmapImage();
            // Properties must be set between BeginInit and EndInit, since the image is loaded at
            // EndInit.
            bitmapImage.BeginInit();
            // The formatted string is an absolute pack URI for an application resource.
            bitmapImage.UriSource = new Uri(string.Format("pack://application:,,,{0}", "/Images/tiled_preview.png"), UriKind.RelativeOrAbsolute);
            bitmapImage.EndInit();

            RenderOptions.SetBitmapScalingMode(bitmapImage, BitmapScalingMode.HighQuality);

            brush.ImageSource = bitmapImage;
            // Fill stretches the image to the painted area without keeping its aspect ratio.
            brush.Stretch = Stretch.Fill;

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Public Methods
    }
}
