using System;
using System.Collections.Generic;
using System.Linq;

namespace Extio3.Types
{
    /// <summary>
    /// Checks on the hot keys of a receiver.
    /// </summary>
    public static class HotKeysHelper
    {
        /// <summary>
        /// A key combination that several hot keys share.
        /// </summary>
        public class Duplicate
        {
            /// <summary>
            /// The shared combination.
            /// </summary>
            public KeyCombination KeyCombination { get; set; }

            /// <summary>
            /// Ids of the hot keys that use it.
            /// </summary>
            public List<string> Uuids { get; set; }
        }

        /// <summary>
        /// Indicates whether the unit accepts the combination as a hot key: the empty combination
        /// is accepted (it clears the hot key); otherwise an active key is needed that is a real key
        /// (not a reserved or error code, and not itself a modifier), and the dead keys must be
        /// modifiers.
        /// </summary>
        /// <param name="keyCombination">The combination; null counts as empty.</param>
        /// <returns>True when the unit accepts it.</returns>
        public static bool IsValidKeyCombination(KeyCombination keyCombination)
        {
            if (keyCombination == null || !keyCombination.IsAssigned())
            {
                return true;
            }
            if (!IsUsableKey(keyCombination.ActiveKey) || IsModifier(keyCombination.ActiveKey))
            {
                return false;
            }
            return (keyCombination.DeadKeys ?? new HashSet<Key>()).All(IsModifier);
        }

        /// <summary>
        /// Finds the combinations used by more than one hot key. Empty combinations are skipped.
        /// </summary>
        /// <param name="hotKeysById">The hot keys, by id.</param>
        /// <returns>Whether there are duplicates, and the duplicates.</returns>
        public static Tuple<bool, List<Duplicate>> FindDuplicates(IDictionary<string, KeyCombination> hotKeysById)
        {
            var duplicates = (hotKeysById ?? new Dictionary<string, KeyCombination>())
                .Where(p => p.Value != null && p.Value.IsAssigned())
                .GroupBy(p => p.Value)
                .Where(g => g.Count() > 1)
                .Select(g => new Duplicate { KeyCombination = g.Key, Uuids = g.Select(p => p.Key).ToList() })
                .ToList();
            return Tuple.Create(duplicates.Count > 0, duplicates);
        }

        private static bool IsModifier(Key key)
        {
            return key >= Key.LEFT_CONTROL && key <= Key.RIGHT_META;
        }

        private static bool IsUsableKey(Key key)
        {
            return key > Key.ERR_UNDEFINED;
        }
    }
}
