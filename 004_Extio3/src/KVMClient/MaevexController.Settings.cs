using System;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Extio3.WebServiceModel;
using KVMClient.Internal;
using Maevex.Types;
using ServiceStack;

namespace KVMClient
{
    /// <summary>
    /// Settings requests of the MaevexController: each checks its arguments and the password,
    /// sends its request DTO to the unit and returns the unit's results.
    /// </summary>
    public sealed partial class MaevexController
    {
        #region Public Methods

        /// <summary>
        /// Applies <paramref name="settings"/> to the Maevex decoder <paramref name="uuid"/> at
        /// <paramref name="uri"/>. Returns the unit's results and its snapshot updated with the
        /// context it returned (null when the unit is not monitored or the call failed).
        /// </summary>
        public Task<Tuple<ResultCollection, UnitSnapshot>> SetSettingsAsync(string uuid, UnitUri uri, DecoderSettingsData settings, CancellationToken cancelToken = default(CancellationToken), DeviceSettingsExtraData extraData = null)
        {
            var invalid = ValidateRequest(uuid, uri, settings);
            return invalid != null ? Task.FromResult(new Tuple<ResultCollection, UnitSnapshot>(invalid, null))
                : SetSettingsNoValidationAsync(uuid, uri, new UpdateMaevexDecoderSettingsRequest { Settings = settings, ExtraData = extraData }, cancelToken);
        }

        /// <summary>
        /// Applies <paramref name="settings"/> to the Maevex encoder <paramref name="uuid"/> at
        /// <paramref name="uri"/>, with <paramref name="extraData"/> (e.g. the credentials of the
        /// recording network share). Returns the unit's results and its snapshot updated with the
        /// context it returned (null when the unit is not monitored or the call failed).
        /// </summary>
        public Task<Tuple<ResultCollection, UnitSnapshot>> SetSettingsAsync(string uuid, UnitUri uri, EncoderSettingsData settings, CancellationToken cancelToken = default(CancellationToken), DeviceSettingsExtraData extraData = null)
        {
            var invalid = ValidateRequest(uuid, uri, settings);
            return invalid != null ? Task.FromResult(new Tuple<ResultCollection, UnitSnapshot>(invalid, null))
                : SetSettingsNoValidationAsync(uuid, uri, new UpdateMaevexEncoderSettingsRequest { Settings = settings, ExtraData = extraData }, cancelToken);
        }

        #endregion Public Methods

        #region Private Methods

        private async Task<Tuple<ResultCollection, UnitSnapshot>> SetSettingsNoValidationAsync(string uuid, UnitUri uri, IReturn<UpdateMaevexSettingsResponse> request, CancellationToken cancelToken)
        {
            UpdateMaevexSettingsResponse response;
            try
            {
                response = await SendRequestAsync(request, "PUT", uri, Password, cancelToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return new Tuple<ResultCollection, UnitSnapshot>(new ResultCollection(WebExceptionsHandler(ex)), null);
            }

            if (response == null)
            {
                return new Tuple<ResultCollection, UnitSnapshot>(new ResultCollection(new Result(ResultValue.NetworkCommunicationError, ResultSource.HTTP, $"Unit {uuid} at {uri.Primary.Host} returned an empty response.")), null);
            }

            if (response.Context != null)
            {
                await unitsMonitor.NotifyUnitChangedAsync(uuid, uri, response.Context).ConfigureAwait(false);
            }

            var snapshot = unitsMonitor.Units.FirstOrDefault(u => string.Equals(u.Uuid, uuid, StringComparison.OrdinalIgnoreCase));
            return new Tuple<ResultCollection, UnitSnapshot>(response.Results ?? new ResultCollection(new Result()), snapshot);
        }

        /// <summary>
        /// Returns the failure results of a request that cannot be sent (blank UUID, no URI, no
        /// settings, no password), or null when it can.
        /// </summary>
        private ResultCollection ValidateRequest(string uuid, UnitUri uri, object settings, [CallerMemberName] string callSite = "")
        {
            if (string.IsNullOrWhiteSpace(uuid) || uri?.Primary == null || settings == null)
            {
                Log.Error($"{callSite}: uuid, uri or settings missing; unable to proceed with requested operation");
                return new ResultCollection(new Result(ResultValue.InvalidInput, ResultSource.Configurator, callSite));
            }

            if (!AreCredentialsSet)
            {
                return new ResultCollection(new Result(ResultValue.AuthenticationNeeded, ResultSource.Configurator, callSite));
            }

            return null;
        }

        /// <summary>
        /// Sends <paramref name="request"/> to the unit's primary URI with the device password.
        /// </summary>
        private static Task<TResponse> SendRequestAsync<TResponse>(IReturn<TResponse> request, string method, UnitUri uri, string password, CancellationToken cancelToken)
        {
            var client = new RestWebServiceClientServiceJson(uri.Primary, null)
            {
                UserName = UserName,
                Password = password
            };

            return client.SendRequestAsync(method, request, cancelToken, null);
        }

        /// <summary>
        /// Maps a web failure to a result: a refused password (401/403) to InvalidCredentials, a
        /// 408 or timeout to RequestTimeout, anything else to NetworkCommunicationError.
        /// </summary>
        private static Result WebExceptionsHandler(Exception ex)
        {
            int status = (ex as WebServiceException)?.StatusCode ?? (int?)((ex as WebException)?.Response as HttpWebResponse)?.StatusCode ?? 0;
            if (status == (int)HttpStatusCode.Unauthorized || status == (int)HttpStatusCode.Forbidden)
            {
                return new Result(ResultValue.InvalidCredentials, ResultSource.HTTP, ex.Message);
            }

            if (status == (int)HttpStatusCode.RequestTimeout || (ex as WebException)?.Status == WebExceptionStatus.Timeout)
            {
                return new Result(ResultValue.RequestTimeout, ResultSource.HTTP, ex.Message);
            }

            return new Result(ResultValue.NetworkCommunicationError, ResultSource.Network, ex.Message);
        }

        #endregion Private Methods
    }
}
