using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Extio3.WebServiceModel
{
    /// <summary>
    /// SubPath fills the {SubPath} route segment. Because it is a single segment, a value
    /// containing '/' needs encoding or it will not match this route.
    /// </summary>
    [Serializable]
    [Route("/api/command/files/{SubPath}", HttpMethods.Get, Summary = "Retrieves the list of publicly accessible files located under the specified sub-path.")]
    [DataContract]
    public class GetFileListRequest : IReturn<GetFileListResponse>
    {
        /// <summary>
        /// Sub path where the files are located.
        /// </summary>
        [ApiMember(Name = nameof(SubPath), Description = "Sub path where the files are located.", IsRequired = true)]
        [DataMember]
        public string SubPath { get; set; }
    }

    /// <summary>
    /// The Files tuple order is path, last-modified time, size. The text description lists size
    /// before date, but the type is what governs the order.
    /// </summary>
    [Serializable]
    [Api(Description = "Response to the GetFileListRequest request.")]
    [DataContract]
    public class GetFileListResponse
    {
        /// <summary>
        /// Files is initialised so that an empty result serialises as an empty list rather than
        /// null, and callers can enumerate it without a null check.
        /// </summary>
        public GetFileListResponse()
        {
            Files = new List<Tuple<string, DateTime, long>>();
        }

        /// <summary>
        /// Sub path where the files are located.
        /// </summary>
        [ApiMember(Name = nameof(SubPath), Description = "Sub path where the files are located.", IsRequired = true)]
        [DataMember]
        public string SubPath { get; set; }

        /// <summary>
        /// List of files containg the file path, size, and last modified date of each file.
        /// </summary>
        [ApiMember(Name = nameof(Files), Description = "List of files containg the file path, size, and last modified date of each file.", IsRequired = true, AllowMultiple = true)]
        [DataMember]
        public List<Tuple<string, DateTime, long>> Files { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
