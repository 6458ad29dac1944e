using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AppCommon.Util;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Decoder settings page of several older decoders at once. It shows the values of the master
    /// unit (Uuid); an apply writes the sections marked with Modify* into every unit's own page and
    /// applies each unit, reporting one task per unit through MultiApplyEnds. Static IP addresses,
    /// which belong to one unit only, are not copied.
    /// </summary>
    public class MaevexMultiDecoderSettingsViewModel : MaevexDecoderSettingsViewModel
    {
        private readonly MaevexMultiUnits<MaevexDecoderSettingsViewModel> units = new MaevexMultiUnits<MaevexDecoderSettingsViewModel>();

        public event EventHandler<EventArgs> MultiApplyBegins;

        public event EventHandler<MultiUnitOperationResultEventArgs> MultiApplyEnds;

        /// <summary>
        /// The page of each unit edited together.
        /// </summary>
        public ObservableCollection<MaevexDecoderSettingsViewModel> Units => units.Units;

        /// <summary>
        /// Opens the page on <paramref name="units"/>, showing the values of <paramref name="uuidMaster"/>
        /// (the first unit when it is not among them).
        /// </summary>
        public void ActivateViewModel(IEnumerable<UnitSnapshot> units, IMainWindowControl windowControl, string uuidMaster) => this.units.Open(this, units, windowControl, uuidMaster, () => new MaevexDecoderSettingsViewModel());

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
            ModifyDecoding = false;
            ModifyLocalOutput = false;
            ModifyNetwork = false;
            ModifyRS232 = false;
            ModifyDateTime = false;
            ModifyFailsafe = false;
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
            IsMultiDecodingDirty = ModifyDecoding;
            IsMultiLocalOutputDirty = ModifyLocalOutput;
            IsMultiNetworkDirty = ModifyNetwork;
            IsMultiRS232Dirty = ModifyRS232;
            IsMultiDateTimeDirty = ModifyDateTime;
            IsMultiFailsafeDirty = ModifyFailsafe;
            IsMultiDirty = IsMultiDecodingDirty || IsMultiLocalOutputDirty || IsMultiNetworkDirty || IsMultiRS232Dirty || IsMultiDateTimeDirty || IsMultiFailsafeDirty;
            IsDirty = IsMultiDirty;
        }

        private void CopyMarkedSections(MaevexDecoderSettingsViewModel unit)
        {
            if (ModifyDecoding)
            {
                unit.EnableDecoding = EnableDecoding;
                unit.StreamAddress = StreamAddress;
                unit.StreamingProtocol = StreamingProtocol;
                unit.Latency = Latency;
                unit.MaxLateness = MaxLateness;
                unit.RenderDelay = RenderDelay;
                unit.EnableViewport = EnableViewport;
                unit.ViewportLeftSide = ViewportLeftSide;
                unit.ViewportTopSide = ViewportTopSide;
                unit.ViewportWidth = ViewportWidth;
                unit.ViewportHeight = ViewportHeight;
            }

            if (ModifyLocalOutput)
            {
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

            if (ModifyFailsafe)
            {
                unit.FailSafeViewModel.Enable = FailSafeViewModel.Enable;
                unit.FailSafeViewModel.Delay = FailSafeViewModel.Delay;
                unit.FailSafeViewModel.UploadFilePath = FailSafeViewModel.UploadFilePath;
                unit.FailSafeViewModel.UploadFile = FailSafeViewModel.UploadFile;
                unit.FailSafeViewModel.IsFileToUploadFound = FailSafeViewModel.IsFileToUploadFound;
                unit.FailSafeViewModel.IsFileToUploadValid = FailSafeViewModel.IsFileToUploadValid;
                unit.FailSafeViewModel.IsFileToUploadCompatible = FailSafeViewModel.IsFileToUploadCompatible;
            }
        }
    }
}
