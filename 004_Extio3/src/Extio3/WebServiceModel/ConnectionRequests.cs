/*
 * ServiceStack DTOs for a receiver's commands to connect to, disconnect from and switch between
 * transmitters, plus the transmitter board identification toggle and creation of the first
 * administrator. Connect and disconnect share /api/rx/connect and are told apart by PUT versus
 * DELETE. Each returns its own response class carrying the device Context after processing, an
 * AggregateResult of accumulated results and a ResponseStatus. The switch request reads its target
 * from the URL and returns ConnectionResponse. One internal point-to-point request is excluded
 * from ServiceStack features.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
	[ServiceStack.Api( "Response to the CreateConnectionToTx request." )]
	[DataContract]
	[Serializable]
	public class CreateConnectionToTxResponse
	{
		/// <summary>
		/// Holds the device state after the connection request was processed, so a client can read
		/// the new state without a second request.
		/// </summary>
		[ApiMember( Name = "Context", Description = "The device context once the connection request is processed.", IsRequired = true )]
		[DataMember]
		public Context Context { get; set; }

		[ApiMember( Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true )]
		[DataMember]
		public AggregateResult Result { get; set; }

		/// <summary>
		/// Under ServiceStack's convention, when the service throws, the framework fills this
		/// property with the error code and message.
		/// </summary>
		[ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
		[DataMember]
		public ResponseStatus ResponseStatus { get; set; }
	}

	/// <summary>
	/// Has the same three members as CreateConnectionToTxResponse and ConnectionResponse. Keeping
	/// them as separate classes lets each request's IReturn name its own response type.
	/// </summary>
	[ServiceStack.Api("Response to the DeleteConnectionToTx request.")]
	[DataContract]
	[Serializable]
	public class DeleteConnectionToTxResponse
	{
		[ApiMember( Name = "Context", Description = "Device context once the operation is completed.", IsRequired = true )]
		[DataMember]
		public Context Context { get; set; }

		[ApiMember( Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true )]
		[DataMember]
		public AggregateResult Result { get; set; }

		[ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
		[DataMember]
		public ResponseStatus ResponseStatus { get; set; }
	}

	//---------------------------------------------------------
	//Boards
	//---------------------------------------------------------

	[DataContract]
	[Serializable]
	[Route( "/api/tx/identify_mode", "DELETE", Summary = "Deactivates identification mode on a transmitter board (card)." )]
	public class DisableBoardIdentificationModeRequest : IReturn<ResultResponse>
	{ }

	/// <summary>
	/// Shares /api/tx/identify_mode with DisableBoardIdentificationModeRequest: PUT turns the mode
	/// on and DELETE turns it off, with no body in either case.
	/// </summary>
	[DataContract]
	[Serializable]
	[Route( "/api/tx/identify_mode", "PUT", Summary = "Activates identification mode on a transmitter board (card)." )]
	public class EnableBoardIdentificationModeRequest : IReturn<ResultResponse>
	{ }

	//---------------------------------------------------------
	//Users
	//---------------------------------------------------------

	[DataContract]
	[Serializable]
	[Route("/api/users/firstadmin", "PUT", Summary = "Creates the first non-default user. This user implicitly has administrative rights on the device.")]
	public class CreateFirstAdminUserRequest : IReturn<AggregateResult>
	{
        /// <summary>
        /// Required only in the API metadata, and this DTO does no checking of empty or duplicate
        /// names. Unlike most requests here, the class returns a bare AggregateResult rather than a
        /// wrapper with a ResponseStatus.
        /// </summary>
        [ServiceStack.ApiMember( Name = "UserName", Description = "Name of the new user.", IsRequired = true )]
		[DataMember]
		public string UserName { get; set; }

		[ServiceStack.ApiMember( Name = "Password", Description = "Password of the new user.", IsRequired = true )]
		[DataMember]
        public string Password { get; set; }
    }

	//---------------------------------------------------------
	//Connection requests
	//---------------------------------------------------------

	/// <summary>
	/// Request the connection to a specific transmitter.
	/// </summary>
	[Route("/api/rx/connect", "PUT", Summary = "Instructs the receiver to connect to a specific transmitter.")]
	[DataContract]
    [Serializable]
	public class CreateConnectionToTx : IReturn<CreateConnectionToTxResponse>
	{
		/// <summary>
		/// Address and SerialNumber are both required for a connect, so the receiver gets the
		/// transmitter's network location and its identity in one request.
		/// </summary>
		[ApiMember( Name = "Address", Description = "IP address of the transmitter.", IsRequired = true )]
		[DataMember]
		public string Address { get; set; }

		[ApiMember( Name = "SerialNumber", Description = "Serial number of the transmitter.", IsRequired = true )]
		[DataMember]
		public string SerialNumber { get; set; }
	}

	/// <summary>
	/// Request the disconnection from a specific transmitter.
	/// </summary>
	[Route("/api/rx/connect", "DELETE", Summary = "Instructs the receiver to disconnect from a specific transmitter.")]
	[DataContract]
	[Serializable]
	public class DeleteConnectionToTx : IReturn<DeleteConnectionToTxResponse>
	{
		/// <summary>
		/// Obsolete makes the compiler warn wherever code reads or sets Address. The DataMember
		/// attribute keeps the property in the wire format, so requests that still send it continue
		/// to deserialize.
		/// </summary>
		[Obsolete( "No more necessary." )]
		[ApiMember( Name = "Address", Description = "IP address of the transmitter.", IsRequired = true )]
		[DataMember]
		public string Address { get; set; }

		/// <summary>
		/// With Address obsolete, SerialNumber is the remaining identifier of the transmitter to
		/// disconnect.
		/// </summary>
		[ApiMember( Name = "SerialNumber", Description = "Serial number of the transmitter.", IsRequired = true )]
		[DataMember]
		public string SerialNumber { get; set; }
	}


	/// <summary>
	/// ServiceStack binds {ConnectionId} from the URL path into the property, so a PUT to
	/// /api/rx/connect/switch/42 sets ConnectionId to "42".
	/// </summary>
	[DataContract]
	[Serializable]
	[Route( "/api/rx/connect/switch/{ConnectionId}", "PUT", Summary = "Modifies the connection of the receiver from an already-connected transmitter to another transmitter." )]
	public class ModifyConnectionRequest : IReturn<ConnectionResponse>
	{
		/// <summary>
		/// A string, because per its description it holds either a transmitter Uuid or an
		/// aggregation ID.
		/// </summary>
		[ApiMember( Name = "ConnectionId", Description = "For connections to a transmitter, specfies the Uuid, and for connections to an aggregation, specifies the aggregation ID.", IsRequired = true )]
		[DataMember]
		public string ConnectionId { get; set; }
	}

	/// <summary>
	/// Request for a switch to point-to-point.
	/// </summary>
	[Exclude( Feature.All )]
	[Route("/api_internal/point_to_point", "PUT")]
	[DataContract]
	[Serializable]
	public class SwitchToPointToPointRequest : IReturn<AggregateResultResponse>
	{ }
}
