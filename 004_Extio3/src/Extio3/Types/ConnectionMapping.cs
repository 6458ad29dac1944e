using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// How the sources of a connection are mapped onto the outputs of a receiver; sent by an
    /// advanced connection or stored in an aggregation.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "How the sources of a connection are mapped onto the outputs of the receiver.")]
    public class ConnectionMapping : IDeepCloneable
    {
        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new ConnectionMapping instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new ConnectionMapping());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a ConnectionMapping; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            return obj;
        }
    }
}
