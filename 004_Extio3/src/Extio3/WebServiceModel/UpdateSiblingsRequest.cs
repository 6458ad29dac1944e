using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// The list of siblings
  /// </summary>
  [Serializable, DataContract, Route("/api/siblings", Verbs = "POST, DELETE", Summary = "The list of siblings")]
  public class UpdateSiblingsRequest : IReturn<ResultResponse>
  {


    /// <summary>
    /// The device type of the siblings.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "SiblingsType", Description = "Device type of siblings.", IsRequired = true)]
    public DeviceType SiblingsType { get; set; }

    /// <summary>
    /// The siblings.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Siblings", Description = "List of serial numbers of siblings units.", IsRequired = true, AllowMultiple = true)]
    public HashSet<string> Siblings { get; set; } = new HashSet<string>();
  }
}
