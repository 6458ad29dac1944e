using System;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Identifies a white-list entry by its receiver and transmitter UUID pair; it can serve as a
    /// dictionary key.
    /// </summary>
    public class WhiteListItemKey : IEquatable<WhiteListItemKey>
    {
        public WhiteListItemKey(string rxUuid, string txUuid)
        {
            RxUuid = rxUuid;
            TxUuid = txUuid;
        }

        public string RxUuid { get; }

        public string TxUuid { get; }
        
        /// <summary>
        /// Two nulls compare equal; a null and a non-null do not.
        /// </summary>
        public static bool operator ==(WhiteListItemKey value1, WhiteListItemKey value2)
        {
            if (ReferenceEquals(value1, value2))
            {
                return true;
            }
            if (ReferenceEquals(value1, null) || ReferenceEquals(value2, null))
            {
                return false;
            }
            return value1.Equals(value2);
        }

        public static bool operator !=(WhiteListItemKey value1, WhiteListItemKey value2)
        {
            return !(value1 == value2);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WhiteListItemKey);
        }

        public bool Equals(WhiteListItemKey other)
        {
            // If other is not a valid object reference, this is not an equality.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // If this and other are a reference to the same object, this is an equality.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // If this and other are not of the same type, this is not an equality.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // This must have the same type as other (because of the first two ifs).
            return RxUuid.Equals(other.RxUuid) && TxUuid.Equals(other.TxUuid);
        }

        public override int GetHashCode()
        {
            // The hash is taken from the concatenation, so pairs like ("ab","c") and ("a","bc")
            // hash the same; Equals still tells them apart.
            return (RxUuid + TxUuid).GetHashCode();
        }
    }
}
