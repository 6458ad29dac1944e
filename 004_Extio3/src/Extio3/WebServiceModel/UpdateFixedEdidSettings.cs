using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Applies new EDID settings to the transmitter.
  /// </summary>
  [Serializable, DataContract, Route("/api/fixed_edid_settings", "PUT", Summary = "Applies new EDID settings to the transmitter.")]
  public class UpdateFixedEdidSettingsRequest : IReturn<UpdateFixedEdidSettingsResponse>
  {
    /// <summary>
    /// EDID collection indexed by <seealso cref="EdidSettings.DisplayPortIndex"/>.
    /// Only the EDIDs that have their "port index" specified in the collection will be updated. 
    /// Byte array should be 'null' to change the EDID behavior to dynamic. 
    /// Byte array should be 128 zeroes to represent the absence of a monitor. 
    /// </summary>
    [DataMember]
    [ApiMember(Name = "EdidByDisplayPortIndex", Description = "EDID collection indexed by display port index. Only the EDIDs whose port index is specified in the collection will be updated. Byte array should be 'null' to change the EDID behavior to dynamic. Byte array should be 128 zeroes to represent the absence of a monitor.", IsRequired = true, AllowMultiple = true)]
    public Dictionary<int, EdidSettings> EdidByDisplayPortIndex { get; set; }
  }

  /// <summary>
  /// Response to the <see cref="UpdateFixedEdidSettingsRequest"/> request.
  /// </summary>
  [Serializable, DataContract, Api(Description = "Response to the UpdateFixedEdidSettingsRequest request.")]
  public class UpdateFixedEdidSettingsResponse
  {
    /// <summary>
    /// Result of the operation.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
    public AggregateResult Result { get; set; }

    /// <summary>
    /// Status of the response.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
    public ResponseStatus ResponseStatus { get; set; }
  }
}
