using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AppCommon.Util;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Encoder settings page of several older encoders at once. It shows the values of the master
    /// unit (Uuid); an apply writes the sections marked with Modify* into every unit's own page and
    /// applies each unit, reporting one task per unit through MultiApplyEnds. Values that belong to
    /// one unit only (static IP addresses, multicast group, RS-232 target) are not copied.
    /// </summary>
    public class MaevexMultiEncoderSettingsViewModel : MaevexEncoderSettingsViewModel
    {
        private readonly MaevexMultiUnits<MaevexEncoderSettingsViewModel> units = new MaevexMultiUnits<MaevexEncoderSettingsViewModel>();

        public event EventHandler<EventArgs> MultiApplyBegins;

        public event EventHandler<MultiUnitOperationResultEventArgs> MultiApplyEnds;

        /// <summary>
        /// The page of each unit edited together.
        /// </summary>
        public ObservableCollection<MaevexEncoderSettingsViewModel> Units => units.Units;

        /// <summary>
        /// Opens the page on <paramref name="units"/>, showing the values of <paramref name="uuidMaster"/>
        /// (the first unit when it is not among them).
        /// </summary>
        public void ActivateViewModel(IEnumerable<UnitSnapshot> units, IMainWindowControl windowControl, string uuidMaster) => this.units.Open(this, units, windowControl, uuidMaster, () => new MaevexEncoderSettingsViewModel());

        public override void DeactivateViewModel()
        {
            units.Close();
            base.DeactivateViewModel();
            Reset();
        }

        /// <summary>
        /// Loads every unit's page and the master's values.
        /// </summary>
        public void SynchronizeAll()
        {
            units.SynchronizeAll(this);
            MasterFriendlyName = FriendlyName;
        }

        /// <summary>
        /// Shows the values of the unit <paramref name="uuid"/> instead, forgetting the edits made.
        /// </summary>
        public void UpdateMaster(string uuid)
        {
            UnitSnapshot snapshot = units.MarkMaster(uuid);
            if (snapshot == null)
            {
                return;
            }

            IMainWindowControl windowControl = MainWindowControl;
            base.DeactivateViewModel();
            Reset();
            ActivateViewModel(snapshot, windowControl);
            Synchronize();
            MasterFriendlyName = FriendlyName;
            ResetBaseline();
        }

        /// <summary>
        /// No section is marked for modification any more: what was applied is the new baseline.
        /// </summary>
        public void ResetBaseline()
        {
            ModifyEncoding = false;
            ModifyLocalOutput = false;
            ModifyNetwork = false;
            ModifyRS232 = false;
            ModifyDateTime = false;
            UpdateDirtiness();
        }

        /// <summary>
        /// Asks for the unit password when none is set, then applies the marked sections to every
        /// unit.
        /// </summary>
        public override async void ExecuteApplyOnUIThread()
        {
            if (await EnsureCredentialsPresentAsync())
            {
                MultiApplyBegins?.Invoke(this, EventArgs.Empty);
                MultiApplyEnds?.Invoke(this, units.ApplyAll(CopyMarkedSections));
            }
        }

        /// <summary>
        /// Each section marked with Modify* is dirty; the page is dirty when any is.
        /// </summary>
        protected override void UpdateDirtiness()
        {
            base.UpdateDirtiness();
            IsMultiEncodingDirty = ModifyEncoding;
            IsMultiLocalOutputDirty = ModifyLocalOutput;
            IsMultiNetworkDirty = ModifyNetwork;
            IsMultiRS232Dirty = ModifyRS232;
            IsMultiDateTimeDirty = ModifyDateTime;
            IsMultiDirty = IsMultiEncodingDirty || IsMultiLocalOutputDirty || IsMultiNetworkDirty || IsMultiRS232Dirty || IsMultiDateTimeDirty;
            IsDirty = IsMultiDirty;
        }

        private void CopyMarkedSections(MaevexEncoderSettingsViewModel unit)
        {
            if (ModifyEncoding)
            {
                unit.EnableEncoding = EnableEncoding;
                unit.CaptureAudioInPort = CaptureAudioInPort;
                unit.CaptureAudioBitRate = CaptureAudioBitRate;
                unit.CaptureAudioSamplingRate = CaptureAudioSamplingRate;
                unit.CaptureHdmiFpsDivisor = CaptureHdmiFpsDivisor;
                unit.CaptureStopOnSignalLoss = CaptureStopOnSignalLoss;
                unit.CaptureStopOnSignalLossDelay = CaptureStopOnSignalLossDelay;
                unit.EncodingForceFrameSize = EncodingForceFrameSize;
                unit.EncodingFrameSizeWidth = EncodingFrameSizeWidth;
                unit.EncodingFrameSizeHeight = EncodingFrameSizeHeight;
                unit.EncodingTargetBitRate = EncodingTargetBitRate;
                unit.EncodingStrategy = EncodingStrategy;
                unit.EncodingBitRateType = EncodingBitRateType;
                unit.EncodingAllowFillBits = EncodingAllowFillBits;
                unit.EncodingGopIFrameInterval = EncodingGopIFrameInterval;
                unit.EncodingGopPFrameInterval = EncodingGopPFrameInterval;
                unit.EncodingRateCtrlQpMinI = EncodingRateCtrlQpMinI;
                unit.EncodingRateCtrlQpMaxI = EncodingRateCtrlQpMaxI;
                unit.EncodingRateCtrlQpMinP = EncodingRateCtrlQpMinP;
                unit.EncodingRateCtrlQpMaxP = EncodingRateCtrlQpMaxP;
                unit.EncodingRateCtrlQpMinB = EncodingRateCtrlQpMinB;
                unit.EncodingRateCtrlQpMaxB = EncodingRateCtrlQpMaxB;
                unit.RecordingEnable = RecordingEnable;
                unit.RecordingFilePrefix = RecordingFilePrefix;
                unit.RecordingNetworkPath = RecordingNetworkPath;
                unit.NetworkRecordingUserName = NetworkRecordingUserName;
                unit.NetworkRecordingPassword = NetworkRecordingPassword;
                unit.RecordingMaxFileDuration.TimeSpan = RecordingMaxFileDuration.TimeSpan;
                unit.RecordingIsDelayed = RecordingIsDelayed;
                unit.RecordingDelayedStartTime = RecordingDelayedStartTime;
                unit.RecordingDelayedDuration.TimeSpan = RecordingDelayedDuration.TimeSpan;
                unit.RtspStreamAddressPath = RtspStreamAddressPath;
                unit.RtspStreamAddressPort = RtspStreamAddressPort;
                unit.MultiCastTimeToLive = MultiCastTimeToLive;
            }

            if (ModifyLocalOutput)
            {
                unit.VideoOutUsePassThrough = VideoOutUsePassThrough;
                unit.VideoOutUseCustomSettings = VideoOutUseCustomSettings;
                unit.DisplayOutputPortInUse = DisplayOutputPortInUse;
                unit.UseSpecificMode = UseSpecificMode;
                unit.OutputVideoParameters = OutputVideoParameters;
            }

            if (ModifyNetwork)
            {
                unit.EthernetInterface1.IPv4UseDhcp = EnableDhcp;
            }

            if (ModifyRS232)
            {
                unit.Rs232ModeInUse = Rs232ModeInUse;
            }

            if (ModifyDateTime)
            {
                unit.DateTimeViewModel.DateTimeOperation = DateTimeViewModel.DateTimeOperation;
                unit.DateTimeViewModel.SpecificDateTime = DateTimeViewModel.SpecificDateTime;
            }
        }
    }
}
