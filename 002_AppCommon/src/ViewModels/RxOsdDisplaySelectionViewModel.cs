using System.Linq;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The monitor of a receiver on which the OSD is shown: the first physical output of the
    /// receiver's monitor layout.
    /// </summary>
    public class RxOsdDisplaySelectionViewModel : ObservableObject
    {
        private UnitSnapshot latestSnapshot;
        private RxDisplayOutputId osdDisplayOutput;
        private bool isSelectionAvailable = true;
        private bool isDirty;
        private bool isValid = true;

        /// <summary>
        /// Gets the output that shows the OSD; NONE when the receiver reports no layout.
        /// </summary>
        public RxDisplayOutputId OsdDisplayOutput
        {
            get => osdDisplayOutput;
            private set
            {
                if (SetField(ref osdDisplayOutput, value))
                {
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Gets whether the selection is dirty against the latest snapshot.
        /// </summary>
        public bool IsDirty
        {
            get => isDirty;
            private set => SetField(ref isDirty, value);
        }

        /// <summary>
        /// Gets whether the selected output is one of the receiver's physical outputs.
        /// </summary>
        public bool IsValid
        {
            get => isValid;
            private set => SetField(ref isValid, value);
        }

        public void ActivateViewModel(UnitSnapshot initialSnapshot)
        {
            latestSnapshot = initialSnapshot;
        }

        public void DeactivateViewModel()
        {
            latestSnapshot = null;
        }

        /// <summary>
        /// Takes the selection from the snapshot.
        /// </summary>
        public void Synchronize(UnitSnapshot snapshot)
        {
            latestSnapshot = snapshot;
            OsdDisplayOutput = GetOsdDisplayOutput(snapshot?.Context?.RxSettings);
            UpdateState();
        }

        /// <summary>
        /// Keeps the snapshot that the selection is compared with. When duals and quads are
        /// edited together the selection cannot be shared, so it is never dirty.
        /// </summary>
        public void UpdateUnitSnapshot(UnitSnapshot snapshot, bool isMultiMixOfDualsAndQuads)
        {
            latestSnapshot = snapshot;
            isSelectionAvailable = !isMultiMixOfDualsAndQuads;
            UpdateState();
        }

        /// <summary>
        /// Takes the selection from imported settings, when their OSD output exists on this receiver.
        /// </summary>
        public void SetSettings(RxSettings settings)
        {
            var output = GetOsdDisplayOutput(settings);
            if (output != RxDisplayOutputId.NONE && GetPhysicalOutputs(latestSnapshot?.Context?.RxSettings).Contains(output))
            {
                OsdDisplayOutput = output;
            }
        }

        /// <summary>
        /// Writes the selection into settings to send: with <paramref name="updatePhysicalLayout"/>
        /// the selected output is moved to the front of the settings' monitor layout.
        /// </summary>
        public void SetSettingsWithViewModel(RxSettings settings, bool updatePhysicalLayout)
        {
            var layout = settings?.PhysicalMonitorsLayout;
            if (!updatePhysicalLayout || !isSelectionAvailable || layout?.OrderedOutputs == null || !layout.OrderedOutputs.Contains(OsdDisplayOutput))
            {
                return;
            }

            var outputs = layout.OrderedOutputs.Where(o => o != OsdDisplayOutput).ToList();
            outputs.Insert(0, OsdDisplayOutput);
            settings.PhysicalMonitorsLayout = new PhysicalMonitorsLayout(layout.MonitorsLayout, outputs);
        }

        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            var settings = snapshot?.Context?.RxSettings;
            return isSelectionAvailable && settings != null && OsdDisplayOutput != GetOsdDisplayOutput(settings);
        }

        public void Reset()
        {
            osdDisplayOutput = RxDisplayOutputId.NONE;
            isSelectionAvailable = true;
            IsDirty = false;
            IsValid = true;
        }

        private static RxDisplayOutputId GetOsdDisplayOutput(RxSettings settings)
        {
            return GetPhysicalOutputs(settings).FirstOrDefault();
        }

        private static RxDisplayOutputId[] GetPhysicalOutputs(RxSettings settings)
        {
            return settings?.PhysicalMonitorsLayout?.OrderedOutputs?.Where(o => o > RxDisplayOutputId.NONE && o < RxDisplayOutputId.HeadphoneNumber).ToArray()
                   ?? new RxDisplayOutputId[0];
        }

        private void UpdateState()
        {
            var settings = latestSnapshot?.Context?.RxSettings;
            IsValid = OsdDisplayOutput == RxDisplayOutputId.NONE || settings == null || GetPhysicalOutputs(settings).Contains(OsdDisplayOutput);
            IsDirty = AreSettingsDirty(latestSnapshot);
        }
    }
}
