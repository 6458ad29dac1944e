using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Updates the settings common to receivers and transmitters.
  /// </summary>
  [Serializable, DataContract, Route("/api/context/settings/common", "PUT", Summary = "Updates the settings common to receivers and transmitters.")]
  public class UpdateCommonSettings : IReturn<UpdateCommonSettingsResponse>
  {
    /// <summary>
    /// Settings common to receivers and transmitters.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "CommonSettings", Description = "Settings common to receivers and transmitters.", IsRequired = true)]
    public CommonSettings CommonSettings { get; set; }
  }


  /// <summary>
  /// Response to the <see cref="UpdateCommonSettings"/> request.
  /// </summary>
  [Serializable, DataContract, Api(Description = "Response to the UpdateCommonSettings request.")]
  public class UpdateCommonSettingsResponse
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
