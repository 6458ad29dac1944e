using System.Collections.Generic;
using ServiceStack;
using ServiceStack.DataAnnotations;
using System;
using System.Runtime.Serialization;
using Extio3.Types;

namespace Extio3.WebServiceModel
{
    /// <summary>
    /// PUT body carrying one local logging configuration. Feature.All excludes this DTO from every
    /// ServiceStack feature, so it never appears in generated metadata, docs or client code.
    /// </summary>
    [Serializable]
    [Route("/api/command/syslog/local", HttpMethods.Put)]
    [DataContract]
    [Exclude(Feature.All)]
    public class LocalSyslogConfigurationRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Settings detailing the logging behavior.
        /// </summary>
        [DataMember]
        public LocalSyslogConfiguration Configuration { get; set; }
    }

    /// <summary>
    /// PUT body carrying one remote logging configuration. It is excluded from every ServiceStack
    /// feature, like the local variant.
    /// </summary>
    [Serializable]
    [Route("/api/command/syslog/remote", HttpMethods.Put)]
    [DataContract]
    [Exclude(Feature.All)]
    public class RemoteSyslogConfigurationRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Settings detailing the remote logging behavior.
        /// </summary>
        [DataMember]
        public RemoteSyslogConfiguration Configuration { get; set; }
    }

    /// <summary>
    /// Batch form of the local PUT. It returns an AggregateResultResponse rather than a single
    /// ResultResponse, so each configuration in the collection can report its own outcome.
    /// </summary>
    [Serializable]
    [Route("/api/command/syslog/local/processes", HttpMethods.Put)]
    [DataContract]
    [Exclude(Feature.All)]
    public class LocalSyslogConfigurationsRequest : IReturn<AggregateResultResponse>
    {
        /// <summary>
        /// Settings detailing the local logging behavior for all processes.
        /// </summary>
        [DataMember]
        public IEnumerable<LocalSyslogConfiguration> Configurations { get; set; }
    }

    /// <summary>
    /// Batch form of the remote PUT. Its route differs from the single-item route only by the
    /// trailing "/processes" segment.
    /// </summary>
    [Serializable]
    [Route("/api/command/syslog/remote/processes", HttpMethods.Put)]
    [DataContract]
    [Exclude(Feature.All)]
    public class RemoteSyslogConfigurationsRequest : IReturn<AggregateResultResponse>
    {
        /// <summary>
        /// Settings detailing the remote logging behavior for all processes.
        /// </summary>
        [DataMember]
        public IEnumerable<RemoteSyslogConfiguration> Configurations { get; set; }
    }

    /// <summary>
    /// Unlike the other requests in this file, this one carries no [Serializable] attribute. The
    /// response type is the configuration itself, with no ResponseStatus wrapper, so errors cannot
    /// travel inside the returned body.
    /// </summary>
    [Route("/api/command/syslog/local", HttpMethods.Get)]
    [DataContract]
    [Exclude(Feature.All)]
    public class GetLocalSyslogConfigurationRequest : IReturn<LocalSyslogConfiguration>
    {
        /// <summary>
        /// Process for which to obtain the local logging settings.
        /// </summary>
        [DataMember]
        public DeviceProcess Process { get; set; }
    }

    /// <summary>
    /// Shares its path with the remote PUT and is told apart only by the HTTP method. The process
    /// selects which configuration is returned.
    /// </summary>
    [Serializable]
    [Route("/api/command/syslog/remote", HttpMethods.Get)]
    [DataContract]
    [Exclude(Feature.All)]
    public class GetRemoteSyslogConfigurationRequest : IReturn<RemoteSyslogConfiguration>
    {
        /// <summary>
        /// Process for which to get the remote logging behavior.
        /// </summary>
        [DataMember]
        public DeviceProcess Process { get; set; }
    }

    /// <summary>
    /// Has no parameters and fetches the remote configuration of every process. It is the read
    /// counterpart of RemoteSyslogConfigurationsRequest.
    /// </summary>
    [Serializable]
    [Route("/api/command/syslog/remote/processes", HttpMethods.Get)]
    [DataContract]
    [Exclude(Feature.All)]
    public class GetAllRemoteSyslogConfigurationsRequest : IReturn<GetAllRemoteSyslogConfigurationsResponse>
    {
    }

    /// <summary>
    /// Response to the GetAllRemoteSyslogConfigurationsRequest request.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GetAllRemoteSyslogConfigurationsResponse
    {
        /// <summary>
        /// Settings detailing the remote log behaviors of all processes.
        /// </summary>
        [DataMember]
        public IEnumerable <RemoteSyslogConfiguration> Configurations { get; set; }

        /// <summary>
        /// Status of the response.
        /// </summary>
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
