namespace QUALETRO.Types.Utilities
{
    /// <summary>
    /// Combines the hash codes of several values into one, in the order they are added.
    /// </summary>
    public struct HashCodeBuilder
    {
        private int hash;

        /// <summary>
        /// Starts from <paramref name="seed"/>.
        /// </summary>
        public HashCodeBuilder(int seed)
        {
            hash = seed;
        }

        /// <summary>
        /// Mixes in the hash code of <paramref name="value"/>; null counts as 0.
        /// </summary>
        public void Add<T>(T value)
        {
            unchecked
            {
                hash = (hash * 31) + (value == null ? 0 : value.GetHashCode());
            }
        }

        /// <summary>
        /// Gets the hash code built so far.
        /// </summary>
        public static explicit operator int(HashCodeBuilder builder)
        {
            return builder.hash;
        }
    }
}
