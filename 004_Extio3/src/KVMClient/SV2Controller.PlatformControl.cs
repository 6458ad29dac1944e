/*
 * Wraps the unit's platform-control web service calls for the automatic login user, fixed EDID
 * settings, languages and keyboards, aggregations, display layout regions, first admin creation
 * and device secrets. Each NoValidation method builds a request object, sends it through
 * SendRequestAsync with an HTTP verb, the unit URI and optional credentials, and turns the reply
 * into a result. Only WebServiceException and WebException are caught, so other exception types
 * reach the caller. Failures are mapped by WebExceptionsHandler into a Result, or, in several GET
 * methods, logged inline and turned into null. A 401 or 403 reply carrying
 * InvalidCredentialLdapCode raises ValidateCredentialsRequested through ValidateCredentials.
 */
using Extio3;
using Extio3.Types;
using Extio3.WebServiceModel;

using ServiceStack;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient
{
    public sealed partial class SV2Controller
    {
        #region Platform Control

        #region Automatic Login

        /// <summary>
        /// Sends a PUT that sets the automatic login user and returns the service's Result paired
        /// with the user name echoed in the response. On an empty reply or a handled web failure
        /// the string is null and the Result explains why, so callers should read Item1 before
        /// trusting Item2. uri must be non-null, because its Primary.Host is read to build the
        /// empty-reply message.
        /// </summary>
        private async Task<Tuple<Result, string>> SetAutomaticLoginUserNameNoValidationAsync(string uuid, UnitUri uri, Credentials credentials, string userNameForAutomaticLogin, CancellationToken cancelToken)
        {
            // Only the user name is set; the target unit comes from uri and authorization from the
            // credentials passed in.
            var request = new UpdateAutomaticLoginUserRequest
            {
                UserName = userNameForAutomaticLogin
            };

            try
            {
                var response = await SendRequestAsync<UpdateAutomaticLoginUserResponse>(request, "PUT", uri, credentials, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                return response == null ? new Tuple<Result, string>(new Result(ResultValue.WebResponseEmpty, "SetAutomaticLoginUserNameAsync", string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)), null) : new Tuple<Result, string>(response.Result, response.UserName);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // The handler may raise ValidateCredentialsRequested as a side effect, and the
                // name passed here becomes the call site recorded in the Result.
                return new Tuple<Result, string>(WebExceptionsHandler(ex, nameof(SetAutomaticLoginUserNameNoValidationAsync)), null);
            }
        }

        #endregion Automatic Login

        #region Fixed Edid

        /// <summary>
        /// Fetches fixed EDID settings keyed by display-port index. Unlike the setter, failures are
        /// not surfaced as a Result: an empty reply is logged as a warning, and a web failure goes
        /// through WebExceptionsHandler. In both cases null is the only failure signal the caller
        /// gets.
        /// </summary>
        private async Task<Dictionary<int, EdidSettings>> GetFixedEdidSettingsNoValidationAsync(string uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            var request = new RetrieveFixedEdidSettingsRequest
            {
                //Since we are only retrieving data there are no parameters to set
            };

            try
            {
                var response = await SendRequestAsync<RetrieveFixedEdidSettingsResponse>(request, "GET", uri, credentials, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                if (response != null)
                    return response.EdidsByDisplayPortIndex;

                Log.Warn($"GetFixedEdidSettingsAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                return null;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // The returned Result is discarded; the call still matters because it can raise
                // ValidateCredentialsRequested on an invalid-credential reply.
                WebExceptionsHandler(ex, nameof(GetFixedEdidSettingsNoValidationAsync));
                return null;
            }
        }

        /// <summary>
        /// Replaces the fixed EDID settings with the supplied map via PUT. On success it returns
        /// the service's AggregateResult. An empty reply gives a WebResponseEmpty AggregateResult,
        /// and a web failure gives the handler's Result wrapped in a new AggregateResult.
        /// </summary>
        private async Task<AggregateResult> SetFixedEdidSettingsNoValidationAsync(string uuid, UnitUri uri, Credentials credentials, Dictionary<int, EdidSettings> edidByDisplayPortIndex, CancellationToken cancelToken)
        {
            var request = new UpdateFixedEdidSettingsRequest
            {
                EdidByDisplayPortIndex = edidByDisplayPortIndex
            };

            try
            {
                var response = await SendRequestAsync<UpdateFixedEdidSettingsResponse>(request, "PUT", uri, credentials, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                return response != null ? response.Result : new AggregateResult(ResultValue.WebResponseEmpty, "SetFixedEdidSettingsAsync", string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return new AggregateResult(WebExceptionsHandler(ex, nameof(SetFixedEdidSettingsNoValidationAsync)));
            }
        }

        #endregion Fixed Edid

        #region Language

        /// <summary>
        /// Fetches the available locales and keyboard layouts without credentials, since null is
        /// passed to SendRequestAsync. Any failure yields null. The catch block classifies the
        /// error itself rather than calling WebExceptionsHandler, so only the log text tells the
        /// failure cases apart.
        /// </summary>
        private async Task<Tuple<List<LocaleDetails>, List<KeyboardLayoutDetails>>> GetAvailableLanguagesAndKeyboardsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var request = new RetrieveAllLanguagesAndKeyboardsRequest
            {
                //Since we are only retrieving data there are no parameters to set
            };

            try
            {
                var response = await SendRequestAsync<RetrieveAllLanguagesAndKeyboardsResponse>(request, "GET", uri, null, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                if (response != null)
                    return new Tuple<List<LocaleDetails>, List<KeyboardLayoutDetails>>(response.AvailableLanguages, response.AvailableKeyboardLayouts);

                Log.Warn($"GetAvailableLanguagesAndKeyboardsAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                return null;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // Only a WebException carrying an HttpWebResponse with status 401 or 403 enters
                // this branch. A WebServiceException always falls through to the generic warning
                // below, because its status is not inspected here.
                if (ex is WebException webException && webException.Response is HttpWebResponse errorResponse && (errorResponse.StatusCode == HttpStatusCode.Unauthorized || errorResponse.StatusCode == HttpStatusCode.Forbidden))
                {
                    // A status description equal to InvalidCredentialLdapCode means the
                    // credentials were rejected, so subscribers are asked to revalidate. Any other
                    // 401 or 403 is treated as missing permission and is only logged.
                    if (errorResponse.StatusDescription == InvalidCredentialLdapCode)
                    {
                        Log.Warn($"GetAvailableLanguagesAndKeyboardsAsync: {string.Format(RequestMessageAuthenticationFailedFormat, uuid, uri.Primary.Host)}");
                        ValidateCredentials();
                    }
                    else
                    {
                        Log.Warn($"GetAvailableLanguagesAndKeyboardsAsync: {string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid, uri.Primary.Host)}");
                    }
                    return null;
                }

                // Covers every other handled failure, including errors that carry no HTTP
                // response; the exception is attached to the log entry.
                Log.Warn($"GetAvailableLanguagesAndKeyboardsAsync: {string.Format(RequestMessageWebServiceCallFailedFormat, uuid, uri.Primary.Host)}", ex);
                return null;
            }
        }

        #endregion Language

        #region Aggregation

        /// <summary>
        /// Lists all aggregation configurations without credentials and returns the response's
        /// complete details list. Any failure returns null, with the same inline 401/403
        /// classification as the language lookup.
        /// </summary>
        private async Task<List<AggregationConfigDetails>> GetAggregationsListingNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            // The listing request carries no parameters.
            var request = new AggregationListingRequest
            {
            };

            try
            {
                var response = await SendRequestAsync<AggregationListingResponse>(request, "GET", uri, null, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                if (response != null)
                    return response.CompleteDetailsList;

                Log.Warn($"GetAggregationsListingAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                return null;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebException webException && webException.Response is HttpWebResponse errorResponse && (errorResponse.StatusCode == HttpStatusCode.Unauthorized || errorResponse.StatusCode == HttpStatusCode.Forbidden))
                {
                    if (errorResponse.StatusDescription == InvalidCredentialLdapCode)
                    {
                        Log.Warn($"GetAggregationsListingAsync: {string.Format(RequestMessageAuthenticationFailedFormat, uuid, uri.Primary.Host)}");
                        ValidateCredentials();
                    }
                    else
                    {
                        Log.Warn($"GetAggregationsListingAsync: {string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid, uri.Primary.Host)}");
                    }
                    return null;
                }

                Log.Warn($"GetAggregationsListingAsync: {string.Format(RequestMessageWebServiceCallFailedFormat, uuid, uri.Primary.Host)}", ex);
                return null;
            }
        }

        /// <summary>
        /// Retrieves one aggregation by its id without credentials. aggregationId is passed through
        /// unchecked, so a null or empty id is left to the service to reject; every failure returns
        /// null.
        /// </summary>
        private async Task<AggregationConfigDetails> GetAggregationNoValidationAsync(string uuid, UnitUri uri, string aggregationId, CancellationToken cancelToken)
        {
            var request = new AggregationRequest
            {
                AggregationId = aggregationId,
            };

            try
            {
                var response = await SendRequestAsync<AggregationResponse>(request, "GET", uri, null, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                if (response != null)
                    return response.AggregationDetails;

                Log.Warn($"GetAggregationAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                return null;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebException webException && webException.Response is HttpWebResponse errorResponse && (errorResponse.StatusCode == HttpStatusCode.Unauthorized || errorResponse.StatusCode == HttpStatusCode.Forbidden))
                {
                    if (errorResponse.StatusDescription == InvalidCredentialLdapCode)
                    {
                        Log.Warn($"GetAggregationAsync: {string.Format(RequestMessageAuthenticationFailedFormat, uuid, uri.Primary.Host)}");
                        ValidateCredentials();
                    }
                    else
                    {
                        Log.Warn($"GetAggregationAsync: {string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid, uri.Primary.Host)}");
                    }
                    return null;
                }

                Log.Warn($"GetAggregationAsync: {string.Format(RequestMessageWebServiceCallFailedFormat, uuid, uri.Primary.Host)}", ex);
                return null;
            }
        }

        /// <summary>
        /// Deletes an aggregation by id, using the controller's current Credentials read once into
        /// a local. An empty reply returns null rather than a WebResponseEmpty Result, so callers
        /// must treat null as a failure too. Web failures return the handler's Result.
        /// </summary>
        private async Task<Result> DeleteAggregationNovalidationAsync(string uuid, UnitUri uri, string aggregationId, CancellationToken cancelToken)
        {
            Credentials authenticationData = Credentials;

            var request = new AggregationRequest
            {
                AggregationId = aggregationId
            };

            try
            {
                // The same AggregationRequest type serves the lookup; the DELETE verb is what
                // selects removal.
                var response = await SendRequestAsync<AggregationResponse>(request, "DELETE", uri, authenticationData, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                if (response != null)
                    return response.Result;

                Log.Warn($"DeleteAggregationAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                return null;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex, nameof(DeleteAggregationNovalidationAsync));
            }
        }

        /// <summary>
        /// Fetches local aggregations as returned in LocalAggregationsPerUser, using the current
        /// Credentials. A web failure returns a tuple whose dictionary is null and whose Result
        /// comes from the handler. An empty reply returns a null tuple instead, so callers must
        /// check both the tuple and its parts.
        /// </summary>
        private async Task<Tuple<Result, Dictionary<string, List<AggregationConfigDetails>>>> GetLocalAggregationsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Credentials authenticationData = Credentials;

            var request = new RetrieveLocalAggregationsRequest();

            try
            {
                RetrieveLocalAggregationsResponse response = null;
                //Since we are only retrieving data there are no parameters to set
                response = await SendRequestAsync<RetrieveLocalAggregationsResponse>(request, "GET", uri, authenticationData, cancelToken).ConfigureAwait(false);

                // response won't be null on success
                if (response != null)
                    return new Tuple<Result, Dictionary<string, List<AggregationConfigDetails>>>(response.Result, response.LocalAggregationsPerUser);

                Log.Warn($"GetLocalAggregationsAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                return null;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return new Tuple<Result, Dictionary<string, List<AggregationConfigDetails>>>(WebExceptionsHandler(ex, nameof(GetLocalAggregationsNoValidationAsync)), null);
            }
        }

        /// <summary>
        /// Asks the unit, via a PUT with an empty request, to migrate local aggregations. Success
        /// returns the service's Result, an empty reply returns null, and a web failure returns the
        /// handler's Result.
        /// </summary>
        private async Task<Result> MigrateLocalAggregationsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Credentials authenticationData = Credentials;

            var request = new MigrateAggregationsRequest();

            try
            {
                var response = await SendRequestAsync<ResultResponse>(request, "PUT", uri, authenticationData, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                if (response != null)
                    return response.Result;

                Log.Warn($"MigrateLocalAggregationsAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                return null;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex, nameof(MigrateLocalAggregationsNoValidationAsync));
            }
        }

        /// <summary>
        /// Sends the whole aggregation list in one PUT to replace the configured set. The list is
        /// forwarded as given, so an empty or null list is not intercepted here. An empty reply
        /// returns null, and a web failure returns the handler's Result.
        /// </summary>
        private async Task<Result> SetAllAggregationNoValidationAsync(string uuid, UnitUri uri, List<AggregationConfigDetails> aggregationList, CancellationToken cancelToken)
        {
            Credentials authenticationData = Credentials;

            var request = new ReplaceAllAggregationsRequest
            {
                AggregationsList = aggregationList
            };

            try
            {
                var response = await SendRequestAsync<ResultResponse>(request, "PUT", uri, authenticationData, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                if (response != null)
                    return response.Result;

                Log.Warn($"SetAllAggregationAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                return null;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex, nameof(SetAllAggregationNoValidationAsync));
            }
        }

        #endregion Aggregation

        #region Layout

        /// <summary>
        /// Retrieves display output layout regions without credentials and pairs the service Result
        /// with the list. Any failure, including a web error, returns null instead of a tuple. The
        /// 401/403 handling is done inline, as in the other GET methods.
        /// </summary>
        private async Task<Tuple<Result, List<DisplayOutputLayoutRegions>>> GetDisplayOutputLayoutRegionsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var request = new RetrieveAllDisplayOutputLayoutRegionsRequest
            {
                //Since we are only retrieving data there are no parameters to set
            };

            try
            {
                var response = await SendRequestAsync<RetrieveAllDisplayOutputLayoutRegionsResponse>(request, "GET", uri, null, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                if (response != null)
                    return new Tuple<Result, List<DisplayOutputLayoutRegions>>(response.Result, response.AllDisplayOutputLayoutRegions);

                Log.Warn($"GetDisplayOutputLayoutRegionsAsync: {string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)}");
                return null;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebException webException && webException.Response is HttpWebResponse errorResponse && (errorResponse.StatusCode == HttpStatusCode.Unauthorized || errorResponse.StatusCode == HttpStatusCode.Forbidden))
                {
                    if (errorResponse.StatusDescription == InvalidCredentialLdapCode)
                    {
                        Log.Warn($"GetDisplayOutputLayoutRegionsAsync: {string.Format(RequestMessageAuthenticationFailedFormat, uuid, uri.Primary.Host)}");
                        ValidateCredentials();
                    }
                    else
                    {
                        Log.Warn($"GetDisplayOutputLayoutRegionsAsync: {string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid, uri.Primary.Host)}");
                    }
                    return null;
                }

                Log.Warn($"GetDisplayOutputLayoutRegionsAsync: {string.Format(RequestMessageWebServiceCallFailedFormat, uuid, uri.Primary.Host)}", ex);
                return null;
            }
        }

        #endregion Layout

        #region Events

        /// <summary>
        /// Raises ValidateCredentialsRequested with empty event args; the null-conditional invoke
        /// does nothing when there are no subscribers. Handlers run synchronously on the calling
        /// thread, which after ConfigureAwait(false) may be a thread-pool thread.
        /// </summary>
        private void ValidateCredentials()
        {
            ValidateCredentialsRequested?.Invoke(this, new EventArgs());
        }

        #endregion Events

        #endregion Platform Control

        #region Utility Functions

        /// <summary>
        /// Maps a handled web exception to a Result that records the caller's name. A 401 or 403
        /// whose error text equals InvalidCredentialLdapCode becomes AuthenticationFailed and also
        /// raises ValidateCredentialsRequested; any other 401 or 403 becomes
        /// AuthenticationPermissionDenied. Every other status, a WebException without an
        /// HttpWebResponse, or any other exception type ends as WebServiceCallFailed. Example: a
        /// WebException with a 403 response and a different description yields
        /// AuthenticationPermissionDenied and raises no event.
        /// </summary>
        private Result WebExceptionsHandler(Exception ex, [CallerMemberName] string callSite = "")
        {
            switch (ex)
            {
                // handle service connection exceptions -- status code and description determine the error type returned to caller
                case WebServiceException webServiceException:
                    {
                        // WebServiceException exposes its status as an int, so the enum values are
                        // cast for the comparison. The credential code is matched against
                        // ErrorMessage here, not against a status description.
                        if (webServiceException.StatusCode == (int)HttpStatusCode.Unauthorized || webServiceException.StatusCode == (int)HttpStatusCode.Forbidden)
                        {
                            // Invalid login credentials; Invalid Password
                            if (webServiceException.ErrorMessage == InvalidCredentialLdapCode)
                            {
                                ValidateCredentials();
                                return new Result(ResultValue.AuthenticationFailed, callSite);
                            }
                            // User own the task, but can't perform operation(s) due to his rights
                            return new Result(ResultValue.AuthenticationPermissionDenied, callSite);
                        }
                        // Leaves the switch so that the generic WebServiceCallFailed result below
                        // is returned.
                        break;
                    }

                // handle device connection exceptions
                case WebException webException:
                    {
                        // A WebException with no HttpWebResponse, such as one from a failed
                        // connection, skips this block and ends as WebServiceCallFailed.
                        if (webException.Response is HttpWebResponse errorResponse && (errorResponse.StatusCode == HttpStatusCode.Unauthorized || errorResponse.StatusCode == HttpStatusCode.Forbidden))
                        {
                            // Invalid login credentials; Invalid Password
                            if (errorResponse.StatusDescription == InvalidCredentialLdapCode)
                            {
                                ValidateCredentials();
                                return new Result(ResultValue.AuthenticationFailed, callSite);
                            }
                            // User own the task, but can't perform operation(s) due to his rights
                            return new Result(ResultValue.AuthenticationPermissionDenied, callSite);
                        }

                        break;
                    }
            }
            return new Result(ResultValue.WebServiceCallFailed, callSite);
        }

        /// <summary>
        /// Checks arguments before creating the first administrator account. A blank uuid or a null
        /// uri is logged as an error and yields a completed task holding null, not a Result. A
        /// blank user name or password yields AuthenticationFailed without contacting the unit. The
        /// method is not async, so these checks run synchronously and the valid case returns the
        /// inner task directly.
        /// </summary>
        private Task<Result> CreateFirstAdminAsync(string uuid, UnitUri uri, string userName, string password, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                var errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"CreateFirstAdminAsync: {errorMessage}; unable to proceed with requested operation");
                return Task.FromResult<Result>(null);
            }

            if (uri == null)
            {
                var errorMessage = "uri is null";
                Log.Error($"CreateFirstAdminAsync: {errorMessage}; unable to proceed with requested operation");
                return Task.FromResult<Result>(null);
            }

            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                return Task.FromResult(new Result(ResultValue.AuthenticationFailed));
            }

            return CreateFirstAdminNoValidationAsync(uuid, uri, userName, password, cancelToken);
        }

        /// <summary>
        /// Creates the first administrator with the requested user name and password. The PUT is
        /// authenticated with the credentials built just below, not with the controller's
        /// Credentials. The reply is deserialized as AggregateResult and returned as the Result
        /// itself; an empty reply yields WebResponseEmpty, and a web failure returns the handler's
        /// Result.
        /// </summary>
        private async Task<Result> CreateFirstAdminNoValidationAsync(string uuid, UnitUri uri, string userName, string password, CancellationToken cancelToken)
        {
            var authenticationData = new Credentials
            {
                UserName = "defaultAdmin",
                Password = "DEFAULT_ADMIN_PASSWORD_PLACEHOLDER"
            };

            var request = new CreateFirstAdminUserRequest
            {
                UserName = userName,
                Password = password
            };

            try
            {
                var response = await SendRequestAsync<AggregateResult>(request, "PUT", uri, authenticationData, cancelToken).ConfigureAwait(false);
                // response won't be null on success
                return response != null ? response : new Result(ResultValue.WebResponseEmpty, "CreateFirstAdminAsync", string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return WebExceptionsHandler(ex, nameof(CreateFirstAdminNoValidationAsync));
            }
        }

        /// <summary>
        /// Changes a device secret of the given type with a PUT under the current Credentials,
        /// writing debug entries before and after the send. The finally block logs completion
        /// whether the send returned or threw. A handled web failure returns the handler's Result
        /// wrapped in an AggregateResult. uri must be non-null, because its host is read in the
        /// first debug line.
        /// </summary>
        private async Task<Result> SetDeviceSecretNoValidationAsync(string uuid, UnitUri uri, DeviceSecretType secretType, string secret, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{2}{Log.Separator}Set device secret {secretType} on {uuid} at {uri.Primary.Host}");

            Credentials authenticationData = Credentials;


            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}Calling SendRequestAsync with Put");

            var request = new ModifyDeviceSecretRequest { DeviceSecretType = secretType, Secret = secret };
            ResultResponse response = null;
            Result result = null;
            try
            {
                response = await SendRequestAsync<ResultResponse>(request, "PUT", uri, authenticationData, cancelToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return new AggregateResult(WebExceptionsHandler(ex, nameof(SetDeviceSecretNoValidationAsync)));
            }
            finally
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}SendRequestAsync with Put completed");
            }

            // response won't be null on success - this being the case, Result can be checked as well to see the success state of the operation
            if (response != null && response.Result != null)
            {
                result = response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}SendRequestAsync with Put completed with a null response");
                // A missing response and a response whose Result is null are both reported as
                // WebResponseEmpty, so a success is only returned when the service supplied a
                // Result.
                result = new Result(ResultValue.WebResponseEmpty, nameof(SetDeviceSecretNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            return result;
        }

        #endregion Utility Functions
    }
}
