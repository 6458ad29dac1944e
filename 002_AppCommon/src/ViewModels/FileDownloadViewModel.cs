/*
 * Downloads one type of log package from one unit through the controller from UnitAccess, with
 * progress reporting and cancellation. The unit is identified by Uuid and CurrentUri, which come
 * from the constructor or ActivateViewModel, are kept current by Synchronize and are cleared by
 * DeactivateViewModel. StartDownloadAsync creates the cancellation source that StopDownload
 * cancels and disposes it when the download ends, so cancelling only has an effect while a
 * download is running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using KVMClient;
using Extio3.Types;

namespace AppCommon.ViewModels
{
    public class FileDownloadViewModel : ObservableObject, IDisposable
    {
        private long downloadProgress;
        private bool downloadInProgress;
        /// <summary>
        /// Exists only while StartDownloadAsync is running and is null otherwise; StopDownload and
        /// Dispose both allow for null.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        private bool isDisposed;

        public FileDownloadViewModel(LogFileType logType)
        {
            PackageType = logType;
        }

        public FileDownloadViewModel(LogFileType logType, string uuid, UnitUri currentUri)
        {
            PackageType = logType;
            Uuid = uuid;
            CurrentUri = currentUri;
        }

        public string Uuid { get; private set; }
        public UnitUri CurrentUri { get; private set; }

        public LogFileType PackageType { get; }

        public long DownloadProgress
        {
            get { return downloadProgress; }
            set
            {
                if (downloadProgress != value)
                {
                    downloadProgress = value;
                    SignalPropertyChanged("DownloadProgress");
                }
            }
        }

        public bool DownloadInProgress
        {
            get { return downloadInProgress; }
            set
            {
                if (downloadInProgress != value)
                {
                    downloadInProgress = value;
                    SignalPropertyChanged("DownloadInProgress");
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The isDisposed guard makes repeated calls do nothing. The token source is released only
        /// when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                cancelTokenSource?.Dispose();
                cancelTokenSource = null;
            }

            isDisposed = true;
        }

        public void ActivateViewModel(UnitSnapshot initialSnapshot)
        {
            Uuid = initialSnapshot.Uuid;
            CurrentUri = initialSnapshot.UnitUri;
        }

        public void DeactivateViewModel()
        {
            Uuid = null;
            CurrentUri = null;
            DownloadInProgress = false;
            DownloadProgress = 0;
        }

        /// <summary>
        /// Snapshots of other units are ignored, so only the tracked unit's address follows
        /// changes.
        /// </summary>
        public void Synchronize(UnitSnapshot snapshot)
        {
            if (snapshot.Uuid == Uuid)
            {
                CurrentUri = snapshot.UnitUri;
            }
        }

        /// <summary>
        /// Refuses to start, returning UnknownResultError, when DownloadInProgress is already true;
        /// this method reads that flag but never sets it. Any exception from the controller is
        /// turned into an InternalError result that carries the exception text, so the caller gets
        /// a result instead of an exception.
        /// </summary>
        public async Task<AggregateResult> StartDownloadAsync(TimeSpan transferChunkTimeout, IProgress<DownloadFileProgressInfo> progress, string localFolder, string packagePassword)
        {
            AggregateResult result = null;

            if (DownloadInProgress)
            {
                return new AggregateResult(ResultValue.UnknownResultError);
            }

            var controller = UnitAccess.Instance.SV2Controller;
            cancelTokenSource = new CancellationTokenSource();

            try
            {
                result = await controller.DownloadLogFilesAsync(Uuid, CurrentUri, packagePassword, localFolder, PackageType, cancelTokenSource.Token, progress, transferChunkTimeout);
            }
            catch (Exception ex)
            {
                result = new AggregateResult(new Result(ResultValue.InternalError, "StartDownloadAsync", ex.ToString()?.Trim()));
            }
            finally
            {
                // Nulling the source in finally makes a later StopDownload do nothing instead of
                // touching a disposed source.
                if (cancelTokenSource != null)
                {
                    try
                    {
                        cancelTokenSource.Dispose();
                    }
                    catch (NullReferenceException) { }
                    catch (ObjectDisposedException) { }
                    finally
                    {
                        cancelTokenSource = null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the same download with TimeSpan.Zero as the chunk timeout; what zero means is up to
        /// the controller.
        /// </summary>
        public Task<AggregateResult> StartDownloadAsync(IProgress<DownloadFileProgressInfo> progress, string localFolder, string packagePassword)
        {
            return StartDownloadAsync(TimeSpan.Zero, progress, localFolder, packagePassword);
        }

        /// <summary>
        /// Only signals the token. StartDownloadAsync still returns a result, either from the
        /// controller or from its own exception handler.
        /// </summary>
        public void StopDownload()
        {
            if (cancelTokenSource != null)
            {
                cancelTokenSource.Cancel();
            }
        }
    }
}
