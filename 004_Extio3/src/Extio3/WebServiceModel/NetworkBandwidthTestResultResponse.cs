/*
 * Response DTO for the latest bandwidth test, carrying its Result, completion time, measured ping
 * in milliseconds, peak usable bandwidth in MB/s and a ResponseStatus.
 */
using Extio3.Types;
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace Extio3.WebServiceModel
{
    [ServiceStack.Api( "Response to a request to retrieve the latest network bandwidth test result." )]
    [DataContract]
    [Serializable]
    public class NetworkBandwidthTestResultResponse
    {
        [ApiMember( Name = "Result", Description = "Result of the operation.", IsRequired = true )]
        [DataMember]
        public Result Result { get; set; }

        /// <summary>
        /// A DateTime with no offset field, and this class does not state whether it is UTC or
        /// device time.
        /// </summary>
        [ApiMember( Name = "TimeStamp", Description = "The time stamp of the moment when the test completed.", IsRequired = true )]
        [DataMember]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Both measurements are int, so fractional ping or bandwidth values cannot be carried.
        /// </summary>
        [ApiMember( Name = "MeasuredPing", Description = "Ping measured during the test, in milliseconds.", IsRequired = true )]
        [DataMember]
        public int MeasuredPing { get; set; }

        [ApiMember(Name = "MaximumMeasuredBandwidth", Description = "Maximum usable bandwidth measured during the test, in MB/s.", IsRequired = true)]
        [DataMember]
        public int MaximumMeasuredBandwidth { get; set; }

        [ServiceStack.ApiMember(Name = "ResponseStatus", Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
