using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Settings of a decoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class DecoderSettingsData : Extio3.Types.IDeepCloneable
    {
        /// <summary>
        /// Returns a deep copy of these settings.
        /// </summary>
        public object DeepClone()
        {
            return DataContractCloner.Clone(this);
        }
    }
}
