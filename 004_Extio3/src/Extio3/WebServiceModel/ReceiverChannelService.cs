/*
 * Declares the request and response contracts a receiver exposes for connecting to transmitters or
 * aggregations and for listing, fetching, deleting and adding aggregation configurations. Each
 * request names its reply type through IReturn, and its Route attributes bind an HTTP verb and
 * path to it. Path placeholders such as {ConnectionId} and {AggregationId} are filled from the
 * property of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Extio3.Types;
using ServiceStack;
using ServiceStack.DataAnnotations;

namespace Extio3.WebServiceModel
{
	/// <summary>
	/// PUT and DELETE share one path, so the verb alone decides between connecting and
	/// disconnecting.
	/// </summary>
	[Serializable]
	[DataContract]
	[Route("/api/rx/connect/{ConnectionId}", "PUT", Summary = "Instructs the receiver to connect to a transmitter or an aggregation.")]
	[Route("/api/rx/connect/{ConnectionId}", "DELETE", Summary = "Instructs the receiver to disconnect from a transmitter or an aggregation.")]
	public class ConnectionRequest : IReturn<ConnectionResponse>
	{
		/// <summary>
		/// Holds either a transmitter Uuid or an aggregation ID, so the same value type serves both
		/// kinds of target.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ConnectionId", Description = "For connections to a transmitter, specfies the Uuid, and for connections to an aggregation, specifies the aggregation ID.", IsRequired = true)]
		public string ConnectionId { get; set; }
	}

	/// <summary>
	/// Both this request and the plain connection request take a target, but this one sends a full
	/// ConnectionMapping in the body instead of a single ID in the path.
	/// </summary>
	[Serializable]
	[DataContract]
	[Route("/api/rx/advanced_connect", "PUT", Summary = "Creates an advanced connection between the receiver and one or more transmitters.")]
	public class CreateAdvancedConnectionToTxRequest : IReturn<CreateConnectionToTxResponse>
	{
		[DataMember]
		[ApiMember(Name = "ConnectionMapping", Description = "Representation of the connection between the receiver and transmitters.", IsRequired = true)]
		public ConnectionMapping ConnectionMapping { get; set; }
	}

	[Serializable]
	[DataContract]
	[Route("/api/rx/aggregations", "GET", Summary = "Retrieves the list of aggregation configurations on a receiver.")]
	public class AggregationListingRequest : IReturn<AggregationListingResponse>
	{
		/// <summary>
		/// A newly constructed request starts as Detailed, so a caller that never sets it asks for
		/// detailed contents.
		/// </summary>
		[DataMember]
		public AggregationContentsRequestType AggregationContentType { get; set; } = AggregationContentsRequestType.Detailed;
	}

	[Serializable]
	[DataContract]
	[Api(Description = "Response to the AggregationListingRequest")]
    public class AggregationListingResponse
    {
        [DataMember]
        [ApiMember(Name = "Result", Description = "Detailed results of the operation.", IsRequired = true)]
        public AggregateResult Result { get; set; }

        /// <summary>
        /// Each summary entry is a pair of two strings rather than a full configuration object.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SummarizedList", Description = "List of aggregation configurations summary.", AllowMultiple = true, IsRequired=true)]
        public List<KeyValuePair<string, string>> SummarizedList { get; set; }

        /// <summary>
        /// Carries whole AggregationConfigDetails objects, unlike the string pairs in
        /// SummarizedList.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CompleteDetailsList", Description = "List of detailed aggregation configurations.", AllowMultiple =true, IsRequired =true)]
        public List<AggregationConfigDetails> CompleteDetailsList { get; set; }
    }

    /// <summary>
    /// GET and DELETE on the same path both map to this class and both expect an
    /// AggregationResponse.
    /// </summary>
    [Serializable]
    [DataContract]
    [Route("/api/rx/aggregations/{AggregationId}", "GET, DELETE", Summary = "Retrieves an aggregation configuration on a receiver.", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
    public class AggregationRequest : IReturn<AggregationResponse>
    {
		[DataMember]
		[ApiMember(Name = "AggregationId", Description = "Identifier of the aggregation configuration.", IsRequired = true)]
        public string AggregationId { get; set; }
    }

	[Serializable]
	[DataContract]
	[Route("/api/rx/aggregations/{AggregationId}", "POST", Summary = "Retrieves an aggregation configuration on a receiver.", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.")]
	public class AddAggregationRequest : IReturn<ResultResponse>
    {
		/// <summary>
		/// The POST path also holds {AggregationId}, so the path segment fills this property.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "AggregationId", Description = "Identifier of the aggregation configuration to retrieve.", IsRequired = true)]
		public string AggregationId { get; set; }

		[DataMember]
		[ApiMember(Name = "Name", Description = "Name of the aggregation configuration.", IsRequired = true)]
		public string Name { get; set; }

        /// <summary>
        /// Supplies the ConnectionMapping that the aggregation stores under AggregationId and Name.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Mapping", Description = "The connection mapping of the aggregated configuration to update.", IsRequired = true)]
		public ConnectionMapping Mapping { get; set; }
    }

	/// <summary>
	/// Pairs the accumulated AggregateResult with a ServiceStack ResponseStatus.
	/// </summary>
	[Serializable]
	[DataContract]
	[Api(Description = "Response holding the results accumulated while processing the request.")]
	public class AggregateResultResponse
	{
        [DataMember]
        [ApiMember(Name = "AggregateResult", Description = "Results accumulated during the operation.", IsRequired = true)]
        public AggregateResult AggregateResult { get; set; }

        /// <summary>
        /// By ServiceStack convention, a response DTO with a ResponseStatus property receives error
        /// details there when the service fails.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
