/*
 * DTOs for log handling: creating a password-protected log package, clearing log file contents by
 * a deletion criterion, and an internal query for local syslog configurations that is kept out of
 * ServiceStack features.
 */
using System;
using System.Collections.Generic;
using ServiceStack;
using ServiceStack.DataAnnotations;
using System.Runtime.Serialization;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
    [DataContract]
    [Serializable]
    [Route("/api/command/create_log_package", "POST", Summary = "Creates a new log package for retrieval.")]
    public class CreateLogPackageRequest : IReturn<CreateLogPackageResponse>
    {
        [ApiMember(Name = "PackageType", Description = "Type of package to create.", IsRequired = true)]
        [ApiAllowableValues("PackageType", typeof(LogFileType))]
        [DataMember]
        public LogFileType PackageType { get; set; }

        /// <summary>
        /// The limit of 16 alphanumeric characters appears only in the description, and this DTO
        /// does not enforce it. ApiAllowableValues with typeof(string) names no fixed set of
        /// values.
        /// </summary>
        [ApiMember(Name = "PackagePassword", Description = "Password used to encrypt the log file. Restricted to up to 16 alphanumeric characters.", IsRequired = true)]
        [ApiAllowableValues("PackagePassword", typeof(string))]
        [DataMember]
        public string PackagePassword { get; set; }
    }

    [DataContract]
    [Serializable]
    [Route("/api/command/files/log_files", "DELETE", Summary = "Deletes the content of the existing log files.")]
    public class DeleteLogFilesRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// A single enum selects both how deletion happens and which files it affects, so one
        /// request covers every deletion mode.
        /// </summary>
        [ApiMember(Name = "Criteria", Description = "Indicates how deletion is to occur and what gets deleted.", IsRequired = true)]
        [ApiAllowableValues("Criteria", typeof(LogDeletionCriteria))]
        [DataMember]
        public LogDeletionCriteria Criteria { get; set; }
    }

	/// <summary>
	/// Exclude(Feature.All) keeps this DTO out of ServiceStack features such as the metadata pages.
	/// </summary>
	[Exclude( Feature.All )]
	[Route( "/api/command/syslog/local/processes", "GET" )]
	[DataContract]
	[Serializable]
	public class GetAllLocalSyslogConfigurationsRequest : IReturn<GetAllLocalSyslogConfigurationsResponse> {
	}

	[DataContract]
	[Serializable]
	public class GetAllLocalSyslogConfigurationsResponse 
	{
		/// <summary>
		/// Typed as IEnumerable, so the client gets a sequence to iterate, serialized as a JSON
		/// array.
		/// </summary>
		[DataMember]
		public IEnumerable<LocalSyslogConfiguration> Configurations { get; set; }
		[DataMember]
		public ResponseStatus ResponseStatus { get; set; }
	}
}
