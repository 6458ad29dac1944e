using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Common.Util;
using AppCommon.Util;
using KVMClient;
using QUALETRO.Types;
using Result = Extio3.Types.Result;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Settings page of several SV2 encoders at once. It edits the pipeline of the master unit
    /// (Uuid); an apply gives every unit that pipeline, with its own name and network settings
    /// (switched to DHCP where asked), the network-folder credentials and the time, and reports
    /// one task per unit through MultiApplyEnds.
    /// </summary>
    public class Sv2MultiEncoderSettingsViewModel : Sv2EncoderSettingsViewModel
    {
        private readonly Dictionary<string, UnitSnapshot> snapshots = new Dictionary<string, UnitSnapshot>();
        private bool enableIPv4DhcpOnLan1;
        private bool enableIPv6DhcpOnLan1;
        private bool enableIPv4DhcpOnLan2;
        private bool enableIPv6DhcpOnLan2;
        private bool isMultiDirty;

        public event EventHandler<EventArgs> MultiApplyBegins;

        public event EventHandler<MultiUnitOperationResultEventArgs> MultiApplyEnds;

        public event EventHandler<MultiUnitMasterRecordingSettingsErrorEventArgs> MultiUnitRecordingSettingsError;

        /// <summary>
        /// The page of each unit edited together.
        /// </summary>
        public ObservableCollection<Sv2EncoderSettingsViewModel> Units { get; } = new ObservableCollection<Sv2EncoderSettingsViewModel>();

        public bool EnableIPv4DhcpOnLan1
        {
            get { return enableIPv4DhcpOnLan1; }
            set { SetField(ref enableIPv4DhcpOnLan1, value, UpdateApplyEnabled); }
        }

        public bool EnableIPv6DhcpOnLan1
        {
            get { return enableIPv6DhcpOnLan1; }
            set { SetField(ref enableIPv6DhcpOnLan1, value, UpdateApplyEnabled); }
        }

        public bool EnableIPv4DhcpOnLan2
        {
            get { return enableIPv4DhcpOnLan2; }
            set { SetField(ref enableIPv4DhcpOnLan2, value, UpdateApplyEnabled); }
        }

        public bool EnableIPv6DhcpOnLan2
        {
            get { return enableIPv6DhcpOnLan2; }
            set { SetField(ref enableIPv6DhcpOnLan2, value, UpdateApplyEnabled); }
        }

        /// <summary>
        /// The master's pipeline was edited or DHCP is to be switched on somewhere.
        /// </summary>
        public bool IsMultiDirty
        {
            get { return isMultiDirty; }
            private set { SetField(ref isMultiDirty, value); }
        }

        /// <summary>
        /// Opens the page on <paramref name="units"/>, editing the pipeline of
        /// <paramref name="uuidMaster"/> (the first unit when it is not among them).
        /// </summary>
        public void ActivateViewModel(IEnumerable<UnitSnapshot> units, IMainWindowControl windowControl, string uuidMaster)
        {
            snapshots.Clear();
            Units.Clear();
            foreach (UnitSnapshot snapshot in units)
            {
                snapshots[snapshot.Uuid] = snapshot;
                var unit = new Sv2EncoderSettingsViewModel();
                unit.ActivateViewModel(snapshot, null, false);
                Units.Add(unit);
            }

            string master = snapshots.ContainsKey(uuidMaster ?? string.Empty) ? uuidMaster : Units.FirstOrDefault()?.Uuid;
            if (master != null)
            {
                ActivateViewModel(snapshots[master], windowControl);
            }
        }

        public override void DeactivateViewModel()
        {
            foreach (Sv2EncoderSettingsViewModel unit in Units)
            {
                unit.DeactivateViewModel();
                unit.Reset();
            }

            base.DeactivateViewModel();
            Reset();
        }

        /// <summary>
        /// Loads every unit's page and the master's pipeline.
        /// </summary>
        public void SynchronizeAll()
        {
            foreach (Sv2EncoderSettingsViewModel unit in Units)
            {
                unit.Synchronize();
            }

            Synchronize();
            CheckMasterRecordingSettings();
        }

        /// <summary>
        /// Edits the pipeline of the unit <paramref name="uuid"/> instead, forgetting the edits made.
        /// </summary>
        public void UpdateMaster(string uuid)
        {
            UnitSnapshot snapshot = UnitAccess.Instance.Monitor.Units.FirstOrDefault(u => u.Uuid == uuid);
            if (snapshot == null && !snapshots.TryGetValue(uuid ?? string.Empty, out snapshot))
            {
                return;
            }

            IMainWindowControl windowControl = MainWindowControl;
            base.DeactivateViewModel();
            Reset();
            ActivateViewModel(snapshot, windowControl);
            ResetBaseline();
            CheckMasterRecordingSettings();
        }

        /// <summary>
        /// What was applied is the new baseline: the master's pipeline is read again and no DHCP
        /// change is pending.
        /// </summary>
        public void ResetBaseline()
        {
            EnableIPv4DhcpOnLan1 = false;
            EnableIPv6DhcpOnLan1 = false;
            EnableIPv4DhcpOnLan2 = false;
            EnableIPv6DhcpOnLan2 = false;
            UpdateExternalChanges(false);
            Synchronize();
        }

        /// <summary>
        /// Asks for credentials when none are set, then applies the master's pipeline to every unit.
        /// </summary>
        public override async void ExecuteApplyOnUIThread()
        {
            if (!await EnsureCredentialsPresentAsync())
            {
                return;
            }

            MultiApplyBegins?.Invoke(this, EventArgs.Empty);
            try
            {
                Pipeline pipeline = Pipeline?.PipelineModel;
                if (pipeline == null)
                {
                    MultiApplyEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(new Result(Extio3.Types.ResultValue.INVALIDSTATE, nameof(ExecuteApplyOnUIThread))));
                    return;
                }

                Dictionary<string, Credentials> credentials = NetworkCredentialsListEditorViewModel.GenerateNetworkCredentialsDictionary();
                var tasks = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
                foreach (Sv2EncoderSettingsViewModel unit in Units)
                {
                    tasks.Add(ApplyUnitAsync(unit, pipeline, credentials), new TaskInfo(string.IsNullOrWhiteSpace(unit.FriendlyName) ? unit.Uuid : unit.FriendlyName));
                }

                MultiApplyEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(tasks));
            }
            catch (Exception ex)
            {
                MultiApplyEnds?.Invoke(this, new MultiUnitOperationResultEventArgs(ex));
            }
        }

        /// <summary>
        /// Downloads the logs of every accessible unit into <paramref name="folder"/>, one task per unit.
        /// </summary>
        public void InitiateLogsDownload(string folder, Dictionary<Task<TaskCompletionInfo>, TaskInfo> completionInfoByTasks, string fileSuffix)
        {
            StartDownloads(LogFileType.Log, folder, null, completionInfoByTasks);
        }

        /// <summary>
        /// Downloads the audits of every accessible unit into <paramref name="folder"/>, one task per unit.
        /// </summary>
        public void DownloadAuditsAsync(string folder, string auditLogPassword, Dictionary<Task<TaskCompletionInfo>, TaskInfo> completionInfoByTasks, string fileSuffix)
        {
            StartDownloads(LogFileType.VerificationFile, folder, auditLogPassword, completionInfoByTasks);
        }

        private void StartDownloads(LogFileType packageType, string folder, string password, Dictionary<Task<TaskCompletionInfo>, TaskInfo> completionInfoByTasks)
        {
            foreach (Sv2EncoderSettingsViewModel unit in Units.Where(u => u.Accessibility == Accessibility.Accessible))
            {
                var download = new LogFileDownloadViewModel(packageType)
                {
                    Uuid = unit.Uuid,
                    CurrentUri = unit.Uri,
                    LocalPath = folder,
                    PackageFilePassword = password
                };

                Task<TaskCompletionInfo> task = Task.Run(async () =>
                {
                    var result = await download.StartDownloadAsync().ConfigureAwait(false);
                    return new TaskCompletionInfo { IsSuccess = result?.IsSuccess ?? false, Details = result?.IsSuccess ?? false ? string.Empty : StringProvider.GetErrorMessageFromResult(result) };
                });
                completionInfoByTasks.Add(task, new TaskInfo(string.IsNullOrWhiteSpace(unit.FriendlyName) ? unit.Uuid : unit.FriendlyName));
            }
        }

        /// <summary>
        /// Apply is offered when the page is multi-dirty and nothing is invalid.
        /// </summary>
        protected override void UpdateApplyEnabled()
        {
            IsMultiDirty = IsDirty || enableIPv4DhcpOnLan1 || enableIPv6DhcpOnLan1 || enableIPv4DhcpOnLan2 || enableIPv6DhcpOnLan2;
            MainWindowControl?.EnableApply(IsMultiDirty && !HasInvalidSettings);
        }

        /// <summary>
        /// Recorders of the master that write to its own storage devices are removed (each unit
        /// has its own); recorders writing to network folders whose credentials are not entered
        /// are reported.
        /// </summary>
        private void CheckMasterRecordingSettings()
        {
            List<Sv2RecorderViewModel> recorders = Pipeline?.Processors.SelectMany(p => p.Encoders).SelectMany(e => e.Recorders).ToList() ?? new List<Sv2RecorderViewModel>();
            bool externalStorageRemoved = false;
            bool missingCredentials = false;
            foreach (Sv2RecorderViewModel recorder in recorders)
            {
                string path = NormalizePath(((Recorder)recorder.Module).Settings.RecordingPath);
                if (path.Length == 0)
                {
                    continue;
                }

                if (!path.StartsWith("//", StringComparison.Ordinal))
                {
                    recorder.RemoveSelf();
                    externalStorageRemoved = true;
                }
                else if (!NetworkCredentialsListEditorViewModel.NetworkCredentialsInfoList.Any(info => !info.IsMarkedForDeletion && NormalizePath(info.NetworkPath) == path))
                {
                    missingCredentials = true;
                }
            }

            if (externalStorageRemoved || missingCredentials)
            {
                MultiUnitRecordingSettingsError?.Invoke(this, new MultiUnitMasterRecordingSettingsErrorEventArgs(externalStorageRemoved, missingCredentials));
            }
        }

        private static string NormalizePath(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').TrimEnd(NetworkCredentialsInfo.TrimmableChars);
        }

        /// <summary>
        /// Sends the pipeline to one unit, keeping its other settings, then its time.
        /// </summary>
        private async Task<TaskCompletionInfo> ApplyUnitAsync(Sv2EncoderSettingsViewModel unit, Pipeline pipeline, Dictionary<string, Credentials> credentials)
        {
            Settings settings = unit.CreateConfigurationToExport(false)?.SavedSettings;
            if (settings == null)
            {
                return new TaskCompletionInfo { IsSuccess = false, Details = StringProvider.LoadString("ApplyFailed") };
            }

            settings.Pipeline = pipeline.DeepCloneInferred();
            settings.Pipeline.Prune();
            SetDhcp(settings.EthernetInterface1, enableIPv4DhcpOnLan1, enableIPv6DhcpOnLan1);
            SetDhcp(settings.EthernetInterface2, enableIPv4DhcpOnLan2, enableIPv6DhcpOnLan2);
            WriteTimeSettings(settings);
            Rs232SettingsViewModel.CopyToRs232Settings(settings);

            SV2Controller controller = UnitAccess.Instance.SV2Controller;
            Result result = await controller.SetEncoderSettingsAsync(unit.Uuid, unit.Uri, settings, credentials, CancellationToken.None).ConfigureAwait(false);
            if (result.IsSuccess)
            {
                result = await DateTimeViewModel.ProcessTimeAdjustAsync(unit.Uuid, unit.Uri, CancellationToken.None, controller).ConfigureAwait(false);
            }

            return new TaskCompletionInfo { IsSuccess = result.IsSuccess, Details = result.IsSuccess ? StringProvider.LoadString("Success") : StringProvider.GetErrorMessageFromResult(result) };
        }

        private static void SetDhcp(EthernetInterface ethernetInterface, bool ipv4, bool ipv6)
        {
            if (ethernetInterface == null)
            {
                return;
            }

            if (ipv4)
            {
                ethernetInterface.IPv4Mode = IPv4Mode.Dhcp;
            }

            if (ipv6)
            {
                ethernetInterface.IPv6Mode = IPv6Mode.Dhcp;
            }
        }
    }
}
