using System.Collections.Concurrent;
using System.Threading.Tasks;
using Extio3.Types;

namespace KVMClient
{
    /// <summary>
    /// Keeps the latest known state of each Unit, by UUID, as the controllers report it.
    /// </summary>
    internal class UnitsMonitor
    {
        private readonly ConcurrentDictionary<string, Context> contextsByUuid = new ConcurrentDictionary<string, Context>();

        /// <summary>
        /// Records that the Unit <paramref name="uuid"/> at <paramref name="uri"/> now has the
        /// context <paramref name="context"/> (as returned by the Unit after a request). A null
        /// context or a blank UUID is ignored.
        /// </summary>
        internal Task NotifyUnitChangedAsync(string uuid, UnitUri uri, Context context)
        {
            if (!string.IsNullOrWhiteSpace(uuid) && context != null)
            {
                contextsByUuid[uuid] = context;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the latest context reported for the Unit <paramref name="uuid"/>, or null if none.
        /// </summary>
        internal Context GetLatestContext(string uuid)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                return null;
            }

            return contextsByUuid.TryGetValue(uuid, out Context context) ? context : null;
        }
    }
}
