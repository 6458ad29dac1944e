/*
 * Turns one bool, or several bools in a multi-binding, into a Visibility. The inputs are combined
 * with the AND, OR or XOR chosen by OperationMode, and the result is flipped when Invert is set. A
 * final false maps to Hidden or Collapsed according to HiddenInsteadOfCollapsed. The single-value
 * Convert wraps its value in a one-element array and goes through the multi-value path.
 * ProvideValue shares one converter per settings combination through a locked static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using KVMClient;

namespace AppWindows
{
    public class BooleanToVisibilityConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly Dictionary<Tuple<Operation, bool, bool>, BooleanToVisibilityConverter> Dictionary =
            new Dictionary<Tuple<Operation, bool, bool>, BooleanToVisibilityConverter>();

        public Operation OperationMode { get; set; }

        public bool Invert { get; set; }

        public bool HiddenInsteadOfCollapsed { get; set; }

        public Visibility FalseVisibilityValue => this.HiddenInsteadOfCollapsed ? Visibility.Hidden : Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Convert(new[] { value }, targetType, parameter, culture);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The projection is lazy and runs while ComputeOperation enumerates it. AND and OR
            // stop early, so an unset value after the deciding one is never logged. An unset
            // binding value counts as false, and any other non-bool throws on the cast.
            var boolValues = values.Select(p =>
            {
                if (DependencyProperty.UnsetValue == p)
                {
                    Log.Error("Unexpected binding error.");
                    return false;
                }

                return (bool)p;
            });
            // ^ binds tighter than ?:, so the operation result is XORed with Invert first. For
            // example, AND over { true, true } with Invert set gives true ^ true, which is false,
            // so the element is hidden or collapsed.
            return this.ComputeOperation(boolValues) ^ this.Invert ? Visibility.Visible : this.FalseVisibilityValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            lock (Dictionary)
            {
                var key = Tuple.Create(this.OperationMode, this.Invert, this.HiddenInsteadOfCollapsed);

                BooleanToVisibilityConverter converter;
                if (!Dictionary.TryGetValue(key, out converter))
                {
                    converter = new BooleanToVisibilityConverter { OperationMode = this.OperationMode, Invert = this.Invert, HiddenInsteadOfCollapsed = this.HiddenInsteadOfCollapsed };
                    Dictionary.Add(key, converter);
                }

                return converter;
            }
        }

        /// <summary>
        /// AND is true for no inputs and OR is false. XOR uses Aggregate without a seed, so it
        /// throws InvalidOperationException on an empty sequence. XOR is true when an odd number of
        /// inputs are true, so { true, true, true } gives true.
        /// </summary>
        private bool ComputeOperation(IEnumerable<bool> values)
        {
            switch (this.OperationMode)
            {
                case Operation.AND:
                    return !values.Any(p => !p);
                case Operation.OR:
                    return values.Any(p => p);
                case Operation.XOR:
                    return values.Aggregate((accum, value) => accum ^ value);
                default:
                    throw new NotImplementedException(string.Format("The operation {0} is not supported.", this.OperationMode));
            }
        }

        /// <summary>
        /// AND is the enum's default value, so a converter whose OperationMode is never set uses
        /// AND.
        /// </summary>
        public enum Operation
        {
            AND,
            OR,
            XOR
        }
    }
}
