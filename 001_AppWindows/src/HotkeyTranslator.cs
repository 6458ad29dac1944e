using System;
using System.Collections.Generic;
using System.Windows.Input;
using KeyCombination = Extio3.Types.KeyCombination;

namespace AppWindows
{
    /// <summary>
    /// Helper class for hotkey translation.
    /// </summary>
    internal static class HotkeyTranslator
    {
        /// <summary>
        /// Converts a Linux <see cref="KeyCombination"/> to a WPF <see cref="Hotkey"/>.
        /// </summary>
        /// <param name="keyCombination">The key combination to convert.</param>
        public static Hotkey ToWPF(KeyCombination keyCombination)
        {
            if (keyCombination == null)
            {
                // Null is rejected up front rather than failing later on a member access.
                throw new ArgumentNullException(nameof(keyCombination));
            }

            // Each key is mapped on its own; the Hotkey constructor then removes duplicates and
            // any dead key that matches the active key after mapping.
            var active = KeyTranslator.ToWPF(keyCombination.ActiveKey);
            var dead = new List<Key>();
            foreach (var key in keyCombination.DeadKeys)
            {
                dead.Add(KeyTranslator.ToWPF(key));
            }

            return new Hotkey(active, dead);
        }

        /// <summary>
        /// Converts a WPF <see cref="Hotkey"/> to a Linux <see cref="KeyCombination"/>.
        /// </summary>
        /// <param name="hotkey">The hotkey to convert.</param>
        public static KeyCombination ToLinux(Hotkey hotkey)
        {
            if (hotkey == null)
            {
                throw new ArgumentNullException(nameof(hotkey));
            }

            // A set, so two WPF keys that map to the same device key end up as a single dead key.
            var deadKeys = new HashSet<Extio3.Types.Key>();
            foreach (var key in hotkey.DeadKeys)
            {
                deadKeys.Add(KeyTranslator.ToLinux(key));
            }

            // The active key is not taken out of the dead-key set here, so if one of them maps to
            // the same device key as the active key, it stays in the set.
            return new KeyCombination(KeyTranslator.ToLinux(hotkey.ActiveKey), deadKeys);
        }
    }
}
