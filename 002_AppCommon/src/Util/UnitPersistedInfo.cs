using System;
using System.Runtime.Serialization;


namespace AppCommon.Util
{
    /// <summary>
    /// 扩展单元持久化信息
    /// </summary>
    [DataContract]
    public class UnitPersistedInfo : IEquatable<UnitPersistedInfo>, Extio3.Types.IDeepCloneable
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="uuid">单元唯一标识符</param>
        /// <param name="group">单元所属组别</param>
        /// <param name="position">单元列表中的位置</param>
        public UnitPersistedInfo(string uuid, string group, int position)
        {
            this.Uuid = uuid;
            this.Group = group;
            this.Position = position;
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public UnitPersistedInfo()
        {
            // Parameterless instances start with empty strings and position 0, never null, so a
            // fresh instance hashes and compares without null checks on its own fields.
            this.Uuid = string.Empty;
            this.Group = string.Empty;
            this.Position = 0;
        }
        /// <summary>
        /// 单元唯一标识符
        /// </summary>
        [DataMember]
        public string Uuid { get; set; }
        /// <summary>
        /// 单元所属组别
        /// </summary>
        [DataMember]
        public string Group { get; set; }
        /// <summary>
        /// 单元列表中的位置
        /// </summary>
        [DataMember]
        public int Position { get; set; }
        /// <summary>
        /// Indicated whether the left objects is equal to the right object, if the left object is null or not
        /// </summary>
        /// <param name="left">objects of type UnitPersistedInfo</param>
        /// <param name="right">objects of type UnitPersistedInfo</param>
        /// <returns>Returns a bool indicating if the left object is equal to the right object</returns>
        public static bool operator ==(UnitPersistedInfo left, UnitPersistedInfo right)
        {
            if (ReferenceEquals(left, right))
                return true;

            // Both sides are cast to object so this test does not call the overloaded operator
            // again and recurse.
            if (((object)left == null) || ((object)right == null))
                return false;

            // Reached only when both sides are non-null and distinct references; value comparison
            // is left to Equals.
            return left.Equals(right);
        }
        /// <summary>
        /// Indicated whether the left objects is not equal to the right object, if the left object is null or not
        /// </summary>
        /// <param name="left">objects of type UnitPersistedInfo</param>
        /// <param name="right">objects of type UnitPersistedInfo</param>
        /// <returns>Returns a bool indicating if the left object is not equal to the right object</returns>
        public static bool operator !=(UnitPersistedInfo left, UnitPersistedInfo right)
        {
            return !(left == right);
        }
        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object.</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as UnitPersistedInfo);
        }
        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="other">The Object to compare with the current Object.</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false.</returns>
        public bool Equals(UnitPersistedInfo other)
        {

            // Goes through the overloaded operator, which returns true for a null argument, so a
            // null or non-UnitPersistedInfo argument from Equals(object) yields false.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Exact type match is required, so a derived instance never equals a base instance
            // with the same field values, even though both operands pass the cast.
            if (this.GetType() != other.GetType())
                return false;

            // Equality uses all three persisted fields; GetHashCode must combine the same three to
            // stay consistent.
            return (this.Group == other.Group) && (this.Position == other.Position) && (this.Uuid == other.Uuid);
        }
        /// <summary>
        /// Gets the hash code of the object
        /// </summary>
        /// <returns>The hash code for the object</returns>
        public override int GetHashCode()
        {
            int hash = this.Group == null ? 0 : this.Group.GetHashCode();

            // Each step shifts the running hash left by 2, ORs in its top bits, then adds the next
            // field. For example, a Group hash of 1 becomes 4 before the Uuid hash is added.
            // Overflow wraps silently in the default unchecked context.
            hash = ((hash << 2) | (hash >> (32 - 2))) + (this.Uuid == null ? 0 : this.Uuid.GetHashCode());
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.Position.GetHashCode();

            return hash;
        }
        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new UnitPersistedInfo instance</returns>
        public virtual object DeepClone()
        {
            // A fresh default instance is the target, so every field is overwritten by the
            // protected overload.
            return this.DeepClone(new UnitPersistedInfo());
        }
        /// <summary>
        /// Clones the object recursively and returns it.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.Object.</returns>
        protected virtual object DeepClone(object obj)
        {
            UnitPersistedInfo target = obj as UnitPersistedInfo;

            // A target of another type is returned unchanged rather than throwing. The strings are
            // immutable, so copying their references is enough for a deep copy.
            if (target != null)
            {
                target.Group = this.Group;
                target.Position = this.Position;
                target.Uuid = this.Uuid;
            }
            return obj;
        }
    }
}
