using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Information of a decoder that holds for any unit of its kind.
    /// </summary>
    [DataContract, Serializable]
    public class GenericInformation
    {
        /// <summary>
        /// Highest temperature the unit works at, in degrees Celsius.
        /// </summary>
        [DataMember]
        public double MaximumTemperature { get; set; }
    }
}
