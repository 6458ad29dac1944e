/*
 * Downloads a log package of a fixed LogFileType from the unit into LocalPath through the
 * controller, and passes an optional package password and a per-chunk timeout. It follows the same
 * in-progress flag and cancellation-source lifecycle as the local file download. However, it
 * returns an Error result instead of throwing when a transfer is already running. HTTP and service
 * failures become AggregateResult codes instead of exceptions. A 401 or 403 gives
 * AuthenticationFailed, a 408 from a WebException gives UnitTimeout, and everything else gives
 * ConnectionError. The overload without parameters uses a zero chunk timeout.
 */
namespace AppCommon.ViewModels
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using QUALETRO.Types;

    using KVMClient;
    using ResultValue = Extio3.Types.ResultValue;
    using AggregateResult = Extio3.Types.AggregateResult;

    public class LogFileDownloadViewModel : FileTransferViewModel
    {
        public LogFileDownloadViewModel(LogFileType logType)
        {
            // The package type is fixed when the object is created, because the setter is private.
            this.PackageType = logType;
        }

        public LogFileType PackageType { get; private set; }

        /// <summary>
        /// Passed to the controller exactly as set, and it may be null.
        /// </summary>
        public string PackageFilePassword { get; set; }

        public async Task<AggregateResult> StartDownloadAsync(TimeSpan transferChunkTimeout)
        {
            AggregateResult result = null;
            if (this.FileTransferInProgress)
            {
                // No flag or token state is changed on this path, so the running transfer is not
                // affected.
                return new AggregateResult(ResultValue.Error);
            }

            // Only the overall percentage is reported; no file name or status text is updated.
            var progress = new Progress<DownloadFileProgressInfo>(
                e =>
                this.FileTransferProgress = e.TotalProgressPercentage);

            this.FileTransferInProgress = true;

            var controller = UnitAccess.Instance.SV2Controller;
            this.CancelTokenSource = new CancellationTokenSource();

            try
            {
                // Only WebServiceException and WebException are caught, so
                // OperationCanceledException from a cancelled token and any other exception reach
                // the caller after the finally block clears state.
                result = await controller.DownloadLogFilesAsync(
                                                    this.Uuid,
                                                    this.CurrentUri,
                                                    this.PackageFilePassword,
                                                    this.LocalPath,
                                                    this.PackageType,
                                                    this.CancelTokenSource.Token,
                                                    progress,
                                                    transferChunkTimeout);
            }
            catch (ServiceStack.WebServiceException wse)
            {
                // StatusCode here is an int, so the enum values are cast; 401 and 403 both count
                // as an authentication failure.
                if (wse.StatusCode == (int)HttpStatusCode.Unauthorized || wse.StatusCode == (int)HttpStatusCode.Forbidden)
                {
                    // attempting to access protected resource without authorization
                   result = new AggregateResult(ResultValue.AuthenticationFailed, "StartDownloadAsync", wse.ToString());
                }
                else
                {
                   // In this branch even a 408 becomes ConnectionError, unlike in the WebException
                   // branch below.
                   result = new AggregateResult(ResultValue.ConnectionError, "StartDownloadAsync", wse.ToString());
                }
            }

            catch (WebException e)
            {
                // Response is null when no HTTP response arrived, for example when the connection
                // was refused, and that case falls to ConnectionError.
                var httpResponse = e.Response as HttpWebResponse;
                if (httpResponse != null)
                {
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized
                        || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                       result = new AggregateResult(ResultValue.AuthenticationFailed, "StartDownloadAsync", e.ToString());
                    }
                    else if (httpResponse.StatusCode == HttpStatusCode.RequestTimeout)
                    {
                       // Only a 408 from a WebException is reported as a unit timeout.
                       result = new AggregateResult(ResultValue.UnitTimeout, "StartDownloadAsync", e.ToString());
                    }
                    else
                    {
                        result = new AggregateResult(ResultValue.ConnectionError, "StartDownloadAsync", e.ToString());
                    }
                }
                else
                {
                     result = new AggregateResult(ResultValue.ConnectionError, "StartDownloadAsync", e.ToString());
                }
            }
            finally
            {
                // This runs on every path, including mapped errors and exceptions passed up, so a
                // later start is not blocked.
                this.FileTransferInProgress = false;
                if (this.CancelTokenSource != null)
                {
                    try
                    {
                        this.CancelTokenSource.Dispose();
                    }
                    catch (NullReferenceException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    finally
                    {
                        this.CancelTokenSource = null;
                    }
                }
            }

            return result;
        }

        public Task<AggregateResult> StartDownloadAsync()
        {
            // Uses TimeSpan.Zero as the per-chunk timeout, with the same result mapping as the
            // overload above.
            return this.StartDownloadAsync(TimeSpan.Zero);
        }
    }
}
