/*
 * Three private async helpers send a device-secret removal and a cluster-sibling assignment or
 * deletion to a Unit through SendRequestAsync, using the controller's current Credentials. Each
 * helper turns a WebServiceException or WebException into an AggregateResult from
 * WebExceptionsHandler. Each replaces a missing response, or a response with a null Result, with a
 * WebResponseEmpty Result naming the uuid and host, so a call that completes always yields a
 * non-null Result. Any other exception, such as one from cancellation, reaches the caller.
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
    /// Device secret and cluster sibling requests of the SV2Controller.
    /// </summary>
    public sealed partial class SV2Controller
    {
        private static readonly ILogger2 Log = LoggerManager.GetLogger2();

        #region Private methods


        private async Task<Result> RemoveDeviceSecretNoValidationAsync(string uuid, UnitUri uri, DeviceSecretType secretType, CancellationToken cancelToken)
        {
            // uri and uri.Primary must be non-null, since this line dereferences them before the
            // try block, so a null there throws to the caller.
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{2}{Log.Separator}Removing device secret {secretType} on {uuid} at {uri.Primary.Host}.");
            // Credentials is read once, so the request uses the value held when the call began.
            var credentials = Credentials;
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}Calling SendRequestAsync with Delete");
            var request = new ModifyDeviceSecretRequest() { DeviceSecretType = secretType };
            ResultResponse response = null;
            Result result = null;
            try
            {
                // Only DeviceSecretType is set, so the DELETE names which secret to remove and
                // carries nothing else.
                response = await SendRequestAsync<ResultResponse>(request, "DELETE", uri, credentials, cancelToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is WebServiceException || e is WebException)
            {
                // The finally block still runs before this return, so the completion log is
                // written on failure too.
                return new AggregateResult(WebExceptionsHandler(e, nameof(RemoveDeviceSecretNoValidationAsync)));
            }
            finally
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}SendRequestAsync with Delete completed");
            }
            // A successful response with no Result is reported as WebResponseEmpty rather than
            // returned as null.
            if (response != null && response.Result != null) result = response.Result;
            else
            {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}SendRequestAsync with Delete completed with a null response");
                result = new Result(ResultValue.WebResponseEmpty, nameof(RemoveDeviceSecretNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            return result;
        }

        private async Task<Result> AssignClusterSiblingsNoValidationAsync(string uuid, UnitUri uri, IEnumerable<string> siblingUuids, CancellationToken cancelToken)
        {
            var credentials = Credentials;
            Result result = null;
            try
            {
                // ToHashSet drops duplicate sibling UUIDs, e.g. {"a","a","b"} is sent as
                // {"a","b"}. A null siblingUuids throws ArgumentNullException, which this catch
                // does not handle.
                var request = new UpdateSiblingsRequest() { SiblingsType = DeviceType.Receiver, Siblings = Enumerable.ToHashSet(siblingUuids) };
                var response = await SendRequestAsync<ResultResponse>(request, "POST", uri, credentials, cancelToken).ConfigureAwait(false);
                // The null-conditional lets a null response fall through to the WebResponseEmpty
                // branch below.
                result = response?.Result;
            }
            catch (Exception e) when (e is WebServiceException || e is WebException)
            {
                return new AggregateResult(WebExceptionsHandler(e, nameof(AssignClusterSiblingsNoValidationAsync)));
            }
            if (result == null)
            {
                result = new Result(ResultValue.WebResponseEmpty, nameof(AssignClusterSiblingsNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            return result;
        }

        private async Task<Result> DeleteClusterSiblingsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var credentials = Credentials;
            Result result = null;
            try
            {
                // Siblings is left unset, so the DELETE identifies only the Receiver sibling type.
                var request = new UpdateSiblingsRequest() { SiblingsType = DeviceType.Receiver };
                var response = await SendRequestAsync<ResultResponse>(request, "DELETE", uri, credentials, cancelToken).ConfigureAwait(false);
                result = response?.Result;
            }
            catch (Exception e) when (e is WebServiceException || e is WebException)
            {
                return new AggregateResult(WebExceptionsHandler(e, nameof(DeleteClusterSiblingsNoValidationAsync)));
            }
            if (result == null)
            {
                result = new Result(ResultValue.WebResponseEmpty, nameof(DeleteClusterSiblingsNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }
            return result;
        }

        #endregion Private methods
    }
}
