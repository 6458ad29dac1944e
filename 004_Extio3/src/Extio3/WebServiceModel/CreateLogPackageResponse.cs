/*
 * Response DTO for CreateLogPackageRequest that lists the created packages, each with a relative
 * URL the client fetches later with HTTP GET, plus a ResponseStatus for errors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
    [Api("Response to the CreateLogPackageRequest request.")]
    [DataContract]
    [Serializable]
    public class CreateLogPackageResponse
    {
        /// <summary>
        /// Starting with an empty list means code that adds package details never meets a null. A
        /// response built with no packages serializes as an empty array rather than as null.
        /// </summary>
        public CreateLogPackageResponse()
        {
            PackagesDetails = new List<PackageDetails>();
        }

        [ApiMember(Name = "PackagesDetails", Description = "List containing the details of the package created. Each package detail contains the relative URL where the package can be retrieved via HTTP GET.", AllowMultiple = true, IsRequired = true)]
        [DataMember]
        public List<PackageDetails> PackagesDetails { get; set; }

        [ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
