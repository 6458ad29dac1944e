using System;
using System.Collections.Generic;

namespace QUALETRO.Types
{
    /// <summary>
    /// Compares rectangles with a given precision: two rectangles are equal when their edges are
    /// equal once rounded to that many decimals.
    /// </summary>
    public class RectangleDoubleEqualityComparer : IEqualityComparer<RectangleDouble>
    {
        private readonly int decimals;

        /// <summary>
        /// A comparer that rounds the edges to <paramref name="decimals"/> decimals.
        /// </summary>
        /// <param name="decimals">Decimals kept, from 0 to 15.</param>
        public RectangleDoubleEqualityComparer(int decimals)
        {
            if (decimals < 0 || decimals > 15)
            {
                throw new ArgumentOutOfRangeException(nameof(decimals));
            }
            this.decimals = decimals;
        }

        /// <inheritdoc/>
        public bool Equals(RectangleDouble x, RectangleDouble y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }
            return Round(x.Left) == Round(y.Left) && Round(x.Top) == Round(y.Top)
                   && Round(x.Right) == Round(y.Right) && Round(x.Bottom) == Round(y.Bottom);
        }

        /// <inheritdoc/>
        public int GetHashCode(RectangleDouble obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return 0;
            }
            return Round(obj.Left).GetHashCode() ^ (Round(obj.Top).GetHashCode() * 7)
                   ^ (Round(obj.Right).GetHashCode() * 13) ^ (Round(obj.Bottom).GetHashCode() * 17);
        }

        private double Round(double value)
        {
            // Adding 0.0 turns -0.0 into 0.0, so that both hash alike.
            return Math.Round(value, decimals) + 0.0;
        }
    }
}
