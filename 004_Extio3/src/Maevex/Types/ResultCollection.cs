using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// The results of the steps of an operation on a unit.
    /// </summary>
    [CollectionDataContract, Serializable]
    public class ResultCollection : List<Result>
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public ResultCollection()
        {
        }

        /// <summary>
        /// Creates a collection holding the given results.
        /// </summary>
        /// <param name="results">The results.</param>
        public ResultCollection(params Result[] results)
            : base(results ?? new Result[0])
        {
        }

        /// <summary>
        /// Creates a collection holding the given results.
        /// </summary>
        /// <param name="results">The results.</param>
        public ResultCollection(IEnumerable<Result> results)
            : base(results ?? Enumerable.Empty<Result>())
        {
        }

        /// <summary>
        /// Indicates whether every result is a success (true for an empty collection).
        /// </summary>
        public bool IsCompleteSuccess()
        {
            return this.All(r => r != null && r.IsSuccess);
        }

        /// <summary>
        /// Indicates whether at least one result is a failure.
        /// </summary>
        public bool IsFailurePresent()
        {
            return this.Any(r => r == null || false == r.IsSuccess);
        }

        /// <summary>
        /// The results produced by the given source.
        /// </summary>
        /// <param name="source">The source to keep.</param>
        public ResultCollection Filter(ResultSource source)
        {
            return new ResultCollection(this.Where(r => r != null && r.Source == source));
        }

        /// <summary>
        /// The results not produced by the given source.
        /// </summary>
        /// <param name="source">The source to leave out.</param>
        public ResultCollection FilterOut(ResultSource source)
        {
            return new ResultCollection(this.Where(r => r != null && r.Source != source));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Join("; ", this.Select(r => r?.ToString()));
        }
    }
}
