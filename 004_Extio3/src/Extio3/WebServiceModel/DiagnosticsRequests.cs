/*
 * Request DTOs for the network bandwidth test. The first is accepted on both PUT and DELETE with
 * the same body and sets the device's role and target. The second fetches the latest outcome as a
 * NetworkBandwidthTestResultResponse.
 */
using Extio3.Types;
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace Extio3.WebServiceModel
{
    /// <summary>
    /// PUT and DELETE on this route both map to this one class, so the handling service must tell
    /// them apart by the HTTP verb, not by the body.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route( "/api/test/network_bandwidth_test", "PUT, DELETE", Summary = "Run a network bandwidth test." )]
    public class NetworkBandwidthTestRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// In a typical pair, the transmitter runs with IsServer true, and the receiver runs with
        /// IsServer false and ServerAddress set to the transmitter's IP.
        /// </summary>
        [ServiceStack.ApiMember( Name = "IsServer", Description = "Indicates whether the device will act as the server in the test. The Receiver should be set as the client and the Transmitter as the server.", IsRequired = true )]
       
        [DataMember]
        public bool IsServer { get; set; }

        [ApiMember( Name = "ServerAddress", Description = "IP address of the server participating in the test. Relevant only if IsServer is set to false.", IsRequired = false )]
        [DataMember]
        public string ServerAddress { get; set; }

        /// <summary>
        /// Defaults to 0 when omitted, just as IsServer defaults to false. A request with an empty
        /// body therefore describes a client test with no server address and zero bandwidth.
        /// </summary>
        [ServiceStack.ApiMember(Name = "MaximumBandwidth", Description = "Maximum network bandwidth to test. Relevant only if IsServer is set to false.", IsRequired = false)]
        [DataMember]
        public int MaximumBandwidth { get; set; }
    }

    [DataContract]
    [Serializable]
    [Route( "/api/test/network_bandwidth_test_result", "GET", Summary = "Retrieve results of the latest network bandwidth test." )]
    public class NetworkBandwidthTestResultRequest : IReturn<NetworkBandwidthTestResultResponse>
    { }
}
