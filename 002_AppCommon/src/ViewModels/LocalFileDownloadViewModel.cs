/*
 * Downloads a set of files from the unit through the decoder controller and shows the progress in
 * bindable properties. StartDownloadAsync refuses to start while the base class flags a transfer
 * in progress. It sets that flag and stores a new cancellation source on the base class, so the
 * running download can be cancelled through it. It then awaits the controller, and on every exit
 * it clears the flag and disposes and nulls the source. A cancelled download returns null instead
 * of throwing.
 */
namespace AppCommon.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using QUALETRO;
    using QUALETRO.Types;

    using KVMClient;
    using Result = Extio3.Types.Result;

    public class LocalFileDownloadViewModel : FileTransferViewModel
    {
        /// <summary>
        /// Status text such as "Downloading clip.mp4", which the progress callback builds from a
        /// localized prefix and the current file name.
        /// </summary>
        private string downloading;
        public string Downloading
        {
            get
            {
                return this.downloading;
            }

            set
            {
                this.SetField(ref this.downloading, value);
            }
        }

        public async Task<Result> StartDownloadAsync(
            List<SV2DecController.FileDownloadInfo> files,
            ulong maxPartSize)
        {
            Result result = null;
            if (this.FileTransferInProgress)
            {
                // A second start throws here, while the log download returns an error result in
                // the same case.
                throw new Exception("There is already a download in progress");
            }

            // Progress<T> captures the synchronization context when it is created, so the
            // callbacks run on the caller's context and not on the transfer's thread.
            var progress = new Progress<DownloadFileProgressInfo>(
                                 e =>
                                     {
                                         this.FileTransferProgress = e.TotalProgressPercentage;
                                         // Only the file name is kept, so a local path ending in
                                         // "dl\clip.mp4" shows as "clip.mp4".
                                         this.FriendlyName = Path.GetFileName(e.LocalFilePath);
                                         this.Downloading = string.Format(
                                             "{0} {1}",
                                             StringProvider.LoadString("LocalStorage_Downloading"), this.FriendlyName);
                                     });

            // The flag is set before the first await, so a start that comes in while the download
            // runs sees it.
            this.FileTransferInProgress = true;

            var decController = UnitAccess.Instance.SV2DecController;
            // Each download gets its own source, and cancelling its token ends the controller
            // call.
            this.CancelTokenSource = new CancellationTokenSource();

            try
            {
                // Cancellation is swallowed, which leaves result null; any other exception passes
                // up to the caller after the finally block runs.
                result = await decController.DownloadLocalFilesAsync(
                             this.Uuid,
                             this.CurrentUri,
                             files,
                             maxPartSize,
                             progress,
                             this.CancelTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                this.FileTransferInProgress = false;
                // Errors from disposal are ignored, and the reference is cleared in every case, so
                // the next start always creates a new source.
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
    }
}
