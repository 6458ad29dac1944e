namespace AppCommon.ViewModels.Decoder.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using QUALETRO.Types;

    /// <summary>Extensions for <see cref="RectangleDouble"/></summary>
    public static class RectangleDoubleExtensions
    {
        /// <summary>Normalize a collection of <see cref="RectangleDouble"/></summary>
        /// <remarks>
        ///                     Decoder must always work on a 0,0 to 1,1 layout, so make sure
        ///                     that a window rectangle match that space, while preserving its
        ///                     original proportion.
        /// </remarks>
        /// <param name="rectangles">Rectangles to normalize</param>
        /// <returns>Normalized rectangles</returns>
        public static IEnumerable<RectangleDouble> Normalize(this IEnumerable<RectangleDouble> rectangles)
        {
            // An empty input comes back as is, so the min and max calls below never see an empty
            // sequence and never throw.
            if (rectangles.Count() == 0)
            {
                return rectangles;
            }

            var minX = rectangles.Min(p => p.Left);
            var minY = rectangles.Min(p => p.Top);

            var maxRight = rectangles.Max(p => p.Right);
            var maxBottom = rectangles.Max(p => p.Bottom);

            // The size of the bounding box of all rectangles; each edge below is divided by it, so
            // a zero width or height yields infinity or NaN.
            var newLayoutSize = new SizeDouble { Width = maxRight - minX, Height = maxBottom - minY };

            // Translate to the origin
            return rectangles.Select(
                (src) =>
                    {
                        // Example: rectangles spanning x from 100 to 300 give Left 150 mapped to
                        // (150 - 100) / 200 = 0.25; the outermost edges always land on 0 and 1.
                        return new RectangleDouble
                               {
                                   Left = (src.Left - minX) / newLayoutSize.Width,
                                   Right = (src.Right - minX) / newLayoutSize.Width,
                                   Top = (src.Top - minY) / newLayoutSize.Height,
                                   Bottom = (src.Bottom - minY) / newLayoutSize.Height
                               };
                    });
        }
    }
}
