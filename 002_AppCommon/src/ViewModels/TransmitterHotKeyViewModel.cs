/*
 * Builds one transmitter's hot-key entry as seen from one receiver. Synchronize copies the
 * transmitter's accessibility, connection state, name and appliance-or-board kind from its
 * snapshot. It then looks up this transmitter's key combination in the receiver's hot-key
 * settings. These writes happen inside an internal-update scope, and the dirtiness, validity and
 * reserved-key checks run afterwards. Reset clears state only after a synchronization has
 * happened.
 */
using AppAndDevice;
using Extio3.Types;
using KVMClient;
using NLog;
using System.Linq;
using static AppCommon.ViewModels.HotKeyViewModelBase;

namespace AppCommon.ViewModels
{
   public class TransmitterHotKeyViewModel : HotKeyViewModelBase
   {
      private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger(), "C:\\Jenkins\\jenkinssv2\\workspace\\QUALETRO-4.12.00\\QUALETRO_Build-W_Extio3_AppLayer\\App.Common\\ViewModels\\QUALETRO\\TransmitterHotKeyViewModel.cs");

      //---------------------------------------------------------------------------------------------
      public CommonDeviceProperties CommonDeviceProperties { get; } = new CommonDeviceProperties();

      public void Synchronize(UnitSnapshot txSnapshot, UnitSnapshot rxSnapshot)
      {
         // If either snapshot is null, everything is left unchanged, including
         // SynchronizationDone.
         if (txSnapshot == null || rxSnapshot == null)
            return;

         using (InitiateInternalUpdate())
         {
            CommonDeviceProperties.UpdateDeviceInformation(txSnapshot, null);
            Accessibility = CommonDeviceProperties.Accessibility;

            // The transmitter counts as connected only when it reports a non-empty
            // connected-receiver uuid equal to this receiver's uuid.
            IsConnectedToDevice = !string.IsNullOrEmpty(txSnapshot.Context?.TxInformation?.ConnectedReceiverUuid) && txSnapshot.Context?.TxInformation?.ConnectedReceiverUuid == rxSnapshot.Uuid;
            ConnectionId = txSnapshot.Uuid;
            Name = txSnapshot.Context?.CommonSettings?.FriendlyName ?? txSnapshot.Uuid;

            // For any other device type, SourceType keeps its previous value.
            if (txSnapshot.DetailedDeviceType == DetailedDeviceType.TransmitterSmart || txSnapshot.DetailedDeviceType == DetailedDeviceType.TransmitterKVM)
            {
               SourceType = HotkeySourceType.TxAppliance;
            }
            else if (txSnapshot.DetailedDeviceType == DetailedDeviceType.TransmitterBoardSmart || txSnapshot.DetailedDeviceType == DetailedDeviceType.TransmitterBoardKVM)
            {
               SourceType = HotkeySourceType.TxBoard;
            }

            // The lookup matches on CommonDeviceProperties.Uuid, not txSnapshot.Uuid. The result
            // is null when the receiver context or settings are missing.
            var dir = rxSnapshot.Context?.RxSettings?.HotKeys.TransmitterInvokesByUuid.FirstOrDefault(ti => ti.Key == CommonDeviceProperties.Uuid);
            KeyCombination tiKey = dir.HasValue ? dir.Value.Value : KeyCombination.None;
            // An entry whose stored combination is null also shows as None.
            // UpdateLastKeyCombination below still receives the raw null.
            if (tiKey == null)
               tiKey = KeyCombination.None;
            KeyboardShortcut = tiKey;
            UpdateLastKeyCombination(dir.HasValue ? dir.Value.Value : null);
         }

         // These checks run after the internal-update scope has closed.
         UpdateDirtiness();
         UpdateHasInvalidSettings();
         UpdateIsWindowsReserved();
         SynchronizationDone = true;
      }

      public override void Reset()
      {
         if (SynchronizationDone)
         {
            base.Reset();
            CommonDeviceProperties.UnitResponsiveness = UnitResponsiveness.Responding;
            CommonDeviceProperties.FriendlyName = string.Empty;
            CommonDeviceProperties.IPAddress = string.Empty;
            CommonDeviceProperties.Uuid = string.Empty;
            SynchronizationDone = false;
         }
      }
      //---------------------------------------------------------------------------------------------
   }
}
