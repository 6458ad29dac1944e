/*
 * Response DTO for reading the local console input selection, returning the chosen
 * LocalConsoleInputSourceId with the accumulated results and a ServiceStack ResponseStatus.
 */
using Extio3.Types;
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace Extio3.WebServiceModel
{
	[ServiceStack.Api( "Response to the LocalConsoleInputSelection GET request." )]
	[DataContract]
	[Serializable]
	public class LocalConsoleInputSelectionResponse
	{
		/// <summary>
		/// ApiAllowableValues lists the enum's members in the API metadata, so clients can see
		/// every valid source.
		/// </summary>
		[ApiMember( Name = "LocalConsoleInputSource", Description = "Source of the local console input.", IsRequired = true )]
		[ApiAllowableValues( "LocalConsoleInputSource", typeof(LocalConsoleInputSourceId) )]
		[DataMember]
		public LocalConsoleInputSourceId LocalConsoleInputSource { get; set; }

		[ApiMember( Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true )]
		[DataMember]
		public AggregateResult Result { get; set; }

		[ApiMember( Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true )]
		[DataMember]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
