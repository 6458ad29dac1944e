/*
 * Tracks one transmitter as a source that a given receiver can select, by combining that
 * transmitter's unit snapshots with the receiver's. ActivateViewModel builds one thumbnail entry
 * per port, applies the first snapshot, and then subscribes to thumbnail and unit updates.
 * DeactivateViewModel removes those subscriptions and clears the entries. Each transmitter
 * snapshot (UpdateTxUnitSnapshot) and each receiver snapshot (UpdateRxUnitSnapshot) refreshes the
 * connection flags and then recomputes ConnectableState from the stored transmitter snapshot and
 * the receiver's latest one. Changes are announced through the static TransmitterUpdated event,
 * which carries the transmitter UUID.
 */
using Extio3.Types;
using KVMClient;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using AppAndDevice;

namespace AppCommon.ViewModels
{
  public class RxTransmitterSourceViewModel : RxSourceViewModel
  {
    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
    private bool isViewModelActive;
    /// <summary>
    /// Last transmitter snapshot seen by UpdateTxUnitSnapshot; UpdateConnectableState reads it, so
    /// receiver updates can also re-evaluate connectability.
    /// </summary>
    private UnitSnapshot latestTxSnapshot;

    /// <summary>
    /// Static event shared by every instance: its sender is null and its argument is the
    /// transmitter UUID, so handlers must filter by UUID.
    /// </summary>
    public static event EventHandler<EventArgs<string>> TransmitterUpdated;

    public RxTransmitterSourceViewModel(string receiverUuid)
      : base(receiverUuid)
    {
      this.DynamicStreamPresent = false;
    }

    public override void UpdateRxUnitSnapshot(UnitSnapshot snapshot)
    {
      base.UpdateRxUnitSnapshot(snapshot);

      var rxInformation = snapshot?.Context?.RxInformation;
      // The applied mapping is kept only while the receiver's connection id matches ours; in every
      // other case it is cleared.
      if (rxInformation?.ConnectionId == this.ConnectionId)
      {
        if (rxInformation?.AppliedConnectionMapping != null)
        {
          // The mapping is cloned only when it differs from the current one, so an unchanged
          // mapping is not replaced or re-signalled.
          if (this.ConnectionMapping != rxInformation.AppliedConnectionMapping)
            this.ConnectionMapping = rxInformation.AppliedConnectionMapping.DeepClone() as ConnectionMapping;
        }
        else
          this.ConnectionMapping = null;
      }
      else
        this.ConnectionMapping = null;

      this.IsRxConnectedToThisSource = (rxInformation?.ConnectionId == this.CommonDeviceProperties.Uuid);
      // A missing authorization list means not authorized, while a missing detection list on the
      // next line means detected.
      this.IsUserAutorizedToConnect = rxInformation?.TransmittersAuthorizedForLoggedInUser?.Contains(this.CommonDeviceProperties.Uuid) ?? false;
      this.IsDetectedByReceiver = rxInformation?.TransmittersDetected?.Contains(this.CommonDeviceProperties.Uuid) ?? true;
      // Runs after the receiver fields are set, so the state reflects this receiver snapshot
      // together with the stored transmitter one.
      this.UpdateConnectableState();
    }

    /// <summary>
    /// Works out why the receiver cannot connect to the transmitter, from the latest snapshots of
    /// both: presence and responsiveness of the transmitter, the white lists of both units and a
    /// network bandwidth test running on either.
    /// </summary>
    private void UpdateConnectableState()
    {
      UnitSnapshot txSnapshot = this.latestTxSnapshot;
      // With no transmitter snapshot yet, the state is only Unknown and no other flag is added.
      if (txSnapshot == null)
      {
        this.ConnectableState = ConnectableState.Unknown;
        return;
      }

      // Flags accumulate on top of Connectable. Lost and Unresponsive are exclusive, because an
      // absent unit is not also tested for responsiveness. Example: a present but non-responding
      // transmitter while the receiver runs a bandwidth test gives Connectable | Unresponsive |
      // ReceiverNetworkBandwidthTest.
      ConnectableState state = ConnectableState.Connectable;
      if (!txSnapshot.IsPresent)
      {
        state |= ConnectableState.Lost;
      }
      else if (txSnapshot.Responsiveness != UnitResponsiveness.Responding)
      {
        state |= ConnectableState.Unresponsive;
      }

      Context txContext = txSnapshot.Context;
      Context rxContext = this.LatestRxSnapshot?.Context;
      if (txContext == null)
      {
        // A missing transmitter context adds Unknown but skips only the white-list and transmitter
        // bandwidth checks.
        state |= ConnectableState.Unknown;
      }
      else
      {
        // Both units must name each other in their white lists.
        bool txAllowsRx = txContext.CommonSettings?.AllowedUnits?.Contains(this.ReceiverUuid) ?? true;
        // A missing white list on either side counts as allowing the other unit.
        bool rxAllowsTx = rxContext?.CommonSettings?.AllowedUnits?.Contains(txSnapshot.Uuid) ?? true;
        if (!txAllowsRx || !rxAllowsTx)
        {
          state |= ConnectableState.WhiteListMismatch;
        }

        if (txContext.CommonInformation?.TemporaryOperationalMode == TemporaryOperationalMode.NetworkBandwidthTest)
        {
          state |= ConnectableState.TransmitterNetworkBandwidthTest;
        }
      }

      // The receiver bandwidth test is checked even when the transmitter context is missing.
      if (rxContext?.CommonInformation?.TemporaryOperationalMode == TemporaryOperationalMode.NetworkBandwidthTest)
      {
        state |= ConnectableState.ReceiverNetworkBandwidthTest;
      }

      this.ConnectableState = state;
    }

    public bool ActivateViewModel(UnitSnapshot initialSnapshot)
    {
      // Returns false without subscribing to anything, so DeactivateViewModel has nothing to undo.
      if (initialSnapshot == null)
        return false;

      var context = initialSnapshot.Context;
      if (context?.CommonInformation != null)
      {
        // A full context that is not a transmitter adds no thumbnails, but the subscriptions below
        // still happen.
        if (context.CommonInformation.DeviceType == DeviceType.Transmitter)
        {
          if (context.CommonInformation.IsAppliance)
            this.SourceType = RxSourceType.TxAppliance;
          else
            this.SourceType = RxSourceType.TxBoard;
          this.Name = initialSnapshot?.Context?.CommonSettings?.FriendlyName;
          this.ConnectionId = initialSnapshot.Uuid;
          // Only inputs whose AVSupport includes the Audio flag get a thumbnail entry.
          foreach (InputInformation inputInformation in context.CommonInformation.InputsInformation.Where<InputInformation>(i => i.AVSupport.HasFlag(AVCombination.Audio)))
          {
            string friendlyName = initialSnapshot?.Context?.CommonSettings?.FriendlyName;
            // Preview is allowed only when the receiver's white list names this transmitter; with
            // no receiver snapshot it is false.
            bool isAllowed = this.LatestRxSnapshot?.Context?.CommonSettings?.AllowedUnits.Contains(initialSnapshot.Uuid) ?? false;
            RxThumbnailInfoViewModel model = new RxThumbnailInfoViewModel(initialSnapshot.Uuid, friendlyName, inputInformation.PortIndex, this.SourceType, isAllowed, false)
            {
              IsPresent = (initialSnapshot.IsPresent && initialSnapshot.Responsiveness == UnitResponsiveness.Responding)
            };
            // Falls back to the shared generic image when no cached thumbnail exists for this UUID
            // and port.
            if (ThumbnailsDistributionCenter.Instance.TryGetThumbnail(initialSnapshot.Uuid, inputInformation.PortIndex, out byte[] thumbnail))
              model.Thumbnail = thumbnail;
            else
              model.Thumbnail = ThumbnailsDistributionCenter.Instance.GenericThumbnail;
            this.ThumbnailInfo.Add(model);
          }
        }
      }
      else
      {
        // Without a context, the name comes from the last known friendly name, or from the UUID
        // when that is blank.
        this.Name = string.IsNullOrWhiteSpace(initialSnapshot.LastKnownFriendlyName) ? initialSnapshot.Uuid : initialSnapshot.LastKnownFriendlyName;
        if (initialSnapshot.DeviceType == DeviceType.Transmitter)
        {
          int portIndex = 0;
          int portCount = 0;
          // Port count comes from the detailed device type: quad gives 4, dual gives 2, and any
          // other type gives 0, so no thumbnails are built.
          if (initialSnapshot.DetailedDeviceType.IsQuad())
            portCount = 4;
          else if (initialSnapshot.DetailedDeviceType.IsDual())
            portCount = 2;
          RxSourceType sourceType = initialSnapshot.DetailedDeviceType.IsAppliance() ? RxSourceType.TxAppliance : RxSourceType.TxBoard;
          for (; portIndex < portCount; ++portIndex)
          {
            // With no live state, these entries allow previews and are marked not present until a
            // later snapshot says otherwise.
            RxThumbnailInfoViewModel model = new RxThumbnailInfoViewModel(initialSnapshot.Uuid, initialSnapshot.LastKnownFriendlyName, portIndex, sourceType, true, false)
            {
              IsPresent = false
            };
            if (ThumbnailsDistributionCenter.Instance.TryGetThumbnail(initialSnapshot.Uuid, portIndex, out byte[] thumbnail))
              model.Thumbnail = thumbnail;
            else
              model.Thumbnail = ThumbnailsDistributionCenter.Instance.GenericThumbnail;
            this.ThumbnailInfo.Add(model);
          }
        }
      }
      
      // Applied before isViewModelActive is set, so in this call the thumbnail loop in
      // UpdateTxUnitSnapshot stops after the first entry.
      this.UpdateTxUnitSnapshot(initialSnapshot, UnitSnapshotProgressType.InitialSnapshot);
      ThumbnailsDistributionCenter.Instance.Updated.Register(new EventHandler<EventArgs<(string, Dictionary<int, byte[]>)>>(this.OnThumbnailsUpdated));
      ThumbnailsDistributionCenter.Instance.AddTransmitter(initialSnapshot.Uuid);
      UnitDistributionCenter.Instance.RegisterUpdate(initialSnapshot.Uuid, new UpdateDel(this.UpdateTxUnitSnapshot));
      UnitSnapshot unit = UnitDistributionCenter.Instance.GetUnit(this.ReceiverUuid);
      // The receiver snapshot is applied last, so connection flags and ConnectableState are
      // recomputed with both units known.
      this.UpdateRxUnitSnapshot(unit);
      this.isViewModelActive = true;
      return true;
    }

    public override void DeactivateViewModel()
    {
      // Cleared first so that an update arriving during teardown stops its thumbnail loop early.
      this.isViewModelActive = false;
      ThumbnailsDistributionCenter.Instance.Updated.Unregister(new EventHandler<EventArgs<(string, Dictionary<int, byte[]>)>>(this.OnThumbnailsUpdated));
      ThumbnailsDistributionCenter.Instance.RemoveTransmitter(this.CommonDeviceProperties.Uuid);
      // Unregisters by CommonDeviceProperties.Uuid rather than the UUID passed at activation.
      UnitDistributionCenter.Instance.UnregisterUpdate(this.CommonDeviceProperties.Uuid, new UpdateDel(this.UpdateTxUnitSnapshot));
      this.ThumbnailInfo.Clear();
    }

    public void UpdatePreviewProcessing(bool includePreviews)
    {
      this.IncludeTransmitterPreviews = includePreviews;
    }

    private void OnThumbnailsUpdated(
      object sender,
      EventArgs<(string transmitterUuid, Dictionary<int, byte[]> portsToThumbnails)> eventArgs)
    {
      // The event is raised only when UpdateThumbnails reports that something changed.
      if (!this.UpdateThumbnails(eventArgs.Value.transmitterUuid, eventArgs.Value.portsToThumbnails))
        return;
      // The handler is copied to a local so that an unsubscribe between the null check and the
      // call cannot cause a null invocation.
      EventHandler<EventArgs<string>> transmitterUpdated = RxTransmitterSourceViewModel.TransmitterUpdated;
      if (transmitterUpdated == null)
        return;
      transmitterUpdated(null, new EventArgs<string>(eventArgs.Value.transmitterUuid));
    }

    private void UpdateTxUnitSnapshot(
      UnitSnapshot snapshot,
      UnitSnapshotProgressType progressType)
    {
      // Any exception is logged and swallowed, so a failed update leaves earlier values in place
      // and raises no event.
      try
      {
        if (snapshot == null)
          return;
        this.latestTxSnapshot = snapshot;
        this.CommonDeviceProperties.UpdateDeviceInformation(snapshot, null);
        Context context = snapshot.Context;
        if (context != null)
        {
          // HasFriendlyName is true only when the friendly name differs from the UUID.
          this.HasFriendlyName = (this.CommonDeviceProperties.Uuid != this.CommonDeviceProperties.FriendlyName);
          this.Name = this.CommonDeviceProperties.FriendlyName;
          // A transmitter without TX settings is treated as allowing no guests.
          this.TxGuestConstraint = context.TxSettings?.GuestConstraint ?? GuestConnectionConstraint.NoGuests;
          this.IsPresent = snapshot.IsPresent;
          this.Accessibility = this.CommonDeviceProperties.Accessibility;
          this.IsAccessible = (snapshot.Responsiveness == UnitResponsiveness.Responding);
          this.IsRxConnectedToThisSource = (this.LatestRxSnapshot?.Context?.RxInformation?.ConnectionId == snapshot.Uuid);
          if (context.CommonInformation.DeviceType == DeviceType.Transmitter)
          {
            if (context.CommonInformation.IsAppliance)
              this.SourceType = RxSourceType.TxAppliance;
            else
              this.SourceType = RxSourceType.TxBoard;
          }
          TxInformation txInformation = context.TxInformation;
          if (txInformation != null)
          {
            this.IsConnectedToADevice = !string.IsNullOrWhiteSpace(txInformation.ConnectedReceiverUuid);
            this.GuestConnectionCount = txInformation.ConnectedGuestReceiverUuids?.Count ?? 0;
            this.HasGuestConnections = (this.GuestConnectionCount > 0);
            // Layouts in the receiver's applied mapping list the streams shown on each display
            // output; this transmitter belongs to an aggregation when any layout holds a stream
            // with its UUID.
            Dictionary<RxDisplayOutputId, DisplayOutputLayout>.ValueCollection valueCollection = this.LatestRxSnapshot?.Context?.RxInformation?.AppliedConnectionMapping?.DisplayOutputLayoutById?.Values;
            bool isPartOfAggregation = false;
            if (valueCollection != null)
            {
              foreach (DisplayOutputLayout displayOutputLayout in valueCollection.Where<DisplayOutputLayout>(l => l != null))
              {
                isPartOfAggregation = displayOutputLayout.Streams.FirstOrDefault<StreamId>(s => s.Uuid == snapshot.Uuid) != null;
                if (isPartOfAggregation)
                  break;
              }
            }
            this.IsPartOfConnectedAggregation = isPartOfAggregation;
            string connectionId = this.LatestRxSnapshot?.Context?.RxInformation?.ConnectionId;
            bool isConnectedToThisDevice;
            // Counts as connected to this receiver only when the transmitter has a receiver, and
            // the receiver points at the transmitter's serial number or aggregates it, and this
            // receiver is either the main one or among the guests. Example: main receiver A, guest
            // B, this receiver B, and B's connection id equals the serial, so the result is true.
            if (this.IsConnectedToADevice && (connectionId == context.CommonInformation.SerialNumber || isPartOfAggregation))
            {
              if (!(txInformation.ConnectedReceiverUuid == this.ReceiverUuid))
              {
                HashSet<string> guestReceiverUuids = txInformation.ConnectedGuestReceiverUuids;
                isConnectedToThisDevice = guestReceiverUuids != null && guestReceiverUuids.Contains(this.ReceiverUuid);
              }
              else
                isConnectedToThisDevice = true;
            }
            else
              isConnectedToThisDevice = false;
            this.IsConnectedToThisDevice = isConnectedToThisDevice;
            if (this.IsConnectedToADevice)
            {
              // Shows the connected receiver's friendly name, falling back to its UUID when the
              // name is blank or the unit is unknown.
              string friendlyName = UnitDistributionCenter.Instance.GetUnit(context.TxInformation.ConnectedReceiverUuid)?.Context?.CommonSettings?.FriendlyName;
              if (!string.IsNullOrWhiteSpace(friendlyName))
                this.ConnectedDeviceFriendlyName = friendlyName;
              else
                this.ConnectedDeviceFriendlyName = txInformation.ConnectedReceiverUuid;
            }
            else
              this.ConnectedDeviceFriendlyName = null;
            foreach (RxThumbnailInfoViewModel thumbnail in this.ThumbnailInfo)
            {
              // Entries are matched to inputs by port index; an entry without a matching input
              // reports no video signal.
              InputInformation inputInformation = context.CommonInformation.InputsInformation.FirstOrDefault<InputInformation>(o => o.PortIndex == thumbnail.PortIndex);
              thumbnail.IsVideoSignalPresent = inputInformation?.Video?.IsVideoSignalPresent ?? false;
              thumbnail.IsPreviewAllowed = this.LatestRxSnapshot?.Context?.CommonSettings?.AllowedUnits.Contains(snapshot.Uuid) ?? false;
              thumbnail.IsPresent = (snapshot.IsPresent && snapshot.Responsiveness == UnitResponsiveness.Responding);
              // While inactive the loop stops after the first entry, so later entries keep their
              // previous values.
              if (!this.isViewModelActive)
                break;
            }
          }
          else
          {
            this.IsConnectedToThisDevice = false;
            this.IsConnectedToADevice = false;
            this.ConnectedDeviceFriendlyName = null;
          }
        }
        else
        {
          // Without a context, the name, presence and thumbnails keep their previous values; only
          // the connection flags are cleared.
          this.IsConnectedToADevice = false;
          this.IsConnectedToThisDevice = false;
          this.ConnectedDeviceFriendlyName = null;
        }
        this.UpdateConnectableState();
        // Raised for every non-null snapshot, including one without a context.
        EventHandler<EventArgs<string>> transmitterUpdated = RxTransmitterSourceViewModel.TransmitterUpdated;
        if (transmitterUpdated == null)
          return;
        transmitterUpdated(null, new EventArgs<string>(snapshot.Uuid));
      }
      catch (Exception ex)
      {
        RxTransmitterSourceViewModel.Log.Error((object) ex);
      }
    }
  }
}
