using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;
using NLog;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Get the local console input source.
  /// </summary>
  [RouteAttribute("/api/context/settings/tx/local_console/input_source", "GET", Summary = "Get the local console input source.")]
  public class RetrieveLocalConsoleInputSelectionRequest : IReturn<LocalConsoleInputSelectionResponse>
  {
  }


  /// <summary>
  /// Set or get the local console input source.
  /// </summary>
  [RouteAttribute("/api/context/settings/tx/local_console/input_source", "PUT", Summary = "Set or get the local console input source.")]
  public class UpdateLocalConsoleInputSelectionRequest : IReturn<LocalConsoleInputSelectionResponse>
  {
    /// <summary>
    /// Gets or sets the input source of the local console
    /// </summary>
    [DataMember]
    [ApiMember(Name = "LocalConsoleInputSource", Description = "Source of the local console input.", IsRequired = true)]
    [ApiAllowableValues("LocalConsoleInputSource", typeof(LocalConsoleInputSourceId))]
    public LocalConsoleInputSourceId LocalConsoleInputSource { get; set; }
  }
}
