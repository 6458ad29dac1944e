/*
 * Private operations that send one control request to a receiver or transmitter and turn the
 * outcome into a Result. Most follow the same steps: log, read the Credentials property once,
 * build a request object, and send it with SendRequestAsync using PUT, DELETE or GET against the
 * unit's URI. They then catch WebServiceException and WebException and turn them into a Result
 * instead of throwing. The connect, switch and disconnect methods also pass any Context in the
 * reply to unitsMonitor.NotifyUnitChangedAsync before returning the device's Result. A null reply
 * becomes a WebResponseEmpty Result. The WAN mode method handles its own authentication errors,
 * and the auto-login lookup returns a string or null.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using ServiceStack;
using ServiceStack.Text;
using Extio3.Types;
using Extio3.WebServiceModel;
using NLog;

namespace KVMClient
{
    /// <summary>
    /// Class for controlling QUALETRO products
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region Connect the receiver to a id provided in the connectionId (deprecate TxId)

        /// <summary>
        /// API to connect the passed-in receiver to a connectionId
        /// </summary>
        private async Task<Result> ConnectNoValidationAsync(string receiverUuid, UnitUri receiverUri, string connectionId, CancellationToken cancelToken)
        {            
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Connecting this receiver to {connectionId}");
            // The Credentials property is read once here, and that value is passed to
            // SendRequestAsync. The other methods in this class read it the same way, except the
            // auto-login lookup, which receives credentials from its caller.
            Credentials credentials = Credentials;
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling PutAsync");

            // The request holds only the connection ID. The unit that acts on it is chosen by
            // receiverUri, not by anything in the request object.
            var request = new ConnectionRequest
            {
                ConnectionId = connectionId
            };
            ConnectionResponse response = null;

            try
            {
                // Only WebServiceException and WebException are caught below. Any other exception
                // from SendRequestAsync, including one raised through cancelToken, passes up to
                // the caller.
                response = await SendRequestAsync(request, "PUT", receiverUri, credentials, cancelToken).ConfigureAwait(false);
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed");
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)                
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with exception", exception);
                // The exception becomes a returned Result, so an HTTP or network failure does not
                // throw out of this method. unitsMonitor is not notified on this path.
                return WebExceptionsHandler(exception);
            }

            if (response != null)
            {
                // Context is optional in the reply. When it is present, the awaited notification
                // to unitsMonitor finishes before the Result goes back to the caller. When it is
                // absent, the device's Result is returned without any notification.
                if (response.Context != null)
                {
                    await unitsMonitor.NotifyUnitChangedAsync(receiverUuid, receiverUri, response.Context).ConfigureAwait(false);
                }

                // The device's Result is returned exactly as received. If the reply has no Result,
                // this returns null and does not substitute WebResponseEmpty.
                return response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with a null response");
                // This is reached only when SendRequestAsync returned null without throwing. The
                // message fills RequestMessageWebResponseEmptyFormat with the receiver UUID as {0}
                // and the primary host as {1}, so receiverUri.Primary must not be null here.
                return new Result(ResultValue.WebResponseEmpty, "ConnectAsync", string.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));               
            }
        }

        /// <summary>
        /// API to connect the passed-in receiver to a connectionId
        /// </summary>
        private async Task<Result> ConnectNoValidationAsync(string receiverUuid, UnitUri receiverUri, ConnectionMapping connectionMapping, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Connecting this receiver to passed-in connection mapping.");
            
            Credentials credentials = Credentials;
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling PutAsync");

            // Same flow as the overload above, but the request carries a whole ConnectionMapping
            // instead of an ID string, and the reply type is CreateConnectionToTxResponse.
            var request = new CreateAdvancedConnectionToTxRequest
            {
                ConnectionMapping = connectionMapping
            };
            CreateConnectionToTxResponse response = null;

            try
            {
                // The PUT still goes to the receiver's URI. The mapping travels only inside the
                // request object.
                response = await SendRequestAsync(request, "PUT", receiverUri, credentials, cancelToken).ConfigureAwait(false);
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed");
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with exception", exception);
                return WebExceptionsHandler(exception);
            }

            if (response != null)
            {
                if (response.Context != null)
                {
                    await unitsMonitor.NotifyUnitChangedAsync(receiverUuid, receiverUri, response.Context).ConfigureAwait(false);
                }

                return response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with a null response");
                return new Result(ResultValue.WebResponseEmpty, "ConnectAsync", string.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));
            }
        }

        #endregion

        #region Switch the receiver to the transmitter connection mapping matching the txUuid provided

        /// <summary>
        /// API to switch the receiver to the ID of the transmitter connection mapping matching with the txUuid
        /// </summary>
        [Obsolete("SwitchToTxAsync is deprecated, please use SwitchAsync instead.")]        
        private async Task<Result> SwitchToTxNoValidationAsync(string receiverUuid, UnitUri receiverUri, string transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Switching this receiver to transmitter {transmitterUuid}");
            Credentials credentials = Credentials;
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling PutAsync");

            // The transmitter is described to the receiver by its primary host and by its UUID,
            // sent as SerialNumber. transmitterUri.Primary must not be null, or this throws before
            // any request is sent.
            var modifyConnectionToTx = new ModifyConnectionToTx
            {
                Address = transmitterUri.Primary.Host,
                SerialNumber = transmitterUuid
            };
            ModifyConnectionToTxResponse response = null;

            try
            {
                // The PUT targets the receiver's URI, not the transmitter's. The transmitter is
                // named only through the request fields.
                response = await SendRequestAsync(modifyConnectionToTx, "PUT", receiverUri, credentials, cancelToken).ConfigureAwait(false);
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed");
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with exception", exception);
                return WebExceptionsHandler(exception);
            }

            if (response != null)
            {
                if (response.Context != null)
                {
                    // The receiver, not the transmitter, is reported to unitsMonitor as changed,
                    // using the Context from the receiver's reply.
                    await unitsMonitor.NotifyUnitChangedAsync(receiverUuid, receiverUri, response.Context).ConfigureAwait(false);
                }

                return response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with a null response");
                return new Result(ResultValue.WebResponseEmpty, "SwitchToTxAsync", string.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));
            }
        }

        #endregion

        #region Switch the receiver to the ID provided

        /// <summary>
        /// API to switch the receiver to the configured connection ID
        /// </summary>
        private async Task<Result> SwitchNoValidationAsync(string receiverUuid, UnitUri receiverUri, string connectionId, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Switching this receiver to ID {connectionId}");
            Credentials credentials = Credentials;
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling PutAsync");

            // ModifyConnectionRequest holds the same single connection ID as ConnectionRequest.
            // Switching and connecting differ here only by request type, and both reply with
            // ConnectionResponse.
            var request = new ModifyConnectionRequest
            {
                ConnectionId = connectionId
            };
            ConnectionResponse response = null;

            try
            {
                // Failure handling and the Context notification match the connect methods above.
                response = await SendRequestAsync(request, "PUT", receiverUri, credentials, cancelToken).ConfigureAwait(false);
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed");
                
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with exception", exception);
                return WebExceptionsHandler(exception);
            }

            if (response != null)
            {
                if (response.Context != null)
                {
                    await unitsMonitor.NotifyUnitChangedAsync(receiverUuid, receiverUri, response.Context).ConfigureAwait(false);
                }

                return response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}PutAsync completed with a null response");
                return new Result(ResultValue.WebResponseEmpty, "SwitchToTxAsync", string.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));
            }
        }

        #endregion

        #region Disconnect from tx

        /// <summary>
        /// API to disconnect the passed-in receiver from the connection mapping matching the specified transmitter's UUID
        /// </summary>
        [Obsolete("DisconnectFromTxAsync is deprecated, please use DisconnectAsync instead.")]        
        private async Task<Result> DisconnectFromTxNoValidationAsync(string receiverUuid, UnitUri receiverUri, string transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Disconnecting this receiver from transmitter {transmitterUuid}");
            Credentials credentials = Credentials;
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling DeleteAsync");

            // The request names the transmitter only by its UUID in SerialNumber. Unlike the
            // switch call, it sends no transmitter address.
            var deleteConnectionRequest = new DeleteConnectionToTx
            {
                SerialNumber = transmitterUuid
            };
            DeleteConnectionToTxResponse response = null;

            try
            {
                // DELETE against the receiver's URI. Errors become a Result through
                // WebExceptionsHandler exactly as on the PUT paths.
                response = await SendRequestAsync(deleteConnectionRequest, "DELETE", receiverUri, credentials, cancelToken).ConfigureAwait(false);
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed");
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed with exception", exception);
                return WebExceptionsHandler(exception);
            }

            if (response != null)
            {
                if (response.Context != null)
                {
                    // A disconnect also reports the receiver's new Context to unitsMonitor, so
                    // listeners learn about removals as well as new connections.
                    await unitsMonitor.NotifyUnitChangedAsync(receiverUuid, receiverUri, response.Context).ConfigureAwait(false);
                }

                return response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed with a null response");
                return new Result(ResultValue.WebResponseEmpty, "DisconnectFromTxAsync", string.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));
            }
        }

        /// <summary>
        /// API to disconnect the passed-in receiver from the specified connection ID
        /// </summary>
        private async Task<Result> DisconnectNoValidationAsync(string receiverUuid, UnitUri receiverUri, string connectionId, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Disconnecting this receiver from connection ID {connectionId}");
            Credentials credentials = Credentials;
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}Calling DeleteAsync");

            // Disconnect sends the same ConnectionRequest type as ConnectNoValidationAsync. Only
            // the verb tells the two operations apart: DELETE here, PUT there.
            var request = new ConnectionRequest
            {
                ConnectionId = connectionId
            };
            ConnectionResponse response = null;

            try
            {
                // If SendRequestAsync returns null without throwing, the WebResponseEmpty branch
                // below runs. It needs receiverUri.Primary to build its message.
                response = await SendRequestAsync(request, "DELETE", receiverUri, credentials, cancelToken).ConfigureAwait(false);
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed");
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed with exception", exception);
                return WebExceptionsHandler(exception);
            }
            if (response != null)
            {
                if (response.Context != null)
                {
                    await unitsMonitor.NotifyUnitChangedAsync(receiverUuid, receiverUri, response.Context).ConfigureAwait(false);
                }

                return response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{receiverUuid}{Log.Separator}DeleteAsync completed with a null response");
                return new Result(ResultValue.WebResponseEmpty, "DisconnectFromTxAsync", string.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));
            }
        }

        #endregion

        /// <summary>
        /// Turns on identification on a transmitter by sending a PUT with an empty
        /// EnableBoardIdentificationModeRequest. Unlike the connect and switch methods, it never
        /// calls unitsMonitor and ignores any Context, and it passes its own name to
        /// WebExceptionsHandler as a second argument.
        /// </summary>
        private async Task<Result> EnableIdentificationModeNoValidationAsync(string transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite("EnableIdentificationModeNoValidationAsync")}{Log.Separator}" +
                $"[Unit-control]{Log.Separator}{2}{Log.Separator}Enabling transmitter {transmitterUuid} identification LED");

            Credentials credentials = Credentials;
            
            Log.Debug($"{Log.GetCallSite("EnableIdentificationModeNoValidationAsync")}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}Calling PutAsync");

            // The request has no fields. The operation is defined entirely by its type and the PUT
            // verb.
            var request = new EnableBoardIdentificationModeRequest();

            // response and result start as null and are both filled on every non-exception path
            // before the final return.
            ResultResponse response = null;
            Result result = null;
            try
            {
                response = await SendRequestAsync(request, "PUT", transmitterUri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return WebExceptionsHandler(exception, "EnableIdentificationModeNoValidationAsync");
            }

            // A null reply and a reply whose Result is null both become WebResponseEmpty. On this
            // path the method never returns null, unlike the connect methods, which pass a null
            // Result through.
            if (response != null && response.Result != null)
            {
                result = response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}PutAsync completed with a null response");
                result = new Result(ResultValue.WebResponseEmpty, "EnableIdentificationModeAsync",
                    string.Format(RequestMessageWebResponseEmptyFormat, transmitterUuid, transmitterUri.Primary.Host));
            }

            // This completion line is logged on both the success branch and the empty-reply
            // branch.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}PutAsync completed");
            return result;
        }

        /// <summary>
        /// Asks a receiver to turn WAN mode on or off. Unlike the other methods, it sorts HTTP
        /// errors into authentication results itself instead of calling WebExceptionsHandler. It
        /// also treats a SocketException as success.
        /// </summary>
        private async Task<Result> UpdateWanModeNoValidationAsync(string rxUuid, UnitUri rxUri, bool enableWanMode, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite("UpdateWanModeNoValidationAsync")}{Log.Separator}" +
                $"[Unit-control]{Log.Separator}{2}{Log.Separator}Requesting rx {rxUuid} to {(enableWanMode ? "enable" : "disable")} WAN mode");

            Credentials credentials = Credentials;

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{rxUuid}{Log.Separator}Calling PutAsync");

            // enableWanMode is sent as is. For example, false asks the receiver to disable WAN
            // mode through the same PUT.
            var request = new WanModeRequest { EnableWanMode = enableWanMode };

            // The reply carries an AggregateResult, which is assigned straight to a Result
            // variable, so it must be assignable to Result.
            AggregateResultResponse response = null;
            Result result = null;
            try
            {
                response = await SendRequestAsync(request, "PUT", rxUri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                // The ServiceStack WebServiceException is checked first. The raw WebException
                // branch runs only when the exception is not a WebServiceException.
                var webServiceException = exception as WebServiceException;
                if (webServiceException != null)
                {
                    // 401 and 403 are handled the same way. The two outcomes differ only by the
                    // error text that comes with the status.
                    if (webServiceException.StatusCode == (int)HttpStatusCode.Unauthorized
                    || webServiceException.StatusCode == (int)HttpStatusCode.Forbidden)
                    {
                        // An ErrorMessage equal to InvalidCredentialLdapCode calls
                        // ValidateCredentials() and returns AuthenticationFailed. Any other 401 or
                        // 403 gives AuthenticationPermissionDenied. For example, a 403 with a
                        // different message gives PermissionDenied without calling
                        // ValidateCredentials.
                        if (webServiceException.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            ValidateCredentials();
                            return new Result(ResultValue.AuthenticationFailed, "UpdateWanModeNoValidationAsync",
                                string.Format(RequestMessageAuthenticationFailedFormat, rxUuid, rxUri.Primary.Host));
                        }
                        else
                        {
                            return new Result(ResultValue.AuthenticationPermissionDenied, "UpdateWanModeNoValidationAsync",
                                string.Format(RequestMessageAuthenticationPermissionDeniedFormat, rxUuid, rxUri.Primary.Host));
                        }
                    }
                }
                else
                {
                    var webException = exception as WebException;
                    if (webException != null)
                    {
                        // A raw WebException carries its status only through an HttpWebResponse.
                        // If Response is null or not HTTP, as with a connection failure that gets
                        // no reply, control falls through to the generic failure below.
                        var errorResponse = webException.Response as HttpWebResponse;
                        if (errorResponse != null)
                        {
                            if (errorResponse.StatusCode == HttpStatusCode.Unauthorized
                            || errorResponse.StatusCode == HttpStatusCode.Forbidden)
                            {
                                // On this path the LDAP code is compared with StatusDescription,
                                // the HTTP reason phrase, rather than with an error message body.
                                if (errorResponse.StatusDescription == InvalidCredentialLdapCode)
                                {
                                    ValidateCredentials();
                                    return new Result(ResultValue.AuthenticationFailed, "UpdateWanModeNoValidationAsync",
                                        string.Format(RequestMessageAuthenticationFailedFormat, rxUuid, rxUri.Primary.Host));
                                }
                                else
                                {
                                    return new Result(ResultValue.AuthenticationPermissionDenied, "UpdateWanModeNoValidationAsync",
                                        string.Format(RequestMessageAuthenticationPermissionDeniedFormat, rxUuid, rxUri.Primary.Host));
                                }
                            }
                        }
                    }
                }

                // Reached for any status other than 401 or 403 (for example 500), for a
                // WebException without an HTTP response, and for an authentication status of
                // either exception type. The result is WebServiceCallFailed with the receiver UUID
                // and host.
                Log.Error("Failed to update WAN mode", exception);

                return new Result(ResultValue.WebServiceCallFailed, "UpdateWanModeNoValidationAsync",
                    string.Format(RequestMessageWebServiceCallFailedFormat, rxUuid, rxUri.Primary.Host) ?? "");
            }
            catch (Exception exception) when (exception is System.Net.Sockets.SocketException)
            {
                // A SocketException raised directly by SendRequestAsync is logged as a warning and
                // replaced with a made-up reply whose AggregateResult is Success. The caller
                // therefore receives Success although no reply from the receiver was read.
                Log.Warn($"{"UpdateWanModeNoValidationAsync"} Socket Exception occurred.{Environment.NewLine}{exception}");
                response = new AggregateResultResponse() { AggregateResult = new AggregateResult(ResultValue.Success) };
            }

            // response can be null here only if SendRequestAsync returned null without throwing,
            // because the SocketException path always sets it.
            if (response != null)
            {
                // Unlike the identification methods, a null AggregateResult is not checked and
                // would be returned as null.
                result = response.AggregateResult;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{rxUuid}{Log.Separator}PutAsync completed with a null response");
                result = new Result(ResultValue.WebResponseEmpty, "UpdateWanModeNoValidationAsync",
                    string.Format(RequestMessageWebResponseEmptyFormat, rxUuid, rxUri.Primary.Host));
            }

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{rxUuid}{Log.Separator}PutAsync completed");
            return result;
        }

        /// <summary>
        /// Turns off transmitter identification. It mirrors the enable method, but sends a DELETE
        /// of an empty DisableBoardIdentificationModeRequest to the transmitter's URI.
        /// </summary>
        private async Task<Result> DisableIdentificationModeNoValidationAsync(string transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite("DisableIdentificationModeNoValidationAsync")}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}Disabling this transmitter identification LED");
            Credentials credentials = Credentials;
            Log.Debug($"{Log.GetCallSite("DisableIdentificationModeNoValidationAsync")}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}Calling DeleteAsync");

            var request = new DisableBoardIdentificationModeRequest();

            ResultResponse response = null;
            Result result = null;
            try
            {
                response = await SendRequestAsync(request, "DELETE", transmitterUri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                return WebExceptionsHandler(exception, "DisableIdentificationModeNoValidationAsync");
            }

            // As in the enable method, a null reply or a null Result both become WebResponseEmpty,
            // so this path never returns null.
            if (response != null && response.Result != null)
            {
                result = response.Result;
            }
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}PutAsync completed with a null response");
                result = new Result(ResultValue.WebResponseEmpty, "DisableIdentificationModeAsync",
                    string.Format(RequestMessageWebResponseEmptyFormat, transmitterUuid, transmitterUri.Primary.Host));
            }

            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{transmitterUuid}{Log.Separator}DeleteAsync completed");
            return result;
        }

        /// <summary>
        /// Reads a unit's automatic-login user name with a GET. It uses credentials supplied by the
        /// caller instead of reading the Credentials property. A null return can mean an empty
        /// reply, a web failure, or a reply whose UserName is null, and callers cannot tell these
        /// apart.
        /// </summary>
        private async Task<string> GetAutomaticLoginUserNameNoValidationAsync(string uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            var request = new RetrieveAutomaticLoginUserRequest();
            try
            {
                RetrieveAutomaticLoginUserResponse response =
                await SendRequestAsync(request, "GET", uri, credentials, cancelToken).ConfigureAwait(false);

                // An empty reply logs a warning with the unit's UUID and host, then returns null.
                // Any null UserName in a non-null reply is returned without a warning.
                if (response != null)
                {
                    return response.UserName;
                }

                Log.Warn("GetAutomaticLoginUserNameAsync: " + string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
                return null;
            }
            catch (Exception exception) when (exception is WebServiceException || exception is WebException)
            {
                // The Result from WebExceptionsHandler is thrown away, and the method returns
                // null. Exceptions other than WebServiceException and WebException still pass up
                // to the caller.
                WebExceptionsHandler(exception);
                return null;
            }
        }
    }
}
