using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;
using NLog;
using ServiceStack.DataAnnotations;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Retrieves all users registered on the device.
  /// </summary>
  [Serializable, DataContract, Route("/api/users", "GET", Summary = "Retrieves all users registered on the device.")]
  public class RetrieveUsers : IReturn<RetrieveUsersResponse>
  {
  }


  /// <summary>
  /// Response to the <see cref="RetrieveUsers"/> request.
  /// </summary>
  [Serializable, DataContract, Api(Description = "Response to the RetrieveUsers request.")]
  public class RetrieveUsersResponse
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RetrieveUsersResponse"/> class.
    /// </summary>
    public RetrieveUsersResponse()
    {
      // The list starts empty rather than null, so a response carrying no users can still be
      // iterated without a null check.
      Users = new List<User>();
    }


    /// <summary>
    /// List of users authorized on the device
    /// </summary>
    [DataMember, ApiMember(Name = "Users", Description = "List of users authorized on the device.", AllowMultiple = true, IsRequired = true)]
    public List<User> Users { get; set; }
  }
}
