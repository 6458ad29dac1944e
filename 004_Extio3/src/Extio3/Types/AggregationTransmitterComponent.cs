using System.Collections.Generic;
using System.Linq;

namespace Extio3.Types
{
    /// <summary>
    /// A transmitter taking part in an aggregation, with the inputs of it that the aggregation
    /// shows; an item of the component list of an aggregation.
    /// </summary>
    public class AggregationTransmitterComponent
    {
        /// <summary>
        /// Creates a component.
        /// </summary>
        /// <param name="uuid">Uuid of the transmitter.</param>
        /// <param name="name">Name of the transmitter; null when unknown.</param>
        /// <param name="portIndexes">Indexes of the inputs of the transmitter the aggregation shows.</param>
        public AggregationTransmitterComponent(string uuid, string name, IEnumerable<int> portIndexes)
        {
            Uuid = uuid;
            Name = name;
            PortIndexes = portIndexes?.Distinct().OrderBy(i => i).ToList() ?? new List<int>();
        }

        /// <summary>
        /// Uuid of the transmitter.
        /// </summary>
        public string Uuid { get; }

        /// <summary>
        /// Name of the transmitter; null when unknown.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Indexes of the inputs of the transmitter the aggregation shows, in increasing order.
        /// </summary>
        public IReadOnlyList<int> PortIndexes { get; }

        /// <summary>
        /// Returns the name of the transmitter, or its Uuid when the name is unknown.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrWhiteSpace(Name) ? Uuid ?? string.Empty : Name;
        }
    }
}
