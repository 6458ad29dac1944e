using System;
using System.IO;
using System.Threading.Tasks;
using KVMClient;
using Maevex.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The fail-safe of a decoder of the older family: whether the unit shows a fail-safe media
    /// file when the stream is lost, after how long, and the file to upload for it. The file is
    /// uploaded after the settings were applied.
    /// </summary>
    public class FailSafeViewModel : ObservableObject
    {
        private UnitSnapshot latestSnapshot;
        private bool enable;
        private int delay;
        private string uploadFilePath;
        private bool uploadFile;
        private bool isFileToUploadFound;
        private bool isFileToUploadValid;
        private bool isFileToUploadCompatible;
        private bool isActive;

        /// <summary>
        /// Raised when the user changes a value.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        public bool Enable
        {
            get { return enable; }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    SignalPropertyChanged(nameof(Enable));
                    SignalPropertyChanged(nameof(CanApply));
                    OnSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Seconds without stream before the fail-safe is shown.
        /// </summary>
        public int Delay
        {
            get { return delay; }
            set
            {
                if (delay != value)
                {
                    delay = value;
                    SignalPropertyChanged(nameof(Delay));
                    OnSettingsChanged();
                }
            }
        }

        public string UploadFilePath
        {
            get { return uploadFilePath; }
            set
            {
                if (uploadFilePath != value)
                {
                    uploadFilePath = value;
                    SignalPropertyChanged(nameof(UploadFilePath));
                    SignalPropertyChanged(nameof(CanApply));
                    OnSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Set when a file was picked and is to be uploaded at the next apply.
        /// </summary>
        public bool UploadFile
        {
            get { return uploadFile; }
            set
            {
                if (uploadFile != value)
                {
                    uploadFile = value;
                    SignalPropertyChanged(nameof(UploadFile));
                    SignalPropertyChanged(nameof(CanApply));
                    OnSettingsChanged();
                }
            }
        }

        public bool IsFileToUploadFound
        {
            get { return isFileToUploadFound; }
            set
            {
                if (isFileToUploadFound != value)
                {
                    isFileToUploadFound = value;
                    SignalPropertyChanged(nameof(IsFileToUploadFound));
                    SignalPropertyChanged(nameof(CanApply));
                }
            }
        }

        public bool IsFileToUploadValid
        {
            get { return isFileToUploadValid; }
            set
            {
                if (isFileToUploadValid != value)
                {
                    isFileToUploadValid = value;
                    SignalPropertyChanged(nameof(IsFileToUploadValid));
                    SignalPropertyChanged(nameof(CanApply));
                }
            }
        }

        public bool IsFileToUploadCompatible
        {
            get { return isFileToUploadCompatible; }
            set
            {
                if (isFileToUploadCompatible != value)
                {
                    isFileToUploadCompatible = value;
                    SignalPropertyChanged(nameof(IsFileToUploadCompatible));
                    SignalPropertyChanged(nameof(CanApply));
                }
            }
        }

        /// <summary>
        /// A disabled fail-safe can always be applied; an enabled one needs either the file already
        /// on the unit or a picked file that was found, is valid and is compatible.
        /// </summary>
        public bool CanApply
        {
            get
            {
                if (!enable)
                {
                    return true;
                }

                if (!uploadFile)
                {
                    return HasFailsafeFileOnUnit();
                }

                return isFileToUploadFound && isFileToUploadValid && isFileToUploadCompatible && !string.IsNullOrEmpty(uploadFilePath);
            }
        }

        public void ActivateViewModel(UnitSnapshot initialSnapshot)
        {
            latestSnapshot = initialSnapshot;
            isActive = true;
        }

        public void DeactivateViewModel()
        {
            isActive = false;
        }

        public void UpdateSnapshot(UnitSnapshot snapshot)
        {
            latestSnapshot = snapshot;
            SignalPropertyChanged(nameof(CanApply));
        }

        /// <summary>
        /// Loads the fail-safe settings of the latest snapshot and forgets a picked file.
        /// </summary>
        public void Synchronize()
        {
            var settings = (latestSnapshot?.Context as ContextData)?.Settings as DecoderSettingsData;
            if (settings == null)
            {
                return;
            }

            bool wasActive = isActive;
            isActive = false;
            try
            {
                Enable = settings.EnableFailsafe;
                Delay = settings.FailsafeDelay;
                ClearPickedFile();
            }
            finally
            {
                isActive = wasActive;
            }
        }

        /// <summary>
        /// Dirty when the switch or delay differ from the unit's, or a file is to be uploaded.
        /// </summary>
        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            var settings = (snapshot?.Context as ContextData)?.Settings as DecoderSettingsData;
            if (settings == null)
            {
                return false;
            }

            return settings.EnableFailsafe != Enable || settings.FailsafeDelay != Delay || UploadFile;
        }

        public void Reset()
        {
            bool wasActive = isActive;
            isActive = false;
            Enable = false;
            Delay = 0;
            ClearPickedFile();
            isActive = wasActive;
            latestSnapshot = null;
        }

        /// <summary>
        /// Uploads the picked file when there is one, adding the outcome to result; the pick is
        /// forgotten once the upload succeeded.
        /// </summary>
        public async Task ProcessFailsafeFileAsync(MaevexController controller, ResultCollection result)
        {
            if (!UploadFile || !Enable || latestSnapshot == null)
            {
                return;
            }

            Result uploadResult;
            if (!File.Exists(UploadFilePath))
            {
                IsFileToUploadFound = false;
                uploadResult = new Result(ResultValue.NotFound, ResultSource.Maevex, UploadFilePath);
            }
            else
            {
                uploadResult = await controller.UploadFailsafeFileAsync(latestSnapshot.Uuid, latestSnapshot.UnitUri, UploadFilePath).ConfigureAwait(true);
            }

            result?.Add(uploadResult);

            if (uploadResult.IsSuccess)
            {
                ClearPickedFile();
            }
        }

        private bool HasFailsafeFileOnUnit()
        {
            var information = (latestSnapshot?.Context as ContextData)?.Info as DecoderInfoData;
            return information?.IsFailsafeFilePresent ?? false;
        }

        private void ClearPickedFile()
        {
            UploadFile = false;
            UploadFilePath = null;
            IsFileToUploadFound = false;
            IsFileToUploadValid = false;
            IsFileToUploadCompatible = false;
        }

        private void OnSettingsChanged()
        {
            if (isActive)
            {
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
