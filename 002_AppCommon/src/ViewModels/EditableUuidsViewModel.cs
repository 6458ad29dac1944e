/*
 * Keeps two independent sets of UUID strings, one for the Rx side and one for the Tx side, and
 * lets callers add, remove or clear entries while exposing read-only views and counts. Each change
 * raises a notification only for the matching count property. Views that need to refresh should
 * therefore watch RxCount or TxCount rather than the collection properties.
 */
using System.Collections.Generic;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    public class EditableUuidsViewModel : ObservableObject
    {
        /// <summary>
        /// HashSet drops duplicates, so adding "a" twice leaves RxCount at 1, yet the count
        /// notification is still raised on each call.
        /// </summary>
        private HashSet<string> editableRxUuids = new HashSet<string>();
        private HashSet<string> editableTxUuids = new HashSet<string>();

        #region Constructor(s)

        public EditableUuidsViewModel()
        {

        }

        #endregion

        #region Properties

        public IReadOnlyCollection<string> EditableRxUuids
        {
            get
            {
                return new ReadOnlySet<string>(editableRxUuids);
            }
        }

        public IReadOnlyCollection<string> EditableTxUuids
        {
            get
            {
                return new ReadOnlySet<string>(editableTxUuids);
            }
        }

        public int RxCount
        {
            get
            {
                return editableRxUuids.Count;
            }
        }

        public int TxCount
        {
            get
            {
                return editableTxUuids.Count;
            }
        }

        #endregion

        #region Method

        public void AddRx(string uuid)
        {
            editableRxUuids.Add(uuid);
            SignalPropertyChanged(nameof(RxCount));
        }

        public void AddTx(string uuid)
        {
            editableTxUuids.Add(uuid);
            SignalPropertyChanged(nameof(TxCount));
        }

        public void RemoveRx(string uuid)
        {
            // Removing a UUID that is not present leaves the set unchanged but still signals
            // RxCount.
            editableRxUuids.Remove(uuid);
            SignalPropertyChanged(nameof(RxCount));
        }

        public void RemoveTx(string uuid)
        {
            editableTxUuids.Remove(uuid);
            SignalPropertyChanged(nameof(TxCount));
        }

        public void ClearAll()
        {
            // Both sets are emptied before either notification, so a listener on RxCount already
            // sees TxCount at zero.
            editableRxUuids.Clear();
            editableTxUuids.Clear();
            SignalPropertyChanged(nameof(RxCount));
            SignalPropertyChanged(nameof(TxCount));
        }
        #endregion
    }
}
