using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppWindows
{
    /// <summary>
    /// To bind Enum Types it is good to have a converter so that
    /// WPF value binding is used to identify a given enum value.
    /// </summary>
    internal class EnumBooleanConverter : IValueConverter
    {
        /// <summary>
        /// The parameter names the enum member this control stands for; the result is true only
        /// when the bound value equals it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string enumValue = parameter as string;

            if (enumValue == null) return DependencyProperty.UnsetValue;
            // Guards Enum.Parse against values with no named member; a null value is rejected
            // before this check runs.
            if (value == null || !Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;

            return Enum.Parse(value.GetType(), enumValue).Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string enumValue = parameter as string;

            if (enumValue == null) return DependencyProperty.UnsetValue;

            // Unchecking yields null so only the checked control writes the enum value back to the
            // source.
            return (bool)value ? Enum.Parse(targetType, enumValue) : null;
        }
    }
}
