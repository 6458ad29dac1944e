namespace Extio3.Types
{
    /// <summary>
    /// An object that can make a copy of itself sharing no mutable state with the original.
    /// </summary>
    public interface IDeepCloneable
    {
        /// <summary>
        /// Returns a new instance with the same values, nested objects and collections copied too.
        /// </summary>
        /// <returns>The copy.</returns>
        object DeepClone();
    }
}
