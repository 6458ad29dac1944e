using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Updates the list of users allowed to log into the device (for a receiver) or connect to it (for a transmitter).
  /// </summary>
  [Serializable, DataContract, Route("/api/users", "PUT", Summary = "Updates the list of users allowed to log into the device (for a receiver) or connect to it (for a transmitter).")]
  public class UpdateUsersRequest : IReturn<UpdateUsersResponse>
  {
    /// <summary>
    /// The list of users to be added to the user list.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Users", Description = "List of user changes.", IsRequired = true, AllowMultiple = true)]
    public List<UserEdition> Users { get; set; }
  }

  /// <summary>
  /// Response to the <see cref="UpdateUsersRequest"/> request.
  /// </summary>
  [Serializable, DataContract, Api(Description = "Response to the UpdateUsersRequest request.")]
  public class UpdateUsersResponse
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateUsersResponse"/> class.
    /// </summary>
    public UpdateUsersResponse()
    {
      // The list starts empty rather than null, so the caller can enumerate the users after any
      // update without a null check, even when the device returned none.
      Users = new List<User>();
    }


    /// <summary>
    /// The list of users authorized on the device after the update operation.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Users", Description = "Users authorized on the device.", IsRequired = true, AllowMultiple = true)]
    public List<User> Users { get; set; }

    /// <summary>
    /// Result of the request.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Result", Description = "Aggregated results of the operation.", IsRequired = true)]
    public AggregateResult Result { get; set; }
  }
}
