/*
 * View-model support for file transfers with progress and cancellation. The abstract base keeps
 * the observable transfer state and one CancellationTokenSource, which StopFileTransfer signals
 * and Dispose releases. The upload view model runs one upload at a time through the
 * SV2DecController from UnitAccess.Instance and turns progress reports into a bindable percentage
 * and file-name text. It swallows OperationCanceledException, so a cancelled upload returns null,
 * and it releases its token source when the upload ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using QUALETRO;
using KVMClient;
using QUALETRO.Types;
using log4net;
using System.Threading;
using System.Security.Cryptography;
using Result = Extio3.Types.Result;

namespace AppCommon.ViewModels
{
    public abstract class FileTransferViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Shown until the first progress report replaces it with the remote file's name.
        /// </summary>
        private string friendlyName = "test";
        private long fileTransferProgress;
        private bool fileTransferInProgress;
        private CancellationTokenSource cancelTokenSource;

        public string Uuid { get; set; }

        public UnitUri CurrentUri { get; set; }

        public string LocalPath { get; set; }
        
        public string FriendlyName
        {
            get { return friendlyName; }

            protected set
            {
                SetField(ref friendlyName, value, null, null, null, nameof(FriendlyName));
            }
        }

        public long FileTransferProgress
        {
            get { return fileTransferProgress; }

            protected set
            {
                SetField(ref fileTransferProgress, value, null, null, null, nameof(FileTransferProgress));
            }
        }

        public bool FileTransferInProgress
        {
            get { return fileTransferInProgress; }

            protected set
            {
                SetField(ref fileTransferInProgress, value, null, null, null, nameof(FileTransferInProgress));
            }
        }

        protected CancellationTokenSource CancelTokenSource
        {
            get { return cancelTokenSource; }
            set
            {
                SetField(ref cancelTokenSource, value, null, null, null, nameof(CancelTokenSource));
            }
        }

        /// <summary>
        /// This stops task for downloads... You should still call Dispose afterwards
        /// </summary>
        public void StopFileTransfer()
        {
            // Only requests cancellation. When no transfer is running the source is null and this
            // does nothing.
            if (cancelTokenSource != null)
            {
                cancelTokenSource.Cancel();
            }
        }

        public void Dispose()
        {
            // Writes the field directly, so no change notification is raised. Nulling it makes a
            // later StopFileTransfer or Dispose a no-op.
            if (cancelTokenSource != null)
            {
                cancelTokenSource.Dispose();
                cancelTokenSource = null;
            }
        }
    }

    public class LocalFileUploadViewModel : FileTransferViewModel
    {
        private string uploading;

        public string Uploading
        {
            get { return uploading; }
            set { SetField(ref uploading, value, null, null, null, nameof(Uploading)); }
        }

        /// <summary>
        /// Uploads the passed files to the unit; a cancelled upload ends without an error.
        /// </summary>
        /// <param name="filePaths"></param>
        /// <param name="maxPartSize"></param>
        /// <returns></returns>
        public async Task<Result> StartUploadAsync(List<SV2DecController.FileUploadInfo> filePaths, UInt64 maxPartSize)
        {
            Result result = null;
            if (FileTransferInProgress)
            {
                // A second call while an upload is running throws instead of starting a parallel
                // transfer.
                throw new Exception("There is already an upload in progress");
            }

            // Progress<T> captures the synchronization context current at creation, so on a UI
            // thread these property updates are posted back to that thread.
            IProgress<DownloadFileProgressInfo> progress = new Progress<DownloadFileProgressInfo>(progressInfo =>
            {
                FileTransferProgress = progressInfo.TotalProgressPercentage;
                FriendlyName = Path.GetFileName(progressInfo.RemoteFilePath);
                Uploading = string.Format("{0} {1}", StringProvider.LoadString("LocalStorage_Uploading"), FriendlyName);
            });

            FileTransferInProgress = true;
            SV2DecController uac = UnitAccess.Instance.SV2DecController;
            CancelTokenSource = new CancellationTokenSource();

            try
            {
                result = await uac.UploadLocalFilesAsync(Uuid, CurrentUri, filePaths, maxPartSize, progress, CancelTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }

            finally
            {
                // Runs on success, on cancellation and on any other exception, so the in-progress
                // flag is cleared and the token source released before an error propagates.
                FileTransferInProgress = false;

                if (CancelTokenSource != null)
                {
                    try
                    {
                        // The catches cover Dispose racing this cleanup, where the source may be
                        // disposed or nulled between the check above and this call.
                        CancelTokenSource.Dispose();
                    }
                    catch (NullReferenceException)
                    {
                        // ignored
                    }
                    catch (ObjectDisposedException)
                    {
                        // ignored
                    }
                    finally
                    {
                        CancelTokenSource = null;
                    }
                }
            }
            // Null after a cancelled upload, because the swallowed OperationCanceledException
            // leaves result unassigned.
            return result;
        }
    }  
}
