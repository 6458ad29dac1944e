using System;
using System.Windows.Data;

namespace AppWindows
{
    /// <summary>
    /// Use this converter to debug why something is not loading. It will DIRECTLY trigger a breakpoint when
    /// this converter is used.
    /// </summary>
    public class DebugDataBindingConverter : IValueConverter
    {
        /// <summary>
        /// Pauses the attached debugger on every conversion and then passes the value through
        /// unchanged. Without a debugger attached, Break may prompt to attach one.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Diagnostics.Debugger.Break();
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Diagnostics.Debugger.Break();
            return value;
        }
    }
}
