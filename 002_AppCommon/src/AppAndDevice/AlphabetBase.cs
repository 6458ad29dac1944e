using System;
using System.Text;

namespace AppAndDevice
{
    /// <summary>
    /// Letters used as numbers, the way spreadsheet columns are named: 1 is "A", 26 is "Z",
    /// 27 is "AA", 28 is "AB" and so on.
    /// </summary>
    public static class AlphabetBase
    {
        private const int LetterCount = 26;

        /// <summary>
        /// Gets the letters for <paramref name="value"/>, which starts at 1.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="value"/> is below 1.</exception>
        public static string FromInt(int value)
        {
            if (value < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "The value must be 1 or more.");
            }

            var letters = new StringBuilder();
            while (value > 0)
            {
                value--;
                letters.Insert(0, (char)('A' + value % LetterCount));
                value /= LetterCount;
            }

            return letters.ToString();
        }
    }
}
