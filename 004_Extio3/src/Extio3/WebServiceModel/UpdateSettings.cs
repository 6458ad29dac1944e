using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Updates the settings of the receiver or transmitter.
  /// </summary>
  [Serializable, DataContract, Route("/api/context/settings", "PUT", Summary = "Updates the settings of the receiver or transmitter.")]
  public class UpdateSettings : IReturn<UpdateSettingsResponse>
  {
    /// <summary>
    /// Settings common to receivers and transmitters.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "CommonSettings", Description = "Part of the settings common to receivers and transmitters.", IsRequired = true)]
    public CommonSettings CommonSettings { get; set; }


    /// <summary>
    /// Settings specific to receivers.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "RxSettings", Description = "Part of the settings specific to receivers. 'Null' or missing for transmitters.", IsRequired = false)]
    public RxSettings RxSettings { get; set; }


    /// <summary>
    /// Settings specific to transmitters.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "TxSettings", Description = "Part of the settings specific to transmitters. 'Null' or missing for receivers.", IsRequired = false)]
    public TxSettings TxSettings { get; set; }
  }


  /// <summary>
  /// Response to the <see cref="UpdateSettings"/> request.
  /// </summary>
  [Serializable, DataContract, Api(Description = "Response to the UpdateSettings request.")]
  public class UpdateSettingsResponse
  {
    /// <summary>
    /// Result of the operation.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Result", Description = "Aggregated result of the operation.", IsRequired = true)]
    public AggregateResult Result { get; set; }


    /// <summary>
    /// Device context once the operation is completed.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Context", Description = "Device context once the operation is completed.", IsRequired = true)]
    public Context Context { get; set; }

    /// <summary>
    /// Status of the response.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
    public ResponseStatus ResponseStatus { get; set; }
  }
}
