/*
 * Compares a bound number against a fixed threshold using a chosen inequality, and returns the
 * boolean result, optionally negated. Used as a XAML markup extension, ProvideValue hands back a
 * shared converter for each distinct (Immediate, Operation, Invert) combination. Markup with
 * identical settings therefore reuses one instance, held in a static cache for the life of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace AppWindows
{
    public class DoubleToBooleanInequalityConverter : MarkupExtension, IValueConverter
    {
        private static readonly Dictionary<Tuple<double, InequalityOperation, bool>, DoubleToBooleanInequalityConverter> Dictionary =
            new Dictionary<Tuple<double, InequalityOperation, bool>, DoubleToBooleanInequalityConverter>();

        public double Immediate { get; set; }
        public InequalityOperation Operation { get; set; }
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d;
            // Only boxed int and double are accepted; null and other numeric types such as float
            // or long throw, with the runtime type named in the message.
            switch (value)
            {
                case int _:
                    d = (int) value;
                    break;
                case double _:
                    {
                        var dd = (double) value;
                        d = dd;
                        break;
                    }
                default:
                    throw new InvalidOperationException("value (" + (value?.GetType()?.ToString() ?? "null") + ") must be a number!");
            }

            var result = false;
            // An Operation outside the four enum members leaves result false, which Invert can
            // still flip.
            switch (Operation)
            {
                case InequalityOperation.Greater:
                    result = (d > Immediate);
                    break;
                case InequalityOperation.GreaterOrEqual:
                    result = (d >= Immediate);
                    break;
                case InequalityOperation.Less:
                    result = (d < Immediate);
                    break;
                case InequalityOperation.LessOrEqual:
                    result = (d <= Immediate);
                    break;
            }

            // XOR applies Invert. For example, Immediate 10, Operation Greater and value 12 give
            // true, and with Invert set they give false.
            return result ^ Invert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The lock serializes access to the static cache. A new instance copies the settings,
            // so the cached converter does not depend on this extension object afterwards.
            lock (Dictionary)
            {
                var key = Tuple.Create(Immediate, Operation, Invert);

                if (!Dictionary.TryGetValue(key, out var converter))
                {
                    converter = new DoubleToBooleanInequalityConverter
                    {
                        Immediate = Immediate,
                        Operation = Operation,
                        Invert = Invert
                    };
                    Dictionary.Add(key, converter);
                }

                return converter;
            }
        }

        public enum InequalityOperation
        {
            Greater,
            GreaterOrEqual,
            Less,
            LessOrEqual
        }
    }
}
