/*
 * Applies encoder settings to a Unit. The public method checks the uuid, the uri and the settings,
 * then hands on to the private method. That method turns the network folder credentials into
 * request entries, sends one PUT and passes any returned context to unitsMonitor. Failures come
 * back as a Result rather than as exceptions, except cancellation and errors other than web
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Extio3.Types;
using Extio3.WebServiceModel;
using ServiceStack;

namespace KVMClient
{
    /// <summary>
    /// Encoder settings requests of the SV2Controller.
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region Encoder settings

        /// <summary>
        /// Applies <paramref name="settings"/> to the encoder, with the changes to the credentials
        /// of its network folders: by trimmed path, null to forget a folder, empty credentials
        /// when none are needed. A null dictionary leaves the credentials unchanged. The context
        /// the encoder returns updates its snapshot.
        /// </summary>
        public Task<Result> SetEncoderSettingsAsync(string uuid, UnitUri uri, QUALETRO.Types.Settings settings, Dictionary<string, Credentials> networkCredentials, CancellationToken cancelToken = default(CancellationToken))
        {
            // The settings are checked only when ValidateRequest found nothing, so the first
            // problem found is the one reported.
            var invalid = ValidateRequest(uuid, uri, true);
            if (invalid == null && settings == null)
            {
                invalid = new Result(ResultValue.InvalidValue, nameof(SetEncoderSettingsAsync), nameof(settings));
            }

            // An invalid request returns an already completed task, and no network call is made.
            return invalid != null ? Task.FromResult(invalid) : SetEncoderSettingsNoValidationAsync(uuid, uri, settings, networkCredentials, cancelToken);
        }

        #endregion Encoder settings

        #region Private Methods

        private async Task<Result> SetEncoderSettingsNoValidationAsync(string uuid, UnitUri uri, QUALETRO.Types.Settings settings, Dictionary<string, Credentials> networkCredentials, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;
            // Each dictionary entry becomes one NetworkFolderCredentials. A null value sets Remove
            // with no user name or password, so an entry mapping a share path to null asks the
            // encoder to forget that share. A null dictionary sends a null list.
            var request = new UpdateEncoderSettingsRequest
            {
                Settings = settings,
                NetworkCredentials = networkCredentials?.Select(entry => new NetworkFolderCredentials
                {
                    NetworkPath = entry.Key,
                    UserName = entry.Value?.UserName,
                    Password = entry.Value?.Password,
                    Remove = entry.Value == null
                }).ToList()
            };

            UpdateEncoderSettingsResponse response;
            try
            {
                // Only WebServiceException and WebException are turned into a Result below, and
                // cancellation propagates.
                response = await SendRequestAsync(request, "PUT", uri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return WebExceptionsHandler(exception, nameof(SetEncoderSettingsNoValidationAsync));
            }

            if (response == null)
            {
                return new Result(ResultValue.WebResponseEmpty, nameof(SetEncoderSettingsNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }

            if (response.Context != null)
            {
                // Unlike SetSettingsNoValidationAsync, this method does not patch the monitor's
                // latest context. The returned context reaches the monitor only through this
                // notification.
                await unitsMonitor.NotifyUnitChangedAsync(uuid, uri, response.Context).ConfigureAwait(false);
            }

            // A missing Result counts as success, tagged with this method's name.
            return response.Result ?? new Result(ResultValue.Success, nameof(SetEncoderSettingsNoValidationAsync));
        }

        #endregion Private Methods
    }
}
