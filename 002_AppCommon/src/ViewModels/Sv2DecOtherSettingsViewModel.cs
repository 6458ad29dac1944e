/*
 * Keeps an editable copy of a decoder unit's miscellaneous settings and media file lists.
 * Synchronize copies values from a UnitSnapshot into observable properties, splits discovered
 * files into USB and internal-storage collections, and then resolves the failsafe selection
 * against those lists. IsDirty and IsPipelineSettingsDirty compare the edited values against a
 * Settings object to find changes. CreateFailsafeIStreamContent turns the chosen failsafe entry
 * into a file reader for its storage type. Each PropertyChanged notification re-checks
 * HasInvalidSettings through a handler that the constructors attach and Dispose(true) detaches,
 * along with disposing the two owned log download view models.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AppCommon.ViewModels.Extensions;
using QUALETRO;
using QUALETRO.Types;
using ArgbPixel = Extio3.Types.ArgbPixel;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.ContextDetails;
using QUALETRO.Types.Decoder.Extensions;
using QUALETRO.Types.Decoder.PipelineSettings;
using KVMClient;

#endregion

namespace AppCommon.ViewModels
{
    public class Sv2DecOtherSettingsViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Shared empty entry that stands for "no failsafe selected". SelectFailsafe returns it
        /// when no failsafe is configured, and UpdateLocalFiles compares against it by reference,
        /// so it must stay a single instance.
        /// </summary>
        private static readonly DiscoveredStreamInformation NoFailsafe = new DiscoveredStreamInformation();
        private readonly LogFileDownloadViewModel logsFileDownloadViewModel = new LogFileDownloadViewModel(LogFileType.Device);
        private readonly LogFileDownloadViewModel auditsFileDownloadViewModel = new LogFileDownloadViewModel(LogFileType.Audit);
        private PowerRecoveryPolicy powerRecoveryPolicy;
        private bool disposedValue;
        private string uuid;
        private UnitUri uri;
        private bool disablePowerButton;
        private bool enableWakeOnLan;
        private bool allowForceReboot;
        private bool hasWakeOnLanHardware;
        private bool requestFriendlyNameAsHostname;
        private bool enableHDCP;
        private DiscoveredStreamInformation failsafeFile;
        private bool isMultiUnit;
        private bool enableDisplayMediaNamesOnScreen;
        private bool enableDisplayAudioIconOnScreen;
        private ArgbPixel backgroundColor;
        /// <summary>
        /// Null when the parameterless constructor is used, which makes IsFailsafeMissing false.
        /// </summary>
        private ISv2DecoderSettingsViewModel parentSettingsViewModel;
        //
        //Properties

        [ObservableProperty]
        public ObservableCollection<DiscoveredStreamInformation> FilesUSB { get; } = new ObservableCollection<DiscoveredStreamInformation>();


        [ObservableProperty]
        public ObservableCollection<DiscoveredStreamInformation> FilesInternalStorage { get; } = new ObservableCollection<DiscoveredStreamInformation>();

        /// <summary>
        /// Every enum value except Invalid. This list supplies the choices and is also the validity
        /// test in OnPropertyChange.
        /// </summary>
        public List<PowerRecoveryPolicy> PowerRecoveryPolicies { get; } =
            Enum.GetValues(typeof(PowerRecoveryPolicy)).Cast<PowerRecoveryPolicy>().Where(p => p != PowerRecoveryPolicy.Invalid).ToList();

        /// <summary>
        /// No parent here, so IsMultiUnit stays false and IsFailsafeMissing always yields false.
        /// </summary>
        public Sv2DecOtherSettingsViewModel()
        {
            isMultiUnit = false;
            parentSettingsViewModel = null;
            PropertyChanged += OnPropertyChange;
        }

        /// <summary>
        /// IsMultiUnit is read once here, so later changes on the parent are not picked up. A null
        /// argument throws on the first line.
        /// </summary>
        public Sv2DecOtherSettingsViewModel(ISv2DecoderSettingsViewModel sv2DecoderSettingsViewModel)
        {
            isMultiUnit = sv2DecoderSettingsViewModel.IsMultiUnit;
            parentSettingsViewModel = sv2DecoderSettingsViewModel;
            PropertyChanged += OnPropertyChange;
        }

        /// <summary>
        /// Runs only if Dispose was never called. Dispose(false) skips the managed cleanup and only
        /// sets the disposed flag.
        /// </summary>
        ~Sv2DecOtherSettingsViewModel()
        {
            Dispose(false);
        }

        [ObservableProperty]
        public string Uuid
        {
            get { return uuid; }
            set { SetField(ref uuid, value); }
        }

        [ObservableProperty]
        public UnitUri UnitUri
        {
            get { return uri; }
            set { SetField(ref uri, value); }
        }

        public ISv2DecoderSettingsViewModel ParentSettingsViewModel => parentSettingsViewModel;

        [ObservableProperty]
        public PowerRecoveryPolicy PowerRecoveryPolicy
        {
            get { return powerRecoveryPolicy; }
            set { SetField(ref powerRecoveryPolicy, value); }
        }

        [ObservableProperty]
        public bool DisablePowerButton
        {
            get { return disablePowerButton; }
            set { SetField(ref disablePowerButton, value); }
        }
        
        [ObservableProperty]
        public bool EnableWakeOnLan
        {
            get { return enableWakeOnLan; }
            set { SetField(ref enableWakeOnLan, value); }
        }

        [ObservableProperty]
        public bool AllowForceReboot
        {
            get { return allowForceReboot; }
            set { SetField(ref allowForceReboot, value); }
        }

        [ObservableProperty]
        public bool HasWakeOnLanHardware
        {
            get { return hasWakeOnLanHardware; }
            set { SetField(ref hasWakeOnLanHardware, value); }
        }

        [ObservableProperty]
        public bool RequestFriendlyNameAsHostname
        {
            get { return requestFriendlyNameAsHostname; }
            set { SetField(ref requestFriendlyNameAsHostname, value); }
        }

        [ObservableProperty]
        public bool EnableHDCP
        {
            get { return enableHDCP; }
            set { SetField(ref enableHDCP, value); }
        }

        [ObservableProperty]
        public bool IsMultiUnit
        {
            get { return isMultiUnit; }
            // Set only by the constructors through the field, so nothing outside can change it.
            private set { SetField(ref isMultiUnit, value); }
        }

        [ObservableProperty]
        public bool EnableDisplayMediaNamesOnScreen
        {
            get { return enableDisplayMediaNamesOnScreen; }
            set { SetField(ref enableDisplayMediaNamesOnScreen, value); }
        }

        [ObservableProperty]
        public bool EnableDisplayAudioIconOnScreen
        {
            get { return enableDisplayAudioIconOnScreen;}
            set { SetField(ref enableDisplayAudioIconOnScreen, value); }
        }

        [ObservableProperty]
        public ArgbPixel BackgroundColor
        {
            get { return backgroundColor; }
            set { SetField(ref backgroundColor, value); }
        }

        [ObservableProperty]
        public ObservableCollection<DiscoveredStreamInformation> NoFailsafeCollection
        {
            // Builds a new collection on each read, always holding the one shared NoFailsafe
            // entry.
            get {return new ObservableCollection<DiscoveredStreamInformation>{NoFailsafe}; }
        }

        [ObservableProperty]
        public DiscoveredStreamInformation FailsafeFile
        {
            get { return failsafeFile; }
            set { SetField(ref failsafeFile, value); }
        }

        public LogFileDownloadViewModel LogsFileDownloadViewModel => logsFileDownloadViewModel;
        public LogFileDownloadViewModel AuditsFileDownloadViewModel => auditsFileDownloadViewModel;

        /// <summary>
        /// Written only by OnPropertyChange, and its setter raises no notification of its own.
        /// </summary>
        public bool HasInvalidSettings { get; private set; }

        /// <summary>
        /// True only when the parent is the concrete Sv2DecoderSettingsViewModel and reports a
        /// missing failsafe. Any other parent, or none, gives false.
        /// </summary>
        public bool IsFailsafeMissing => (parentSettingsViewModel as Sv2DecoderSettingsViewModel)?.IsFailsafeMissing ?? false;

       /// <summary>
       /// A null settings object counts as not dirty. Passing checkPipelineSettings as false skips
       /// the pipeline comparison. For example, if only EnableHDCP differs, the result is true
       /// before the pipeline check is reached.
       /// </summary>
       public bool IsDirty(Settings settings, bool checkPipelineSettings = true)
        {
            return settings != null &&
                   (
                       PowerRecoveryPolicy           != settings.PowerRecoveryPolicy ||
                       DisablePowerButton            != settings.DisablePowerButton  ||
                       EnableWakeOnLan               != settings.EnableWakeOnLan     ||
                       AllowForceReboot              != settings.AllowForceReboot    ||
                       EnableHDCP                    != settings.EnableHDCP          ||
                       RequestFriendlyNameAsHostname != settings.RequestFriendlyNameAsHostname ||
                       checkPipelineSettings && IsPipelineSettingsDirty(settings));
        }

        /// <summary>
        /// Dereferences settings, so callers must pass a non-null value, as IsDirty does. Missing
        /// pipeline flags compare as false, matching how Synchronize fills them. When the pipeline
        /// chain yields no colour, any set BackgroundColor counts as a change.
        /// </summary>
        public bool IsPipelineSettingsDirty(Settings settings)
        {
            return EnableDisplayMediaNamesOnScreen    != (settings.Pipeline?.Settings()?.Settings?.DisplayMediaNamesOnScreen ?? false) ||
                   EnableDisplayAudioIconOnScreen     != (settings.Pipeline?.Settings()?.Settings?.DisplayAudioIconOnScreen  ?? false) ||
                   FailsafeIsDirty(settings.Pipeline?.Settings()?.Settings?.Failsafe)   ||
                   BackgroundColor                    != settings.Pipeline?.Settings()?.Settings?.BackgroundColor;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing unless the snapshot and its Context are present. File lists are rebuilt
        /// before FailsafeFile is reassigned, so SelectFailsafe searches the fresh lists.
        /// UpdateLocalFiles still sees the previous FailsafeFile when re-adding a missing failsafe.
        /// </summary>
        public void Synchronize(UnitSnapshot snapshot)
        {
            if (snapshot?.Context is Context context)
            {
                Uuid = snapshot.Uuid;
                UnitUri = snapshot.UnitUri;

                LogsFileDownloadViewModel.Uuid = snapshot.Uuid;
                LogsFileDownloadViewModel.CurrentUri = snapshot.UnitUri;

                AuditsFileDownloadViewModel.Uuid = snapshot.Uuid;
                AuditsFileDownloadViewModel.CurrentUri = snapshot.UnitUri;

                // When Info or StreamsInformation is absent, the argument is null, which
                // UpdateLocalFiles treats as an empty list and so clears both collections.
                UpdateLocalFiles(context?.Info?.StreamsInformation?.DiscoveredStreamInformationList.ToList());

                //
                // settings
                //
                var settings = context.Settings;
                // Without settings, every setting property keeps its previous value.
                if ( settings != null )
                {
                    PowerRecoveryPolicy = settings.PowerRecoveryPolicy;
                    DisablePowerButton = settings.DisablePowerButton;
                    EnableWakeOnLan = settings.EnableWakeOnLan;
                    AllowForceReboot = settings.AllowForceReboot;
                    EnableHDCP = settings.EnableHDCP;
                    RequestFriendlyNameAsHostname = settings.RequestFriendlyNameAsHostname;

                    EnableDisplayMediaNamesOnScreen = settings.Pipeline?.Settings()?.Settings?.DisplayMediaNamesOnScreen ?? false;
                    EnableDisplayAudioIconOnScreen = settings.Pipeline?.Settings()?.Settings?.DisplayAudioIconOnScreen ?? false;
                    BackgroundColor = settings.Pipeline?.Settings()?.Settings?.BackgroundColor;

                    // Runs after the lists are updated, so an existing entry is preferred over a
                    // newly built placeholder.
                    FailsafeFile = SelectFailsafe(settings.Pipeline?.Settings()?.Settings?.Failsafe);

                }
            }
        }
        /// <summary>
        /// Matches by PrettyUri, searching internal storage first and then USB. If neither has a
        /// match, a placeholder with FileSize 0 is built from the stream content. The placeholder
        /// is added to the list for its Uri type. If its type is neither USB nor memory, it goes
        /// into no list but is still returned.
        /// </summary>
        public DiscoveredStreamInformation SelectFailsafe(IStreamContent failsafe)
        {
            if (failsafe != null)
            {
                var selection = FilesInternalStorage.Where(disco => failsafe.PrettyUri == disco.PrettyUri).FirstOrDefault() ??
                                FilesUSB.Where(disco => failsafe.PrettyUri == disco.PrettyUri).FirstOrDefault() ?? 
                               new DiscoveredStreamInformation()
                               {
                                   FriendlyName = failsafe.FriendlyName,
                                   Uri          = failsafe.Uri,
                                   PrettyUri    = failsafe.PrettyUri,
                                   FileSize     = 0
                               };
                if (!FilesUSB.Contains(selection) && !FilesInternalStorage.Contains(selection))
                {
                    AssignFileToList(selection, FilesUSB, FilesInternalStorage);
                }

                return selection;
            }
            else
            {
                return NoFailsafe;
            }
        }

        /// <summary>
        /// Returns null when the entry or its Uri is missing, or when the Uri maps to neither
        /// storage type. The path is unescaped, so "%20" in the Uri becomes a space in FilePath.
        /// Both readers are created with looping enabled (NoLoop false).
        /// </summary>
        public IStreamContent CreateFailsafeIStreamContent(DiscoveredStreamInformation discoveredStream)
        {
            if (discoveredStream?.Uri == null)
            {
                return null;
            }
            var type = discoveredStream.Uri.ToSv2DecStreamType();

            switch (type)
            {
                case Sv2DecodingViewModel.AStreamType.AStreamTypeMemory:
                    return new FileReader<FileSettingsLocalStorage>
                    {
                        Settings = new FileSettingsLocalStorage
                        {
                            FriendlyName = discoveredStream.FriendlyName,
                            FilePath = Uri.UnescapeDataString(discoveredStream.Uri.AbsolutePath),
                            NoLoop = false
                        }
                    };
                case Sv2DecodingViewModel.AStreamType.AStreamTypeUsb:
                    return new FileReader<FileSettingsUSB>
                    {
                        Settings = new FileSettingsUSB
                        {
                            FriendlyName = discoveredStream.FriendlyName,
                            FilePath = Uri.UnescapeDataString(discoveredStream.Uri.AbsolutePath),
                            NoLoop = false
                        }
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the Uuid and UnitUri last set by Synchronize, so calling it before a Synchronize
        /// targets null values.
        /// </summary>
        public async Task ConfigureDebugOptions(string options)
        {
            await
                UnitAccess.Instance.SV2DecController.ConfigureDebugOptionsAsync(Uuid, UnitUri, options);
        }


        /// <summary>
        /// Raises PropertyChanged with this method's name as the property name, which lets
        /// listeners treat it as a general change signal. It also triggers OnPropertyChange.
        /// </summary>
        public void SignalExternalChange()
        {
            SignalPropertyChanged(nameof(SignalExternalChange));
        }

        //
        // private 
        //

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls, and a finalizer run after Dispose, into no-ops.
            if (!disposedValue)
            {
                // Managed members are touched only on an explicit Dispose, never from the
                // finalizer.
                if (disposing)
                {
                    auditsFileDownloadViewModel.Dispose();
                    logsFileDownloadViewModel.Dispose();
                    PropertyChanged -= OnPropertyChange;
                }
                disposedValue = true;
            }
        }

        private void OnPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            // Re-evaluated on any property change, not only PowerRecoveryPolicy. A value of
            // Invalid, or any number outside the enum, sets the flag to true.
            HasInvalidSettings = !PowerRecoveryPolicies.Contains(PowerRecoveryPolicy);
        }


        private bool FailsafeIsDirty(IStreamContent fileReader)
        {
            // Only the Uri values are compared, so a reader with another friendly name but the
            // same Uri is not dirty. Null on both sides also counts as unchanged.
            return fileReader?.Uri != FailsafeFile?.Uri; //don't compare the File Settings
        }

        private void UpdateLocalFiles(List<DiscoveredStreamInformation> newList)
        {
            if (newList == null)
            {
                newList = new List<DiscoveredStreamInformation>();
            }
            // While the parent reports the failsafe missing from the unit, the current selection
            // is re-added so it stays selectable. The NoFailsafe sentinel is excluded by its
            // reference.
            if (IsFailsafeMissing && (FailsafeFile != null) &&
                (failsafeFile != NoFailsafe))
            {
                newList.Add(FailsafeFile); // add this entry manually to the local list.
            }

            var newFilesUsb = new List<DiscoveredStreamInformation>();
            var newFilesInternalStorage = new List<DiscoveredStreamInformation>();
            // Files whose Uri maps to neither USB nor memory are dropped here.
            foreach (var file in newList)
            {
                AssignFileToList(file, newFilesUsb, newFilesInternalStorage);
            }

            UpdateList(newFilesUsb, FilesUSB);
            UpdateList(newFilesInternalStorage, FilesInternalStorage);
        }

        /// <summary>
        /// Edits the bound collection in place instead of replacing it. Entries present in both
        /// lists stay where they are, and new ones are appended at the end. The ToList snapshot
        /// avoids changing the collection while enumerating it.
        /// </summary>
        private void UpdateList(List<DiscoveredStreamInformation> newList, ObservableCollection<DiscoveredStreamInformation> oldList)
        {
            foreach (var file in oldList.ToList().Where(file => !newList.Contains(file)))
            {
                oldList.Remove(file);
            }
            foreach (var file in newList.Where(file => !oldList.Contains(file)).ToList())
            {
                oldList.Add(file);
            }
        }

        /// <summary>
        /// Only USB and memory types are placed. Any other type is silently ignored.
        /// </summary>
        private void AssignFileToList(DiscoveredStreamInformation file, IList<DiscoveredStreamInformation> listUsb, IList<DiscoveredStreamInformation> listInternal)
        {
            Sv2DecodingViewModel.AStreamType fileType = file.Uri.ToSv2DecStreamType();
            if (fileType == Sv2DecodingViewModel.AStreamType.AStreamTypeUsb)
            {
                listUsb.Add(file);
            }
            else if (fileType == Sv2DecodingViewModel.AStreamType.AStreamTypeMemory)
            {
                listInternal.Add(file);
            }
        }
    }
}
