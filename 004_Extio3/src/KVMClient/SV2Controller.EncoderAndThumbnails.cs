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
    /// Encoder (audio, storage) and thumbnail requests of the SV2Controller: the bodies that the
    /// public members in SV2Controller.Public.cs hand on to, and their small helpers.
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region Encoder and thumbnails

        /// <summary>
        /// Sends one of the encoder's immediate audio requests (PUT) and returns the Unit's result.
        /// </summary>
        private async Task<Result> SendAudioRequestNoValidationAsync(string uuid, UnitUri uri, IReturn<ResultResponse> request, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;

            try
            {
                var response = await SendRequestAsync(request, "PUT", uri, credentials, cancelToken).ConfigureAwait(false);
                return response?.Result ?? new Result(ResultValue.WebResponseEmpty, nameof(SendAudioRequestNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return WebExceptionsHandler(exception, nameof(SendAudioRequestNoValidationAsync));
            }
        }

        /// <summary>
        /// Has the encoder unmount its removable recording drive.
        /// </summary>
        private async Task<Result> EjectDriveNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;

            try
            {
                var response = await SendRequestAsync(new EjectDriveRequest(), "POST", uri, credentials, cancelToken).ConfigureAwait(false);
                return response?.Result ?? new Result(ResultValue.WebResponseEmpty, nameof(EjectDriveNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return WebExceptionsHandler(exception, nameof(EjectDriveNoValidationAsync));
            }
        }

        /// <summary>
        /// Reads the thumbnails of every input of the transmitter (predefined images included);
        /// null on failure.
        /// </summary>
        private async Task<Dictionary<int, ImageFileContent>> GetAllThumbnailsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;

            try
            {
                var response = await SendRequestAsync(new RetrieveAllThumbnailsRequest(), "GET", uri, credentials, cancelToken).ConfigureAwait(false);
                if (response == null)
                {
                    Log.Warn($"GetAllThumbnailsAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                }

                return response?.ThumbnailsByPortIndex;
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                WebExceptionsHandler(exception, nameof(GetAllThumbnailsNoValidationAsync));
                return null;
            }
        }

        #endregion Encoder and thumbnails

        #region Helpers

        /// <summary>
        /// Gets the monitor's latest snapshot of the Unit, or null when it is not monitored.
        /// </summary>
        private UnitSnapshot FindSnapshot(string uuid)
        {
            return unitsMonitor.Units.FirstOrDefault(u => string.Equals(u.Uuid, uuid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the Unit URIs of a plain URI (null for null).
        /// </summary>
        private static UnitUri ToUnitUri(Uri uri)
        {
            return uri == null ? null : new UnitUri(uri);
        }

        /// <summary>
        /// Gets the log kinds of the web service for the encoder/decoder log kinds: the log files
        /// are the public (session) logs, the device logs the private (activity) logs, the audits
        /// and the verification file (the encoder's audits) the audit logs.
        /// </summary>
        private static LogFileType ToLogFileType(QUALETRO.Types.LogFileType logFileType)
        {
            var result = LogFileType.None;
            if ((logFileType & QUALETRO.Types.LogFileType.Log) != 0)
            {
                result |= LogFileType.Public;
            }

            if ((logFileType & QUALETRO.Types.LogFileType.Device) != 0)
            {
                result |= LogFileType.Private;
            }

            if ((logFileType & (QUALETRO.Types.LogFileType.Audit | QUALETRO.Types.LogFileType.VerificationFile)) != 0)
            {
                result |= LogFileType.Audit;
            }

            return result;
        }

        #endregion Helpers
    }
}
