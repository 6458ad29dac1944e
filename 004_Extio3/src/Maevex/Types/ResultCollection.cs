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
        /// Indicates whether every result is a failure (false for an empty collection).
        /// </summary>
        public bool IsTotalFailure()
        {
            return Count > 0 && this.All(r => r == null || false == r.IsSuccess);
        }

        /// <summary>
        /// The results produced by any of the given sources.
        /// </summary>
        /// <param name="sources">The sources to keep.</param>
        public ResultCollection Filter(params ResultSource[] sources)
        {
            return Filter((IEnumerable<ResultSource>)sources);
        }

        /// <summary>
        /// The results produced by any of the given sources.
        /// </summary>
        /// <param name="sources">The sources to keep.</param>
        public ResultCollection Filter(IEnumerable<ResultSource> sources)
        {
            return new ResultCollection(this.Where(r => r != null && sources.Contains(r.Source)));
        }

        /// <summary>
        /// The results not produced by any of the given sources.
        /// </summary>
        /// <param name="sources">The sources to leave out.</param>
        public ResultCollection FilterOut(params ResultSource[] sources)
        {
            return FilterOut((IEnumerable<ResultSource>)sources);
        }

        /// <summary>
        /// The results not produced by any of the given sources.
        /// </summary>
        /// <param name="sources">The sources to leave out.</param>
        public ResultCollection FilterOut(IEnumerable<ResultSource> sources)
        {
            return new ResultCollection(this.Where(r => r != null && !sources.Contains(r.Source)));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Join("; ", this.Select(r => r?.ToString()));
        }
    }
}
