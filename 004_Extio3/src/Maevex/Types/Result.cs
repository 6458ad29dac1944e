using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// The outcome of an operation on a unit.
    /// </summary>
    [DataContract, Serializable]
    [KnownType(typeof(LowLevelResult))]
    public class Result
    {
        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public Result() : this(ResultValue.Success, ResultSource.Maevex, null)
        {
        }

        /// <summary>
        /// Creates a result with the given outcome and origin.
        /// </summary>
        /// <param name="value">The outcome.</param>
        /// <param name="source">Where the result was produced.</param>
        public Result(ResultValue value, ResultSource source) : this(value, source, null)
        {
        }

        /// <summary>
        /// Creates a result with the given outcome, origin and details.
        /// </summary>
        /// <param name="value">The outcome.</param>
        /// <param name="source">Where the result was produced.</param>
        /// <param name="details">Free text about the result (e.g. the unit or file concerned, the exception).</param>
        public Result(ResultValue value, ResultSource source, string details)
        {
            Value = value;
            Source = source;
            Details = details;
        }

        /// <summary>
        /// The outcome.
        /// </summary>
        [DataMember]
        public ResultValue Value { get; set; }

        /// <summary>
        /// Where the result was produced.
        /// </summary>
        [DataMember]
        public ResultSource Source { get; set; }

        /// <summary>
        /// Free text about the result.
        /// </summary>
        [DataMember]
        public string Details { get; set; }

        /// <summary>
        /// Indicates whether the operation succeeded.
        /// </summary>
        public bool IsSuccess
        {
            get { return Value == ResultValue.Success; }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Details) ? $"{Source}: {Value}" : $"{Source}: {Value} ({Details})";
        }
    }
}
