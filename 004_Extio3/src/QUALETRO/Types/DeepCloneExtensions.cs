using System;

namespace QUALETRO.Types
{
    /// <summary>
    /// Deep copies of the unit data types, typed as their source.
    /// </summary>
    public static class DeepCloneExtensions
    {
        /// <summary>
        /// Returns a copy of <paramref name="source"/> made through its data contract, so that it
        /// shares nothing with it (a copied module keeps its ID and belongs to no pipeline), or
        /// null for null.
        /// </summary>
        /// <param name="source">The object to copy.</param>
        public static T DeepCloneInferred<T>(this T source) where T : class
        {
            return DataContractValue.Clone(source);
        }
    }
}
