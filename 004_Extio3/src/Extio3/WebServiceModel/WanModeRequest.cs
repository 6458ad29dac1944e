using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;
using ServiceStack.DataAnnotations;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Requests a receiver to go in (or leave) WAN mode, that is to connect to the transmitter using its IP address rather the network discovery.
  /// </summary>
  [DataContract, Serializable, Exclude(Feature.All), Route("/api/operation/rx/wan", "PUT")]
  public class WanModeRequest : IReturn<AggregateResultResponse>
  {
    /// <summary>
    /// Indicates whether the WAN mode is to be enabled or disabled.
    /// </summary>
    [DataMember]
    public bool EnableWanMode { get; set; }
  }
}
