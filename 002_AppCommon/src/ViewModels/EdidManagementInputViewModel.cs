using System;
using System.Linq;

using Extio3.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// One video input (display port) of a transmitter on the EDID management page: the EDID
    /// setting the transmitter holds (committed) and the one being edited (uncommitted).
    /// </summary>
    public class EdidManagementInputViewModel : ObservableObject
    {
        private readonly Action stateChanged;
        private EdidSettings committedEdidSettings;
        private EdidSettings uncommittedEdidSettings;
        private bool isSelected;
        private bool isDirty;
        private bool isValid = true;
        private string importedFileName;

        /// <summary>
        /// Initializes the view model with the transmitter's current setting of the input, which
        /// is both the baseline and the edited value.
        /// </summary>
        /// <param name="unit">The transmitter the input belongs to.</param>
        /// <param name="portIndex">Zero-based display port index of the input.</param>
        /// <param name="deviceSettings">The transmitter's setting of the input.</param>
        /// <param name="stateChanged">Called whenever the dirty or valid state may have changed.</param>
        public EdidManagementInputViewModel(EdidManagementItemViewModel unit, int portIndex, EdidSettings deviceSettings, Action stateChanged)
        {
            Unit = unit;
            PortIndex = portIndex;
            this.stateChanged = stateChanged;
            committedEdidSettings = Normalize(deviceSettings);
            uncommittedEdidSettings = Normalize(deviceSettings);
            UpdateIsDirty();
        }

        /// <summary>
        /// Gets the transmitter the input belongs to.
        /// </summary>
        public EdidManagementItemViewModel Unit { get; }

        /// <summary>
        /// Gets the zero-based display port index of the input.
        /// </summary>
        public int PortIndex { get; }

        /// <summary>
        /// Gets the name of the input shown in the list ("Input 1" for port index 0).
        /// </summary>
        public string Name => string.Format(StringProvider.LoadString("InputIdentifierDefaultFormat"), PortIndex + 1);

        /// <summary>
        /// Gets the setting the transmitter holds (the baseline of the dirty check). Never null,
        /// and its Information and EDID bytes are never null.
        /// </summary>
        public EdidSettings CommittedEdidSettings => committedEdidSettings;

        /// <summary>
        /// Gets the edited setting, the one applied. Never null, and its Information and EDID bytes
        /// are never null. Callers that change it in place call <see cref="UpdateIsDirty"/>.
        /// </summary>
        public EdidSettings UncommittedEdidSettings => uncommittedEdidSettings;

        /// <summary>
        /// Gets or sets whether the input is selected; the EDID commands act on selected inputs.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetField(ref isSelected, value); }
        }

        /// <summary>
        /// Gets whether the edited setting differs from the transmitter's.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            private set { SetField(ref isDirty, value); }
        }

        /// <summary>
        /// Gets whether the edited setting can be applied: a cached input always can, a fixed one
        /// needs whole 128-byte EDID blocks.
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
            private set { SetField(ref isValid, value); }
        }

        /// <summary>
        /// Gets whether the edited setting fixes the EDID (otherwise the input is cached: it passes
        /// on the EDID of the monitor).
        /// </summary>
        public bool IsFixed => uncommittedEdidSettings.IsFixed;

        /// <summary>
        /// Gets whether the transmitter currently fixes the EDID of the input.
        /// </summary>
        public bool IsCommittedFixed => committedEdidSettings.IsFixed;

        /// <summary>
        /// Gets whether the edited EDID announces audio.
        /// </summary>
        public bool IsAudioPresent => uncommittedEdidSettings.Information.IsAudioPresent;

        /// <summary>
        /// Gets whether the edited EDID is the empty one (no monitor).
        /// </summary>
        public bool HasEmptyEdid => uncommittedEdidSettings.Information.Edid.SequenceEqual(EdidInformation.EmptyEDID);

        /// <summary>
        /// Gets the description of the edited EDID: manufacturer and model, or the no-monitor text
        /// for the empty EDID.
        /// </summary>
        public string EdidName => Describe(uncommittedEdidSettings);

        /// <summary>
        /// Gets the description of the transmitter's EDID of the input.
        /// </summary>
        public string CurrentEdidName => Describe(committedEdidSettings);

        /// <summary>
        /// Gets the file the edited EDID was imported from; null when it was not imported.
        /// </summary>
        public string ImportedFileName
        {
            get { return importedFileName; }
            private set { SetField(ref importedFileName, value); }
        }

        /// <summary>
        /// Recomputes the dirty and valid state after the edited setting changed, signals the
        /// displayed values and tells the owner.
        /// </summary>
        public void UpdateIsDirty()
        {
            IsDirty = !AreEquivalent(committedEdidSettings, uncommittedEdidSettings);
            IsValid = CheckIsValid(uncommittedEdidSettings);
            SignalPropertyChanged(nameof(IsFixed));
            SignalPropertyChanged(nameof(IsAudioPresent));
            SignalPropertyChanged(nameof(HasEmptyEdid));
            SignalPropertyChanged(nameof(EdidName));
            stateChanged?.Invoke();
        }

        /// <summary>
        /// Replaces the edited setting with a copy of <paramref name="settings"/>.
        /// </summary>
        /// <param name="settings">The new setting.</param>
        /// <param name="fileName">The file it was imported from, or null.</param>
        internal void SetUncommitted(EdidSettings settings, string fileName = null)
        {
            uncommittedEdidSettings = Normalize(settings);
            ImportedFileName = fileName;
            UpdateIsDirty();
        }

        /// <summary>
        /// Takes the transmitter's setting as the new baseline; when <paramref name="discardEdits"/>
        /// is set it also replaces the edited setting.
        /// </summary>
        internal void SetCommitted(EdidSettings deviceSettings, bool discardEdits)
        {
            committedEdidSettings = Normalize(deviceSettings);
            if (discardEdits)
            {
                uncommittedEdidSettings = Normalize(deviceSettings);
                ImportedFileName = null;
            }
            SignalPropertyChanged(nameof(IsCommittedFixed));
            SignalPropertyChanged(nameof(CurrentEdidName));
            UpdateIsDirty();
        }

        /// <summary>
        /// Makes the edited setting the baseline, after it was applied to the transmitter.
        /// </summary>
        internal void Commit()
        {
            committedEdidSettings = Normalize(uncommittedEdidSettings);
            SignalPropertyChanged(nameof(IsCommittedFixed));
            SignalPropertyChanged(nameof(CurrentEdidName));
            UpdateIsDirty();
        }

        /// <summary>
        /// Returns whether two settings lead to the same behaviour of the input: the same mode and
        /// audio announcement, and for a fixed input the same EDID bytes. The EDID a cached input
        /// reports is the monitor's, so it does not count.
        /// </summary>
        internal static bool AreEquivalent(EdidSettings first, EdidSettings second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            var firstInfo = first.Information ?? new EdidInformation();
            var secondInfo = second.Information ?? new EdidInformation();
            if (first.IsFixed != second.IsFixed || firstInfo.IsAudioPresent != secondInfo.IsAudioPresent)
            {
                return false;
            }
            return !first.IsFixed || (firstInfo.Edid ?? EdidInformation.EmptyEDID).SequenceEqual(secondInfo.Edid ?? EdidInformation.EmptyEDID);
        }

        /// <summary>
        /// Returns a copy of <paramref name="settings"/> whose Information and EDID bytes are set
        /// (the empty EDID when none is given).
        /// </summary>
        internal static EdidSettings Normalize(EdidSettings settings)
        {
            var copy = settings?.DeepClone() as EdidSettings ?? new EdidSettings();
            if (copy.Information == null)
            {
                copy.Information = new EdidInformation();
            }
            if (copy.Information.Edid == null)
            {
                copy.Information.Edid = EdidInformation.EmptyEDID;
            }
            return copy;
        }

        private static bool CheckIsValid(EdidSettings settings)
        {
            if (!settings.IsFixed)
            {
                return true;
            }
            var edid = settings.Information.Edid;
            return edid.Length >= EdidInformation.EdidBlockLength && edid.Length % EdidInformation.EdidBlockLength == 0;
        }

        private static string Describe(EdidSettings settings)
        {
            var information = settings.Information;
            if (information.Edid.SequenceEqual(EdidInformation.EmptyEDID))
            {
                return StringProvider.LoadString("RxSource_TxFixedWithNoMonitor");
            }
            return $"{information.Manufacturer} {information.Model}".Trim();
        }
    }
}
