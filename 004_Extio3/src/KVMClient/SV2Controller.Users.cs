using System.Threading;
using System.Threading.Tasks;
using Extio3.Types;

namespace KVMClient
{
    /// <summary>
    /// User management members of the SV2Controller that the users page needs beyond the user
    /// list and password requests.
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region Users

        /// <summary>
        /// Takes possession of a Unit that still has its default administrator: the user of the
        /// credentials set becomes the Unit's first administrator. A Unit already owned refuses
        /// the default administrator (AuthenticationFailed); null for an invalid uuid or uri.
        /// </summary>
        public Task<Result> TakePossessionAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            var current = Credentials;
            return CreateFirstAdminAsync(uuid, uri, current?.UserName, current?.Password, cancelToken);
        }

        #endregion Users
    }
}
