/*
 * Turns a flags enum into one of two configured values, depending on whether a given flag is set,
 * for use directly as a XAML markup extension. ProvideValue caches one converter per (EnumValue,
 * TrueValue, FalseValue) triple in a static dictionary under a lock. ConvertBack maps TrueValue
 * back to the flag.
 */
using System.Windows.Data;
using System.Windows.Markup;
using System;
using System.Collections.Generic;
using System.Globalization;
using KVMClient;

namespace AppWindows
{
    public class EnumFlagToValueConverter : MarkupExtension, IValueConverter
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Dictionary<Tuple<Enum, object, object>, EnumFlagToValueConverter> Dictionary =
            new Dictionary<Tuple<Enum, object, object>, EnumFlagToValueConverter>();
        public Enum EnumValue { get; set; }
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-enum input, including null, is logged at debug level and yields null instead of
            // throwing.
            if (!(value is Enum v)) { Log.Debug("Conversion argument invalid! Expected an enum flag value!"); return null; }
            // HasFlag is true when every bit of EnumValue is set in v; for example, v = A|B with
            // EnumValue A gives TrueValue. An EnumValue of zero counts as always set, and a
            // different enum type makes HasFlag throw ArgumentException.
            return v.HasFlag(EnumValue) ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Uses value equality, so a boxed value equal to TrueValue yields EnumValue even when
            // it is not the same object.
            return Equals(value, TrueValue) ? EnumValue : null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            lock (Dictionary)
            {
                // This check runs before the key is built, so markup that leaves EnumValue unset
                // fails when the markup extension is evaluated.
                if (EnumValue == null)
                    throw new InvalidOperationException("EnumValue must be a enum flag!");

                var key = new Tuple<Enum, object, object> (EnumValue, TrueValue, FalseValue);

                if (!Dictionary.TryGetValue(key, out var converter))
                {
                    converter = new EnumFlagToValueConverter
                    {
                        EnumValue = EnumValue,
                        TrueValue = TrueValue,
                        FalseValue = FalseValue
                    };
                    Dictionary.Add(key, converter);
                }

                return converter;
            }
        }
    }
}
