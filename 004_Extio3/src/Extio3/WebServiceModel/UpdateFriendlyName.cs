using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Updates the friendly name of the receiver or transmitter.
  /// </summary>
  [Serializable, DataContract, Route("/api/context/settings/common/friendly_name", "PUT", Summary = "Updates the friendly name of the receiver or transmitter.")]
  public class UpdateFriendlyName : IReturn<UpdateFriendlyNameResponse>
  {
    /// <summary>
    /// The friendly name.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "FriendlyName", Description = "Friendly name of the device.", IsRequired = true)]
    public string FriendlyName { get; set; }
  }


  /// <summary>
  /// Response to the <see cref="UpdateFriendlyName"/> request
  /// </summary>
  [Serializable, DataContract, Api(Description = "Response to the UpdateFriendlyName request")]
  public class UpdateFriendlyNameResponse
  {
    /// <summary>
    /// Result of the operation.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
    public Result Result { get; set; }

    /// <summary>
    /// Status of the response.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
    public ResponseStatus ResponseStatus { get; set; }
  }
}
