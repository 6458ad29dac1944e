using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Updates the part of the settings specific to receivers.
  /// </summary>
  [Serializable, DataContract, Route("/api/context/settings/rx", "PUT", Summary = "Updates the part of the settings specific to receivers.")]
  public class UpdateReceiverSettings : IReturn<UpdateReceiverSettingsResponse>
  {
    /// <summary>
    /// Part of the settings specific to receivers.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "RxSettings", Description = "Part of the settings specific to receivers.", IsRequired = true)]
    public RxSettings RxSettings { get; set; }
  }


  /// <summary>
  /// Response to the <see cref="UpdateReceiverSettings"/> request.
  /// </summary>
  [Serializable, DataContract, Api(Description = "Response to the UpdateReceiverSettings request.")]
  public class UpdateReceiverSettingsResponse
  {
    /// <summary>
    /// Result of the operation.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Result", Description = "Aggregated result of the operation.", IsRequired = true)]
    public AggregateResult Result { get; set; }

    /// <summary>
    /// Status of the response.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
    public ResponseStatus ResponseStatus { get; set; }
  }
}
