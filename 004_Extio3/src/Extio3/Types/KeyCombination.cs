using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A hot key of a receiver: one active key pressed while the dead keys (modifiers) are held.
    /// Two combinations are equal when they have the same active key and the same set of dead keys.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A hot key: an active key pressed while the dead keys are held.")]
    public class KeyCombination : IEquatable<KeyCombination>
    {
        /// <summary>
        /// The empty combination: no key at all.
        /// </summary>
        public static readonly KeyCombination None = new KeyCombination(Key.RESERVED, new Key[0]);

        /// <summary>
        /// Combinations that Windows keeps for itself; a receiver hot key on one of them would not
        /// reach the unit from a Windows computer.
        /// </summary>
        public static readonly ReadOnlyCollection<KeyCombination> WindowsReserved = new ReadOnlyCollection<KeyCombination>(new List<KeyCombination>
        {
            new KeyCombination(Key.DELETE, new[] { Key.LEFT_CONTROL, Key.LEFT_ALT }),
            new KeyCombination(Key.ESCAPE, new[] { Key.LEFT_CONTROL, Key.LEFT_SHIFT }),
            new KeyCombination(Key.ESCAPE, new[] { Key.LEFT_CONTROL }),
            new KeyCombination(Key.ESCAPE, new[] { Key.LEFT_ALT }),
            new KeyCombination(Key.TAB, new[] { Key.LEFT_ALT }),
            new KeyCombination(Key.F4, new[] { Key.LEFT_ALT }),
            new KeyCombination(Key.L, new[] { Key.LEFT_META }),
            new KeyCombination(Key.D, new[] { Key.LEFT_META }),
            new KeyCombination(Key.E, new[] { Key.LEFT_META }),
            new KeyCombination(Key.R, new[] { Key.LEFT_META }),
        });

        /// <summary>
        /// Creates an empty combination, for deserialization.
        /// </summary>
        public KeyCombination()
        {
            DeadKeys = new HashSet<Key>();
        }

        /// <summary>
        /// Creates a combination.
        /// </summary>
        /// <param name="activeKey">The key that triggers the hot key.</param>
        /// <param name="deadKeys">The keys held while the active key is pressed; null for none.</param>
        public KeyCombination(Key activeKey, IEnumerable<Key> deadKeys)
        {
            ActiveKey = activeKey;
            DeadKeys = deadKeys != null ? new HashSet<Key>(deadKeys) : new HashSet<Key>();
        }

        /// <summary>
        /// The key that triggers the hot key.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ActiveKey), Description = "The key that triggers the hot key.", IsRequired = true)]
        public Key ActiveKey { get; set; }

        /// <summary>
        /// The keys held while the active key is pressed.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DeadKeys), Description = "The keys held while the active key is pressed.", IsRequired = true, AllowMultiple = true)]
        public HashSet<Key> DeadKeys { get; set; }

        /// <summary>
        /// Indicates whether the combination holds at least one key, i.e. differs from <see cref="None"/>.
        /// </summary>
        /// <returns>True when a key is assigned.</returns>
        public bool IsAssigned()
        {
            return ActiveKey != Key.RESERVED || (DeadKeys != null && DeadKeys.Any(k => k != Key.RESERVED));
        }

        /// <summary>
        /// Value equality: same active key and same dead keys, in any order.
        /// </summary>
        public bool Equals(KeyCombination other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            var mine = DeadKeys ?? new HashSet<Key>();
            var theirs = other.DeadKeys ?? new HashSet<Key>();
            return ActiveKey == other.ActiveKey && mine.SetEquals(theirs);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as KeyCombination);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = (int)ActiveKey;
            if (DeadKeys != null)
            {
                foreach (var key in DeadKeys)
                {
                    // Order-independent, like the equality.
                    hash ^= ((int)key + 1) * 397;
                }
            }
            return hash;
        }

        /// <summary>
        /// Value equality, see <see cref="Equals(KeyCombination)"/>.
        /// </summary>
        public static bool operator ==(KeyCombination left, KeyCombination right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        /// <summary>
        /// Value inequality, see <see cref="Equals(KeyCombination)"/>.
        /// </summary>
        public static bool operator !=(KeyCombination left, KeyCombination right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var keys = (DeadKeys ?? new HashSet<Key>()).OrderBy(k => k).Select(k => k.ToString()).ToList();
            keys.Add(ActiveKey.ToString());
            return string.Join("+", keys);
        }
    }
}
