using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;
using NLog;
using ServiceStack.DataAnnotations;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Retrieves the permissions and role of the authenticated user on the device.
  /// </summary>
  [Serializable, DataContract, Route("/api/users/user/access", "GET", Summary = "Retrieves the permissions and role of the authenticated user on the device.")]
  public class RetrieveUserAccessRequest : IReturn<RetrieveUserAccessResponse>
  {
  }


  /// <summary>
  /// Response to the <see cref="RetrieveUserAccessRequest"/> request.
  /// </summary>
  [Serializable]
  [DataContract]
  [Api(Description = "Response to the RetrieveUserAccessRequest request.")]
  public class RetrieveUserAccessResponse
  {
    /// <summary>
    /// Indicates whether the authenticated user belongs to the 'Admin' role.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "IsAdmin", Description = "Indicates whether the user has the 'Admin' role.", IsRequired = true)]
    public bool IsAdmin { get; set; }

    /// <summary>
    /// Indicates whether the authenticated user belongs to the 'Default Admin' role.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "IsDefaultAdmin", Description = "Indicates whether the user has the 'Default Admin' role.", IsRequired = true)]
    public bool IsDefaultAdmin { get; set; }

    /// <summary>
    /// Indicates whether the authenticated user is authorized on the device.
    /// </summary>
    [DataMember(IsRequired = false)]
    [ApiMember(Name = "IsAuthorized", Description = "Indicates whether the user is authorized on the device.", IsRequired = false)]
    public bool IsAuthorized { get; set; }


    /// <summary>
    /// Indicates username exactly as stored on the device user database.
    /// </summary>
    [DataMember(IsRequired = false)]
    [ApiMember(Name = "ExactUserName", Description = "Indicates the username exactly as stored on the device's user database.", IsRequired = false)]
    public string ExactUserName { get; set; }
  }
}
