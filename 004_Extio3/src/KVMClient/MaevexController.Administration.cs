using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Extio3.WebServiceModel;
using Maevex.Types;
using ServiceStack;

namespace KVMClient
{
    /// <summary>
    /// Clock, fail-safe file and device password requests of the MaevexController.
    /// </summary>
    public sealed partial class MaevexController
    {
        #region Constants

        /// <summary>
        /// The password a Maevex unit comes with.
        /// </summary>
        internal const string DefaultPassword = "DEFAULT_MAEVEX_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Size of the parts a fail-safe file is uploaded in.
        /// </summary>
        internal const int FailsafeFilePartSize = 1024 * 1024;

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// Sets the clock of the unit <paramref name="uuid"/> at <paramref name="uri"/> to
        /// <paramref name="time"/>. Returns the unit's result.
        /// </summary>
        public Task<Result> SetTimeAsync(string uuid, UnitUri uri, SystemTime time, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, time);
            return invalid != null ? Task.FromResult(invalid[0])
                : SendForResultAsync(new UpdateMaevexTimeRequest { Time = time }, "PUT", uri, Password, cancelToken);
        }

        /// <summary>
        /// Uploads the file at <paramref name="filePath"/> to the decoder <paramref name="uuid"/> at
        /// <paramref name="uri"/> as its fail-safe media, in parts. Returns the unit's result of
        /// the last part sent (the first failure, if any).
        /// </summary>
        public Task<Result> UploadFailsafeFileAsync(string uuid, UnitUri uri, string filePath, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri, filePath);
            return invalid != null ? Task.FromResult(invalid[0]) : UploadFailsafeFileNoValidationAsync(uri, filePath, cancelToken);
        }

        /// <summary>
        /// Indicates whether the unit at <paramref name="uri"/> still accepts the password it
        /// comes with; false when it refuses it or cannot be reached.
        /// </summary>
        public async Task<bool> IsDefaultPasswordAsync(string uuid, UnitUri uri, CancellationToken cancelToken = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(uuid) || uri?.Primary == null)
            {
                return false;
            }

            try
            {
                var access = await SendRequestAsync(new RetrieveUserAccessRequest(), "GET", uri, DefaultPassword, cancelToken).ConfigureAwait(false);
                return access != null && access.IsAuthorized;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Changes the device password of the unit <paramref name="uuid"/> at <paramref name="uri"/>
        /// from <paramref name="oldPassword"/> (the default password when null or empty) to
        /// <paramref name="newPassword"/>. Returns the unit's result.
        /// </summary>
        public Task<Result> ChangePasswordAsync(string uuid, UnitUri uri, string oldPassword, string newPassword, CancellationToken cancelToken = default(CancellationToken))
        {
            if (string.IsNullOrWhiteSpace(uuid) || uri?.Primary == null || string.IsNullOrEmpty(newPassword))
            {
                Log.Error($"{nameof(ChangePasswordAsync)}: uuid, uri or new password missing; unable to proceed with requested operation");
                return Task.FromResult(new Result(ResultValue.InvalidInput, ResultSource.Configurator, nameof(ChangePasswordAsync)));
            }

            return ChangePasswordNoValidationAsync(uri, string.IsNullOrEmpty(oldPassword) ? DefaultPassword : oldPassword, newPassword, cancelToken);
        }

        #endregion Public Methods

        #region Private Methods

        private async Task<Result> UploadFailsafeFileNoValidationAsync(UnitUri uri, string filePath, CancellationToken cancelToken)
        {
            try
            {
                using (var file = File.OpenRead(filePath))
                {
                    long offset = 0;
                    var buffer = new byte[FailsafeFilePartSize];
                    do
                    {
                        int read = await file.ReadAsync(buffer, 0, buffer.Length, cancelToken).ConfigureAwait(false);
                        var data = new byte[read];
                        Array.Copy(buffer, data, read);
                        var request = new UploadMaevexFailsafeFilePartRequest { FileName = Path.GetFileName(filePath), Offset = offset, TotalSize = file.Length, Data = data };
                        var result = await SendForResultAsync(request, "POST", uri, Password, cancelToken).ConfigureAwait(false);
                        if (!result.IsSuccess)
                        {
                            return result;
                        }

                        offset += read;
                    }
                    while (offset < file.Length);

                    return new Result();
                }
            }
            catch (IOException ex)
            {
                return new Result(ResultValue.NotFound, ResultSource.Configurator, ex.Message);
            }
        }

        private static async Task<Result> ChangePasswordNoValidationAsync(UnitUri uri, string oldPassword, string newPassword, CancellationToken cancelToken)
        {
            try
            {
                var result = await SendRequestAsync(new UpdateUserPasswordRequest { UserName = UserName, Password = newPassword }, "POST", uri, oldPassword, cancelToken).ConfigureAwait(false);
                return result == null || result.IsSuccess ? new Result()
                    : new Result(ResultValue.Error_Other, ResultSource.Maevex, result.ToString());
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex);
            }
        }

        /// <summary>
        /// Sends <paramref name="request"/> and returns the unit's result, or the failure the web
        /// exception maps to.
        /// </summary>
        private static async Task<Result> SendForResultAsync(IReturn<MaevexResultResponse> request, string method, UnitUri uri, string password, CancellationToken cancelToken)
        {
            try
            {
                var response = await SendRequestAsync(request, method, uri, password, cancelToken).ConfigureAwait(false);
                return response?.Result ?? new Result(ResultValue.NetworkCommunicationError, ResultSource.HTTP, $"Unit at {uri.Primary.Host} returned an empty response.");
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex);
            }
        }

        #endregion Private Methods
    }
}
