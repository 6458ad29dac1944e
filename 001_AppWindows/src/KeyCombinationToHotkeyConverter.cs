/*
 * Converts a KeyCombination to a WPF Hotkey and back through HotkeyTranslator, and returns null
 * whenever the input is not of the expected type.
 */
using AppCommon;
using Extio3.Types;
using System;
using System.Windows.Data;

namespace AppWindows {
    [ValueConversion(typeof(KeyCombination), typeof(Hotkey))]
    class KeyCombinationToHotkeyConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (!(value is KeyCombination keyCombination))
                return null;

            return HotkeyTranslator.ToWPF(keyCombination);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (!(value is Hotkey hotkeyBoxHotkey))
                return null;

            return HotkeyTranslator.ToLinux(hotkeyBoxHotkey);
        }
    }
}
