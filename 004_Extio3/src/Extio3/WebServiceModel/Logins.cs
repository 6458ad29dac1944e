using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;
using NLog;

namespace Extio3.WebServiceModel
{
  /// <summary>
  /// Remote log in a user
  /// </summary>
  [DataContract]
  [Serializable]
  [Route("/api/rx/remotelogin", Verbs = "POST, DELETE", Summary = "Remote log in a user")]
  public class RemoteLoginRequest : IReturn<RemoteLoginResponse>
  {
  }

  /// <summary>
  /// Response to the <see cref="RemoteLoginRequest"/> request.
  /// </summary>
  [DataContract]
  [Serializable]
  [Api(Description = "Response to the RemoteLoginRequest request.")]
  public class RemoteLoginResponse
  {
    /// <summary>
    /// Result of the operation.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
    public Result Result { get; set; }

    /// <summary>
    /// Status of the response.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
    public ResponseStatus ResponseStatus { get; set; }
  }

  /// <summary>
  /// Enables or disables automatic login
  /// </summary>
  [DataContract]
  [Serializable]
  [Route("/api/rx/autologin", "PUT", Summary = "Enables or disables automatic login")]
  public class UpdateAutomaticLoginUserRequest : IReturn<UpdateAutomaticLoginUserResponse>
  {
    /// <summary>
    /// Name of the user to login when configuring the receiver to login automatically.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "UserName", Description = "The name of the user to login automatically. Use 'null' or an empty string to disable automatic login.", IsRequired = true)]
    public string UserName { get; set; }

    /// <summary>
    /// Password of the user to login when configuring the receiver to login automatically.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Password", Description = "The password of the user to login automatically.", IsRequired = true)]
    public string Password { get; set; }
  }

  /// <summary>
  /// Response to the <see cref="UpdateAutomaticLoginUserRequest"/> request.
  /// </summary>
  [DataContract]
  [Serializable]
  [Api(Description = "Response to the UpdateAutomaticLoginUserRequest request.")]
  public class UpdateAutomaticLoginUserResponse
  {
    /// <summary>
    /// Name of the user to login when the requested change is effective.
    /// Set to 'null' or empty string when automatic login is disabled.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "UserName", Description = "Name of the user to be logged in automatically at startup. Set to 'null' or empty string when automatic login is disabled.", IsRequired = true)]
    public string UserName { get; set; }

    /// <summary>
    /// Result of the operation.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
    public Result Result { get; set; }

    /// <summary>
    /// Status of the response.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
    public ResponseStatus ResponseStatus { get; set; }
  }
}
