/*
 * Builds an ImageBrush from raw encoded image bytes or from an existing image source. Null gives a
 * transparent brush.
 */
using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppWindows {
    /// <summary>
    /// Converts image data or an image source to an ImageBrush.
    /// </summary>
    public class ImageBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value == null) {
                return Brushes.Transparent;
            }

            var image = new ImageBrush();
            if (value is byte[] thumbnail) {
                // The byte array is wrapped in a MemoryStream only for the length of this block.
                using (var imageStream = new MemoryStream(thumbnail)) {
                    var bitmap = new BitmapImage();
                    imageStream.Position = 0;

                    bitmap.BeginInit();
                    // OnLoad decodes all pixels during EndInit, so the bitmap stays valid after
                    // the using block disposes the stream. Without it, the image would read from a
                    // closed stream.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = imageStream;
                    bitmap.EndInit();

                    // Freezing makes the decoded bitmap immutable and usable from threads other
                    // than the one that created it.
                    bitmap.Freeze();

                    image.ImageSource = bitmap;
                }
            }
            else if (value is BitmapImage) {
                image.ImageSource = (BitmapImage)value;
            }
            else if (value is ImageSource) {
                image.ImageSource = (ImageSource)value;
            }
            return image;
        }
    

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // One-way converter.
            throw new NotSupportedException();
        }
    }
}
