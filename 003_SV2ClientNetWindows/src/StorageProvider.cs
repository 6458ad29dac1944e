using System;
using System.Threading;
using System.Threading.Tasks;
using KVMClient;

namespace SV2Client
{
    /// <summary>
    /// Operations on the storage drives attached to the encoders.
    /// </summary>
    public sealed class StorageProvider
    {
        #region Private Fields

        private static readonly Lazy<StorageProvider> LazyInstance = new Lazy<StorageProvider>(() => new StorageProvider());

        #endregion Private Fields

        #region Private Constructors

        private StorageProvider()
        {
        }

        #endregion Private Constructors

        #region Public Properties

        /// <summary>
        /// Gets the storage provider.
        /// </summary>
        public static StorageProvider Instance => LazyInstance.Value;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Has the encoder <paramref name="uuid"/> at <paramref name="uri"/> unmount its removable
        /// drive, through <paramref name="controller"/>, so that the drive can be unplugged.
        /// </summary>
        /// <returns>True when the encoder ejected the drive; false otherwise (no credentials, refused, unreachable).</returns>
        public async Task<bool> TryEjectDriveAsync(SV2Controller controller, string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            if (controller == null)
            {
                return false;
            }

            var result = await controller.EjectDriveAsync(uuid, uri, cancelToken).ConfigureAwait(false);
            return result != null && result.IsSuccess;
        }

        #endregion Public Methods
    }
}
