/*
 * Response DTO for connection-related requests such as ModifyConnectionRequest. It holds the
 * device Context after processing, the AggregateResult of the operation, and a ResponseStatus that
 * carries error details when the call fails.
 */
using Extio3.Types;
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace Extio3.WebServiceModel
{
    [ServiceStack.Api("Response to a connection-related request.")]
    [DataContract]
    [Serializable]
    public class ConnectionResponse
    {
        [ServiceStack.ApiMember( Name = "Context", Description = "The device context once the connection-related request is processed.", IsRequired = true )]
        [DataMember]
        public Context Context { get; set; }

        [ServiceStack.ApiMember( Name = "Result", Description = "Results accumulated while performing the operation.", IsRequired = true )]
       
        [DataMember]
        public AggregateResult Result { get; set; }

        [ServiceStack.ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
