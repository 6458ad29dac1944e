namespace AppWindows
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Helper class to used to validate input image files.
    /// </summary>
    public static class ImageFileValidator
    {
        /// <summary>
        /// Validates the width and height.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="minimumWidth">The minimum width.</param>
        /// <param name="maximumWidth">The maximum width.</param>
        /// <param name="widthMultiple">The width multiple.</param>
        /// <param name="minimumHeight">The minimum height.</param>
        /// <param name="maximumHeight">The maximum height.</param>
        /// <param name="heightMultiple">The height multiple.</param>
        /// <returns>True if the image dimensions are valid; otherwise false.</returns>
        public static bool ValidateWidthAndHeight(string filePath, double minimumWidth, double maximumWidth, double widthMultiple, double minimumHeight, double maximumHeight, double heightMultiple)
        {
            bool isValid = true;
            try
            {
                // The image is fully loaded and disposed inside the using block, so the file is
                // not kept open after the check.
                using (var image = Bitmap.FromFile(filePath))
                {
					if(image != null)
                    {
                        // Width must lie within the inclusive range and be an exact multiple; for
                        // example with multiple 8, 1920 passes and 1921 fails.
                        if (image.Width < minimumWidth || image.Width > maximumWidth || image.Width % widthMultiple != 0)
                        {
                            isValid = false;
                        }

                        // Height is checked even after width fails, and either failure makes the
                        // result false.
                        if (image.Height < minimumHeight || image.Height > maximumHeight || image.Height % heightMultiple != 0)
                        {
                            isValid = false;
                        }
                    }
					else
                    {
                        isValid = false;
                    }
                }
            }
            catch (OutOfMemoryException _)
            {
                isValid = false;
            }
            catch (System.IO.FileNotFoundException _)
            {
                isValid = false;
            }
            catch (ArgumentException ex)
            {
                isValid = false;
            }
            return isValid;
        }
    }
}
