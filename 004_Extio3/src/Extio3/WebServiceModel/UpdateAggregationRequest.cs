using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;
using ServiceStack.DataAnnotations;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Updates an aggregation configuration on a receiver.
  /// </summary>
  [Serializable, DataContract, Route("/api/rx/aggregations/{AggregationId}", "PUT", Summary = "Updates an aggregation configuration on a receiver.", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
  public class UpdateAggregationRequest : IReturn<ResultResponse>
  {
    /// <summary>
    /// Identifier of the aggregation configuration to retrieve.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "AggregationId", Description = "Identifier of the aggregation configuration to retrieve.", IsRequired = true)]
    public string AggregationId { get; set; }

    /// <summary>
    /// Name of the aggregation configuration.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Name", Description = "Name of the aggregation configuration.", IsRequired = true)]
    public string Name { get; set; }


    /// <summary>
    /// The connection mapping of the aggregated configuration to update.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Mapping", Description = "The connection mapping of the aggregated configuration to update.", IsRequired = true)]
    public ConnectionMapping Mapping { get; set; }
  }
}
