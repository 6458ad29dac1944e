/*
 * Request DTO that sets or clears a device secret of the given DeviceSecretType, accepted on both
 * PUT and DELETE on one route.
 */
using Extio3.Types;
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace Extio3.WebServiceModel
{
    [DataContract]
    [Serializable]
    [Route( "/api/device/secret", "PUT, DELETE", Summary = "Modify the device secret." )]
    public class ModifyDeviceSecretRequest : IReturn<ResultResponse>
    {
        [ServiceStack.ApiMember( Name                      = "DeviceSecretType", Description = "The device secret type to modify.", IsRequired = true )]
        [DataMember]
        public DeviceSecretType DeviceSecretType { get; set; }

        /// <summary>
        /// Optional, so a DELETE can leave it out. The DTO itself does not check that a PUT
        /// supplies one.
        /// </summary>
        [ServiceStack.ApiMember(Name = "Secret", Description = "The device secret.", IsRequired = false)]
        [DataMember]
        public string Secret { get; set; }
    }
}
