using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace AppWindows
{
    /// <summary>
    /// VersionEqualityConverter tests the input value version against reference version values. Will return
    /// true when the value equals every reference version or false otherwise. This converter supports converting
    /// values of version strings in the format of "b.c.d.e".
    /// </summary>
    /// <seealso cref="IMultiValueConverter" />
    public class VersionEqualityConverter : IMultiValueConverter
    {
        #region Public Methods

        /// <summary>
        /// Converts the values to a boolean value. This converter supports converting values of
        /// version strings in the format of "b.c.d.e".
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>True if the first version equals all the following versions; otherwise false.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // No values at all is a mismatch, while a single value has nothing to compare against
            // and passes.
            if (values == null || values.Length == 0)
            {
                return false;
            }
            if (values.Length == 1)
            {
                return true;
            }
            var passed = true;
            // Should work for values in the format of "X.Y.Z.Z"
            var valueToVersionCheck = GetFields(values[0] as string);
            for (int i = 1; i < values.Length; i++)
            {
                var referenceVersion = GetFields(values[i] as string);
                // Every reference must match field by field; the first mismatch stops the loop.
                if (valueToVersionCheck.Length != referenceVersion.Length
                    || !valueToVersionCheck.SequenceEqual(referenceVersion))
                {
                    passed = false;
                    break;
                }
            }

            return passed;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Always null.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Parses the specified version string into an array of numbers.  The hash code for any non-number is used in
        /// place of a positive integer.
        /// </summary>
        /// <param name="version">Version string in the format of "X.Y.Z.B"</param>
        /// <returns>Array of integers representing the version</returns>
        private int[] GetFields (string version)
        {
            List<int> returnValues = new List<int>();
            if( version != null)
            {
                string[] fields = version.Split('.');
                foreach (string field in fields)
                {
                    // Numeric fields compare by value, so "1.02" equals "1.2".
                    if (int.TryParse(field, out int result))
                    {
                        returnValues.Add(result);
                    }
                    else
                    {
                        // Non-numeric fields compare by the hash of the text with leading zeros
                        // removed, so "007a" matches "7a"; different texts with the same hash
                        // would compare as equal.
                        returnValues.Add(field.TrimStart('0').GetHashCode());
                    }
                }
            }

            return returnValues.ToArray();
        }

        #endregion Public Methods
    }
}
