/*
 * Declares the request and response contracts for setting a device debug control string: a POST to
 * the route carries the string, and the reply returns one Result.
 */
using System;
using System.Runtime.Serialization;
using Extio3.Types;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Extio3.WebServiceModel
{
	[Serializable]
	[DataContract]
	[Route("/api/command/DebugControlString", "POST", Summary = "Creates a new debug configuration.")]
	public class ConfigureDebugControlRequest : IReturn<ConfigureDebugControlResponse>
	{
		/// <summary>
		/// Only members marked DataMember are serialized, because the class carries DataContract.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ControlString", Description = "Debug control string.", IsRequired = true)]
		public string ControlString { get; set; }
	}

	[Serializable]
	[DataContract]
	[Api(Description = "Response to the ConfigureDebugControlRequest request.")]
    public class ConfigureDebugControlResponse
    {
        [DataMember]
        [ApiMember(Name = "Result", Description = "Result of the operation.", IsRequired = true)]
        public Result Result { get; set; }
    }
}
