using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;
using NLog;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Changes the device time.
  /// </summary>
  [DataContract]
  [Route("/api/time", "PUT", Summary = "Changes the device time.")]
  public class TimeRequest : IReturn<ResultResponse>
  {
    /// <summary>
    /// Default constructor.
    /// </summary>
    public TimeRequest()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeRequest"/> class specifying the <paramref name="time"/>.
    /// </summary>
    /// <param name="time"></param>
    public TimeRequest(SystemTime time)
      : this()
    {
      // The constructor chains to the default constructor first, so any setup added there also
      // applies here. The time is stored as given, and null is not rejected.
      Time = time;
    }

    /// <summary>
    /// Device time.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Time", Description = "Device time", IsRequired = true)]
    public SystemTime Time { get; set; }
  }
}
