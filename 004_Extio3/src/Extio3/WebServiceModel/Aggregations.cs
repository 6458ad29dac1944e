/*
 * Request and response DTOs for a receiver's aggregation configurations and its list of languages
 * and keyboards, used by ServiceStack. Each request class is bound to a path and HTTP verb by its
 * Route attribute, and its IReturn<T> tells typed clients which response class to deserialize. The
 * four write requests answer with ResultResponse, and only the replace request carries a body, a
 * list of AggregationConfigDetails. The read requests return lists, or a per-user dictionary, of
 * detail types from Extio3.Types. Because each class is a DataContract, only members marked
 * DataMember go on the wire.
 */
using Extio3.Types;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Extio3.WebServiceModel
{
    /// <summary>
    /// Has no members, because the DELETE verb on this path is the whole command. The Notes warn
    /// that the device applies it after responding, so a client that reads back at once may still
    /// see the old configurations.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route( "/api/rx/aggregations", "DELETE",Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.",
        Summary                                     = "Deletes all aggregation configurations on a receiver." )]
    public class DeleteAllAggregationsRequest : IReturn<ResultResponse>
    { }

    /// <summary>
    /// Uses the same path as DeleteAllAggregationsRequest, and ServiceStack chooses between the two
    /// classes by the verb, PUT or DELETE.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route( "/api/rx/aggregations", "PUT", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.",
        Summary                                  = "Replaces all aggregation configurations on a receiver." )]
    public class ReplaceAllAggregationsRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// The list is required only in the API metadata, and this class does not reject a null or
        /// empty list. What an empty list does is up to the service that handles the request.
        /// </summary>
        [ServiceStack.ApiMember(Name = "AggregationsList", Description = "List of aggregation configurations.", IsRequired = true, AllowMultiple = true)]
        [DataMember]
        public List<AggregationConfigDetails> AggregationsList { get; set; }
    }

    /// <summary>
    /// Targets local_aggregations, the per-user set that RetrieveLocalAggregationsRequest reads,
    /// not the shared set under /api/rx/aggregations.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route( "/api/rx/local_aggregations", "DELETE", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.",
        Summary                                            = "Deletes all local aggregation configurations on a receiver." )]
    public class DeleteAllLocalAggregationsRequest : IReturn<ResultResponse>
    { }

    /// <summary>
    /// The literal segment migrateall keeps this PUT apart from ReplaceAllAggregationsRequest's PUT
    /// on the parent path.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route( "/api/rx/aggregations/migrateall", "PUT", Notes = "The execution of this request on the device is not immediate and won't be reflected immediately after the response is received.",
        Summary                                                 = "Migrates user saved aggregation configurations to new location, making them visible by all." )]
    public class MigrateAggregationsRequest : IReturn<ResultResponse>
    { }

    [DataContract]
    [Serializable]
    [Route( "/api/rx/languages_and_keyboards", "GET", Summary = "Retrieves the list of languages available on a receiver for the OSD and the keyboards." )]
    public class RetrieveAllLanguagesAndKeyboardsRequest : IReturn<RetrieveAllLanguagesAndKeyboardsResponse>
    { }

    [ServiceStack.Api( "Response to the RetrieveAllLanguagesAndKeyboardsRequest" )]
    [DataContract]
    [Serializable]
    public class RetrieveAllLanguagesAndKeyboardsResponse
    {
        /// <summary>
        /// The available languages for the OSD.
        /// </summary>
        [ServiceStack.ApiMember( Name        = "AvailableLanguages", Description = "List of available languages for the OSD.", AllowMultiple = true,
            IsRequired                       = true )]
       
        [DataMember]
        public List<LocaleDetails> AvailableLanguages { get; set; }

        /// <summary>
        /// The available layouts for the keyboard.
        /// </summary>
        [ServiceStack.ApiMember( Name = "AvailableKeyboardLayouts", Description = "List of available keyboard layouts.", AllowMultiple = true, IsRequired = true )]
        [DataMember]
        public List<KeyboardLayoutDetails> AvailableKeyboardLayouts { get; set; }
    }

    /// <summary>
    /// Pairs a Result with a single AggregationConfigDetails rather than a list.
    /// </summary>
    [ServiceStack.Api("Response to the AggregationRequest")]
    [DataContract]
    [Serializable]
    public class AggregationResponse
    {
        [ServiceStack.ApiMember( Name = "Result", Description = "Detailed results of the operation.", IsRequired = true )]
        [DataMember]
        public Result Result { get; set; }

        [ServiceStack.ApiMember( Name = "CompleteDetailsList", Description = "The aggregation configurations.", IsRequired = true )]
        
        [DataMember]
        public AggregationConfigDetails AggregationDetails { get; set; }
    }
    
    [DataContract]
    [Serializable]
    [Route( "/api/rx/local_aggregations", "GET", Summary = "Retrieves the list of local, per-user aggregation configurations on a receiver." )]
    public class RetrieveLocalAggregationsRequest : IReturn<RetrieveLocalAggregationsResponse>
    { }

    [ServiceStack.Api( "Response to the RetrieveLocalAggregationsRequest" )]
    [DataContract]
    [Serializable]
    public class RetrieveLocalAggregationsResponse
    {
        [ServiceStack.ApiMember( Name = "Result", Description = "Detailed results of the operation.", IsRequired = true )]
        [DataMember]
        public Result Result { get; set; }

        /// <summary>
        /// Keys are usernames and each value is that user's configuration list, so a client
        /// iterates the dictionary to see every user's local set. In JSON the keys become object
        /// property names.
        /// </summary>
        [ServiceStack.ApiMember( Name        = "LocalAggregationsList", Description = "Dictionary of lists of local, per-user aggregation configurations, indexed by username.",
            AllowMultiple                    = true, IsRequired = true )]
        [DataMember]
        public Dictionary<string, List<AggregationConfigDetails>> LocalAggregationsPerUser { get; set; }
    }
}
