/*
 * Two FpsDecimation values are equal when their FrameRateDivider matches, whatever their
 * Description. Hashing uses only the divider, so it agrees with equality.
 */
using System.Collections.Generic;

namespace AppCommon.ViewModels
{
    public class FpsDecimationEqualityComparer : IEqualityComparer<FpsDecimation>
    {
        public bool Equals(FpsDecimation x, FpsDecimation y)
        {
            return x.FrameRateDivider == y.FrameRateDivider;
        }

        public int GetHashCode(FpsDecimation obj)
        {
            return obj.FrameRateDivider.GetHashCode();
        }
    }
}
