using System;
using System.Collections.Generic;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Orders the sources listed for a receiver: aggregations first, then transmitters, each
    /// kind by display name (case ignored), then by connection id so the order is stable.
    /// </summary>
    public class RxSourceComparer : IComparer<RxSourceViewModel>
    {
        public int Compare(RxSourceViewModel x, RxSourceViewModel y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int kindX = x is RxAggregationSourceViewModel ? 0 : 1;
            int kindY = y is RxAggregationSourceViewModel ? 0 : 1;
            if (kindX != kindY)
            {
                return kindX.CompareTo(kindY);
            }

            int result = string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCultureIgnoreCase);
            if (result != 0)
            {
                return result;
            }

            return string.CompareOrdinal(x.ConnectionId, y.ConnectionId);
        }
    }
}
