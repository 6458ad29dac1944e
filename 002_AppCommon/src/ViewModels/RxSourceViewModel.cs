/*
 * Keeps the state of one transmitter as one receiver sees it: which receiver outputs the
 * transmitter may use, the EDID mode of each transmitter input, and whether the transmitter is
 * connected, to whom and with how many guests. Snapshots of the receiver arrive through
 * UpdateRxUnitSnapshot and Synchronize and are stored in latestRxSnapshot. UpdateDirtiness and
 * UpdateValidity compare the edited values against that snapshot's connection settings to derive
 * IsDirty, IsValid and IsUseable. Snapshots of the transmitter arrive through the handler that
 * ActivateViewModelAsync registers and DeactivateViewModel removes; these refresh the connection
 * state and refetch the fixed EDID settings when the snapshot's EDID mark grows. The
 * internalUpdate flag stops the derived flags from being recomputed while several values are
 * written in a row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
  /// <summary>
  /// One instance exists per transmitter and receiver pair: commonDeviceProperties describes the
  /// transmitter, and receiverUuid names the receiver whose snapshots feed the dirty, valid and
  /// useable checks.
  /// </summary>
  public class RxSourceViewModel
    : ObservableObject
    , IGroupable
    , INotifyPropertyChanged
    , IDragDrop
  {
    /// <summary>
    /// Used only by the snapshot handler, which logs any exception instead of letting it escape an
    /// async void method.
    /// </summary>
    static readonly ILogger Log = LoggerManager.GetLogger(typeof(RxSourceViewModel));

    private string group = string.Empty;

    private bool underPossibleDrop;

    private bool isConnectedToDevice;

    private string connectedDeviceFriendlyName;

    private bool isConnectedToThisDevice;

    private bool hasGuestConnections;

    private int guestConnectionCount;

    /// <summary>
    /// Static, so a handler attached here hears group changes from every instance; the sender
    /// argument tells which instance changed.
    /// </summary>
    public static event EventHandler<NameChangedEventArgs> GroupChanged;

    /// <summary>
    /// Its Uuid is the key used to look up this transmitter's entry in the receiver's
    /// ConnectionSettingsByTransmitters and the transmitters listed in RxInformation.
    /// </summary>
    CommonDeviceProperties commonDeviceProperties = new CommonDeviceProperties();
    public CommonDeviceProperties CommonDeviceProperties { get { return commonDeviceProperties; } }

    bool isUserAutorizedToConnect;

    bool isDetectedByReceiver;

    public bool IsConnectedToDevice
    {
      get
      {
        return this.isConnectedToDevice;
      }

      protected set
      {
        if (value != this.isConnectedToDevice)
        {
          this.isConnectedToDevice = value;
          this.SignalPropertyChanged("IsConnectedToDevice");
        }
      }
    }

    public bool HasGuestConnections
    {
      get
      {
        return this.hasGuestConnections;
      }

      protected set
      {
        if (value != this.hasGuestConnections)
        {
          this.hasGuestConnections = value;
          this.SignalPropertyChanged("HasGuestConnections");
        }
      }
    }

    public int GuestConnectionCount
    {
      get
      {
        return this.guestConnectionCount;
      }

      set
      {
        if (value != this.guestConnectionCount)
        {
          this.guestConnectionCount = value;
          this.SignalPropertyChanged("GuestConnectionCount");
        }
      }
    }

    public string ConnectedDeviceFriendlyName
    {
      get
      {
        return this.connectedDeviceFriendlyName;
      }

      protected set
      {
        if (value != this.connectedDeviceFriendlyName)
        {
          this.connectedDeviceFriendlyName = value;
          this.SignalPropertyChanged("ConnectedDeviceFriendlyName");
        }
      }
    }

    public bool IsConnectedToThisDevice
    {
      get
      {
        return this.isConnectedToThisDevice;
      }

      protected set
      {
        if (value != this.isConnectedToThisDevice)
        {
          this.isConnectedToThisDevice = value;
          this.SignalPropertyChanged("IsConnectedToThisDevice");
        }
      }
    }

    private GuestConnectionConstraint txGuestConstraint;

    public GuestConnectionConstraint TxGuestConstraint
    {
      get
      {
        return this.txGuestConstraint;
      }

      protected set
      {
        if (value != this.txGuestConstraint)
        {
          this.txGuestConstraint = value;
          this.SignalPropertyChanged("TxGuestConstraint");
        }
      }
    }

    public string Group
    {
      get
      {
        return this.group;
      }

      set
      {
        if (value != this.group)
        {
          // The event arguments are built before the field is assigned so that they carry the
          // previous group next to the new one.
          NameChangedEventArgs args = new NameChangedEventArgs(commonDeviceProperties.Uuid, this.group, value);
          this.group = value;
          SignalPropertyChanged("Group");
          GroupChanged?.Invoke(this, args);
        }
      }
    }

    public bool UnderPossibleDrop
    {
      get
      {
        return this.underPossibleDrop;
      }

      set
      {
        if (value != this.underPossibleDrop)
        {
          this.underPossibleDrop = value;
          this.SignalPropertyChanged("UnderPossibleDrop");
        }
      }
    }

    bool isDirty;

    public bool IsDirty
    {
      get
      {
        return isDirty;
      }
      set
      {
        if (value != isDirty)
        {
          isDirty = value;
          SignalPropertyChanged("IsDirty");
        }
      }
    }

    bool isValid;

    public bool IsValid
    {
      get
      {
        return isValid;
      }
      set
      {
        if (value != isValid)
        {
          isValid = value;
          SignalPropertyChanged("IsValid");
        }
      }
    }

    bool isUseable;

    public bool IsUseable
    {
      get
      {
        return isUseable;
      }
      set
      {
        if (value != isUseable)
        {
          isUseable = value;
          SignalPropertyChanged("IsUseable");
        }
      }
    }

    bool allowVideoOutput0 = true;

    public bool AllowVideoOutput0
    {
      get
      {
        return allowVideoOutput0;
      }
      // Each of the four allow setters recomputes both validity and dirtiness after a real change.
      // While internalUpdate is set, both updates return at once, so bulk writes in Synchronize do
      // not trigger them.
      set
      {
        if (value != allowVideoOutput0)
        {
          allowVideoOutput0 = value;
          SignalPropertyChanged("AllowVideoOutput0");
          UpdateValidity();
          UpdateDirtiness();
        }
      }
    }

    bool allowVideoOutput1 = true;

    public bool AllowVideoOutput1
    {
      get
      {
        return allowVideoOutput1;
      }
      set
      {
        if (value != allowVideoOutput1)
        {
          allowVideoOutput1 = value;
          SignalPropertyChanged("AllowVideoOutput1");
          UpdateValidity();
          UpdateDirtiness();
        }
      }
    }

    bool allowVideoOutput2 = true;

    public bool AllowVideoOutput2
    {
      get
      {
        return allowVideoOutput2;
      }
      set
      {
        if (value != allowVideoOutput2)
        {
          allowVideoOutput2 = value;
          SignalPropertyChanged("AllowVideoOutput2");
          UpdateValidity();
          UpdateDirtiness();
        }
      }
    }

    bool allowVideoOutput3 = true;

    public bool AllowVideoOutput3
    {
      get
      {
        return allowVideoOutput3;
      }
      set
      {
        if (value != allowVideoOutput3)
        {
          allowVideoOutput3 = value;
          SignalPropertyChanged("AllowVideoOutput3");
          UpdateValidity();
          UpdateDirtiness();
        }
      }
    }

    IOEdidState edidStateOnTxInput0 = IOEdidState.Dynamic;

    public IOEdidState EdidStateOnTXInput0
    {
      get
      {
        return edidStateOnTxInput0;
      }
      // Changing an input's EDID state affects both the validity rule and dirtiness.
      // RetrieveLatestFixedEdidSettingsAsync writes the backing fields directly and so bypasses
      // this setter.
      set
      {
        if (value != edidStateOnTxInput0)
        {
          edidStateOnTxInput0 = value;
          SignalPropertyChanged("EdidStateOnTXInput0");
          UpdateValidity();
          UpdateDirtiness();
        }
      }
    }

    IOEdidState edidStateOnTxInput1 = IOEdidState.Dynamic;

    public IOEdidState EdidStateOnTXInput1
    {
      get
      {
        return edidStateOnTxInput1;
      }
      set
      {
        if (value != edidStateOnTxInput1)
        {
          edidStateOnTxInput1 = value;
          SignalPropertyChanged("EdidStateOnTXInput1");
          UpdateValidity();
          UpdateDirtiness();
        }
      }
    }

    IOEdidState edidStateOnTxInput2 = IOEdidState.Dynamic;

    public IOEdidState EdidStateOnTXInput2
    {
      get
      {
        return edidStateOnTxInput2;
      }
      set
      {
        if (value != edidStateOnTxInput2)
        {
          edidStateOnTxInput2 = value;
          SignalPropertyChanged("EdidStateOnTXInput2");
          UpdateValidity();
          UpdateDirtiness();
        }
      }
    }

    IOEdidState edidStateOnTxInput3 = IOEdidState.Dynamic;

    public IOEdidState EdidStateOnTXInput3
    {
      get
      {
        return edidStateOnTxInput3;
      }
      set
      {
        if (value != edidStateOnTxInput3)
        {
          edidStateOnTxInput3 = value;
          SignalPropertyChanged("EdidStateOnTXInput3");
          UpdateValidity();
          UpdateDirtiness();
        }
      }
    }

    string fixedEdidName0;

    public string FixedEdidName0
    {
      get
      {
        return fixedEdidName0;
      }
      // A fixed EDID name only recomputes dirtiness, because the validity rule looks at EDID
      // states, not names.
      set
      {
        if (value != fixedEdidName0)
        {
          fixedEdidName0 = value;
          SignalPropertyChanged("FixedEdidName0");
          UpdateDirtiness();
        }
      }
    }

    string fixedEdidName1;

    public string FixedEdidName1
    {
      get
      {
        return fixedEdidName1;
      }
      set
      {
        if (value != fixedEdidName1)
        {
          fixedEdidName1 = value;
          SignalPropertyChanged("FixedEdidName1");
          UpdateDirtiness();
        }
      }
    }

    string fixedEdidName2;

    public string FixedEdidName2
    {
      get
      {
        return fixedEdidName2;
      }
      set
      {
        if (value != fixedEdidName2)
        {
          fixedEdidName2 = value;
          SignalPropertyChanged("FixedEdidName2");
          UpdateDirtiness();
        }
      }
    }

    string fixedEdidName3;

    public string FixedEdidName3
    {
      get
      {
        return fixedEdidName3;
      }
      set
      {
        if (value != fixedEdidName3)
        {
          fixedEdidName3 = value;
          SignalPropertyChanged("FixedEdidName3");
          UpdateDirtiness();
        }
      }
    }

    /// <summary>
    /// Set by Synchronize and Reset around their bulk writes; while true, UpdateDirtiness and
    /// UpdateValidity return without changing anything.
    /// </summary>
    bool internalUpdate;

    public bool IsUserAutorizedToConnect
    {
      get
      {
        return isUserAutorizedToConnect;
      }
      set
      {
        if (value != isUserAutorizedToConnect)
        {
          isUserAutorizedToConnect = value;
          SignalPropertyChanged("IsUserAutorizedToConnect");
        }
      }
    }

    public bool IsDetectedByReceiver
    {
      get
      {
        return isDetectedByReceiver;
      }
      set
      {
        if (value != isDetectedByReceiver)
        {
          isDetectedByReceiver = value;
          SignalPropertyChanged("IsDetectedByReceiver");
        }
      }
    }

    bool visibleVideoOutput0;

    public bool VisibleVideoOutput0
    {
      get
      {
        return visibleVideoOutput0;
      }

      private set
      {
        if (value != visibleVideoOutput0)
        {
          visibleVideoOutput0 = value;
          SignalPropertyChanged("VisibleVideoOutput0");
        }
      }
    }

    bool visibleVideoOutput1;

    public bool VisibleVideoOutput1
    {
      get
      {
        return visibleVideoOutput1;
      }

      private set
      {
        if (value != visibleVideoOutput1)
        {
          visibleVideoOutput1 = value;
          SignalPropertyChanged("VisibleVideoOutput1");
        }
      }
    }

    bool visibleVideoOutput2;

    public bool VisibleVideoOutput2
    {
      get
      {
        return visibleVideoOutput2;
      }

      private set
      {
        if (value != visibleVideoOutput2)
        {
          visibleVideoOutput2 = value;
          SignalPropertyChanged("VisibleVideoOutput2");
        }
      }
    }

    bool visibleVideoOutput3;

    public bool VisibleVideoOutput3
    {
      get
      {
        return visibleVideoOutput3;
      }

      private set
      {
        if (value != visibleVideoOutput3)
        {
          visibleVideoOutput3 = value;
          SignalPropertyChanged("VisibleVideoOutput3");
        }
      }
    }

    #region Source list members

    string name = string.Empty;

    /// <summary>
    /// Name of the source: the friendly name of a transmitter, or the name of an aggregation.
    /// </summary>
    public string Name
    {
      get { return name; }
      set
      {
        if (value != name)
        {
          name = value;
          SignalPropertyChanged("Name");
          SignalPropertyChanged("DisplayName");
        }
      }
    }

    /// <summary>
    /// Text shown for the source: its name, or its connection id when it has no name.
    /// </summary>
    public string DisplayName
    {
      // Falls back to the connection id when the name is null, empty or whitespace, which is why
      // both the Name and ConnectionId setters also raise DisplayName.
      get { return string.IsNullOrWhiteSpace(name) ? connectionId : name; }
    }

    string connectionId = string.Empty;

    /// <summary>
    /// Id the receiver connects to: the uuid of a transmitter or the id of an aggregation.
    /// </summary>
    public string ConnectionId
    {
      get { return connectionId; }
      set
      {
        if (value != connectionId)
        {
          connectionId = value;
          SignalPropertyChanged("ConnectionId");
          SignalPropertyChanged("DisplayName");
        }
      }
    }

    /// <summary>
    /// Uuid of the receiver the source is listed for.
    /// </summary>
    public string ReceiverUuid
    {
      get { return receiverUuid; }
    }

    /// <summary>
    /// Latest snapshot of the receiver the source is listed for.
    /// </summary>
    public UnitSnapshot LatestRxSnapshot
    {
      get { return latestRxSnapshot; }
    }

    RxSourceType sourceType = RxSourceType.Unknown;

    public RxSourceType SourceType
    {
      get { return sourceType; }
      set
      {
        if (value != sourceType)
        {
          sourceType = value;
          SignalPropertyChanged("SourceType");
        }
      }
    }

    /// <summary>
    /// One thumbnail per transmitter input (or per output of an aggregation).
    /// </summary>
    public ObservableCollection<RxThumbnailInfoViewModel> ThumbnailInfo { get; } = new ObservableCollection<RxThumbnailInfoViewModel>();

    ConnectionMapping connectionMapping;

    /// <summary>
    /// Connection mapping of the source (the mapping applied by the receiver for a transmitter,
    /// the mapping of an aggregation).
    /// </summary>
    public ConnectionMapping ConnectionMapping
    {
      get { return connectionMapping; }
      set
      {
        if (value != connectionMapping)
        {
          connectionMapping = value;
          SignalPropertyChanged("ConnectionMapping");
        }
      }
    }

    bool includeTransmitterPreviews;

    /// <summary>
    /// Whether the previews (thumbnails) of the transmitter inputs are shown.
    /// </summary>
    public bool IncludeTransmitterPreviews
    {
      get { return includeTransmitterPreviews; }
      set
      {
        if (value != includeTransmitterPreviews)
        {
          includeTransmitterPreviews = value;
          SignalPropertyChanged("IncludeTransmitterPreviews");
        }
      }
    }

    bool hasFriendlyName;

    public bool HasFriendlyName
    {
      get { return hasFriendlyName; }
      set
      {
        if (value != hasFriendlyName)
        {
          hasFriendlyName = value;
          SignalPropertyChanged("HasFriendlyName");
        }
      }
    }

    bool isPresent;

    public bool IsPresent
    {
      get { return isPresent; }
      set
      {
        if (value != isPresent)
        {
          isPresent = value;
          SignalPropertyChanged("IsPresent");
        }
      }
    }

    Accessibility accessibility = Accessibility.Unknown;

    public Accessibility Accessibility
    {
      get { return accessibility; }
      set
      {
        if (value != accessibility)
        {
          accessibility = value;
          SignalPropertyChanged("Accessibility");
        }
      }
    }

    bool isAccessible;

    public bool IsAccessible
    {
      get { return isAccessible; }
      set
      {
        if (value != isAccessible)
        {
          isAccessible = value;
          SignalPropertyChanged("IsAccessible");
        }
      }
    }

    ConnectableState connectableState = ConnectableState.Unknown;

    /// <summary>
    /// Why the receiver can or cannot connect to the source (flags).
    /// </summary>
    public ConnectableState ConnectableState
    {
      get { return connectableState; }
      set
      {
        if (value != connectableState)
        {
          connectableState = value;
          SignalPropertyChanged("ConnectableState");
          SignalPropertyChanged("IsConnectable");
        }
      }
    }

    /// <summary>
    /// Whether the receiver can connect to the source.
    /// </summary>
    public bool IsConnectable
    {
      // True only for the exact Connectable value; any other value, including Connectable combined
      // with another flag, gives false.
      get { return connectableState == ConnectableState.Connectable; }
    }

    bool isRxConnectedToThisSource;

    /// <summary>
    /// Whether the receiver is connected to this source (its connection id is the receiver's).
    /// </summary>
    public bool IsRxConnectedToThisSource
    {
      get { return isRxConnectedToThisSource; }
      set
      {
        if (value != isRxConnectedToThisSource)
        {
          isRxConnectedToThisSource = value;
          SignalPropertyChanged("IsRxConnectedToThisSource");
        }
      }
    }

    bool isConnectedToADevice;

    /// <summary>
    /// Whether the transmitter is connected to a receiver (any).
    /// </summary>
    public bool IsConnectedToADevice
    {
      get { return isConnectedToADevice; }
      set
      {
        if (value != isConnectedToADevice)
        {
          isConnectedToADevice = value;
          SignalPropertyChanged("IsConnectedToADevice");
        }
      }
    }

    bool isPartOfConnectedAggregation;

    /// <summary>
    /// Whether the transmitter streams in the aggregation the receiver is connected to.
    /// </summary>
    public bool IsPartOfConnectedAggregation
    {
      get { return isPartOfConnectedAggregation; }
      set
      {
        if (value != isPartOfConnectedAggregation)
        {
          isPartOfConnectedAggregation = value;
          SignalPropertyChanged("IsPartOfConnectedAggregation");
        }
      }
    }

    bool dynamicStreamPresent;

    /// <summary>
    /// Whether the source has a dynamic stream (an aggregation region following the receiver's
    /// last transmitter).
    /// </summary>
    public bool DynamicStreamPresent
    {
      get { return dynamicStreamPresent; }
      set
      {
        if (value != dynamicStreamPresent)
        {
          dynamicStreamPresent = value;
          SignalPropertyChanged("DynamicStreamPresent");
        }
      }
    }

    bool isSelected;

    public bool IsSelected
    {
      get { return isSelected; }
      set
      {
        if (value != isSelected)
        {
          isSelected = value;
          SignalPropertyChanged("IsSelected");
        }
      }
    }

    /// <summary>
    /// Puts the thumbnails received for a transmitter in the matching entries.
    /// </summary>
    /// <returns>true when at least one thumbnail changed.</returns>
    public bool UpdateThumbnails(string transmitterUuid, Dictionary<int, byte[]> portsToThumbnails)
    {
      // With no transmitter uuid or no thumbnail map there is nothing to match, so it reports no
      // change.
      if (string.IsNullOrEmpty(transmitterUuid) || portsToThumbnails == null)
      {
        return false;
      }

      bool changed = false;
      // Entries are matched first by transmitter uuid and then by their PortIndex key, so one call
      // can update several inputs of the same transmitter.
      foreach (var thumbnailInfo in ThumbnailInfo.Where(t => t.Uuid == transmitterUuid))
      {
        // A null thumbnail in the map is ignored, and identical bytes are not reassigned. For
        // example, if port 0 already holds bytes {1,2} and the map gives {1,2}, nothing changes.
        // If it gives {1,3}, the entry is replaced and true is returned.
        if (portsToThumbnails.TryGetValue(thumbnailInfo.PortIndex, out byte[] thumbnail)
            && thumbnail != null
            && (thumbnailInfo.Thumbnail == null || !thumbnailInfo.Thumbnail.SequenceEqual(thumbnail)))
        {
          thumbnailInfo.Thumbnail = thumbnail;
          changed = true;
        }
      }

      return changed;
    }

    #endregion

    /// <summary>
    /// A received EdidSettingsMark triggers a fetch only when it is greater than this value. With a
    /// start of 1, marks of 0 or 1 never trigger a fetch, and a first mark of 2 does.
    /// </summary>
    long lastEdidSettingsMark = 1;//files have a default value which is 0

    string receiverUuid = String.Empty;

    /// <summary>
    /// Stores the uuid of the receiver this source belongs to. The snapshot handler compares it
    /// against the transmitter's main and guest receivers.
    /// </summary>
    public RxSourceViewModel(string receiverUuid)
    {
      this.receiverUuid = receiverUuid;
    }

    /// <summary>
    /// Builds the list of guest constraints from every enum value once per type, then removes
    /// Unknown so that it is never offered as a choice.
    /// </summary>
    static RxSourceViewModel()
    {
      availableGuestConstraints = new ObservableCollection<GuestConnectionConstraint>(Enum.GetValues(typeof(GuestConnectionConstraint)) as GuestConnectionConstraint[]);
      //don't offer unknown to the user.
      availableGuestConstraints.Remove(GuestConnectionConstraint.Unknown);
    }

    KVMClient.UnitSnapshot latestRxSnapshot;

    static ObservableCollection<GuestConnectionConstraint> availableGuestConstraints;

    public virtual void UpdateRxUnitSnapshot(KVMClient.UnitSnapshot snapshot)
    {
      latestRxSnapshot = snapshot;

	    // The receiver snapshot, or its context, may be missing; each step tolerates null.
	    RxInformation rxInformation = latestRxSnapshot?.Context?.RxInformation;
		  // Without an authorization list the user counts as not authorized. Without a detection
		  // list the transmitter counts as detected, so the two defaults differ on purpose.
		  IsUserAutorizedToConnect = rxInformation?.TransmittersAuthorizedForLoggedInUser?.Contains(commonDeviceProperties.Uuid) ?? false;
			IsDetectedByReceiver = rxInformation?.TransmittersDetected?.Contains(commonDeviceProperties.Uuid) ?? true;

	    // Recomputes the derived flags against the snapshot just stored. Both return early if it
	    // has no connection settings.
	    UpdateDirtiness();
	    UpdateValidity();
    }

    public void Synchronize(UnitSnapshot snapshot)
    {
      // Raising internalUpdate first makes the four allow setters below skip their own validity
      // and dirtiness updates, so the flags are computed only once, at the end.
      internalUpdate = true;
      latestRxSnapshot = snapshot;

      var connectionSettingsDictionary = latestRxSnapshot?.Context?.RxSettings?.ConnectionSettingsByTransmitters;

      if (connectionSettingsDictionary != null)
      {
        ConnectionSettings  connectionSettings = null;

        connectionSettingsDictionary.TryGetValue(commonDeviceProperties.Uuid, out connectionSettings);

        if (connectionSettings != null)
        {
          // A missing AllowedOutputIndexes set means every output is allowed. The allow flags are
          // left untouched when the receiver has no entry for this transmitter.
          AllowVideoOutput0 = connectionSettings.AllowedOutputIndexes?.Contains(0) ?? true;
          AllowVideoOutput1 = connectionSettings.AllowedOutputIndexes?.Contains(1) ?? true;
          AllowVideoOutput2 = connectionSettings.AllowedOutputIndexes?.Contains(2) ?? true;
          AllowVideoOutput3 = connectionSettings.AllowedOutputIndexes?.Contains(3) ?? true;
        }
      }

      // Resets the derived flags to their starting values before the guard is lowered and they are
      // recomputed from the snapshot just stored.
      IsDirty = false;
      IsValid = false;
      IsUseable = true;

      internalUpdate = false;

      UpdateDirtiness();
      UpdateValidity();
    }

    public async Task RetrieveLatestFixedEdidSettingsAsync()
    {
      // Fetches the transmitter's fixed EDID settings, keyed by input index, using the
      // transmitter's uuid and uri.
      var fixedEDIDSettings
        = await UnitAccess.Instance.SV2Controller.GetFixedEdidSettingsAsync(commonDeviceProperties.Uuid, commonDeviceProperties.Uri);

      // The ref arguments write the backing fields directly, so no setter runs. That is why each
      // pair of properties is signalled by hand here and the derived flags are recomputed once at
      // the end.
      GetFixedEdidOnInput(fixedEDIDSettings, 0, ref edidStateOnTxInput0, ref fixedEdidName0);
      SignalPropertyChanged("EdidStateOnTXInput0");
      SignalPropertyChanged("FixedEdidName0");
      GetFixedEdidOnInput(fixedEDIDSettings, 1, ref edidStateOnTxInput1, ref fixedEdidName1);
      SignalPropertyChanged("EdidStateOnTXInput1");
      SignalPropertyChanged("FixedEdidName1");
      GetFixedEdidOnInput(fixedEDIDSettings, 2, ref edidStateOnTxInput2, ref fixedEdidName2);
      SignalPropertyChanged("EdidStateOnTXInput2");
      SignalPropertyChanged("FixedEdidName2");
      GetFixedEdidOnInput(fixedEDIDSettings, 3, ref edidStateOnTxInput3, ref fixedEdidName3);
      SignalPropertyChanged("EdidStateOnTXInput3");
      SignalPropertyChanged("FixedEdidName3");

      // An output is shown only when the fetched settings contain its index. A null result hides
      // all four, and GetFixedEdidOnInput has already set every state to Unknown.
      VisibleVideoOutput0 = fixedEDIDSettings?.Keys.Contains(0) ?? false;
      VisibleVideoOutput1 = fixedEDIDSettings?.Keys.Contains(1) ?? false;
      VisibleVideoOutput2 = fixedEDIDSettings?.Keys.Contains(2) ?? false;
      VisibleVideoOutput3 = fixedEDIDSettings?.Keys.Contains(3) ?? false;

      UpdateDirtiness();
      UpdateValidity();
    }

    /// <summary>
    /// Puts the derived flags back to their starting values under the internalUpdate guard, without
    /// recomputing them from the snapshot.
    /// </summary>
    public void Reset()
    {
      internalUpdate = true;
      IsDirty = false;
      IsValid = false;
      IsUseable = true;
      internalUpdate = false;
    }

    public void UpdateDirtiness()
    {
      Context context = latestRxSnapshot?.Context;

      // Skips the check while a bulk update is in progress or while the receiver snapshot has no
      // connection settings, so IsDirty keeps its last value.
      if (internalUpdate || (context?.RxSettings?.ConnectionSettingsByTransmitters == null))
      {
        return;
      }

      IsDirty = AreSettingsDirty(latestRxSnapshot);
    }

    public bool AreSettingsDirty(UnitSnapshot snapshot)
    {
      ConnectionSettings connectionSettings;

      // Compares the allow flags with the snapshot's allowed outputs for this transmitter. If
      // there is no snapshot settings map or no entry for this transmitter, the answer is not
      // dirty.
      if (snapshot?.Context?.RxSettings?.ConnectionSettingsByTransmitters != null)
      {
        if (snapshot.Context.RxSettings.ConnectionSettingsByTransmitters.TryGetValue(commonDeviceProperties.Uuid, out connectionSettings))
        {
          // A null AllowedOutputIndexes counts as every output allowed, matching how Synchronize
          // loads the flags.
          bool dirty = (AllowVideoOutput0 != (connectionSettings.AllowedOutputIndexes?.Contains(0) ?? true))
            || (AllowVideoOutput1 != (connectionSettings.AllowedOutputIndexes?.Contains(1) ?? true));

          // Outputs 2 and 3 are compared only when exactly four outputs report AudioVideo support.
          // With two such outputs, differences on flags 2 and 3 never make the source dirty.
          int numberOfInputs = snapshot.Context.CommonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(AVCombination.AudioVideo)).Count();

          if (!dirty && numberOfInputs == 4)
          {
            dirty
              = (AllowVideoOutput2 != (connectionSettings.AllowedOutputIndexes?.Contains(2) ?? true))
              || (AllowVideoOutput3 != (connectionSettings.AllowedOutputIndexes?.Contains(3) ?? true));
          }

          return dirty;
        }
      }

      return false;
    }

    public void UpdateValidity()
    {
      Context context = latestRxSnapshot?.Context;

      if (internalUpdate || (context?.RxSettings?.ConnectionSettingsByTransmitters == null))
      {
        return;
      }

      //Check if edid selections do not conflict with each other.
      bool valid = (!AllowVideoOutput0 && EdidStateOnTXInput0 == IOEdidState.Dynamic || EdidStateOnTXInput0 == IOEdidState.FixedNoMonitor)
        && (!AllowVideoOutput1 && EdidStateOnTXInput1 == IOEdidState.Dynamic || EdidStateOnTXInput1 == IOEdidState.FixedNoMonitor);

      // Each checked input passes when its output is disallowed and its EDID is Dynamic, or when
      // its EDID is FixedNoMonitor. Inputs 2 and 3 join the check only when exactly four outputs
      // report AudioVideo support.
      int numberOfInputs = context.CommonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(AVCombination.AudioVideo)).Count();

      if (valid && numberOfInputs == 4)
      {
        valid
          = (!AllowVideoOutput2 && EdidStateOnTXInput2 == IOEdidState.Dynamic || EdidStateOnTXInput2 == IOEdidState.FixedNoMonitor)
          && (!AllowVideoOutput3 && EdidStateOnTXInput3 == IOEdidState.Dynamic || EdidStateOnTXInput3 == IOEdidState.FixedNoMonitor);
      }

      // IsValid is the negation of that combined check. For example, with inputs 0 and 1 allowed
      // and both Dynamic, the first clause is false, so valid is false and IsValid becomes true.
      // With both set to FixedNoMonitor, valid is true and IsValid becomes false.
      IsValid = !valid;

      // Only outputs with Video support are kept, and the flags below are matched to them by
      // position in this filtered array, not by any index stored on the output.
      OutputInformation[] outputs = context.CommonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(AVCombination.Video)).ToArray();

      bool anyOutput0 = false;
      bool anyOutput1 = false;
      bool anyOutput2 = false;
      bool anyOutput3 = false;

      if (outputs != null)
      {
        if (outputs.Length > 0)
        {
          anyOutput0 = AllowVideoOutput0 && (outputs[0]?.Video?.IsConnected ?? false);
        }
        if (outputs.Length > 1)
        {
          anyOutput1 = AllowVideoOutput1 && (outputs[1]?.Video?.IsConnected ?? false);
        }
        if (outputs.Length > 2)
        {
          anyOutput2 = AllowVideoOutput2 && (outputs[2]?.Video?.IsConnected ?? false);
        }
        if (outputs.Length > 3)
        {
          anyOutput3 = AllowVideoOutput3 && (outputs[3]?.Video?.IsConnected ?? false);
        }

        // The source is useable when at least one allowed output has a connected video signal. For
        // example, with two video outputs where only the second is connected, IsUseable equals
        // AllowVideoOutput1.
        IsUseable = anyOutput0 || anyOutput1 || anyOutput2 || anyOutput3;
      }
    }

    public void SetSettingsWithViewModel(ConnectionSettings connectionSettings)
    {
      // Writes the edited choices into the caller's settings object by changing its
      // AllowedOutputIndexes set in place; nothing is returned.
      if(connectionSettings == null)
        return;

      UpdateOutputHashSet(AllowVideoOutput0, EdidStateOnTXInput0, 0, connectionSettings.AllowedOutputIndexes);
      UpdateOutputHashSet(AllowVideoOutput1, EdidStateOnTXInput1, 1, connectionSettings.AllowedOutputIndexes);

      // Indexes 2 and 3 are written only when exactly four outputs report AudioVideo support. With
      // no stored snapshot the count is null, which is not 4, so they are skipped.
      if (latestRxSnapshot?.Context?.CommonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(AVCombination.AudioVideo)).Count() == 4)
      {
        UpdateOutputHashSet(AllowVideoOutput2, EdidStateOnTXInput2, 2, connectionSettings.AllowedOutputIndexes);
        UpdateOutputHashSet(AllowVideoOutput3, EdidStateOnTXInput3, 3, connectionSettings.AllowedOutputIndexes);
      }
    }

    /// <summary>
    /// Returns false without registering anything if no snapshot is given. Otherwise it returns
    /// true after the EDID settings have been fetched.
    /// </summary>
    public async Task<bool> ActivateViewModelAsync(UnitSnapshot initialSnapshot)
    {
      if (initialSnapshot == null)
      {
        return false;
      }

      // The handler is async void, so this call is not awaited. It applies the cached snapshot at
      // once and may still be fetching EDID settings when the next lines run.
      UnitSnapshotUpdateHandlerAsync(initialSnapshot, UnitSnapshotProgressType.LatestCached);
      // Registration is keyed by the initial snapshot's uuid; later snapshots for that unit arrive
      // through the same handler.
      UnitDistributionCenter.Instance.RegisterUpdate(initialSnapshot.Uuid, this.UnitSnapshotUpdateHandlerAsync);

      // Fetches the EDID settings once on activation, whatever the mark in the initial snapshot
      // is.
      await RetrieveLatestFixedEdidSettingsAsync();

      return true;
    }

    public virtual void DeactivateViewModel()
    {
      // Removes the handler under the uuid held in commonDeviceProperties, which the handler
      // updates from each snapshot it receives.
      UnitDistributionCenter.Instance.UnregisterUpdate(commonDeviceProperties.Uuid, this.UnitSnapshotUpdateHandlerAsync);
    }

    void UpdateOutputHashSet(bool allowedState, IOEdidState edidState, int index, HashSet<int> outputIndexes)
    {
      if(outputIndexes == null)
        return;

      // An index stays allowed only when its output is allowed and its input is not
      // FixedNoMonitor. For example, allowed with FixedNoMonitor removes the index. Adding an
      // index already present, or removing one that is absent, leaves the set unchanged.
      if (allowedState && edidState != IOEdidState.FixedNoMonitor)
      {
        outputIndexes.Add(index);
      }
      else
      {
        outputIndexes.Remove(index);
      }
    }

    /// <summary>
    /// Returns whether the input has an entry. The state is set to Unknown up front, so an absent
    /// input ends as Unknown, while its name keeps its previous value.
    /// </summary>
    bool GetFixedEdidOnInput(Dictionary<int, EdidSettings> fixedEdidSettings, int portIndex, ref IOEdidState edidState, ref string fixedEdidName)
    {
      edidState = IOEdidState.Unknown;
      EdidSettings edidSettings = null;

      string noMonitor = StringProvider.LoadString("RxSource_TxFixedWithNoMonitor");

      // A null dictionary makes the conditional call yield null, which is not true, so it is
      // treated like a missing input.
      if (fixedEdidSettings?.TryGetValue(portIndex, out edidSettings) == true)
      {
        // A fixed EDID equal to the EmptyEDID constant means fixed with no monitor; any other
        // fixed EDID means fixed with a monitor.
        bool isNullEDID = edidSettings.Information.Edid.SequenceEqual(EdidInformation.EmptyEDID);

        bool isNoMonitor = edidSettings.IsFixed && isNullEDID;

        if (edidSettings.IsFixed)
        {
          edidState = isNoMonitor ? IOEdidState.FixedNoMonitor : IOEdidState.FixedWithMonitor;
        }
        else
        {
          edidState = IOEdidState.Dynamic;
        }

        // A no-monitor input gets the localized text. Every other state, Dynamic included, gets
        // the manufacturer and model of the reported EDID.
        fixedEdidName = edidState == IOEdidState.FixedNoMonitor ? noMonitor : $"{edidSettings.Information.Manufacturer} {edidSettings.Information.Model}";

        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Runs for every snapshot of the registered transmitter unit. It is async void, so the catch
    /// below is the only place its exceptions are handled.
    /// </summary>
    private async void UnitSnapshotUpdateHandlerAsync(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
    {
      try
      {
        if (snapshot != null)
        {
          commonDeviceProperties.UpdateDeviceInformation(snapshot);

          Context context = snapshot.Context;

          if (context != null)
          {
            // The mark is compared before it is stored. For example, with a stored mark of 3, a
            // snapshot marked 3 skips the fetch and one marked 4 triggers it.
            var edidSettingsNotYetTreated = context.General.EdidSettingsMark > lastEdidSettingsMark;

            // The new mark is stored before the await, so a later snapshot with the same mark that
            // arrives during the fetch does not start a second fetch.
            lastEdidSettingsMark = context.General.EdidSettingsMark;

            if (edidSettingsNotYetTreated)
            {
              await RetrieveLatestFixedEdidSettingsAsync();
            }

            // Missing transmitter settings give Unknown, which is the value left out of the list
            // of constraints offered to the user.
            TxGuestConstraint = context.TxSettings?.GuestConstraint ?? GuestConnectionConstraint.Unknown;

            if (context.TxInformation != null)
            {
              this.IsConnectedToDevice = !String.IsNullOrWhiteSpace(context.TxInformation.ConnectedReceiverUuid);
              this.GuestConnectionCount = context.TxInformation.ConnectedGuestReceiverUuids?.Count ?? 0;
              this.HasGuestConnections = GuestConnectionCount > 0;

              // Taken from the receiver's latest snapshot, not from this transmitter snapshot, so
              // it is null until a receiver snapshot has been stored.
              string connectedTransmitterUuidBasedOnRx = this.latestRxSnapshot?.Context?.RxInformation?.ConnectedTransmitterUuid;

              // True only when the transmitter has a main receiver, the receiver reports this
              // transmitter's serial number as its connected transmitter, and this receiver is
              // either the main receiver or one of the guest receivers.
              this.IsConnectedToThisDevice
                = (this.IsConnectedToDevice
                  && connectedTransmitterUuidBasedOnRx == context.CommonInformation.SerialNumber)
                  && ((context.TxInformation.ConnectedReceiverUuid == this.receiverUuid)
                      || ((context.TxInformation.ConnectedGuestReceiverUuids?.Contains(this.receiverUuid)) ?? false));

              if (this.IsConnectedToDevice)
              {
                // Looks up the main receiver to show its friendly name. If that receiver is
                // unknown or has a blank name, the receiver uuid is shown instead.
                var receivingUnit = UnitDistributionCenter.Instance.GetUnit(context.TxInformation.ConnectedReceiverUuid);

                string name = receivingUnit?.Context?.CommonSettings?.FriendlyName;

                if (!String.IsNullOrWhiteSpace(name))
                {
                  this.ConnectedDeviceFriendlyName = name;
                }
                else
                {
                  this.ConnectedDeviceFriendlyName = context.TxInformation.ConnectedReceiverUuid;
                }
              }
              else
              {
                this.ConnectedDeviceFriendlyName = null;
              }
            }
            else
            {
              // Without transmitter information the connection state is cleared, but output
              // visibility and guest counts keep their last values.
              this.IsConnectedToThisDevice = false;
              this.IsConnectedToDevice = false;
              this.ConnectedDeviceFriendlyName = null;
            }
          }
          else
          {
            // Without any context, the connection state is cleared and all four outputs are
            // hidden.
            this.IsConnectedToDevice = false;
            this.IsConnectedToThisDevice = false;
            this.ConnectedDeviceFriendlyName = null;

            this.VisibleVideoOutput0 = false;
            this.VisibleVideoOutput1 = false;
            this.VisibleVideoOutput2 = false;
            this.VisibleVideoOutput3 = false;
          }
        }
      }
      catch(Exception e)
      {
        // Logs and swallows the exception so that one failing snapshot does not stop later
        // updates.
        Log.Error(e, nameof(UnitSnapshotUpdateHandlerAsync));
      }
    }
  }
}
