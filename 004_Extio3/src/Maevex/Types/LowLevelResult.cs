using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// A result reported by the unit itself, with the unit's own error code.
    /// </summary>
    [DataContract, Serializable]
    public class LowLevelResult : Result
    {
        /// <summary>
        /// Creates a low level result.
        /// </summary>
        /// <param name="value">The outcome.</param>
        /// <param name="source">Where the result was produced.</param>
        /// <param name="error">The unit's error code.</param>
        /// <param name="details">Free text about the result.</param>
        public LowLevelResult(ResultValue value, ResultSource source, LowLevelErrorCode error, string details = null)
            : base(value, source, details)
        {
            Error = error;
        }

        /// <summary>
        /// The unit's error code.
        /// </summary>
        [DataMember]
        public LowLevelErrorCode Error { get; set; }
    }
}
