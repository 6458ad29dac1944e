using System.Runtime.Serialization;
using ServiceStack;
using System;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Adds a new user to the user list on the device.
  /// </summary>
  [Serializable, DataContract, Route("/api/users/{Name}", "PUT", Summary = "Adds a new user to the user list on the device.")]
  public class UserRequest : IReturn<Result>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UserRequest"/> class.
    /// </summary>
    public UserRequest()
    {
      // The name starts as an empty string rather than null, so code reading Name before it is
      // assigned gets a string. The password is left unassigned and stays null until it is set.
      Name = string.Empty;
    }

    /// <summary>
    /// Name of the user to be added to the user list.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Name", Description = "Name of the new user.", IsRequired = true)]
    public string Name { get; set; }


    /// <summary>
    /// Password of the user to be added to the user list.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Password", Description = "Password of the new user", IsRequired = true)]
    public string Password { get; set; }


    /// <summary>
    /// Indicates whether the user to be created belongs to the 'Admin' role or not.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "IsAdmin", Description = "Indicates whether the user to be created has the 'Admin' role.", IsRequired = true)]
    public bool IsAdmin { get; set; }
  }
}
