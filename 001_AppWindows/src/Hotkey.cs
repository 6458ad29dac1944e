using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace AppWindows
{
    /// <summary>
    /// Represents a WPF user hotkey, consisting of the active key and zero or more dead keys.
    /// </summary>
    public class Hotkey : IEquatable<Hotkey>
    {
        /// <summary>
        /// The <see cref="Key"/> collection of modifiers for the combination that will be activated by some other key.
        /// </summary>
        private readonly SortedSet<Key> deadKeys;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Hotkey"/> class.
        /// </summary>
        public Hotkey()
        {
            // Key.None with no dead keys is the empty hotkey that None is built from.
            this.ActiveKey = Key.None;
            this.deadKeys = new SortedSet<Key>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Hotkey"/> class.
        /// </summary>
        /// <param name="activeKey">
        /// The WPF <see cref="Key"/> that performs the action for which the hotkey is assigned.
        /// </param>
        /// <param name="deadKeys">The WPF <see cref="Key"/> collection of modifiers for the combination
        /// that will be activated by some other key.</param>
        public Hotkey(Key activeKey, IEnumerable<Key> deadKeys)
        {
            this.ActiveKey = activeKey;
            // The sorted set drops duplicate modifiers and fixes their order, which ToString and
            // GetHashCode depend on.
            this.deadKeys = new SortedSet<Key>(deadKeys);
            // A key cannot be both the active key and its own modifier; removing it makes "Ctrl"
            // with dead key "Ctrl" equal to plain "Ctrl".
            this.deadKeys.Remove(activeKey);
        }

        /// <summary>
        /// Gets the WPF <see cref="Key"/> that performs the action for which the hotkey is assigned.
        /// </summary>
        public Key ActiveKey { get; }

        /// <summary>
        /// Gets the WPF <see cref="Key"/> collection of modifiers for the combination
        /// that will be activated by some other key.
        /// </summary>
        public IEnumerable<Key> DeadKeys => this.deadKeys;

        /// <summary>
        /// An empty <see cref="Hotkey"/> instance.
        /// </summary>
        public static readonly Hotkey None = new Hotkey();

        /// <summary>
        /// Determines whether the specified <see cref="Hotkey"/> objects are equal.
        /// </summary>
        /// <param name="left">The first <see cref="Hotkey"/> to compare, or <c>null</c>.</param>
        /// <param name="right">The second <see cref="Hotkey"/> to compare, or <c>null</c>.</param>
        public static bool operator ==(Hotkey left, Hotkey right)
        {
            // Covers both operands being null, so null == null is true.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Hotkey"/> objects are not equal.
        /// </summary>
        /// <param name="left">The first <see cref="Hotkey"/> to compare, or <c>null</c>.</param>
        /// <param name="right">The second <see cref="Hotkey"/> to compare, or <c>null</c>.</param> 
        public static bool operator !=(Hotkey left, Hotkey right)
        {
            return !(left == right);
        }

        /// <summary>Determines whether the specified <see cref="object" />,
        /// is equal to this instance.</summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance;
        /// otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as Hotkey); 
        }

        /// <summary>
        /// Determines whether the specified <see cref="Hotkey"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Hotkey"/> to compare with this instance.</param>
        public bool Equals(Hotkey other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A derived type never equals a base Hotkey even with the same keys.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            if (this.ActiveKey != other.ActiveKey)
            {
                return false;
            }

            // Cheap count check before the element-wise set comparison.
            if(this.deadKeys.Count != other.deadKeys.Count)
            {
                return false;
            }

            return this.deadKeys.SetEquals(other.deadKeys);
        }

        /// <summary>Returns a hash code for this instance.</summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms
        /// and data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            int hashCode = 0;
            // Rotates the running value left by two bits before adding each key, so keys at
            // different positions contribute differently. The order is stable because the sorted
            // set always lists dead keys the same way for equal hotkeys.
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.ActiveKey.GetHashCode(); 
            
            foreach(var key in this.deadKeys)
            {
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + key.GetHashCode();
            }

            return hashCode; 
        }

        /// <summary>Returns a string that represents this instance.</summary>
        /// <returns>A string representation of <see cref="Hotkey"/>.</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            
            int count = 0;
            foreach(var key in this.deadKeys)
            {
                // A separator goes before every dead key except the first, giving for example
                // "LeftCtrl + LeftShift + A".
                if (++count > 1)
                {
                    builder.Append(" + ");
                }

                builder.Append(key);
            }

            // Joins the modifiers to the active key; with no dead keys only the active key is
            // written.
            if (count > 0)
            {
                builder.Append(" + ");
            }

            builder.Append(this.ActiveKey);
            return builder.ToString();
        }
    }
}
