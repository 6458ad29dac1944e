using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// How a receiver connects to one transmitter: the outputs the transmitter may use and the
    /// connection method.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "How a receiver connects to one transmitter.")]
    public class ConnectionSettings : IDeepCloneable
    {
        /// <summary>
        /// Zero-based indexes of the receiver outputs the transmitter may use; null allows all.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AllowedOutputIndexes), Description = "Zero-based indexes of the receiver outputs the transmitter may use; null allows all.", IsRequired = false, AllowMultiple = true)]
        public HashSet<int> AllowedOutputIndexes { get; set; }

        /// <summary>
        /// How the receiver connects to the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectionMethod), Description = "How the receiver connects to the transmitter.", IsRequired = true)]
        public ConnectionMethod ConnectionMethod { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new ConnectionSettings instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new ConnectionSettings());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a ConnectionSettings; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is ConnectionSettings target)
            {
                target.AllowedOutputIndexes = AllowedOutputIndexes != null ? new HashSet<int>(AllowedOutputIndexes) : null;
                target.ConnectionMethod = ConnectionMethod;
            }
            return obj;
        }
    }
}
