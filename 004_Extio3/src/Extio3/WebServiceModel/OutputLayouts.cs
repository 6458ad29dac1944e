/*
 * DTOs for reading a receiver's display output layout regions, either every layout at once or one
 * layout chosen by its ID in the URL. Both responses carry the region data alongside an
 * AggregateResult and a ResponseStatus, which a client checks before using the regions. The
 * response classes are declared before the request classes that name them through IReturn<T>,
 * which C# allows within a namespace.
 */
using Extio3.Types;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Extio3.WebServiceModel
{
    [ServiceStack.Api("Response to RetrieveAllDisplayOutputLayoutRegionsRequest")]
    [DataContract]
    [Serializable]
    public class RetrieveAllDisplayOutputLayoutRegionsResponse
    {
        /// <summary>
        /// Holds one DisplayOutputLayoutRegions entry per layout, each with the same shape the
        /// single-layout response returns.
        /// </summary>
        [ServiceStack.ApiMember(Name = "AllDisplayOutputLayoutRegions", Description = "The list of all display output regions.", IsRequired = true, AllowMultiple = true)]
        
        [DataMember]
        public List<DisplayOutputLayoutRegions> AllDisplayOutputLayoutRegions { get; set; }

        [ApiMember( Name = "Result", Description = "Detailed results of the operation.", IsRequired = true )]
        [DataMember]
        public AggregateResult Result { get; set; }

        [ServiceStack.ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    [ServiceStack.Api( "Response to the RetrieveAllLanguagesAndKeyboardsRequest" )]
    [DataContract]
    [Serializable]
    public class RetrieveDisplayOutputLayoutRegionsResponse
    {
        /// <summary>
        /// A single object rather than a list, because the request names exactly one layout.
        /// </summary>
        [ApiMember( Name = "DisplayOutputLayoutRegions", Description = "The requested display output regions.", IsRequired = true )]
        
        [DataMember]
        public DisplayOutputLayoutRegions DisplayOutputLayoutRegions { get; set; }

        [ApiMember( Name = "Result", Description = "Detailed results of the operation.", IsRequired = true )]
        [DataMember]
        public AggregateResult Result { get; set; }

        [ServiceStack.ApiMember( Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true )]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Has no members, since a GET on this route with no ID asks for every layout.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route( "/api/rx/output_layouts", "GET", Summary = "Retrieves the list of all display output layout regions." )]
    public class RetrieveAllDisplayOutputLayoutRegionsRequest : IReturn<RetrieveAllDisplayOutputLayoutRegionsResponse>
    { }

    [DataContract]
    [Serializable]
    [Route( "/api/rx/output_layouts/{LayoutId}", "GET", Summary = "Retrieves the display layout output regions." )]
    public class RetrieveDisplayOutputLayoutRegionsRequest : IReturn<RetrieveDisplayOutputLayoutRegionsResponse>
    {
        /// <summary>
        /// Filled from {LayoutId} in the route, so GET /api/rx/output_layouts/3 sets LayoutId to 3.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember( Name = "LayoutId", Description = "The ID of the requested layout.", IsRequired = true )]
        public int LayoutId { get; set; }
    }
}
