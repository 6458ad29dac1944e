/*
 * Request and response DTOs for thumbnail previews of a device's input ports, fetched either for
 * one port named in the URL or for all ports at once. Both requests take a MinimizeData flag that
 * asks for a thumbnail type in place of predefined images, while actual thumbnails are still
 * returned.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;
using System.Collections.Generic;

namespace Extio3.WebServiceModel
{
	//ThumbnailRequests

	[DataContract]
	[Serializable]
	[Route( "/api/thumbnails/{PortIndex}", "GET", Summary = "Retrieves the thumbnail of the device." )]
	public class RetrieveThumbnailRequest : IReturn<RetrieveThumbnailResponse>
	{
		/// <summary>
		/// Bound from {PortIndex} in the route, so GET /api/thumbnails/2 sets PortIndex to 2. A
		/// non-numeric segment cannot bind to this int.
		/// </summary>
		[ServiceStack.ApiMember( Name = "PortIndex", Description = "The input port index whose thumbnail preview is requested.", IsRequired = true )]
		[DataMember]
		public int PortIndex { get; set; }

		/// <summary>
		/// Not part of the route, so on a GET it comes from the query string, as in
		/// ?MinimizeData=true. When omitted it is false, and predefined images are sent in full.
		/// </summary>
		[ServiceStack.ApiMember( Name = "MinimizeData", Description = "Indicates whether the thumbnail type is returned in place of predefined thumbnail images (actual thumbnails are still returned).", IsRequired = false )]
		[DataMember]
		public bool MinimizeData { get; set; }
	}

	[ServiceStack.Api( "Response to the RetrieveThumbnailRequest" )]
	[DataContract]
	[Serializable]
	public class RetrieveThumbnailResponse
	{
		[ServiceStack.ApiMember( Name = "Thumbnail", Description = "The thumbnail preview from the requested transmitter input port.", IsRequired = true )]
		[DataMember]
		public ImageFileContent Thumbnail { get; set; }
	}

	[DataContract]
	[Serializable]
	[Route( "/api/thumbnails", "GET", Summary = "Retrieves all thumbnail previews from the transmitter input ports." )]
	public class RetrieveAllThumbnailsRequest : IReturn<RetrieveAllThumbnailsResponse>
	{
		[ServiceStack.ApiMember( Name = "MinimizeData", Description = "Indicates whether the predefined thumbnails are not included and replaced by the corresponding ThumbnailType.", IsRequired = false )]
		[DataMember]
		public bool MinimizeData { get; set; }
	}

	[ServiceStack.Api( "Response to the RetrieveAllThumbnailsRequest" )]
	[DataContract]
	[Serializable]
	public class RetrieveAllThumbnailsResponse
	{
		/// <summary>
		/// Keyed by the same port index the single-thumbnail route takes. In JSON the int keys
		/// become string property names.
		/// </summary>
		[ServiceStack.ApiMember( Name = "ThumbnailsByPortIndex", Description = "The thumbnails.", IsRequired = true )]
		
		[DataMember]
		public Dictionary<int, ImageFileContent> ThumbnailsByPortIndex { get; set; }
	}
}
