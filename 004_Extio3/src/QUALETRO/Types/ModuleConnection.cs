using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A connection of a pipeline: what the module <see cref="From"/> produces feeds the module
    /// <see cref="To"/>.
    /// </summary>
    [DataContract, Serializable]
    public class ModuleConnection
    {
        /// <summary>
        /// ID of the module that feeds the connection.
        /// </summary>
        [DataMember]
        public Guid From { get; set; }

        /// <summary>
        /// ID of the module that the connection feeds.
        /// </summary>
        [DataMember]
        public Guid To { get; set; }
    }
}
