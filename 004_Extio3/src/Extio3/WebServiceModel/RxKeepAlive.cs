using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;
using ServiceStack.DataAnnotations;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Request send by an exceiver to maintain the connection status with a transmitter
  /// </summary>
  [Serializable, DataContract, Route("/api/keepalive", "POST"), Exclude(Feature.All)]
  public class RxKeepAliveRequest : IReturn<RxKeepAliveResponse>
  {
    /// <summary>
    /// Uuid sent by the receiver when requesting the connection to the transmitter
    /// </summary>
    [DataMember]
    public string RxUuid { get; set; }
  }


  /// <summary>
  /// Response returned by the transmitter to the receiver that requested the connection.
  /// </summary>
  [Serializable, DataContract]
  public class RxKeepAliveResponse
  {
    /// <summary>
    /// Indicates what the receciver should do once it receives the keep alive respose
    /// </summary>
    [DataMember]
    public KeepAliveAction ActionRequested { get; set; }
  }
}
