using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Updates the part of the settings specific to transmitters.
  /// </summary>
  [Serializable, DataContract, Route("/api/context/settings/tx", "PUT", Summary = "Updates the part of the settings specific to transmitters.")]
  public class UpdateTransmitterSettings : IReturn<UpdateTransmitterSettingsResponse>
  {
    /// <summary>
    /// Part of the settings specific to transmitters.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "TxSettings", Description = "Part of the settings specific to the transmitter.", IsRequired = true)]
    public TxSettings TxSettings { get; set; }
  }


  /// <summary>
  /// Response to the <see cref="UpdateTransmitterSettings"/> request.
  /// </summary>
  [Serializable, DataContract, Api(Description = "Response to the UpdateTransmitterSettings request.")]
  public class UpdateTransmitterSettingsResponse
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
