/*
 * Defines the POST request that asks the device to reboot and the ResultResponse it returns. That
 * response pairs a Types.Result with the ResponseStatus, where ServiceStack reports errors.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace Extio3.WebServiceModel
{
    [Serializable]
    [Api(Description = "Response to a request.")]
    [DataContract]
    public class ResultResponse
    {
        [ApiMember(Name = nameof(Result), Description = "Result of the operation.", IsRequired = true)]
        [DataMember]
        public Types.Result Result { get; set; }

        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Has no members, so the POST to this route alone triggers the reboot, and IReturn ties it to
    /// ResultResponse for typed clients.
    /// </summary>
    [Serializable]
    [Route("/api/command/reboot", HttpMethods.Post, Summary = "Reboots the device.")]
    [DataContract]
    public class RebootRequest : IReturn<ResultResponse>
    {
    }
}
