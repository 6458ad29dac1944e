using AppAndDevice;
using Autofac;
using Extio3.Types;
using KVMClient;
using NLog;
using System;
using System.Linq;

namespace AppCommon.ViewModels
{
  /// <summary>
  /// Holds the system hotkey setting and derives reserved, dirty and invalid state from it.
  /// </summary>
  public class SystemHotKeyViewModel : ViewModelBase
  {
    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

    private KeyCombination invokeKeyCombination;

    private bool isWindowsReserved;

    private KeyCombination lastInvokeKeyCombination;

    private bool isDirty;

    private SystemHotKeyViewModel.InvalidProperty invalidProperties;

    private bool hasInvalidSettings;

    private bool isVisible;

    public SystemHotKeyViewModel()
    {
    }

    /// <summary>Gets or sets the key combination to invoke the hotkey.</summary>
    /// <value>The key combination to invoke the hotkey.</value>
    public KeyCombination InvokeKeyCombination
    {
      get => this.invokeKeyCombination;
      set
      {
        if (value == this.invokeKeyCombination)
          return;
        this.invokeKeyCombination = value;
        // Status is recomputed before the property change is signalled, so listeners see
        // consistent flags.
        this.UpdateStatusProperties(true);
        this.SignalPropertyChanged(nameof (InvokeKeyCombination));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating if hotkey is win reserved.
    /// </summary>
    /// <value><c>true</c> if win reserved; otherwise, <c>false</c>.</value>
    public bool IsWindowsReserved
    {
      get => this.isWindowsReserved;
      set
      {
        if (this.isWindowsReserved == value)
          return;
        this.isWindowsReserved = value;
        this.SignalPropertyChanged(nameof (IsWindowsReserved));
      }
    }

    /// <summary>Gets or sets a value indicating if settings are dirty.</summary>
    /// <value><c>true</c> if dirty; otherwise, <c>false</c>.</value>
    public bool IsDirty
    {
      get => this.isDirty;
      set
      {
        if (value == this.isDirty)
          return;
        this.isDirty = value;
        this.SignalPropertyChanged(nameof (IsDirty));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating which invalid properties this view model has.
    /// </summary>
    /// <value>The invalid properties.</value>
    public SystemHotKeyViewModel.InvalidProperty InvalidProperties
    {
      get => this.invalidProperties;
      set
      {
        if (this.invalidProperties == value)
          return;
        this.invalidProperties = value;
        this.SignalPropertyChanged(nameof (InvalidProperties));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating if this view model has invalid settings.
    /// </summary>
    public bool HasInvalidSettings
    {
      get => this.hasInvalidSettings;
      set
      {
        if (this.hasInvalidSettings == value)
          return;
        this.hasInvalidSettings = value;
        this.SignalPropertyChanged(nameof (HasInvalidSettings));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is visible.
    /// </summary>
    public bool IsVisible
    {
      get => this.isVisible;
      set
      {
        if (this.isVisible == value)
          return;
        this.isVisible = value;
        this.SignalPropertyChanged(nameof (IsVisible));
      }
    }

    /// <summary>Sets the hotkey to specific values.</summary>
    /// <param name="keyCombination">The key combination to invoke the hotkey.</param>
    public void Synchronize(KeyCombination keyCombination)
    {
      // The internal-update scope suppresses dirtiness checks while both current and last values
      // are set; status is recomputed once afterwards.
      using (this.InitiateInternalUpdate())
      {
        this.InvokeKeyCombination = keyCombination;
        this.UpdateLastKeyCombination(keyCombination);
      }
      this.UpdateStatusProperties(true);
    }

    /// <summary>Updates the last key combination.</summary>
    public void UpdateLastKeyCombination(KeyCombination keyCombination)
    {
      // Becomes the baseline for dirtiness; status is recomputed without touching the duplicate
      // flag.
      this.lastInvokeKeyCombination = keyCombination;
      this.UpdateStatusProperties(false);
    }

    /// <summary>Reset the model so it can be reused.</summary>
    public void Reset()
    {
      using (this.InitiateInternalUpdate())
      {
        this.InvokeKeyCombination = null;
        this.IsWindowsReserved = false;
        this.IsDirty = false;
        this.InvalidProperties = SystemHotKeyViewModel.InvalidProperty.None;
        this.HasInvalidSettings = false;
        this.IsVisible = false;
        this.lastInvokeKeyCombination = null;
      }
    }

    /// <summary>Updates the dirtiness.</summary>
    public void UpdateDirtiness()
    {
      if (this.IsInternalUpdateInProgress)
        return;
      this.IsDirty = this.AreSettingsDirty(this.lastInvokeKeyCombination);
    }

    /// <summary>Determines whether the settings are dirty.</summary>
    /// <returns><c>true</c> if the settings are dirty; otherwise, <c>false</c>.</returns>
    public bool AreSettingsDirty(KeyCombination keyCombination)
    {
      // Reference comparison unless KeyCombination overloads the operator.
      return this.InvokeKeyCombination != keyCombination;
    }

    /// <summary>Checks if view model has invalid settings.</summary>
    public void UpdateHasInvalidSettings(bool updateAllInvalidSettings)
    {
      // Clears the flags this method recomputes; duplication is cleared only on a full update and
      // otherwise kept as set elsewhere.
      SystemHotKeyViewModel.InvalidProperty invalidProperty1 = SystemHotKeyViewModel.InvalidProperty.KeyCombinationNotValid | SystemHotKeyViewModel.InvalidProperty.KeyCombinationNotSet;
      if (updateAllInvalidSettings)
        invalidProperty1 |= SystemHotKeyViewModel.InvalidProperty.KeyCombinationDuplicated;
      SystemHotKeyViewModel.InvalidProperty invalidProperty2 = this.InvalidProperties & ~invalidProperty1;
      // A combination equal to the saved one is never reported as unset or invalid.
      if (this.isDirty)
      {
        if (this.InvokeKeyCombination == null || !this.InvokeKeyCombination.IsAssigned())
          invalidProperty2 |= SystemHotKeyViewModel.InvalidProperty.KeyCombinationNotSet;
        if (!HotKeysHelper.IsValidKeyCombination(this.InvokeKeyCombination))
          invalidProperty2 |= SystemHotKeyViewModel.InvalidProperty.KeyCombinationNotValid;
      }
      this.InvalidProperties = invalidProperty2;
      this.HasInvalidSettings = this.InvalidProperties != SystemHotKeyViewModel.InvalidProperty.None;
    }

    /// <summary>Determines whether this case is win reserved.</summary>
    public void UpdateIsWindowsReserved()
    {
      // Null is never found when no reserved entry is null, so an unset combination is not
      // reserved.
      this.IsWindowsReserved = KeyCombination.WindowsReserved.Contains<KeyCombination>(this.InvokeKeyCombination);
    }

    private void UpdateStatusProperties(bool updateAllInvalidSettings)
    {
      this.UpdateIsWindowsReserved();
      this.UpdateDirtiness();
      this.UpdateHasInvalidSettings(updateAllInvalidSettings);
    }

    /// <summary>
    /// Flags: several problems can be reported at once, e.g. NotValid | NotSet = 5.
    /// </summary>
    [System.Flags]
    public enum InvalidProperty
    {
      None = 0,
      KeyCombinationNotValid = 1,
      KeyCombinationDuplicated = 2,
      KeyCombinationNotSet = 4,
    }
  }
}
