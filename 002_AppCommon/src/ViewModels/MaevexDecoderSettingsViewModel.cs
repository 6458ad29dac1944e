/*
 * Backs the settings page of one decoder unit. It mirrors the unit's Stream0 decoding settings,
 * HDMI output and failsafe options into bindable properties, checks them for validity and tracks
 * which groups differ from the unit. ActivateViewModel registers for unit snapshots, and each
 * snapshot passes through UnitSnapshotUpdateHandler. That handler either adopts the snapshot and
 * calls Synchronize, which copies the unit's settings into the properties, or keeps it in
 * PendingNewSnapshot until UpdateExternalChanges is called. Property setters call UpdateDirtiness,
 * which compares the view values with LatestSnapshot through AreSettingsDirty. ApplyAsync overlays
 * the view values on a clone of the unit settings, sends them through the controller and then
 * resynchronizes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Maevex.Types;
using AppCommon.Util;
using KVMClient;
using UserPrivileges = Extio3.Types.UserPrivileges;

namespace AppCommon.ViewModels
{
   /// <summary>
   /// Adds decoder-specific state to the shared device settings base class. FriendlyName, the
   /// Ethernet interfaces, DateTimeViewModel, LatestSnapshot and flags such as IsDirty,
   /// HasInvalidSettings and InternalUpdate are used here but not declared here, so they come from
   /// the base class.
   /// </summary>
   public class MaevexDecoderSettingsViewModel : MaevexDeviceSettingsViewModel
   {
      #region Nested Types

      /// <summary>
      /// Each value is a distinct power of two, so several problems can be held at once by OR-ing
      /// them together. For example, an empty friendly name plus an empty stream address gives 0x1
      /// | 0x80 = 0x81. UpdateHasInvalidSettings rebuilds the whole set from scratch on each call.
      /// </summary>
      [Flags]
      public enum InvalidProperty
      {
         None = 0x0,
         FriendlyName_Empty = 0x1,
         FriendlyName_InvalidChar = 0x2,
         Network_InvalidStaticIpv4Address = 0x4,
         Network_InvalidStaticIpv4Gateway = 0x8,
         Network_InvalidStaticIpv4NetMask = 0x10,
         Network_AddressNotInSubnet = 0x20,
         DateTime_HasInvalidSettings = 0x40,
         Decoding_StreamAddress_Empty = 0x80,
         Decoding_CroppingLeft_Invalid = 0x100,
         Decoding_CroppingTop_Invalid = 0x200,
         Decoding_CroppingWidth_Invalid = 0x400,
         Decoding_CroppingHeight_Invalid = 0x800,
         Failsafe_NoValidFileSpecified = 0x1000,
         Decoding_StreamAddress_TooLong = 0x2000,
      }

      /// <summary>
      /// Uses the same bit-flag scheme as InvalidProperty. UpdateHasWarningSettings sets the single
      /// defined flag when IsNetworkSettingsDirty is true.
      /// </summary>
      [Flags]
      public enum WarningProperty
      {
         None = 0x0,
         Network_ChangeRequireReboot = 0x1,
      }

      #endregion

      #region Constructors

      /// <summary>
      /// Runs once per type, so every instance shares the same two lists. The video parameter list
      /// copies the items that UnitAccess.Instance.MaevexVideoParameters holds at first use of the
      /// type. Items added there later do not appear here.
      /// </summary>
      static MaevexDecoderSettingsViewModel()
      {
         // Lists every StreamingProtocol enum member, in the order Enum.GetValues returns them.
         availableStreamingProtocols = new ObservableCollection<StreamingProtocol>(Enum.GetValues(typeof(StreamingProtocol)) as StreamingProtocol[]);
         availableVideoParameters = new ObservableCollection<Maevex.Types.VideoParameters>(UnitAccess.Instance.MaevexVideoParameters);
      }

      /// <summary>
      /// Builds the per-instance choice lists and the two child view models. Only two output ports
      /// are offered, None and Hdmi, and ApplyAsync maps any port other than Hdmi to HDMI disabled.
      /// </summary>
      public MaevexDecoderSettingsViewModel()
      {
         this.availableOutputPorts = new ObservableCollection<DisplayOutputPort>
                                                                  {
                                                                     DisplayOutputPort.None,
                                                                     DisplayOutputPort.Hdmi,
                                                                  };
         this.availableDecodingSource = new ObservableCollection<string>()
                                                   {
                                                      "Manual",
                                                      "Custom"
                                                   };
         // Both child view models exist from construction, so ActivateViewModel, Synchronize and
         // Reset can use them without null checks.
         this.decodingSourcesViewModel = new DecodingSourcesViewModel();
         this.failSafeViewModel = new FailSafeViewModel();
      }
      #endregion

      #region Event Handlers

      /// <summary>
      /// ApplyAsync raises this with true when it starts and with false on each of its return
      /// paths, including the early returns for a missing context or missing privileges.
      /// </summary>
      public event EventHandler<WaitIndicatorRequestedEventArgs> WaitIndicatorRequested;

      #endregion

      #region Properties

      /// <summary>
      /// Setting a new state also recomputes CanStart and CanStop. Only Stopped allows a start, and
      /// only Connecting, Started or Starting allow a stop. Any other state, such as Stalled,
      /// leaves both false.
      /// </summary>
      public DecoderState State
      {
         get { return this.state; }
         set
         {
            if (value != this.state)
            {
               this.state = value;
               CanStart = (value == Maevex.Types.DecoderState.Stopped);
               CanStop = (value == Maevex.Types.DecoderState.Connecting ||
                         value == Maevex.Types.DecoderState.Started ||
                         value == Maevex.Types.DecoderState.Starting);
               SignalPropertyChanged("State");
               UpdateDirtiness();
            }
         }
      }

      /// <summary>
      /// Desired run state of Stream0. ApplyAsync turns it into StreamAction.Start or Stop.
      /// Synchronize sets it to true when the unit's action is Start or the decoder is already
      /// Connecting, Started or Starting.
      /// </summary>
      public bool EnableDecoding
      {
         get { return this.enableDecoding; }
         set
         {
            if (value != this.enableDecoding)
            {
               this.enableDecoding = value;
               SignalPropertyChanged("EnableDecoding");
               UpdateDirtiness();
            }
         }
      }

      /// <summary>
      /// Measured frame width of the incoming stream, not a setting. UnitSnapshotUpdateHandler sets
      /// it only while the stream is Started or Stalled, and DeactivateViewModel sets it back to 0.
      /// It is never sent on apply.
      /// </summary>
      public int DecodeStreamWidth
      {
         get { return this.decodeStreamWidth; }
         set
         {
            if (value != this.decodeStreamWidth)
            {
               this.decodeStreamWidth = value;
               SignalPropertyChanged("DecodeStreamWidth");
               UpdateDirtiness();
            }
         }
      }

      public int DecodeStreamHeight
      {
         get { return this.decodeStreamHeight; }
         set
         {
            if (value != this.decodeStreamHeight)
            {
               this.decodeStreamHeight = value;
               SignalPropertyChanged("DecodeStreamHeight");
               UpdateDirtiness();
            }
         }
      }

      /// <summary>
      /// Measured frame rate taken from the stream information. It follows the same update and
      /// clearing rules as DecodeStreamWidth.
      /// </summary>
      public double DecodeStreamFrameRate
      {
         get { return this.decodeStreamFrameRate; }
         set
         {
            if (value != this.decodeStreamFrameRate)
            {
               this.decodeStreamFrameRate = value;
               SignalPropertyChanged("DecodeStreamFrameRate");
               UpdateDirtiness();
            }
         }
      }

      /// <summary>
      /// Accepted values run from MinimumNetworkLatency to MaximumNetworkLatency (0 to 15000).
      /// These are public constants, and UpdateHasInvalidSettings does not check them.
      /// </summary>
      public int Latency
      {
         get { return this.latency; }
         set
         {
            if (value != this.latency)
            {
               this.latency = value;
               SignalPropertyChanged("Latency");
               UpdateDirtiness();
            }
         }
      }

      public int MaxLateness
      {
         get { return this.maxLateness; }
         set
         {
            if (value != this.maxLateness)
            {
               this.maxLateness = value;
               SignalPropertyChanged("MaxLateness");
               UpdateDirtiness();
            }
         }
      }

      public int RenderDelay
      {
         get { return this.renderDelay; }
         set
         {
            if (value != this.renderDelay)
            {
               this.renderDelay = value;
               SignalPropertyChanged("RenderDelay");
               UpdateDirtiness();
            }
         }
      }

      /// <summary>
      /// Turning the viewport on or off changes which cropping checks run, so this setter re-runs
      /// validation and warnings as well as the dirtiness check.
      /// </summary>
      public bool EnableViewport
      {
         get { return this.enableViewport; }
         set
         {
            if (value != this.enableViewport)
            {
               this.enableViewport = value;
               SignalPropertyChanged("EnableViewport");
               UpdateDirtiness();
               UpdateHasInvalidSettings();
               UpdateHasWarningSettings();
            }
         }
      }

      /// <summary>
      /// Like the other three viewport setters, this re-runs validation, because each of them can
      /// raise or clear one of the Decoding_Cropping flags.
      /// </summary>
      public int ViewportLeftSide
      {
         get { return this.viewportLeftSide; }
         set
         {
            if(value != this.viewportLeftSide)
            {
               this.viewportLeftSide = value;
               SignalPropertyChanged("ViewportLeftSide");
               UpdateDirtiness();
               UpdateHasInvalidSettings();
               UpdateHasWarningSettings();
            }
         }
      }

      public int ViewportTopSide
      {
         get { return this.viewportTopSide; }
         set
         {
            if (value != this.viewportTopSide)
            {
               this.viewportTopSide = value;
               SignalPropertyChanged("ViewportTopSide");
               UpdateDirtiness();
               UpdateHasInvalidSettings();
               UpdateHasWarningSettings();
            }
         }
      }

      /// <summary>
      /// Held as a width, while the unit stores a right edge. Synchronize computes Right - Left and
      /// ApplyAsync computes Left + Width. For example, Left 100 and Right 740 read as a width of
      /// 640.
      /// </summary>
      public int ViewportWidth
      {
         get { return this.viewportWidth; }
         set
         {
            if (value != this.viewportWidth)
            {
               this.viewportWidth = value;
               SignalPropertyChanged("ViewportWidth");
               UpdateDirtiness();
               UpdateHasInvalidSettings();
               UpdateHasWarningSettings();
            }
         }
      }

      /// <summary>
      /// Held as a height. It is converted to and from the unit's Bottom edge in the same way that
      /// the width is converted to and from Right.
      /// </summary>
      public int ViewportHeight
      {
         get { return this.viewportHeight; }
         set
         {
            if (value != this.viewportHeight)
            {
               this.viewportHeight = value;
               SignalPropertyChanged("ViewportHeight");
               UpdateDirtiness();
               UpdateHasInvalidSettings();
               UpdateHasWarningSettings();
            }
         }
      }

      /// <summary>
      /// Computed by SyncViewPortExceedsCurrentStream rather than entered by the user.
      /// AreSettingsDirty counts a true value as a pending decoding change.
      /// </summary>
      public bool ViewportExceedsCurrentStream
      {
         get { return this.viewportExceedsCurrentStream; }
         set
         {
            if (value != this.viewportExceedsCurrentStream)
            {
               this.viewportExceedsCurrentStream = value;
               SignalPropertyChanged("ViewportExceedsCurrentStream");
               UpdateDirtiness();
            }
         }
      }

      public StreamingProtocol StreamingProtocol
      {
         get { return this.streamingProtocol; }
         set
         {
            if (value != this.streamingProtocol)
            {
               this.streamingProtocol = value;
               SignalPropertyChanged("StreamingProtocol");
               UpdateDirtiness();
            }
         }
      }

      /// <summary>
      /// Returns the static list that the type constructor built, so every instance gets the same
      /// collection object.
      /// </summary>
      public ObservableCollection<StreamingProtocol> AvailableStreamingProtocols
      {
         get
         {
            return availableStreamingProtocols;
         }
      }

      public ObservableCollection<Maevex.Types.VideoParameters> AvailableVideoParameters
      {
         get
         {
            return availableVideoParameters;
         }
      }
      /// <summary>
      /// Used for the HDMI output. ApplyAsync writes it to the unit only when UseSpecificMode is on
      /// and the port in use is Hdmi. AreSettingsDirty still compares it with the unit in every
      /// case.
      /// </summary>
      public Maevex.Types.VideoParameters OutputVideoParameters
      {
         get {
            return outputVideoParameters;
         }
         set {
            if(value != outputVideoParameters)
            {
               outputVideoParameters = value;
               SignalPropertyChanged("OutputVideoParameters");
               UpdateDirtiness();
            }
         }
      }

      /// <summary>
      /// A change re-runs validation, because an empty, whitespace-only or over-long address marks
      /// the decoding settings invalid. It also affects the decoding-source comparison in
      /// AreSettingsDirty.
      /// </summary>
      public string StreamAddress
      {
         get { return this.streamAddress; }
         set
         {
            if (value != this.streamAddress)
            {
               this.streamAddress = value;
               SignalPropertyChanged("StreamAddress");
               UpdateDirtiness();
               UpdateHasInvalidSettings();
               UpdateHasWarningSettings();
            }
         }
      }

      /// <summary>
      /// Applied as HdmiDisplay.Enable, which is true only for Hdmi. The port also decides whether
      /// the base class compares local output settings.
      /// </summary>
      public DisplayOutputPort DisplayOutputPortInUse
      {
         get { return this.displayOutputPortInUse; }
         set
         {
            if (value != this.displayOutputPortInUse)
            {
               this.displayOutputPortInUse = value;
               SignalPropertyChanged("DisplayOutputPortInUse");
               UpdateDirtiness();
            }
         }
      }

      public ObservableCollection<DisplayOutputPort> AvailableOutputPorts
      {
         get
         {
            return this.availableOutputPorts;
         }
      }

      /// <summary>
      /// These are fixed display labels for the source choice and are separate from the
      /// DecodingSourceViewModel entries held in DecodingSourcesViewModel.
      /// </summary>
      public ObservableCollection<string> AvailableDecodingSources
      {
         get
         {
            return this.availableDecodingSource;
         }

      }

      /// <summary>
      /// Links StreamAddress to one entry of DecodingSourcesViewModel.Sources. A null value is
      /// ignored and leaves the current match unchanged.
      /// </summary>
      public DecodingSourceViewModel MatchingDecodingSource
      {
         get
         {
            return this.matchingDecodingSource;
         }
         set
         {
            if (value!=this.matchingDecodingSource)
            {
               // Despite its name, oldMatch holds the incoming value.
               DecodingSourceViewModel oldMatch = value;
               if(oldMatch!=null)
               {
                  this.matchingDecodingSource = value;
                  // A Manual entry takes the current StreamAddress into itself. Any other source
                  // type pushes its own address into StreamAddress, which in turn re-runs
                  // validation and dirtiness through that property's setter.
                  if (oldMatch.SourceType == DecodingSourceType.Manual)
                  {
                     this.matchingDecodingSource.StreamAddress = this.StreamAddress;
                  }
                  else
                  {
                     this.StreamAddress = this.matchingDecodingSource.StreamAddress;
                  }
                  SignalPropertyChanged("MatchingDecodingSource");
                  UpdateDirtiness();
               }
            }
         }
      }

      /// <summary>
      /// Created once in the constructor. ActivateViewModel, Synchronize, Reset and ApplyAsync use
      /// it for the enable flag, the delay and the file handling.
      /// </summary>
      public FailSafeViewModel FailSafeViewModel
      {
         get { return this.failSafeViewModel; }
      }

      public DecodingSourcesViewModel DecodingSourcesViewModel
      {
         get { return this.decodingSourcesViewModel; }
      }

      /// <summary>
      /// Written by AreSettingsDirty when it is asked to update flags. The setter does not call
      /// UpdateDirtiness, so setting it does not start the comparison that produced it.
      /// </summary>
      public bool IsDecodingDirty
      {
         get { return this.isDecodingDirty; }
         set
         {
            if (value != this.isDecodingDirty)
            {
               this.isDecodingDirty = value;
               SignalPropertyChanged("IsDecodingDirty");
            }
         }
      }

      public bool IsFailsafeDirty
      {
         get { return this.isFailsafeDirty; }
         set
         {
            if (value != this.isFailsafeDirty)
            {
               this.isFailsafeDirty = value;
               SignalPropertyChanged("IsFailsafeDirty");
            }
         }
      }

      /// <summary>
      /// Only UpdateHasInvalidSettings writes this, and it writes the complete flag set each time.
      /// HasInvalidSettings is true whenever the set is non-empty.
      /// </summary>
      public InvalidProperty InvalidProperties 
      {   
         get { return this.invalidProperties; }   
         private set
         {
            if (this.invalidProperties != value)
            {
               this.invalidProperties = value;
               SignalPropertyChanged("InvalidProperties");
            }
         }
      }

      public WarningProperty WarningProperties
      {
         get { return this.warningProperties; }
         private set
         {
            if (this.warningProperties != value)
            {
               this.warningProperties = value;
               SignalPropertyChanged("WarningProperties");
            }
         }
      }

      /// <summary>
      /// Covers only the stream-address and viewport checks. For example, an empty friendly name
      /// alone leaves this false while HasInvalidSettings is true.
      /// </summary>
      public bool HasDecodingInvalidSettings
      {
         get { return this.hasDecodingInvalidProperties; }
         set
         {
            if(value != this.hasDecodingInvalidProperties)
            {
               this.hasDecodingInvalidProperties = value;
               SignalPropertyChanged("HasDecodingInvalidSettings");
            }
         }
      }

      /// <summary>
      /// Changes here raise change notification only. They do not trigger a dirtiness check.
      /// </summary>
      public string MasterFriendlyName
      {
         get
         {
            return this.masterFriendlyName;
         }
         set
         {
            if (value != this.masterFriendlyName)
            {
               this.masterFriendlyName = value;
               SignalPropertyChanged("MasterFriendlyName");
            }
         }
      }

      /// <summary>
      /// This and the other Modify flags below each notify and then re-run UpdateDirtiness when
      /// they change.
      /// </summary>
      public bool ModifyDecoding
      {
         get
         {
            return this.modifyDecoding;
         }
         set
         {
            if(value != this.modifyDecoding)
            {
               this.modifyDecoding = value;
               SignalPropertyChanged("ModifyDecoding");
               UpdateDirtiness();
            }
         }
      }

      public bool ModifyNetwork
      {
         get
         {
            return this.modifyNetwork;
         }
         set
         {
            if (value != this.modifyNetwork)
            {
               this.modifyNetwork = value;
               SignalPropertyChanged("ModifyNetwork");
               UpdateDirtiness();
            }
         }
      }

      public bool ModifyLocalOutput
      {
         get
         {
            return this.modifyLocalOutput;
         }
         set
         {
            if (value != this.modifyLocalOutput)
            {
               this.modifyLocalOutput = value;
               SignalPropertyChanged("ModifyLocalOutput");
               UpdateDirtiness();
            }
         }
      }

      public bool ModifyRS232
      {
         get
         {
            return this.modifyRS232;
         }
         set
         {
            if (value != this.modifyRS232)
            {
               this.modifyRS232 = value;
               SignalPropertyChanged("ModifyRS232");
               UpdateDirtiness();
            }
         }
      }

      public bool ModifyDateTime
      {
         get
         {
            return this.modifyDateTime;
         }
         set
         {
            if (value != this.modifyDateTime)
            {
               this.modifyDateTime = value;
               SignalPropertyChanged("ModifyDateTime");
               UpdateDirtiness();
            }
         }
      }

      public bool ModifyFailsafe
      {
         get
         {
            return this.modifyFailsafe;
         }
         set
         {
            if (value != this.modifyFailsafe)
            {
               this.modifyFailsafe = value;
               SignalPropertyChanged("ModifyFailsafe");
               UpdateDirtiness();
            }
         }
      }

      /// <summary>
      /// Changing it triggers a dirtiness check. It is not part of the fields that ApplyAsync sets
      /// directly.
      /// </summary>
      public bool EnableDhcp
      {
         get
         {
            return this.enableDHCP;
         }
         set
         {
            if (value != this.enableDHCP)
            {
               this.enableDHCP = value;
               SignalPropertyChanged("EnableDhcp");
               UpdateDirtiness();
            }
         }
      }
      

      /// <summary>
      /// Unlike the per-group dirty flags, a change here also refreshes the main window's action
      /// states through UpdateMainWindowActionStates.
      /// </summary>
      public bool IsMultiDirty
      {
         get
         {
            return this.isMultiDirty;
         }
         set
         {
            if (value != this.isMultiDirty)
            {
               this.isMultiDirty = value;
               SignalPropertyChanged("IsMultiDirty");
               UpdateMainWindowActionStates();
            }
         }
      }

      /// <summary>
      /// This and the other IsMulti flags can be set only by this class or by derived classes, and
      /// they only raise change notification.
      /// </summary>
      public bool IsMultiDecodingDirty
      {
         get
         {
            return this.isMultiDecodingDirty;
         }
         protected set
         {
            if (this.isMultiDecodingDirty != value)
            {
               this.isMultiDecodingDirty = value;
               SignalPropertyChanged("IsMultiDecodingDirty");
            }
         }
      }

      public bool IsMultiLocalOutputDirty
      {
         get
         {
            return this.isMultiLocalOutputDirty;
         }
         protected set
         {
            if (this.isMultiLocalOutputDirty != value)
            {
               this.isMultiLocalOutputDirty = value;
               SignalPropertyChanged("IsMultiLocalOutputDirty");
            }
         }
      }

      public bool IsMultiNetworkDirty
      {
         get
         {
            return this.isMultiNetworkDirty;
         }
         protected set
         {
            if (this.isMultiNetworkDirty != value)
            {
               this.isMultiNetworkDirty = value;
               SignalPropertyChanged("IsMultiNetworkDirty");
            }
         }
      }

      public bool IsMultiRS232Dirty
      {
         get
         {
            return this.isMultiRS232Dirty;
         }
         protected set
         {
            if (this.isMultiRS232Dirty != value)
            {
               this.isMultiRS232Dirty = value;
               SignalPropertyChanged("IsMultiRS232Dirty");
            }
         }
      }

      public bool IsMultiDateTimeDirty
      {
         get
         {
            return this.isMultiDateTimeDirty;
         }
         protected set
         {
            if (this.isMultiDateTimeDirty != value)
            {
               this.isMultiDateTimeDirty = value;
               SignalPropertyChanged("IsMultiDateTimeDirty");
            }
         }
      }

      public bool IsMultiFailsafeDirty
      {
         get
         {
            return this.isMultiFailsafeDirty;
         }
         protected set
         {
            if (this.isMultiFailsafeDirty != value)
            {
               this.isMultiFailsafeDirty = value;
               SignalPropertyChanged("IsMultiFailsafeDirty");
            }
         }
      }

      public bool HasMultiFailsafeInvalidSettings
      {
         get
         {
            return this.hasMultiFailsafeInvalidSettings;
         }
         protected set
         {
            if (this.hasMultiFailsafeInvalidSettings != value)
            {
               this.hasMultiFailsafeInvalidSettings = value;
               SignalPropertyChanged("HasMultiFailsafeInvalidSettings");
            }
         }
      }

      /// <summary>
      /// Also refreshes the main window's action states when it changes, as IsMultiDirty does.
      /// </summary>
      public bool HasMultiInvalidSettings
      {
         get
         {
            return this.hasMultiInvalidSettings;
         }
         protected set
         {
            if (this.hasMultiInvalidSettings != value)
            {
               this.hasMultiInvalidSettings = value;
               SignalPropertyChanged("HasMultiInvalidSettings");
               UpdateMainWindowActionStates();
            }
         }
      }
      
      #endregion

      #region Public Methods
      /// <summary>
      /// Expected to run before Synchronize. It stores the snapshot, subscribes to updates for that
      /// unit's Uuid and activates both child view models. Setting MonitoringStarted lets
      /// DeactivateViewModel know it has work to undo.
      /// </summary>
      public override void ActivateViewModel(UnitSnapshot initialSnapshot, IMainWindowControl windowControl, bool updateActionStates = true)
      {
         base.ActivateViewModel(initialSnapshot, windowControl, updateActionStates);
         this.LatestSnapshot = initialSnapshot;
         // From this point UnitSnapshotUpdateHandler receives further snapshots for this unit,
         // keyed by the Uuid of the initial snapshot.
         UnitDistributionCenter.Instance.RegisterUpdate(this.LatestSnapshot.Uuid, this.UnitSnapshotUpdateHandler);
         this.DecodingSourcesViewModel.ActivateViewModel();
         this.FailSafeViewModel.ActivateViewModel(initialSnapshot);
         // Any add to or removal from the source list re-matches StreamAddress against the
         // sources.
         this.DecodingSourcesViewModel.Sources.CollectionChanged += DecodingSources_CollectionChanged;
         this.MonitoringStarted = true;
         UpdateMainWindowActionStates();
      }

      /// <summary>
      /// Undoes ActivateViewModel only if monitoring was started. It unregisters with the same Uuid
      /// that was used to register, which is taken from LatestSnapshot.
      /// </summary>
      public override void DeactivateViewModel()
      {
         if (this.MonitoringStarted)
         {
            UnitDistributionCenter.Instance.UnregisterUpdate(this.LatestSnapshot.Uuid, this.UnitSnapshotUpdateHandler);
            this.DecodingSourcesViewModel.Sources.CollectionChanged -= DecodingSources_CollectionChanged;
            this.DecodingSourcesViewModel.DeactivateViewModel();
            this.FailSafeViewModel.DeactivateViewModel();
            // Sets the measured stream figures back to zero. Their setters call UpdateDirtiness,
            // which runs against the snapshot that is still held.
            this.DecodeStreamWidth = 0;
            this.DecodeStreamHeight = 0;
            this.DecodeStreamFrameRate = 0;
            base.DeactivateViewModel();
         }
      }

      /// <summary>
      /// Copies the latest snapshot's settings into the properties. While InternalUpdate is true,
      /// each setter's UpdateDirtiness returns immediately, so a single comparison runs at the end
      /// instead of one for each property.
      /// </summary>
      public override void Synchronize()
      {
         base.Synchronize();
         this.InternalUpdate = true;
         // With no snapshot, or a context of another type, the copy is skipped, but the handler
         // call and the final dirtiness update still run.
         ContextData data = this.LatestSnapshot?.Context as ContextData;
         if(data!=null)
         {
            DecoderSettingsData settings = data.Settings as DecoderSettingsData;
            DecoderInfoData info = data.Info as DecoderInfoData;
            // The handler is removed before being added, so repeated synchronizations keep a
            // single subscription on FailSafeViewModel, which Reset then removes.
            this.FailSafeViewModel.SettingsChanged -= this.SettingsChangedHandler;
            this.FailSafeViewModel.SettingsChanged += this.SettingsChangedHandler;
            // Only Stream0 is mirrored. Every stream setting below is read from that entry.
            this.Latency = settings.StreamDataByStreamId[DecodeStreamId.Stream0].Latency;
            this.MaxLateness = settings.StreamDataByStreamId[DecodeStreamId.Stream0].MaxLateness;
            this.RenderDelay = settings.StreamDataByStreamId[DecodeStreamId.Stream0].RenderDelay;
            this.EnableViewport = settings.StreamDataByStreamId[DecodeStreamId.Stream0].EnableViewport;
            this.ViewportLeftSide = settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Left;
            this.ViewportTopSide = settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Top;
            // Converts the unit's edges into a size. For example, Left 0 and Right 1920 give a
            // width of 1920.
            this.ViewportWidth = settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Right - settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Left;
            this.ViewportHeight = settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Bottom - settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Top;
            this.StreamingProtocol = settings.StreamDataByStreamId[DecodeStreamId.Stream0].StreamingProtocol;
            this.OutputVideoParameters = settings.HdmiDisplay.VideoParameters;
            this.StreamAddress = settings.StreamDataByStreamId[DecodeStreamId.Stream0].StreamAddress;
            // Runs after the decoding fields and before EnableDecoding, so the failsafe child
            // reflects the same snapshot.
            this.FailSafeViewModel.Synchronize();
            // Treats decoding as on when Start has been requested or the decoder is already
            // connecting or running. AreSettingsDirty uses the same rule, so an unchanged value
            // does not count as dirty.
            this.EnableDecoding = (settings.ActionByStreamId[DecodeStreamId.Stream0] == StreamAction.Start) ||
                                  (info.State == DecoderState.Connecting || info.State == DecoderState.Started || info.State == DecoderState.Starting);
            // Maps the unit's HDMI enable flag onto the two-entry port choice.
            this.DisplayOutputPortInUse = settings.HdmiDisplay.Enable ? DisplayOutputPort.Hdmi : DisplayOutputPort.None;
            // Runs after all viewport fields have been set, so the bounds check sees the new
            // geometry.
            SyncViewPortExceedsCurrentStream();
            SyncMatchingDecodingSource();
         }
         // Passes LatestSnapshot back through the update handler. Its settings compare equal to
         // themselves, so the handler's first branch accepts the snapshot and refreshes State, the
         // stream figures, the children and accessibility.
         UnitSnapshotUpdateHandler(this.LatestSnapshot, UnitSnapshotProgressType.Progress);
         // Clears the suppression before UpdateDirtiness so that the final comparison actually
         // runs.
         this.InternalUpdate = false;
         this.SynchronizationDone = true;
         UpdateDirtiness();
      }

      /// <summary>
      /// Undoes what Synchronize set up, but only after a synchronization has completed. It unhooks
      /// SettingsChangedHandler from both Ethernet interfaces and from the failsafe child before
      /// resetting them.
      /// </summary>
      public override void Reset()
      {
         base.Reset();
         if (this.SynchronizationDone)
         {
            this.EthernetInterface1.SettingsChanged -= this.SettingsChangedHandler;
            this.EthernetInterface1.Reset();
            this.EthernetInterface2.SettingsChanged -= this.SettingsChangedHandler;
            this.EthernetInterface2.Reset();
            this.FriendlyName = string.Empty;
            this.FailSafeViewModel.SettingsChanged -= this.SettingsChangedHandler;
            this.FailSafeViewModel.Reset();

            IsMultiUnitMaster = false;
            this.SynchronizationDone = false;
            this.ApplyInProgress = false;
         }
      }

      /// <summary>
      /// Builds the new unit settings from a deep clone of the current context settings. Only the
      /// fields listed below are overwritten, so other settings keep the unit's values. Failures
      /// are returned as a ResultCollection rather than thrown. It finishes with Synchronize so the
      /// view shows what the unit now reports.
      /// </summary>
      public override async Task<ResultCollection> ApplyAsync()
      {
         this.ApplyInProgress = true;
         MaevexController devCtrlr = UnitAccess.Instance.MaevexController;
         // Read before the context check so that the later privilege test can return
         // InvalidCredentials together with the unit's Uuid.
         UserPrivileges privileges = LatestSnapshot.UserPrivileges;
         WaitIndicatorRequested?.Invoke(this, new WaitIndicatorRequestedEventArgs(true));
         // An early return here, or for missing privileges below, dismisses the wait indicator
         // before returning.
         if (!(this.LatestSnapshot.Context is ContextData context))
         {
            WaitIndicatorRequested?.Invoke(this, new WaitIndicatorRequestedEventArgs(false));
            this.ApplyInProgress = false;
            return new ResultCollection(new Result(ResultValue.InvalidInput, ResultSource.Configurator));
         }

         // A missing privileges object is treated the same way as one that lacks CanDoBasicEdit.
         if (privileges == null || (privileges != null && !privileges.CanDoBasicEdit))
         {
            WaitIndicatorRequested?.Invoke(this, new WaitIndicatorRequestedEventArgs(false));
            ApplyInProgress = false;
            return new ResultCollection(new Result(ResultValue.InvalidCredentials, ResultSource.Configurator, this.LatestSnapshot.Uuid));
         }


         // A clone is edited so that LatestSnapshot's settings stay as they are until a new
         // snapshot arrives.
         DecoderSettingsData unitSettings = context.Settings.DeepClone() as DecoderSettingsData;
         // Lets the base class write its shared fields, such as name, network and date and time,
         // before the decoder-specific values are copied.
         SetSettingsWithViewModel(unitSettings, this.DisplayOutputPortInUse != DisplayOutputPort.None, true, false);

         unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].Latency = this.Latency;
         unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].MaxLateness = this.MaxLateness;
         unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].RenderDelay = this.RenderDelay;
         unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].EnableViewport = this.EnableViewport;
         // With the viewport disabled, the unit's previous edges are kept as they are and only the
         // enable flag changes.
         if (this.EnableViewport)
         {
            unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Left = this.ViewportLeftSide;
            unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Top = this.ViewportTopSide;
            // Converts the size back into edges. For example, Left 100 with Width 640 gives Right
            // 740.
            unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Right = this.ViewportLeftSide + this.ViewportWidth; 
            unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Bottom = this.ViewportTopSide + this.ViewportHeight;
         }
         unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].StreamingProtocol = this.StreamingProtocol;
         unitSettings.StreamDataByStreamId[DecodeStreamId.Stream0].StreamAddress = this.StreamAddress;
         // Video parameters are sent only for a specific-mode HDMI output. Otherwise the cloned
         // value from the unit is kept.
         if (this.UseSpecificMode && this.DisplayOutputPortInUse == DisplayOutputPort.Hdmi)
         {
            unitSettings.HdmiDisplay.VideoParameters = this.OutputVideoParameters;
         }
         unitSettings.EnableFailsafe = this.FailSafeViewModel.Enable;
         unitSettings.FailsafeDelay = this.FailSafeViewModel.Delay;
         unitSettings.HdmiDisplay.Enable = this.DisplayOutputPortInUse == DisplayOutputPort.Hdmi;
         // The desired run state travels as the Stream0 action, not as a separate enable field.
         unitSettings.ActionByStreamId[DecodeStreamId.Stream0] = this.EnableDecoding ? Maevex.Types.StreamAction.Start : Maevex.Types.StreamAction.Stop;

         Tuple<ResultCollection, UnitSnapshot> decoderResult = null;
         ResultCollection result;
         try
         {
            // Returns both a result collection and a snapshot. Only the results are used here, and
            // the new state comes in later through the snapshot subscription.
            decoderResult = await devCtrlr.SetSettingsAsync(Uuid, this.CurrentUri, unitSettings);
            result = decoderResult.Item1;
         }
         catch (WebException exc)
         {
            // Maps HTTP 401 and 403 to InvalidCredentials and 408 to RequestTimeout. Every other
            // status, and a failure with no HTTP response at all, becomes
            // NetworkCommunicationError.
            HttpWebResponse resp = exc.Response as HttpWebResponse;
            if (resp != null)
            {
               if (resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden)
               {
                  result = new ResultCollection(new Result(ResultValue.InvalidCredentials, ResultSource.Configurator, exc.ToString()));
               }
               else if(resp.StatusCode == HttpStatusCode.RequestTimeout)
               {
                  result = new ResultCollection(new Result(ResultValue.RequestTimeout, ResultSource.Configurator, exc.ToString()));
               }
               else
               {
                  result = new ResultCollection(new Result(ResultValue.NetworkCommunicationError, ResultSource.Configurator, exc.ToString()));
               }
            }
            else
            {
               result = new ResultCollection(new Result(ResultValue.NetworkCommunicationError, ResultSource.Configurator, exc.ToString()));
            }
         }
         catch(Exception exc)
         {
            result = new ResultCollection(new Result(ResultValue.ErrorUnknown, ResultSource.Configurator, exc.ToString()));
         }

         bool isDecoderAttemptingToConnect = false;
         // Handles the case where every failure came from the network source. If each network
         // result is a LowLevelResult reporting DecodingStreamConnecting, the decoder counts as
         // still connecting. The first network result of any other kind sets the flag back to
         // false and ends the loop.
         if (result.IsFailurePresent() && result.FilterOut(ResultSource.Network).IsCompleteSuccess())
         {
            foreach (Result res in result.Filter(ResultSource.Network))
            {
               if (res.Source == ResultSource.Network)
               {
                  LowLevelResult llr = res as LowLevelResult; 
                  if (llr != null && llr.Error == LowLevelErrorCode.DecodingStreamConnecting)
                  {
                     isDecoderAttemptingToConnect = true;
                  }
                  else
                  {
                     isDecoderAttemptingToConnect = false;
                     break;
                  }
               }
            }
         }

         // Both follow-up steps receive the same result collection from the settings call, and
         // they run before the view is resynchronized.
         await FailSafeViewModel.ProcessFailsafeFileAsync(devCtrlr, result);
         await DateTimeViewModel.ProcessTimeAdjustAsync(devCtrlr, result);

         // Resynchronizing sets EnableDecoding from the old snapshot, so the next step overwrites
         // it with the requested action whenever the apply succeeded or is still connecting.
         this.Synchronize();
         if (isDecoderAttemptingToConnect || result.IsCompleteSuccess())
         {
            this.EnableDecoding = (unitSettings.ActionByStreamId[DecodeStreamId.Stream0] == StreamAction.Start);
         }
         WaitIndicatorRequested?.Invoke(this, new WaitIndicatorRequestedEventArgs(false));
         ApplyInProgress = false;
         return result;
      }

      /// <summary>
      /// Sets ViewportExceedsCurrentStream only while the decoder is Started, because only then is
      /// a frame size known. In any other state the flag is cleared.
      /// </summary>
      public void SyncViewPortExceedsCurrentStream()
      {
         DecoderInfoData info = (this.LatestSnapshot.Context as ContextData).Info as DecoderInfoData;
         bool viewportExceedsCurrentStream = false;
         if (info.State == DecoderState.Started)
         {
            Size size = info.InfoByStreamId[Maevex.Types.DecodeStreamId.Stream0].Information.FrameSize;
            // For example, with a 1280x720 frame, a viewport at left 700 with width 640 reaches
            // 1340, which exceeds 1280. Any negative left or top edge also counts as exceeding.
            viewportExceedsCurrentStream = this.ViewportLeftSide < 0 ||
                                             this.ViewportTopSide < 0 ||
                                             this.ViewportLeftSide + this.ViewportWidth > size.Width ||
                                             this.ViewportTopSide + this.ViewportHeight > size.Height;
         }
         this.ViewportExceedsCurrentStream = viewportExceedsCurrentStream;
      }

      /// <summary>
      /// Picks the first source whose address equals StreamAddress, using ordinal string equality.
      /// If none matches, the Manual source takes the address and becomes the match. If there is no
      /// Manual source, the previous match stays.
      /// </summary>
      public void SyncMatchingDecodingSource()
      {
         bool found = false;
         foreach (DecodingSourceViewModel source in this.DecodingSourcesViewModel.Sources)
         {
            found = (source.StreamAddress == this.StreamAddress);
            if(found)
            {
               this.MatchingDecodingSource = source;
               break;
            }
         }

         // Assigning the Manual source also passes through the MatchingDecodingSource setter,
         // which copies StreamAddress into it once more.
         if(!found)
         {
            DecodingSourceViewModel manual = this.DecodingSourcesViewModel.Sources.FirstOrDefault(item => item.SourceType == DecodingSourceType.Manual);
            if(manual != null)
            {
               manual.StreamAddress = this.StreamAddress;
               this.MatchingDecodingSource = manual;
            }
         }
      }

      /// <summary>
      /// Adopts the snapshot that UnitSnapshotUpdateHandler held back while local edits were
      /// pending. It does nothing when no snapshot is pending. With synchronize false, only the
      /// snapshot references are updated and the visible values stay as they are.
      /// </summary>
      public void UpdateExternalChanges(bool synchronize)
      {
         if (this.PendingNewSnapshot != null)
         {
            this.LatestSnapshot = this.PendingNewSnapshot;
            this.DateTimeViewModel.UpdateSnapshot(this.LatestSnapshot);
            this.FailSafeViewModel.UpdateSnapshot(this.LatestSnapshot);
            if (synchronize)
            {
               this.Synchronize();
            }
         }
      }
      #endregion

      #region Protected Internal Methods

      /// <summary>
      /// Runs ApplyAsync for the command path. The returned results are not used here.
      /// </summary>
      protected override async Task ExecuteApply()
      {
         await this.ApplyAsync();
      }

      protected override async Task ExecuteReboot()
      {
         await System.Threading.Tasks.Task.Delay(0);
      }

      /// <summary>
      /// Decides whether an incoming snapshot replaces the current state. Matching settings, or a
      /// failed update, are accepted directly. A Progress update is accepted and synchronized when
      /// there are no local edits; otherwise it is held back and the user is prompted.
      /// </summary>
      protected override void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
      {
         if (snapshot == null)
         {
            return;
         }

         // The settings of the current and the incoming snapshot are compared below to tell
         // whether the unit's settings changed.
         DecoderSettingsData formerSettingsData = (this.LatestSnapshot?.Context as ContextData).Settings as DecoderSettingsData;
         DecoderSettingsData newSettingsData = (snapshot?.Context as ContextData).Settings as DecoderSettingsData;

         // Compares the current view values with LatestSnapshot's settings without touching any
         // dirty flags. The result decides whether the new settings can be taken without asking
         // the user.
         bool settingsAreDirty = this.AreSettingsDirty(snapshot, false);

         if (newSettingsData == formerSettingsData || progressType == UnitSnapshotProgressType.Failed)
         {
            // NOTE: There is a case that this 'UnitSnapshotUpdateHandler' is called just two times successively  
            //       after the synchronization is called in 'Activate' method. 
            //       If this is the case, the second one always has to be honored. 

            // Accept the change;
            this.LatestSnapshot = snapshot;
            base.UnitSnapshotUpdateHandler(snapshot, progressType);
         }
         else if (progressType == UnitSnapshotProgressType.Progress)
         {
            // Accepts the change when nothing differs from the held settings, or when the view
            // model is not marked dirty and the unit's settings have changed.
            if (settingsAreDirty == false ||
               (this.IsDirty == false && formerSettingsData != newSettingsData))
            {
               /* NOTE: 
                  We have new change from QUALETRO. 
                  In this case the settings from QUALETRO is accepted without prompt. 
                  Update LatestSnapshot (retains the most recent synchronized state )
               */
               this.LatestSnapshot = snapshot;
               base.UnitSnapshotUpdateHandler(snapshot, progressType);

               this.DateTimeViewModel?.UpdateSnapshot(snapshot);
               this.FailSafeViewModel?.UpdateSnapshot(snapshot);

               this.Synchronize();
               this.NotifyUserSettingsChanged();

            }
            else
            {
               // This view model will be updated when the user wants so, through the 'UpdateExternalChanges' call (we are not synchronizing here).
               this.PendingNewSnapshot = snapshot;
               this.PromptUserSettingsChanged();
            }
         }

         // Taken from LatestSnapshot, so while a snapshot is pending, the address of the
         // previously accepted one is still used.
         this.CurrentUri = this.LatestSnapshot.UnitUri;
         if (snapshot.Context is ContextData contextData)
         {
            DecoderInfoData info = contextData.Info as DecoderInfoData;
            if (info != null)
            {
               // State comes from the incoming snapshot even when its settings are held back, so
               // CanStart and CanStop follow the live decoder.
               this.State = info.State;
            }
            DecodeStreamInfoPair streamInfo = info.InfoByStreamId[Maevex.Types.DecodeStreamId.Stream0];
            // Frame size and rate are read only while the stream is Started or Stalled. In other
            // states the last values stay.
            if (streamInfo.State.State == DecoderState.Started || streamInfo.State.State == DecoderState.Stalled)
            {
               this.DecodeStreamWidth = streamInfo.Information.FrameSize.Width;
               this.DecodeStreamHeight = streamInfo.Information.FrameSize.Height;
               this.DecodeStreamFrameRate = streamInfo.Information.FrameRate;
            }
         }
         this.DateTimeViewModel.UpdateSnapshot(this.LatestSnapshot);
         this.FailSafeViewModel.UpdateSnapshot(this.LatestSnapshot);
         UpdateDirtiness();
         UpdateAccessibility(this.LatestSnapshot.IsPresent, this.LatestSnapshot.Responsiveness);
      }

      /// <summary>
      /// Computes the dirty state for each group: base, decoding, local output and failsafe. View
      /// values are compared with LatestSnapshot's settings, and the snapshot argument is only
      /// null-checked and passed on to the base and failsafe checks. The group flags are written
      /// only when updateDirtyFlags is true.
      /// </summary>
      protected bool AreSettingsDirty(UnitSnapshot snapshot, bool updateDirtyFlags)
      {
         if (snapshot == null || snapshot.Context == null)
         {
            return false;
         }

         ContextData contextData = this.LatestSnapshot.Context as ContextData;
         DecoderSettingsData settings = contextData.Settings as DecoderSettingsData;
         DecoderInfoData info = contextData.Info as DecoderInfoData;

         bool derivedIsDirty = false, localOutputIsDirty = false, derivedIsDecodingDirty = false, derivedIsFailsafeDirty = false;
         derivedIsDirty = this.AreBaseSettingsDirty(snapshot, updateDirtyFlags, this.DisplayOutputPortInUse != DisplayOutputPort.None, true);
         // Uses the same on/off rule as Synchronize. Each decoding check after this one runs only
         // while nothing dirty has been found yet.
         derivedIsDecodingDirty |= this.EnableDecoding != ((settings.ActionByStreamId[DecodeStreamId.Stream0] == StreamAction.Start) ||
                                                           (info.State == DecoderState.Connecting || info.State == DecoderState.Started || info.State == DecoderState.Starting));
         // A StreamAddress that has drifted from the matched source's address also counts as a
         // decoding change.
         if (!derivedIsDecodingDirty && this.MatchingDecodingSource != null)
         {
            derivedIsDecodingDirty = this.StreamAddress != this.MatchingDecodingSource.StreamAddress;
         }
         if (!derivedIsDecodingDirty)
         {
            derivedIsDecodingDirty = (this.Latency != settings.StreamDataByStreamId[DecodeStreamId.Stream0].Latency ||
                                      this.MaxLateness != settings.StreamDataByStreamId[DecodeStreamId.Stream0].MaxLateness ||
                                      this.RenderDelay != settings.StreamDataByStreamId[DecodeStreamId.Stream0].RenderDelay);
         }
         if (!derivedIsDecodingDirty)
         {
            derivedIsDecodingDirty |= (this.EnableViewport != settings.StreamDataByStreamId[DecodeStreamId.Stream0].EnableViewport);
            // Viewport edges are compared only while the viewport is enabled, so edits made while
            // it is off do not count.
            if (this.EnableViewport)
            {
               derivedIsDecodingDirty |= (this.ViewportLeftSide != settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Left ||
                                          this.ViewportTopSide != settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Top ||
                                          this.ViewportWidth != settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Right - settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Left ||
                                          this.ViewportHeight != settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Bottom - settings.StreamDataByStreamId[DecodeStreamId.Stream0].Viewport.Top);
            }
         }
         if (!derivedIsDecodingDirty)
         {
            derivedIsDecodingDirty |= this.StreamingProtocol != settings.StreamDataByStreamId[DecodeStreamId.Stream0].StreamingProtocol ||
                                      this.StreamAddress != settings.StreamDataByStreamId[DecodeStreamId.Stream0].StreamAddress;
         }
         // Has a side effect: it refreshes ViewportExceedsCurrentStream, and a viewport outside
         // the running stream marks the decoding settings dirty.
         if (!derivedIsDecodingDirty)
         {
            this.SyncViewPortExceedsCurrentStream();
            derivedIsDecodingDirty = this.ViewportExceedsCurrentStream;
         }
         // The local output is dirty when the chosen port disagrees with the unit's HDMI enable
         // flag, or, failing that, when the video parameters differ.
         if (settings.HdmiDisplay.Enable)
         {
            localOutputIsDirty = (this.DisplayOutputPortInUse != DisplayOutputPort.Hdmi);
         }
         else
         {
            localOutputIsDirty = (this.DisplayOutputPortInUse != DisplayOutputPort.None);
         }
         if (!localOutputIsDirty)
         {
            localOutputIsDirty = this.OutputVideoParameters != settings.HdmiDisplay.VideoParameters;
         }

         // The failsafe child does its own comparison against the given snapshot.
         derivedIsFailsafeDirty = this.FailSafeViewModel.AreSettingsDirty(snapshot);
         if (updateDirtyFlags)
         {
            this.IsDecodingDirty = derivedIsDecodingDirty;
            // Combined with OR, so once this method has set IsLocalOutputDirty it does not clear
            // it.
            this.IsLocalOutputDirty |= localOutputIsDirty;
            // The failsafe group is marked dirty only when the child reports that it can apply.
            // The return value below still counts failsafe differences regardless of CanApply.
            this.IsFailsafeDirty = derivedIsFailsafeDirty && FailSafeViewModel.CanApply;
            this.IsDirty = (derivedIsDirty || this.IsDecodingDirty || this.IsFailsafeDirty ||
                           localOutputIsDirty);
         }

         return (derivedIsDirty || derivedIsDecodingDirty || derivedIsFailsafeDirty || localOutputIsDirty);
      }

      /// <summary>
      /// Skipped while Synchronize has InternalUpdate set, before any snapshot exists, and when the
      /// context is not ContextData. Otherwise it refreshes every group flag and IsDirty.
      /// </summary>
      protected override void UpdateDirtiness()
      {
         if (this.InternalUpdate ||
            (this.LatestSnapshot == null))
         {
            return;
         }
         if (this.LatestSnapshot.Context is ContextData contextData)
         {
            this.IsDirty = this.AreSettingsDirty(this.LatestSnapshot, true);
         }
      }

      /// <summary>
      /// Rebuilds the full set of invalid flags from the current values. It covers name, stream
      /// address, viewport, static IPv4, date and time, and failsafe. HasDecodingInvalidSettings
      /// tracks only the address and viewport checks.
      /// </summary>
      protected override void UpdateHasInvalidSettings()
      {
         InvalidProperty invalidProperties = InvalidProperty.None;
         bool derivedHasDecodingInvalidSettings = false;
         // A name is rejected when it is empty or whitespace, or when it contains any character
         // that Path.GetInvalidFileNameChars lists.
         if (string.IsNullOrWhiteSpace(this.FriendlyName))
         {
            invalidProperties |= InvalidProperty.FriendlyName_Empty;
         }
         else if (this.FriendlyName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
         {
            invalidProperties |= InvalidProperty.FriendlyName_InvalidChar;
         }

         // An address of 93 or more characters is too long, while exactly 92 is accepted. Empty or
         // whitespace-only addresses get the Empty flag instead.
         if (string.IsNullOrWhiteSpace(this.StreamAddress))
         {
            invalidProperties |= InvalidProperty.Decoding_StreamAddress_Empty;
            derivedHasDecodingInvalidSettings = true;
         }
         else if (this.StreamAddress.Length > 92) 
         {
            invalidProperties |= InvalidProperty.Decoding_StreamAddress_TooLong;
            derivedHasDecodingInvalidSettings = true;
         }

         if(this.EnableViewport)
         {
            // Each edge must be a multiple of its increment and within its range. For left that
            // means even and between 0 and 1856, so 101 fails and 100 passes.
            if (this.ViewportLeftSide % IncrementViewPortLeft != 0 || this.ViewportLeftSide < MinimumViewPortLeft  || this.ViewportLeftSide > MaximumViewPortLeft)
            {
               invalidProperties |= InvalidProperty.Decoding_CroppingLeft_Invalid;
               derivedHasDecodingInvalidSettings = true;
            }
            if (this.ViewportTopSide % IncrementViewPortTop != 0 || this.ViewportTopSide < MinimumViewPortTop || this.ViewportTopSide > MaximumViewPortTop)
            {
               invalidProperties |= InvalidProperty.Decoding_CroppingTop_Invalid;
               derivedHasDecodingInvalidSettings = true;
            }
            if (this.ViewportWidth % IncrementViewPortWidth != 0 || this.ViewportWidth < MinimumViewPortWidth || this.ViewportWidth > MaximumViewPortWidth)
            {
               invalidProperties |= InvalidProperty.Decoding_CroppingWidth_Invalid;
               derivedHasDecodingInvalidSettings = true;
            }
            if (this.ViewportHeight % IncrementViewPortHeight != 0 || this.ViewportHeight < MinimumViewPortHeight || this.ViewportHeight > MaximumViewPortHeight)
            {
               invalidProperties |= InvalidProperty.Decoding_CroppingHeight_Invalid;
               derivedHasDecodingInvalidSettings = true;
            }
         }

         // The IPv4 fields are checked only for a static address on the first interface. DHCP
         // configurations skip these checks.
         if (this.EthernetInterface1.IPv4UseStaticIp)
         {
            bool invalidAddress = false;
            if (!IPV4Address.TryParse(this.EthernetInterface1.Ipv4Address, out IPV4Address address))
            {
               invalidProperties |= InvalidProperty.Network_InvalidStaticIpv4Address;
               invalidAddress = true;
            }
            if (!IPV4Address.TryParse(this.EthernetInterface1.Ipv4Gateway, out IPV4Address gateway))
            {
               invalidProperties |= InvalidProperty.Network_InvalidStaticIpv4Gateway;
               invalidAddress = true;
            }
            if (!IPV4Address.TryParse(EthernetInterface1.Ipv4NetMask, out IPV4Address netMask))
            {
               invalidProperties |= InvalidProperty.Network_InvalidStaticIpv4NetMask;
               invalidAddress = true;
            }
            // The subnet test runs only after all three fields have parsed, so a bad gateway
            // yields only its own flag.
            if (invalidAddress == false && address.IsInSameSubnet(gateway, netMask) == false)
            {
               invalidProperties |= InvalidProperty.Network_AddressNotInSubnet;
               invalidAddress = true;
            }
         }

         if (this.DateTimeViewModel.HasInvalidSettings)
         {
            invalidProperties |= InvalidProperty.DateTime_HasInvalidSettings;
         }

         // Failsafe makes the settings invalid only when it is enabled and the child reports that
         // it cannot apply.
         if (this.FailSafeViewModel.Enable && !FailSafeViewModel.CanApply)
         {
            invalidProperties |= InvalidProperty.Failsafe_NoValidFileSpecified;
         }

         // Written before InvalidProperties, and HasInvalidSettings is then derived from the
         // stored flag set.
         this.HasDecodingInvalidSettings = derivedHasDecodingInvalidSettings;
         this.InvalidProperties = invalidProperties;
         this.HasInvalidSettings = (this.InvalidProperties != InvalidProperty.None);

      }

      /// <summary>
      /// Runs from the viewport and stream address setters as well as from the base class. It
      /// rebuilds the warning set each time, so a cleared condition drops its flag.
      /// </summary>
      protected override void UpdateHasWarningSettings()
      {
         // Currently only network changes will require reboot
         WarningProperty warningProperties = WarningProperty.None;

         if (this.IsNetworkSettingsDirty)
         {
            warningProperties |= WarningProperty.Network_ChangeRequireReboot;
         }

         this.WarningProperties = warningProperties;
         this.HasWarningSettings = this.WarningProperties != WarningProperty.None;
      }

      /// <summary>
      /// Keeps MatchingDecodingSource correct when sources are added or removed. It is subscribed
      /// in ActivateViewModel and unsubscribed in DeactivateViewModel.
      /// </summary>
      void DecodingSources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         this.SyncMatchingDecodingSource();
      }

      #endregion

      #region Private Fields
      
      /// <summary>
      /// Static, shared by every instance, and filled once by the type constructor.
      /// </summary>
      private static ObservableCollection<StreamingProtocol> availableStreamingProtocols;
      private static ObservableCollection<Maevex.Types.VideoParameters> availableVideoParameters;
      private DecoderState state;
      private bool enableDecoding;
      /// <summary>
      /// Measured stream figures, zero until a Started or Stalled stream reports them.
      /// </summary>
      private int decodeStreamWidth = 0;
      private int decodeStreamHeight = 0;
      private double decodeStreamFrameRate = 0;
      private int latency;
      private int maxLateness;
      private int renderDelay;
      
      private bool enableViewport;
      private int viewportLeftSide;
      private int viewportTopSide;
      private int viewportWidth;
      private int viewportHeight;
      private bool viewportExceedsCurrentStream;
      /// <summary>
      /// Public bounds for the timing inputs. Latency runs 0 to 15000, max lateness 0 to 5000 and
      /// render delay 0 to 60000.
      /// </summary>
      public const int MaximumNetworkLatency = 15000;
      public const int MinimumNetworkLatency = 0;
      public const int MaximumNetworkMaxLateness = 5000;
      public const int MinimumRenderDelay = 0;
      public const int MaximumRenderDelay = 60000;
      public const int MinimumNetworkMaxLateness = 0;

      public const int MinimumViewPortLeft = 0;
      /// <summary>
      /// Derived from the size limits: 1920 - 64 = 1856, so the smallest allowed viewport can still
      /// fit at the far edge.
      /// </summary>
      public const int MaximumViewPortLeft = MaximumViewPortWidth - MinimumViewPortWidth;
      public const int IncrementViewPortLeft = 2;
      public const int MinimumViewPortTop = 0;
      /// <summary>
      /// Likewise 1200 - 64 = 1136. The top edge moves in steps of 1, while left and width move in
      /// steps of 2.
      /// </summary>
      public const int MaximumViewPortTop = MaximumViewPortHeight - MinimumViewPortHeight;
      public const int IncrementViewPortTop = 1;
      public const int MinimumViewPortWidth = 64;
      public const int MaximumViewPortWidth = 1920;
      public const int IncrementViewPortWidth = 2;
      public const int MinimumViewPortHeight = 64;
      public const int MaximumViewPortHeight = 1200;
      public const int IncrementViewPortHeight = 1;

      /// <summary>
      /// Starts empty rather than null, so validation reports Decoding_StreamAddress_Empty until an
      /// address is synchronized or entered.
      /// </summary>
      private string streamAddress = string.Empty;
      private StreamingProtocol streamingProtocol;
      
      private DisplayOutputPort displayOutputPortInUse;
      private ObservableCollection<DisplayOutputPort> availableOutputPorts;
      
      private ObservableCollection<string> availableDecodingSource;
      /// <summary>
      /// Null until SyncMatchingDecodingSource or a binding assigns a source. AreSettingsDirty
      /// skips the address comparison while it is null.
      /// </summary>
      private DecodingSourceViewModel matchingDecodingSource;
      private Maevex.Types.VideoParameters outputVideoParameters;
      
      private DecodingSourcesViewModel decodingSourcesViewModel;
      private FailSafeViewModel failSafeViewModel;
      
      /// <summary>
      /// Cached results of AreSettingsDirty for the decoding and failsafe groups, exposed through
      /// IsDecodingDirty and IsFailsafeDirty.
      /// </summary>
      private bool isDecodingDirty;
      private bool isFailsafeDirty;

      /// <summary>
      /// Last computed validation and warning sets, exposed read-only through InvalidProperties and
      /// WarningProperties.
      /// </summary>
      private InvalidProperty invalidProperties;
      private WarningProperty warningProperties;
      private bool hasDecodingInvalidProperties = false;
      
      private string masterFriendlyName;
      
      private bool modifyDecoding;
      private bool isMultiDecodingDirty;

      private bool modifyLocalOutput;
      private bool isMultiLocalOutputDirty;
      
      private bool modifyNetwork;
      private bool isMultiNetworkDirty;
      
      private bool modifyRS232;
      private bool enableDHCP;
      private bool isMultiRS232Dirty;

      private bool modifyDateTime;
      private bool isMultiDateTimeDirty;

      private bool modifyFailsafe;
      private bool isMultiFailsafeDirty;

      private bool isMultiDirty;
      private bool hasMultiFailsafeInvalidSettings;
      private bool hasMultiInvalidSettings;
      #endregion
   }
}
