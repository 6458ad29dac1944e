using System.Linq;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Hotkey row for one aggregation of a receiver.
    /// </summary>
    public class AggregationHotKeyViewModel : HotKeyViewModelBase
    {
        /// <summary>
        /// Fills the row from the receiver snapshot and the aggregation.
        /// </summary>
        public void Synchronize(UnitSnapshot rxSnapshot, AggregationConfigDetails aggregation)
        {
            if (rxSnapshot == null || aggregation == null)
            {
                return;
            }

            KeyCombination keyCombination = null;
            using (InitiateInternalUpdate())
            {
                ConnectionId = aggregation.Id;
                Name = aggregation.Name;
                SourceType = HotkeySourceType.Aggregation;

                rxSnapshot.Context?.RxSettings?.HotKeys?.TransmitterInvokesByUuid?.TryGetValue(aggregation.Id ?? string.Empty, out keyCombination);
                KeyboardShortcut = keyCombination ?? KeyCombination.None;
                UpdateLastKeyCombination(keyCombination);
                UpdateRxUnitSnapshot(rxSnapshot);
            }

            UpdateDirtiness();
            UpdateHasInvalidSettings();
            UpdateIsWindowsReserved();
            SynchronizationDone = true;
        }

        /// <summary>
        /// Takes the name of the aggregation again (after a change on the receiver).
        /// </summary>
        public void Update(AggregationConfigDetails aggregation)
        {
            if (aggregation != null && aggregation.Id == ConnectionId)
            {
                Name = aggregation.Name;
            }
        }

        /// <summary>
        /// Connection and accessibility follow the receiver.
        /// </summary>
        public void UpdateRxUnitSnapshot(UnitSnapshot rxSnapshot)
        {
            if (rxSnapshot == null)
            {
                return;
            }

            Accessibility = CommonDeviceProperties.GetAccessibility(rxSnapshot);
            IsConnectedToDevice = !string.IsNullOrEmpty(ConnectionId) && rxSnapshot.Context?.RxInformation?.ConnectionId == ConnectionId;
        }
    }
}
