using System;
using System.Collections.Generic;
using System.Linq;
using Extio3.Types;

namespace AppCommon.ViewModels
{
  using KVMClient;
  using NLog;

  /// <summary>
  /// Represents various properties of a single Transmitter's hotkeys.
  /// </summary>
  public class HotKeyViewModel: ViewModelBase
  {
    private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();
    private Extio3.Types.KeyCombination transmitterInvokeFromSnapshot = Extio3.Types.KeyCombination.None;
    private bool synchronizationDone = false;
    private bool isDirty;
    private Extio3.Types.KeyCombination transmitterInvoke = Extio3.Types.KeyCombination.None;
    private InvalidProperty invalidProperties;
    private bool hasInvalidSettings;
    private bool isWindowsReserved;
    private bool isConnectedToDevice;

    /// <summary>
    /// Is true when user has made changes to the hotkeys.
    /// </summary>
    public bool IsDirty
    {
      get { return this.isDirty; }
      set
      {
        if (value != this.isDirty)
        {
          this.isDirty = value;
          this.SignalPropertyChanged(nameof(this.IsDirty));
        }
      }
    }

    /// <summary>
    /// Hotkeys to switch focus to this transmitter from any other any other transmitter.
    /// </summary>
    public KeyCombination TransmitterInvoke
    {
      get { return this.transmitterInvoke; }
      set
      {
        if (value != this.transmitterInvoke)
        {
          this.transmitterInvoke = value;
          // Validity, dirtiness and the reserved flag are all refreshed before the change
          // notification, so listeners see consistent derived state.
          this.UpdateHasInvalidSettings();
          this.UpdateDirtiness();
          this.UpdateIsWindowsReserved();
          this.SignalPropertyChanged(nameof(this.TransmitterInvoke));
        }
      }
    }

    /// <summary>
    /// Identifies the paired receiver.
    /// </summary>
    public CommonDeviceProperties CommonDeviceProperties { get; } = new CommonDeviceProperties();

    /// <summary>
    /// Is true when the transmitter's receiver identification equals to our own identification.
    /// </summary>
    public bool IsConnectedToDevice
    {
      get { return this.isConnectedToDevice; }
      set
      {
        if (value != this.isConnectedToDevice)
        {
          this.isConnectedToDevice = value;
          this.SignalPropertyChanged(nameof(this.IsConnectedToDevice));
        }
      }
    }

    /// <summary>
    /// Combination of properties that makes hotkeys configuration invalid.
    /// </summary>
    public InvalidProperty InvalidProperties
    {
      get { return this.invalidProperties; }
      set
      {
        if (this.invalidProperties != value)
        {
          this.invalidProperties = value;
          this.SignalPropertyChanged(nameof(this.InvalidProperties));
        }
      }
    }

    /// <summary>
    /// Is true when some hotkeys make given configuration invalid.
    /// </summary>
    public bool HasInvalidSettings
    {
      get { return this.hasInvalidSettings; }
      set
      {
        if (this.hasInvalidSettings != value)
        {
          this.hasInvalidSettings = value;
          this.SignalPropertyChanged(nameof(this.HasInvalidSettings));
        }
      }
    }

    /// <summary>
    /// Is true when some hotkeys reserved by windows.
    /// </summary>
    public bool IsWindowsReserved
    {
      get { return this.isWindowsReserved; }
      set
      {
        if (this.isWindowsReserved != value)
        {
          this.isWindowsReserved = value;
          this.SignalPropertyChanged(nameof(this.IsWindowsReserved));
        }
      }
    }

    /// <summary>
    /// Combination of properties that makes hotkeys configuration invalid
    /// </summary>
    [Flags]
    public enum InvalidProperty
    {
      None = 0,
      KeyCombinationNotValid = 1 << 0,
      KeyCombinationDuplicated = 1 << 1
    }

    /// <summary>
    /// Updates the last key combination that has been synchronized, or cleared.
    /// </summary>
    public void UpdateLastKeyCombination(
      Extio3.Types.KeyCombination keyCombination
    )
    {
      // A null combination is stored as None so that cleared and never-set hotkeys compare equal
      // in AreSettingsDirty.
      this.transmitterInvokeFromSnapshot = keyCombination ?? Extio3.Types.KeyCombination.None;
      this.UpdateDirtiness();
    }

    /// <summary>
    /// Synchronizes view model from snapshot.
    /// </summary>
    public void Synchronize(
        UnitSnapshot txSnapshot,
        UnitSnapshot rxSnapshot
      )
    {
      if (txSnapshot == null || rxSnapshot == null)
      {
        return;
      }

      // Suppresses dirtiness recalculation while fields are copied from the snapshot, so the
      // intermediate state between setting TransmitterInvoke and the snapshot baseline never
      // raises IsDirty.
      using (this.InitiateInternalUpdate())
      {
        this.CommonDeviceProperties.UpdateDeviceInformation(txSnapshot);

        // Both sides must match and the transmitter must report a receiver; an empty or missing
        // ConnectedReceiverUuid counts as not connected.
        this.IsConnectedToDevice = !string.IsNullOrEmpty(txSnapshot.Context?.TxInformation?.ConnectedReceiverUuid)
          && (txSnapshot.Context?.TxInformation?.ConnectedReceiverUuid == rxSnapshot.Uuid);

        // Looks up the hotkey stored on the receiver under this transmitter's Uuid; when the
        // receiver has no entry for it, the pair is default and its Value is null.
        var transmitterInvoke = (rxSnapshot.Context?.RxSettings?.HotKeys.TransmitterInvokesByUuid
          .FirstOrDefault(ti => ti.Key == this.CommonDeviceProperties.Uuid))
          .GetValueOrDefault().Value;

        this.TransmitterInvoke = transmitterInvoke ?? Extio3.Types.KeyCombination.None;

        this.UpdateLastKeyCombination(transmitterInvoke);
      }

      // Recomputed after the internal-update scope ends, because UpdateDirtiness returned early
      // inside it; the result compares the loaded hotkey with the baseline just stored.
      this.UpdateDirtiness();
      this.UpdateHasInvalidSettings();
      this.UpdateIsWindowsReserved();

      this.synchronizationDone = true;
    }

    /// <summary>
    /// Resets view model's content.
    /// </summary>
    public void Reset()
    {
      // Only a synchronized instance is cleared, so calling Reset twice, or before any snapshot,
      // changes nothing.
      if (this.synchronizationDone)
      {
        this.CommonDeviceProperties.UnitResponsiveness = UnitResponsiveness.Unknown;
        this.CommonDeviceProperties.FriendlyName = string.Empty;
        this.CommonDeviceProperties.IPAddress = string.Empty;
        this.CommonDeviceProperties.Uuid = string.Empty;
        // The baseline is cleared before TransmitterInvoke so that the setter's dirtiness check
        // sees None on both sides and leaves IsDirty false.
        this.transmitterInvokeFromSnapshot = Extio3.Types.KeyCombination.None;

        this.TransmitterInvoke = Extio3.Types.KeyCombination.None;

        this.IsConnectedToDevice = false;

        this.synchronizationDone = false;
      }
    }

    /// <summary>
    /// Updates dirtiness.
    /// </summary>
    public void UpdateDirtiness()
    {
      // While an internal update is in progress the baseline may be stale, so IsDirty keeps its
      // previous value.
      if (this.IsInternalUpdateInProgress)
      {
        return;
      }

      this.IsDirty = this.AreSettingsDirty(this.transmitterInvokeFromSnapshot);
    }

    /// <summary>
    /// Returns true when the current hotkey differs from the given key combination.
    /// </summary>
    public bool AreSettingsDirty(KeyCombination keyCombination)
    {
      // Null is treated as None, so a missing snapshot value is not dirty while the hotkey is
      // None.
      return (this.TransmitterInvoke != (keyCombination ?? Extio3.Types.KeyCombination.None));
    }

    /// <summary>
    /// Updates the collection of invalid settings, as well as the main flag for all settings.
    /// </summary>
    public void UpdateHasInvalidSettings()
    {
      var invalidProperties = InvalidProperty.None;
      // Only KeyCombinationNotValid is set here; KeyCombinationDuplicated is never raised by this
      // method.
      if (HotKeysHelper.IsValidKeyCombination(this.TransmitterInvoke) == false)
      {
        invalidProperties |= InvalidProperty.KeyCombinationNotValid;
      }

      this.InvalidProperties = invalidProperties;
      // Derived from the flags, so both properties always agree after this call.
      this.HasInvalidSettings = (this.InvalidProperties != InvalidProperty.None);
    }

    /// <summary>
    /// Updates flag <see cref="IsWindowsReserved"/>.
    /// </summary>
    public void UpdateIsWindowsReserved()
    {
      this.IsWindowsReserved = Extio3.Types.KeyCombination.WindowsReserved.Contains(this.TransmitterInvoke);
    }
  }
}
