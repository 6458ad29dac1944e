using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// An aggregation: a named connection mapping that a receiver can connect to like a source.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "An aggregation configuration of a receiver.")]
    public partial class AggregationConfigDetails : IDeepCloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AggregationConfigDetails"/> class.
        /// </summary>
        public AggregationConfigDetails()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregationConfigDetails"/> class.
        /// </summary>
        /// <param name="name">Name of the aggregation.</param>
        /// <param name="id">Id of the aggregation, also the connection id used to connect to it.</param>
        /// <param name="connectionMapping">Mapping of the sources onto the outputs.</param>
        public AggregationConfigDetails(string name, string id, ConnectionMapping connectionMapping)
        {
            Name = name;
            Id = id;
            ConnectionMapping = connectionMapping;
        }

        /// <summary>
        /// Id of the aggregation, also the connection id used to connect to it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Id), Description = "Id of the aggregation.", IsRequired = true)]
        public string Id { get; set; }

        /// <summary>
        /// Name of the aggregation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Name), Description = "Name of the aggregation.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Mapping of the sources onto the outputs.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectionMapping), Description = "Mapping of the sources onto the outputs.", IsRequired = true)]
        public ConnectionMapping ConnectionMapping { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new AggregationConfigDetails instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new AggregationConfigDetails());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, an AggregationConfigDetails; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is AggregationConfigDetails target)
            {
                target.Id = Id;
                target.Name = Name;
                target.ConnectionMapping = ConnectionMapping?.DeepClone() as ConnectionMapping;
            }
            return obj;
        }
    }

    /// <summary>
    /// What an AggregationListingRequest returns. Explicit values keep transmitted numbers stable.
    /// </summary>
    public enum AggregationContentsRequestType
    {
        /// <summary>
        /// Only the ids and names of the aggregations (AggregationListingResponse.SummarizedList).
        /// </summary>
        Summarized = 0,
        /// <summary>
        /// The complete aggregations (AggregationListingResponse.CompleteDetailsList).
        /// </summary>
        Detailed = 1,
    }
}
