using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Modifies the connection of the receiver from an already-connected transmitter to another transmitter.
  /// </summary>
  [DataContract, Serializable, Route("/api/rx/connect/switch", "PUT", Summary = "Modifies the connection of the receiver from an already-connected transmitter to another transmitter.")]
  public class ModifyConnectionToTx : IReturn<ModifyConnectionToTxResponse>
  {
    /// <summary>
    /// IP address of the transmitter to connect to.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Address", Description = "IP address of the new transmitter.", IsRequired = true)]
    public string Address { get; set; }

    /// <summary>
    /// Serial number of the transmitter to connect to.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "SerialNumber", Description = "Serial number of the new transmitter.", IsRequired = true)]
    public string SerialNumber { get; set; }
  }


  /// <summary>
  /// Response to the <see cref="ModifyConnectionToTx"/> request.
  /// </summary>
  [DataContract, Serializable, Api(Description = "Response to the ModifyConnectionToTx request.")]
  public class ModifyConnectionToTxResponse
  {
    /// <summary>
    /// Device context once the connection change is processed.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Context", Description = "Device context once the connection change is processed.", IsRequired = true)]
    public Context Context { get; set; }


    /// <summary>
    /// Aggregate result of the operation
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Result", Description = "Aggregate result of the operation", IsRequired = true)]
    public AggregateResult Result { get; set; }

    /// <summary>
    /// Status of the response.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
    public ResponseStatus ResponseStatus { get; set; }
  }
}
