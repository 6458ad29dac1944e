using System.Threading;
using System.Threading.Tasks;

namespace KVMClient
{
    /// <summary>
    /// Checks whether a Unit answers at a given URI.
    /// </summary>
    public interface IUnitContactClient
    {
        /// <summary>
        /// Contacts the Unit at <paramref name="uri"/>. Never throws for an absent Unit or on
        /// cancellation; the entry then reports the Unit as not present.
        /// </summary>
        /// <param name="unitTypeUrn">The URN of the Unit type looked for.</param>
        /// <param name="uri">Where to contact the Unit.</param>
        /// <param name="cancellationToken">Stops waiting for the Unit.</param>
        /// <returns>Whether the Unit is present, with its URI and, if the contact tells it, its UUID.</returns>
        Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken);
    }
}
