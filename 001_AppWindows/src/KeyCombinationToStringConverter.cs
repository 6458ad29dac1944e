/*
 * Renders a KeyCombination as display text through its WPF hotkey form, using the key names
 * defined by HotkeyBox. One-way.
 */
using AppCommon;
using Extio3.Types;
using System;
using System.Text;
using System.Windows.Data;
using System.Windows.Input;
using Key = System.Windows.Input.Key;

namespace AppWindows {
    [ValueConversion(typeof(KeyCombination), typeof(string))]
    class KeyCombinationToStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (!(value is KeyCombination keyCombination))
                return null;

            return BuildString(keyCombination);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // One-way: writing back always yields null.
            return null;
        }

        private string BuildString(KeyCombination keyCombination) {
            // An empty combination shows the localized empty-hotkey text instead of an empty
            // string.
            if (keyCombination == KeyCombination.None)
                return StringProvider.LoadString("Hotkey_Empty");

            Hotkey hotkey = HotkeyTranslator.ToWPF(keyCombination);
            StringBuilder str = new StringBuilder();

            // Dead keys are appended in the order the Hotkey lists them, with no separator. A key
            // missing from AllowedDeadKeys is silently left out.
            foreach (var key in hotkey.DeadKeys) {
                if (HotkeyBox.AllowedDeadKeys.TryGetValue(key, out string keyName))
                    str.Append(keyName);
            }

            // The active key comes last, so, for example, a modifier named "Ctrl+" followed by a
            // key named "A" would give "Ctrl+A".
            if (hotkey.ActiveKey != Key.None) {
                // An active key not in AllowedKeys is dropped. A combination made only of such
                // keys gives an empty string, not the empty-hotkey text.
                if (HotkeyBox.AllowedKeys.TryGetValue(hotkey.ActiveKey, out string keyName))
                    str.Append(keyName);
            }

            return str.ToString();
        }
    }

}
