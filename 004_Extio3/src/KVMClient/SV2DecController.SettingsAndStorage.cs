using System;
using System.Collections.Generic;
using System.IO;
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
    /// Settings and local storage requests of the SV2DecController.
    /// </summary>
    public sealed partial class SV2DecController
    {
        #region Constants

        /// <summary>Size of the parts files are transferred in when no size is given.</summary>
        private const ulong DefaultPartSize = 1024 * 1024;

        #endregion Constants

        #region Nested Types

        /// <summary>
        /// A local file to upload into the decoder's local storage, and its path there.
        /// </summary>
        public sealed class FileUploadInfo
        {
            /// <summary>
            /// Creates the description of an upload.
            /// </summary>
            /// <param name="localFilePath">The path of the local file.</param>
            /// <param name="remoteFilePath">The path of the file in the decoder's local storage.</param>
            public FileUploadInfo(string localFilePath, string remoteFilePath)
            {
                LocalFilePath = localFilePath;
                RemoteFilePath = remoteFilePath;
            }

            /// <summary>Gets the path of the local file.</summary>
            public string LocalFilePath { get; }

            /// <summary>Gets the path of the file in the decoder's local storage.</summary>
            public string RemoteFilePath { get; }
        }

        /// <summary>
        /// A file of the decoder's local storage to download, and the local path to write it to.
        /// </summary>
        public sealed class FileDownloadInfo
        {
            /// <summary>
            /// Creates the description of a download.
            /// </summary>
            /// <param name="remoteFilePath">The path of the file in the decoder's local storage.</param>
            /// <param name="localFilePath">The path of the local file to write.</param>
            public FileDownloadInfo(string remoteFilePath, string localFilePath)
            {
                RemoteFilePath = remoteFilePath;
                LocalFilePath = localFilePath;
            }

            /// <summary>Gets the path of the file in the decoder's local storage.</summary>
            public string RemoteFilePath { get; }

            /// <summary>Gets the path of the local file to write.</summary>
            public string LocalFilePath { get; }
        }

        #endregion Nested Types

        #region Public Methods

        /// <summary>
        /// Applies <paramref name="settings"/> to the decoder <paramref name="uuid"/> at
        /// <paramref name="uri"/>. <paramref name="markMap"/> holds the marks of the context the
        /// settings were edited from; <paramref name="streamCredentials"/> the credentials of the
        /// sources that need them (null leaves them unchanged). The context the decoder returns
        /// updates its snapshot, which is returned with the decoder's result (null when the
        /// decoder is not monitored or the call failed).
        /// </summary>
        /// <exception cref="OperationCanceledException">When <paramref name="cancelToken"/> is cancelled.</exception>
        public Task<Tuple<Result, UnitSnapshot>> SetSettingsAsync(string uuid, UnitUri uri, IDictionary<string, ulong> markMap, QUALETRO.Types.Settings settings, CancellationToken cancelToken = default(CancellationToken), IDictionary<string, Credentials> streamCredentials = null)
        {
            var invalid = ValidateRequest(uuid, uri);
            if (invalid == null && settings == null)
            {
                invalid = new Result(ResultValue.InvalidValue, nameof(SetSettingsAsync), nameof(settings));
            }

            return invalid != null ? Task.FromResult(new Tuple<Result, UnitSnapshot>(invalid, null)) : SetSettingsNoValidationAsync(uuid, uri, markMap, settings, streamCredentials, cancelToken);
        }

        /// <summary>
        /// Uploads <paramref name="files"/> into the decoder's local storage, in parts of at most
        /// <paramref name="maxPartSize"/> bytes (0 for the default), reporting the progress over
        /// all files. Stops at the first failure, whose result is returned.
        /// </summary>
        /// <exception cref="OperationCanceledException">When <paramref name="cancelToken"/> is cancelled.</exception>
        public Task<Result> UploadLocalFilesAsync(string uuid, UnitUri uri, List<FileUploadInfo> files, ulong maxPartSize, IProgress<DownloadFileProgressInfo> progress, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri);
            return invalid != null ? Task.FromResult(invalid) : UploadLocalFilesNoValidationAsync(uuid, uri, files ?? new List<FileUploadInfo>(), maxPartSize, progress, cancelToken);
        }

        /// <summary>
        /// Downloads <paramref name="files"/> from the decoder's local storage, in parts of at
        /// most <paramref name="maxPartSize"/> bytes (0 for the default), reporting the progress
        /// over all files. Stops at the first failure, whose result is returned.
        /// </summary>
        /// <exception cref="OperationCanceledException">When <paramref name="cancelToken"/> is cancelled.</exception>
        public Task<Result> DownloadLocalFilesAsync(string uuid, UnitUri uri, List<FileDownloadInfo> files, ulong maxPartSize, IProgress<DownloadFileProgressInfo> progress, CancellationToken cancelToken = default(CancellationToken))
        {
            var invalid = ValidateRequest(uuid, uri);
            return invalid != null ? Task.FromResult(invalid) : DownloadLocalFilesNoValidationAsync(uuid, uri, files ?? new List<FileDownloadInfo>(), maxPartSize, progress, cancelToken);
        }

        #endregion Public Methods

        #region Private Methods

        private async Task<Tuple<Result, UnitSnapshot>> SetSettingsNoValidationAsync(string uuid, UnitUri uri, IDictionary<string, ulong> markMap, QUALETRO.Types.Settings settings, IDictionary<string, Credentials> streamCredentials, CancellationToken cancelToken)
        {
            Credentials authenticationData = Credentials;
            var request = new UpdateDecoderSettingsRequest
            {
                Settings = settings,
                MarkMap = markMap == null ? null : new Dictionary<string, ulong>(markMap),
                StreamCredentials = streamCredentials == null ? null : new Dictionary<string, Credentials>(streamCredentials)
            };
            UpdateDecoderSettingsResponse response;

            try
            {
                response = await SendRequestAsync(request, "PUT", uri, authenticationData, cancelToken).ConfigureAwait(false);
            }
            catch (WebException ex) when (cancelToken.IsCancellationRequested)
            {
                throw new OperationCanceledException("Applying the decoder settings was cancelled", ex, cancelToken);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                return new Tuple<Result, UnitSnapshot>(WebExceptionsHandler(ex, nameof(SetSettingsNoValidationAsync)), null);
            }

            if (response == null)
            {
                return new Tuple<Result, UnitSnapshot>(new Result(ResultValue.WebResponseEmpty, nameof(SetSettingsNoValidationAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host)), null);
            }

            if (response.Context != null)
            {
                await unitsMonitor.NotifyUnitChangedAsync(uuid, uri, response.Context).ConfigureAwait(false);
            }

            var snapshot = unitsMonitor.Units.FirstOrDefault(u => string.Equals(u.Uuid, uuid, StringComparison.OrdinalIgnoreCase));
            return new Tuple<Result, UnitSnapshot>(response.Result ?? new Result(ResultValue.Success), snapshot);
        }

        private async Task<Result> UploadLocalFilesNoValidationAsync(string uuid, UnitUri uri, List<FileUploadInfo> files, ulong maxPartSize, IProgress<DownloadFileProgressInfo> progress, CancellationToken cancelToken)
        {
            Credentials authenticationData = Credentials;
            int partSize = ToPartSize(maxPartSize);
            long totalBytes;
            try
            {
                totalBytes = files.Sum(f => new FileInfo(f.LocalFilePath).Length);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return new Result(ResultValue.IOError, nameof(UploadLocalFilesAsync), ex.Message);
            }

            long doneBytes = 0;
            var buffer = new byte[partSize];
            foreach (var file in files)
            {
                try
                {
                    using (var stream = File.OpenRead(file.LocalFilePath))
                    {
                        long offset = 0;
                        do
                        {
                            cancelToken.ThrowIfCancellationRequested();
                            int read = await stream.ReadAsync(buffer, 0, partSize, cancelToken).ConfigureAwait(false);
                            var data = new byte[read];
                            Array.Copy(buffer, data, read);
                            var request = new UploadLocalFilePartRequest { FilePath = file.RemoteFilePath, Offset = offset, TotalSize = stream.Length, Data = data };
                            var response = await SendRequestAsync(request, "POST", uri, authenticationData, cancelToken).ConfigureAwait(false);
                            if (response == null)
                            {
                                return new Result(ResultValue.WebResponseEmpty, nameof(UploadLocalFilesAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
                            }

                            if (response.Result != null && !response.Result.IsSuccess)
                            {
                                return response.Result;
                            }

                            offset += read;
                            doneBytes += read;
                            progress?.Report(new DownloadFileProgressInfo(file.RemoteFilePath, file.LocalFilePath, doneBytes, totalBytes));
                        }
                        while (offset < stream.Length);
                    }
                }
                catch (WebException ex) when (cancelToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Uploading the files was cancelled", ex, cancelToken);
                }
                catch (Exception ex) when (ex is WebServiceException || ex is WebException)
                {
                    return WebExceptionsHandler(ex, nameof(UploadLocalFilesAsync));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    return new Result(ResultValue.IOError, nameof(UploadLocalFilesAsync), ex.Message);
                }
            }

            return new Result(ResultValue.Success, nameof(UploadLocalFilesAsync));
        }

        private async Task<Result> DownloadLocalFilesNoValidationAsync(string uuid, UnitUri uri, List<FileDownloadInfo> files, ulong maxPartSize, IProgress<DownloadFileProgressInfo> progress, CancellationToken cancelToken)
        {
            Credentials authenticationData = Credentials;
            int partSize = ToPartSize(maxPartSize);

            // The size of a file is known from its first part on; the total grows as files start.
            long knownBytes = 0;
            long doneBytes = 0;
            foreach (var file in files)
            {
                try
                {
                    var folder = Path.GetDirectoryName(Path.GetFullPath(file.LocalFilePath));
                    Directory.CreateDirectory(folder);
                    using (var stream = File.Create(file.LocalFilePath))
                    {
                        long offset = 0;
                        long size = -1;
                        while (size < 0 || offset < size)
                        {
                            cancelToken.ThrowIfCancellationRequested();
                            var request = new DownloadLocalFilePartRequest { FilePath = file.RemoteFilePath, Offset = offset, Length = partSize };
                            var response = await SendRequestAsync(request, "GET", uri, authenticationData, cancelToken).ConfigureAwait(false);
                            if (response == null)
                            {
                                return new Result(ResultValue.WebResponseEmpty, nameof(DownloadLocalFilesAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
                            }

                            if (response.Result != null && !response.Result.IsSuccess)
                            {
                                return response.Result;
                            }

                            if (size < 0)
                            {
                                size = Math.Max(0, response.TotalSize);
                                knownBytes += size;
                            }

                            var data = response.Data ?? new byte[0];
                            if (data.Length == 0 && offset < size)
                            {
                                return new Result(ResultValue.UnitError, nameof(DownloadLocalFilesAsync), $"{file.RemoteFilePath} ended at {offset} of {size} bytes.");
                            }

                            await stream.WriteAsync(data, 0, data.Length, cancelToken).ConfigureAwait(false);
                            offset += data.Length;
                            doneBytes += data.Length;
                            progress?.Report(new DownloadFileProgressInfo(file.RemoteFilePath, file.LocalFilePath, doneBytes, knownBytes));
                        }
                    }
                }
                catch (WebException ex) when (cancelToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Downloading the files was cancelled", ex, cancelToken);
                }
                catch (Exception ex) when (ex is WebServiceException || ex is WebException)
                {
                    return WebExceptionsHandler(ex, nameof(DownloadLocalFilesAsync));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                {
                    return new Result(ResultValue.IOError, nameof(DownloadLocalFilesAsync), ex.Message);
                }
            }

            return new Result(ResultValue.Success, nameof(DownloadLocalFilesAsync));
        }

        /// <summary>
        /// Gets the size of the transfer parts: <paramref name="maxPartSize"/>, or the default for
        /// 0, at most 64 MiB.
        /// </summary>
        private static int ToPartSize(ulong maxPartSize)
        {
            return (int)Math.Min(maxPartSize == 0 ? DefaultPartSize : maxPartSize, 64UL * 1024 * 1024);
        }

        #endregion Private Methods
    }
}
