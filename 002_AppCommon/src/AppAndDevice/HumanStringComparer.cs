using System;

namespace AppAndDevice
{
    /// <summary>
    /// Compares strings the way people sort names: letters without regard to case, and runs of
    /// digits by their numeric value, so "Unit 2" comes before "Unit 10".
    /// </summary>
    public static class HumanStringComparer
    {
        /// <summary>
        /// Compares two strings; null sorts before any string.
        /// </summary>
        /// <returns>Less than zero if <paramref name="x"/> comes first, zero if equal, else more than zero.</returns>
        public static int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i, startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;

                    // Leading zeros do not count towards the value.
                    var digitsX = x.Substring(startX, i - startX).TrimStart('0');
                    var digitsY = y.Substring(startY, j - startY).TrimStart('0');
                    if (digitsX.Length != digitsY.Length)
                    {
                        return digitsX.Length.CompareTo(digitsY.Length);
                    }

                    var result = string.CompareOrdinal(digitsX, digitsY);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    var result = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (result != 0)
                    {
                        return result;
                    }

                    i++;
                    j++;
                }
            }

            // The shorter string comes first when one is the start of the other; equal-looking
            // strings fall back to an ordinal comparison so the order is stable.
            var lengthResult = (x.Length - i).CompareTo(y.Length - j);
            return lengthResult != 0 ? lengthResult : string.CompareOrdinal(x, y);
        }
    }
}
