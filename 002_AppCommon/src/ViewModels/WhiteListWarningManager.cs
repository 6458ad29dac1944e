/*
 * Keeps sets of transmitter and receiver UUIDs and flags when a unit's allowed-units list holds an
 * entry missing from them. AddUnit and RemoveUnit put each snapshot's UUID into the transmitter or
 * receiver set by its device type. Activate and Deactivate both empty the sets. UpdateWarningIcon
 * checks a snapshot against the opposite set and writes the result onto the header.
 */
using System;
using System.Linq;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    public class WhiteListWarningManager:ObservableObject
    {
        public EditableUuidsViewModel EditableUuids { get; } = new EditableUuidsViewModel();

        public WhiteListWarningManager()
        {
        }
        public void Activate()
        {
            EditableUuids.ClearAll();
        }
        public void Deactivate()
        {
            EditableUuids.ClearAll();
        }

        public void AddUnit(UnitSnapshot managedUnit)
        {
            if (managedUnit == null)
                return;
            // Device types other than transmitter and receiver are ignored.
            if (managedUnit.DeviceType == DeviceType.Transmitter)
            {
                EditableUuids.AddTx(managedUnit.Uuid);
            }
            else if (managedUnit.DeviceType == DeviceType.Receiver)
            {
                EditableUuids.AddRx(managedUnit.Uuid);
            }
        }
        public void RemoveUnit(UnitSnapshot unit)
        {
            if (unit == null)
                return;
            if (unit.DeviceType == DeviceType.Transmitter)
            {
                EditableUuids.RemoveTx(unit.Uuid);
            }
            else if (unit.DeviceType == DeviceType.Receiver)
            {
                EditableUuids.RemoveRx(unit.Uuid);
            }
        }

        public void UpdateWarningIcon(int allUnitsCount, WhiteListHeaderViewModel header, UnitSnapshot snapshot)
        {
            // With zero units the flag is false without checking the snapshot; header must not be
            // null.
            header.HasUnknownDevicesInWhiteList = allUnitsCount > 0 && FindUnknownDeviceInWhiteList(snapshot);
        }
        private bool FindUnknownDeviceInWhiteList(UnitSnapshot deviceSnapshot)
        {
            if (deviceSnapshot == null)
                return false;
            if (deviceSnapshot.DeviceType == DeviceType.Receiver)
            {
                // A receiver's allowed units are checked against the transmitter set: allowed
                // {A,B} with transmitter set {A} gives true, because B is absent.
                return deviceSnapshot.Context.CommonSettings.AllowedUnits.Any(u => !EditableUuids.EditableTxUuids.Contains(u));
            }
            else
            {
                // Any snapshot that is not a receiver is checked against the receiver set.
                return deviceSnapshot.Context.CommonSettings.AllowedUnits.Any(u => !EditableUuids.EditableRxUuids.Contains(u));
            }
        }
    }
}
