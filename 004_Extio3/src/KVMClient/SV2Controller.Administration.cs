/*
 * Carries out the administrative requests of the SV2Controller against one Unit: settings, debug
 * control, clock, user privileges and passwords, user lists, log packages and bandwidth tests.
 * Each method takes the controller's Credentials, unless given some, builds one web service
 * request and sends it through SendRequestAsync with the verb the Unit expects. A
 * WebServiceException or WebException is turned into a Result through WebExceptionsHandler, while
 * cancellation and other exceptions reach the caller. An empty answer becomes WebResponseEmpty
 * naming the uuid and host. Settings changes also pass the returned context to unitsMonitor, so
 * its snapshots follow the Unit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Extio3.Types;
using Extio3.WebServiceModel;
using KVMClient.Internal;
using ServiceStack;

namespace KVMClient
{
    /// <summary>
    /// Settings, users and passwords, logs, debug options, time and diagnostics requests of the
    /// SV2Controller: the bodies that the public members in SV2Controller.Public.cs hand on to.
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region Settings

        /// <summary>
        /// Sends the settings in one PUT; the parts given as null are left unchanged. The context
        /// the Unit returns updates its snapshot, which is returned with the Unit's result (null
        /// when the Unit is not monitored or the call failed).
        /// </summary>
        private async Task<Tuple<Result, UnitSnapshot>> SetSettingsNoValidationAsync(string uuid, UnitUri uri, CommonSettings commonSettings, RxSettings rxSettings, TxSettings txSettings, CancellationToken cancelToken)
        {
            // The compiler fills GetCallSite with this method's name, and the message is tagged
            // with "[Unit-control]" and the uuid, joined by the shared separator.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}Calling SendRequestAsync with Put");
            // Credentials is read once into a local, so the same pair is used for the whole
            // request even if the property is replaced during the await.
            Credentials credentials = Credentials;

            var request = new UpdateSettings
            {
                CommonSettings = commonSettings,
                RxSettings = rxSettings,
                TxSettings = txSettings
            };
            UpdateSettingsResponse response = null;

            try
            {
                // Only WebServiceException and WebException are caught below.
                // OperationCanceledException and any other exception propagate.
                response = await SendRequestAsync(request, "PUT", uri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                // On a failed call no snapshot is returned, and the handler turns the exception
                // into the Result.
                return new Tuple<Result, UnitSnapshot>(WebExceptionsHandler(exception, nameof(SetSettingsNoValidationAsync)), null);
            }

            // No response because the caller stopped waiting (a network apply that the unit's
            // update already shows as done) is the caller's cancellation, not an empty answer.
            cancelToken.ThrowIfCancellationRequested();
            // This check follows the cancellation test, so WebResponseEmpty is reported only while
            // the caller is still waiting.
            if (response == null)
            {
                return new Tuple<Result, UnitSnapshot>(new Result(ResultValue.WebResponseEmpty, nameof(SetSettingsNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)), null);
            }

            // Without a returned context, the monitor is left as it was, and the snapshot returned
            // is whatever the monitor already held.
            if (response.Context != null)
            {
                // The settings groups of the monitor's latest context are replaced in place, so
                // the context it already holds carries the Unit's new settings as well as the one
                // passed in the notification.
                var monitoredContext = unitsMonitor.GetLatestContext(uuid);
                if (monitoredContext != null)
                {
                    monitoredContext.CommonSettings = response.Context.CommonSettings;
                    monitoredContext.RxSettings = response.Context.RxSettings;
                    monitoredContext.TxSettings = response.Context.TxSettings;
                }

                // Awaited before the snapshot lookup below, so the lookup runs only after the
                // notification has completed.
                await unitsMonitor.NotifyUnitChangedAsync(uuid, uri, response.Context).ConfigureAwait(false);
            }

            // Uuids are compared ignoring case, and FirstOrDefault gives null when the Unit is not
            // among the monitored units.
            var snapshot = unitsMonitor.Units.FirstOrDefault(u => string.Equals(u.Uuid, uuid, StringComparison.OrdinalIgnoreCase));
            // A response without its own Result counts as success.
            return new Tuple<Result, UnitSnapshot>(response.Result ?? new Result(ResultValue.Success), snapshot);
        }

        /// <summary>
        /// Sends a debug control string (JSON) to the Unit.
        /// </summary>
        private async Task<Result> ConfigureDebugOptionsNoValidationAsync(string uuid, UnitUri uri, string options, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;
            var request = new ConfigureDebugControlRequest { ControlString = options };

            try
            {
                var response = await SendRequestAsync(request, "POST", uri, credentials, cancelToken).ConfigureAwait(false);
                // Here a response with no Result is treated like no response at all and gives
                // WebResponseEmpty, whereas in SetSettingsNoValidationAsync a missing Result means
                // success.
                return response?.Result ?? new Result(ResultValue.WebResponseEmpty, nameof(ConfigureDebugOptionsNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return WebExceptionsHandler(exception, nameof(ConfigureDebugOptionsNoValidationAsync));
            }
        }

        /// <summary>
        /// Sets the Unit's clock (and time settings) to <paramref name="time"/>.
        /// </summary>
        private async Task<Result> SetTimeNoValidationAsync(string uuid, UnitUri uri, SystemTime time, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;
            var request = new TimeRequest(time);

            try
            {
                var response = await SendRequestAsync(request, "PUT", uri, credentials, cancelToken).ConfigureAwait(false);
                // A PUT that returns no Result gives WebResponseEmpty, even though the clock may
                // already have been set.
                return response?.Result ?? new Result(ResultValue.WebResponseEmpty, nameof(SetTimeNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return WebExceptionsHandler(exception, nameof(SetTimeNoValidationAsync));
            }
        }

        #endregion Settings

        #region Users and passwords

        /// <summary>
        /// Reads the privileges of the user of <paramref name="credentials"/> on the Unit. A Unit
        /// refusing the user (401/403) gives privileges that are not authorized; any other failure
        /// gives null. The credentials re-check is not raised, since the credentials tried may
        /// not be the stored ones.
        /// </summary>
        private async Task<UserPrivileges> GetUserPrivilegesNoValidationAsync(string uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            try
            {
                // The credentials passed in are sent, not the controller's stored ones.
                var response = await SendRequestAsync(new RetrieveUserAccessRequest(), "GET", uri, credentials, cancelToken).ConfigureAwait(false);
                // An empty answer is logged as a warning and gives null, the same as an unexpected
                // failure.
                if (response == null)
                {
                    Log.Warn($"GetUserPrivilegesAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                    return null;
                }

                // IsAuthorized is true when any of the three flags is set. For example, a response
                // with only IsDefaultAdmin true gives IsAuthorized true, IsAdmin false and
                // IsDefaultAdmin true.
                return new UserPrivileges
                {
                    IsAuthorized = response.IsAuthorized || response.IsAdmin || response.IsDefaultAdmin,
                    IsAdmin = response.IsAdmin,
                    IsDefaultAdmin = response.IsDefaultAdmin
                };
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                // The status comes from WebServiceException.StatusCode, else from the
                // HttpWebResponse inside a WebException, else 0 when no HTTP response arrived. A
                // status of 0 falls through to the null result.
                int status = (exception as WebServiceException)?.StatusCode ?? (int?)((exception as WebException)?.Response as HttpWebResponse)?.StatusCode ?? 0;
                if (status == (int)HttpStatusCode.Unauthorized || status == (int)HttpStatusCode.Forbidden)
                {
                    // Only IsAuthorized is set, so IsAdmin and IsDefaultAdmin keep their default
                    // values.
                    return new UserPrivileges { IsAuthorized = false };
                }

                Log.Warn($"GetUserPrivilegesAsync: {string.Format(RequestMessageWebServiceCallFailedFormat, uuid, uri.Primary.Host)}", exception);
                return null;
            }
        }

        /// <summary>
        /// Sets the password of the local user <paramref name="userName"/> on the Unit,
        /// authenticated with <paramref name="credentials"/>.
        /// </summary>
        private async Task<Result> ChangeUserPasswordNoValidationAsync(string uuid, UnitUri uri, Credentials credentials, string userName, string password, CancellationToken cancelToken)
        {
            var request = new UpdateUserPasswordRequest { UserName = userName, Password = password };

            try
            {
                var response = await SendRequestAsync(request, "POST", uri, credentials, cancelToken).ConfigureAwait(false);
                // The response of this request is itself the Result, unlike the other requests,
                // whose response wraps one.
                return response ?? new Result(ResultValue.WebResponseEmpty, nameof(ChangeUserPasswordNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                // The credentials may be other than the stored ones, so a refusal is reported
                // without raising the credentials re-check.
                int status = (exception as WebServiceException)?.StatusCode ?? (int?)((exception as WebException)?.Response as HttpWebResponse)?.StatusCode ?? 0;
                // The status is derived the same way as in GetUserPrivilegesNoValidationAsync, so
                // 401 and 403 both mean the given credentials were refused.
                if (status == (int)HttpStatusCode.Unauthorized || status == (int)HttpStatusCode.Forbidden)
                {
                    return new Result(ResultValue.AuthenticationFailed, nameof(ChangeUserPasswordNoValidationAsync), string.Format(RequestMessageAuthenticationFailedFormat, uuid, uri.Primary.Host));
                }

                // Every other failure, including status 0, becomes WebServiceCallFailed.
                // WebExceptionsHandler is not used here, so the exception's details are not part
                // of the Result.
                return new Result(ResultValue.WebServiceCallFailed, nameof(ChangeUserPasswordNoValidationAsync), string.Format(RequestMessageWebServiceCallFailedFormat, uuid, uri.Primary.Host));
            }
        }

        /// <summary>
        /// Reads the users registered on the Unit. Item2 is null on failure.
        /// </summary>
        private async Task<Tuple<Result, List<User>>> GetUsersNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;

            try
            {
                var response = await SendRequestAsync(new RetrieveUsers(), "GET", uri, credentials, cancelToken).ConfigureAwait(false);
                // A null user list in the response becomes an empty list with success, so Item2 is
                // null only on failure.
                return response == null
                    ? new Tuple<Result, List<User>>(new Result(ResultValue.WebResponseEmpty, nameof(GetUsersNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)), null)
                    : new Tuple<Result, List<User>>(new Result(ResultValue.Success), response.Users ?? new List<User>());
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return new Tuple<Result, List<User>>(WebExceptionsHandler(exception, nameof(GetUsersNoValidationAsync)), null);
            }
        }

        /// <summary>
        /// Replaces the users allowed on the Unit. Item2 is the Unit's user list afterwards, null on
        /// failure.
        /// </summary>
        private async Task<Tuple<Result, List<User>>> UpdateUsersNoValidationAsync(string uuid, UnitUri uri, List<UserEdition> users, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;
            // The list is sent whole, and the summary says it replaces the users on the Unit.
            var request = new UpdateUsersRequest { Users = users };

            try
            {
                var response = await SendRequestAsync(request, "PUT", uri, credentials, cancelToken).ConfigureAwait(false);
                return response == null
                    ? new Tuple<Result, List<User>>(new Result(ResultValue.WebResponseEmpty, nameof(UpdateUsersNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)), null)
                    : new Tuple<Result, List<User>>(response.Result ?? new Result(ResultValue.Success), response.Users);
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return new Tuple<Result, List<User>>(WebExceptionsHandler(exception, nameof(UpdateUsersNoValidationAsync)), null);
            }
        }

        #endregion Users and passwords

        #region Logs

        /// <summary>
        /// Has the Unit create the log packages of <paramref name="packageType"/>, protected by
        /// <paramref name="packagePassword"/>, and downloads each into
        /// <paramref name="localFolder"/> (created if missing) under its own file name. The
        /// aggregate holds one result per package.
        /// </summary>
        private async Task<AggregateResult> DownloadLogFilesNoValidationAsync(string uuid, UnitUri uri, string packagePassword, string localFolder, LogFileType packageType,
            CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress, TimeSpan transferChunkTimeout)
        {
            Credentials credentials = Credentials;
            var request = new CreateLogPackageRequest { PackageType = packageType, PackagePassword = packagePassword };
            CreateLogPackageResponse response;

            try
            {
                // The POST only asks the Unit to build the packages and answers with their
                // details. The files are fetched afterwards, one by one, through a second client.
                response = await SendRequestAsync(request, "POST", uri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                // A failed creation gives an aggregate of that single failure, and nothing is
                // downloaded.
                return new AggregateResult(WebExceptionsHandler(exception, nameof(DownloadLogFilesNoValidationAsync)));
            }

            // No packages counts as an empty response, and the local folder is then not created.
            if (response?.PackagesDetails == null || response.PackagesDetails.Count == 0)
            {
                return new AggregateResult(ResultValue.WebResponseEmpty, nameof(DownloadLogFilesNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }

            // CreateDirectory does nothing when the folder exists. It runs outside any try, so an
            // exception it raises reaches the caller.
            Directory.CreateDirectory(localFolder);
            // A separate REST client is made for the downloads on the Unit's primary address,
            // carrying the same user name and password as the request above.
            var client = new RestWebServiceClientServiceJson(uri.Primary, null)
            {
                UserName = credentials?.UserName,
                Password = credentials?.Password
            };

            // Negative sizes count as 0 in the total, which is the progress denominator. For
            // example, packages announced as 100, 300 and -1 bytes give 400.
            long totalBytes = response.PackagesDetails.Sum(p => Math.Max(0, p.FileSize));
            long doneBytes = 0;
            var results = new List<Result>();
            foreach (var package in response.PackagesDetails)
            {
                // Path.GetFileName keeps only the last segment of the Unit's file name, so a name
                // with directories still lands directly in localFolder. File.Create then
                // overwrites any file already there.
                var localPath = Path.Combine(localFolder, Path.GetFileName(package.FileName ?? string.Empty));
                try
                {
                    using (var file = File.Create(localPath))
                    {
                        // before is the bytes done ahead of this package, so progress is overall.
                        // With a first package of 100 bytes done, 50 bytes read of the second
                        // report 150 of 400. If a package outgrows its announced size, the
                        // denominator becomes the done count.
                        long before = doneBytes;
                        await client.DownloadFileAsync(package.FileName, file,
                            read => progress?.Report(new DownloadFileProgressInfo(package.FileName, localPath, before + read, Math.Max(totalBytes, before + read))),
                            cancelToken, transferChunkTimeout > TimeSpan.Zero ? transferChunkTimeout : null).ConfigureAwait(false);
                        // Progress advances by the bytes actually written, file.Length, not by the
                        // size the Unit announced.
                        doneBytes = before + file.Length;
                    }

                    results.Add(new Result(ResultValue.Success, nameof(DownloadLogFilesNoValidationAsync), localPath));
                }
                catch (WebException exception) when (cancelToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Log download cancelled", exception, cancelToken);
                }
                catch (Exception exception) when (exception is WebServiceException || exception is WebException)
                {
                    results.Add(WebExceptionsHandler(exception, nameof(DownloadLogFilesNoValidationAsync)));
                }
                catch (IOException exception)
                {
                    // Local file errors are also recorded per package, with the exception message
                    // as the Result text.
                    results.Add(new Result(ResultValue.IOError, nameof(DownloadLogFilesNoValidationAsync), exception.Message));
                }
            }

            // Holds one Result per package, in the Unit's order. Successful results carry the
            // local path.
            return new AggregateResult(results);
        }

        /// <summary>
        /// Empties the Unit's log files.
        /// </summary>
        private async Task<Result> DeleteLogFilesNoValidationAsync(string uuid, UnitUri uri, LogDeletionCriteria criteria, CancellationToken cancelToken, TimeSpan timeout)
        {
            Credentials credentials = Credentials;
            var request = new DeleteLogFilesRequest { Criteria = criteria };

            try
            {
                // A positive timeout is passed on; zero or a negative value passes null.
                var response = await SendRequestAsync(request, "DELETE", uri, credentials, cancelToken, timeout > TimeSpan.Zero ? timeout : null).ConfigureAwait(false);
                return response?.Result ?? new Result(ResultValue.WebResponseEmpty, nameof(DeleteLogFilesNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return WebExceptionsHandler(exception, nameof(DeleteLogFilesNoValidationAsync));
            }
        }

        #endregion Logs

        #region Diagnostics

        /// <summary>
        /// Starts (PUT) or stops (DELETE) the Unit's part of a network bandwidth test: the
        /// transmitter as server, the receiver as client of <paramref name="serverAddress"/>.
        /// </summary>
        private async Task<Result> NetworkBandwidthTestNoValidationAsync(string uuid, UnitUri uri, bool start, bool isServer, string serverAddress, int maximumBandwidth, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;
            // The same three fields are sent to start and to stop; only the verb tells the two
            // apart.
            var request = new NetworkBandwidthTestRequest { IsServer = isServer, ServerAddress = serverAddress, MaximumBandwidth = maximumBandwidth };

            try
            {
                // start true sends PUT, and false sends DELETE to the same request.
                var response = await SendRequestAsync(request, start ? "PUT" : "DELETE", uri, credentials, cancelToken).ConfigureAwait(false);
                return response?.Result ?? new Result(ResultValue.WebResponseEmpty, nameof(NetworkBandwidthTestNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return WebExceptionsHandler(exception, nameof(NetworkBandwidthTestNoValidationAsync));
            }
        }

        /// <summary>
        /// Reads the result of the Unit's latest network bandwidth test; null on failure.
        /// </summary>
        private async Task<NetworkBandwidthTestResultResponse> GetNetworkBandwidthTestResultNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Credentials credentials = Credentials;

            try
            {
                // The response is returned as received, so an empty answer also gives null.
                return await SendRequestAsync(new NetworkBandwidthTestResultRequest(), "GET", uri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                // The handler's Result is discarded, so the caller sees only null, as for an empty
                // answer.
                WebExceptionsHandler(exception, nameof(GetNetworkBandwidthTestResultNoValidationAsync));
                return null;
            }
        }

        #endregion Diagnostics
    }
}
