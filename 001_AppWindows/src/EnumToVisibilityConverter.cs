/*
 * Produces a Visibility from an enum value, or from the combined result of several booleans, using
 * Hidden or Collapsed as set by HiddenInsteadOfCollapsed. In single-value mode the bound object is
 * either the enum itself or, when ValueType is set, an object whose ValueMethod method or property
 * getter is called by reflection to obtain the enum. ProvideValue returns a cached instance for
 * each settings combination.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace AppWindows
{
    public class EnumToVisibilityConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        private static readonly Dictionary<Tuple<Enum, bool, bool, Type, string>, EnumToVisibilityConverter> Dictionary =
            new Dictionary<Tuple<Enum, bool, bool, Type, string>, EnumToVisibilityConverter>();

        /// <summary>
        /// Leaving this as typeof(Enum) means the bound value is used as the enum directly; any
        /// other type switches Convert to reflection and makes ConvertBack return null.
        /// </summary>
        public Type ValueType { get; set; } = typeof(Enum);
        public Enum TrueEnumValue { get; set; }
        public bool Invert { get; set; }
        public bool HiddenInsteadOfCollapsed { get; set; }

        public string ValueMethod { get; set; }

        public Visibility FalseVisibilityValue => HiddenInsteadOfCollapsed ? Visibility.Hidden : Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = value;
            if (ValueType != typeof(Enum))
            {
                // A method named ValueMethod is tried before a property of that name, and it is
                // invoked with no arguments, so it must be parameterless.
                var method = ValueType.GetMethod(ValueMethod) ?? ValueType.GetProperty(ValueMethod)?.GetMethod;
                if (method == null)
                    throw new InvalidOperationException("Converter's value method could not be found in the value type!");

                enumValue = method.Invoke(value, new object[0]);
            }

            if (!(enumValue is Enum v))
                throw new InvalidOperationException("value (" + (enumValue?.GetType()?.ToString() ?? "null") + ") must be an enum!");

            // XOR binds tighter than the conditional operator, so Equals is combined with Invert
            // first; for example, TrueEnumValue Red, Invert true and value Blue give Visible.
            return v.Equals(TrueEnumValue) ^ Invert ? Visibility.Visible : FalseVisibilityValue;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValues = 
                from p in values
                select p as bool?;

            // Any element that is not a bool, including null or DependencyProperty.UnsetValue,
            // throws; an empty array passes and yields Visible, because All is true when there are
            // no elements.
            if (boolValues.Any(p => !p.HasValue))
                throw new InvalidOperationException("value (" + (values?.GetType()?.ToString() ?? "null") + ") must be a boolean[]!");

            return boolValues.All(p => p ?? false) ? Visibility.Visible : FalseVisibilityValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ValueType != typeof(Enum))
                return null;

            if (!(value is Visibility v))
                throw new InvalidOperationException("value (" + (value?.GetType()?.ToString() ?? "null") + ") must be a enum!");

            // Visible maps back to TrueEnumValue; when Invert is set, Hidden and Collapsed do
            // instead, and every other case returns null.
            return v == Visibility.Visible ^ Invert ? TrueEnumValue : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            lock (Dictionary)
            {
                var key = Tuple.Create(TrueEnumValue, Invert, HiddenInsteadOfCollapsed, ValueType, ValueMethod);

                if (!Dictionary.TryGetValue(key, out var converter))
                {
                    converter = new EnumToVisibilityConverter
                    {
                        TrueEnumValue = TrueEnumValue,
                        Invert = Invert,
                        HiddenInsteadOfCollapsed = HiddenInsteadOfCollapsed,
                        ValueType = ValueType,
                        ValueMethod = ValueMethod
                    };
                    Dictionary.Add(key, converter);
                }

                return converter;
            }
        }
    }
}
