/*
 * Keeps the client's persisted window, view and filter state, exclusion lists and known units as a
 * DataContract object with one shared serializer. Every scalar property reads and writes its field
 * under a static lock. Each setter that stores a different value, each change to the observable
 * collections, and each NotifyChange call increments a change counter, so comparing two reads of
 * ChangesCounter shows whether anything changed in between. Deserialization skips the constructor,
 * so an OnDeserialized callback recreates any missing collections and attaches the change handler.
 */
using AppCommon.ViewModels;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Threading;
using static AppCommon.ViewModels.WhiteListViewModel;

namespace AppCommon.Util
{
    /// <summary>
    /// Only members marked DataMember are written, so the counter, lock and serializer stay out of
    /// the file, and ChangesCounter starts at zero again after every load.
    /// </summary>
    [DataContract]
    public class ClientSettings
    {
        private bool isDetailsExpanded;
        /// <summary>
        /// The true initializer applies only to instances built with new; deserialization skips
        /// field initializers, so a value absent from the stream reads false.
        /// </summary>
        private bool isStatusFilterExpanded = true;
        private bool isPermissionsFilterExpanded;
        private bool isDeviceTypeFilterExpanded;
        private bool isFirstBootConfigurationDone;
        private WhiteListTableFormat whiteListTableFormat = WhiteListTableFormat.TransmitterColumns;
        private double leftWindowPosition;
        private double topWindowPosition;
        private bool lastWindowPositionSaved;
        private double windowWidth;
        private double windowHeight;
        private bool isWindowMaximized;
        private double detailsViewHeight;
        private bool showLessDeviceTileInfo;
        private bool hideTransmitterPreviews;
        private bool refuseSelfSignedCertificates;

        /// <summary>
        /// Static, so one lock serializes property access across every ClientSettings instance, not
        /// just this one.
        /// </summary>
        private static readonly object SyncLock = new object();
        /// <summary>
        /// Built once and exposed through Serializer, so reading and writing use the same contract.
        /// </summary>
        private static readonly DataContractSerializer ClientSettingsSerializer = new DataContractSerializer(typeof(ClientSettings));
        /// <summary>
        /// Starts at 1.0 only for new instances; when a loaded file lacks FileVersion, the field
        /// stays null instead, because initializers do not run on load.
        /// </summary>
        private Version fileVersion = new Version(1, 0);
        /// <summary>
        /// Bumped by every setter that stores a different value, by collection changes and by
        /// NotifyChange; it is never reset or serialized, so it only means something as the
        /// difference between two reads.
        /// </summary>
        private long changesCounter;


        /// <summary>
        /// Creates the empty collections and subscribes to them; deserialization bypasses this
        /// constructor, so SetValuesOnDeserialized repeats the step.
        /// </summary>
        public ClientSettings()
        {
            InitializeCollections();
        }

        public static DataContractSerializer Serializer
        {
            get
            {
                return ClientSettingsSerializer;
            }
        }

        /// <summary>
        /// Read without SyncLock; writers use Interlocked because collection handlers increment the
        /// field outside the lock.
        /// </summary>
        public long ChangesCounter
        {
            get
            {
                return changesCounter;
            }
        }


        [DataMember(IsRequired = false)]
        public Version FileVersion
        {
            get
            {
                lock (SyncLock)
                    return fileVersion;
            }
            set
            {
                lock (SyncLock)
                {
                    // Uses Version's overloaded != operator, so an equal version is not a change;
                    // e.g. assigning new Version(1, 0) over 1.0 leaves ChangesCounter unchanged.
                    if (fileVersion != value)
                    {
                        fileVersion = value;
                        // Interlocked is needed even inside the lock, because
                        // CollectionChangedHandler and NotifyChange increment the same field
                        // without SyncLock.
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }
        #region Details and preview

        [DataMember]
        public bool IsDetailsExpanded
        {
            get
            {
                lock (SyncLock)
                    return isDetailsExpanded;
            }
            set
            {
                lock (SyncLock)
                {
                    // Every setter follows this pattern: only a differing value is stored and
                    // counted, so assigning the same value again does not mark the settings as
                    // changed.
                    if (isDetailsExpanded != value)
                    {
                        isDetailsExpanded = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember]
        public bool IsStatusFilterExpanded
        {
            get
            {
                lock (SyncLock)
                    return isStatusFilterExpanded;
            }
            set
            {
                lock (SyncLock)
                {
                    if (isStatusFilterExpanded != value)
                    {
                        isStatusFilterExpanded = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember]
        public bool IsPermissionsFilterExpanded
        {
            get
            {
                lock (SyncLock)
                    return isPermissionsFilterExpanded;
            }
            set
            {
                lock (SyncLock)
                {
                    if (isPermissionsFilterExpanded != value)
                    {
                        isPermissionsFilterExpanded = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember]
        public bool IsDeviceTypeFilterExpanded
        {
            get
            {
                lock (SyncLock)
                    return isDeviceTypeFilterExpanded;
            }
            set
            {
                lock (SyncLock)
                {
                    if (isDeviceTypeFilterExpanded != value)
                    {
                        isDeviceTypeFilterExpanded = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }
        #endregion


        #region Serialized collections
        /// <summary>
        /// The collection setters are private so the serializer can replace the collections on
        /// load; contents are changed in place and counted by CollectionChangedHandler once it is
        /// subscribed.
        /// </summary>
        [DataMember]
        public ObservableCollection<KnownUnit> KnownUnits { get; private set; }

        [DataMember]
        public ObservableCollection<string> ExcludedUuids { get; private set; }

        [DataMember]
        public ObservableCollection<string> ExcludedIpAddresses { get; private set; }

        [DataMember]
        public ObservableCollection<string> ExcludedIpAddressRanges { get; private set; }

        [DataMember]
        public ObservableCollection<UnitPersistedInfo> UIUnitPersistedInfo { get; private set; }

        [DataMember]
        public ObservableCollection<string> UIGroupOrder { get; private set; }

        /// <summary>
        /// A plain dictionary, not observable, so its changes are not counted automatically;
        /// NotifyChange can raise the counter for it.
        /// </summary>
        [DataMember]
        public IDictionary<object, bool> UIGroupExpandedState { get; private set; }
        #endregion

        [DataMember]
        public bool IsFirstBootConfigurationDone
        {
            get
            {
                lock (SyncLock)
                    return isFirstBootConfigurationDone;
            }
            set
            {
                lock (SyncLock)
                {
                    if (isFirstBootConfigurationDone != value)
                    {
                        isFirstBootConfigurationDone = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember]
        public WhiteListTableFormat WhiteListTableFormat
        {
            get
            {
                lock (SyncLock)
                    return whiteListTableFormat;
            }
            set
            {
                lock (SyncLock)
                {
                    if (whiteListTableFormat != value)
                    {
                        whiteListTableFormat = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember(IsRequired = false)]
        public double LeftWindowPosition
        {
            get
            {
                lock (SyncLock)
                    return leftWindowPosition;
            }
            set
            {
                lock (SyncLock)
                {
                    // A double comparison: assigning NaN always counts as a change, since NaN !=
                    // NaN is true.
                    if (leftWindowPosition != value)
                    {
                        leftWindowPosition = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember(IsRequired = false)]
        public double TopWindowPosition
        {
            get
            {
                lock (SyncLock)
                    return topWindowPosition;
            }
            set
            {
                lock (SyncLock)
                {
                    if (topWindowPosition != value)
                    {
                        topWindowPosition = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        /// <summary>
        /// Serialized as LastWindowWidth while backed by windowWidth; the data member name follows
        /// the property name.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double LastWindowWidth
        {
            get
            {
                lock (SyncLock)
                    return windowWidth;
            }
            set
            {
                lock (SyncLock)
                {
                    if (windowWidth != value)
                    {
                        windowWidth = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember(IsRequired = false)]
        public double LastWindowHeight
        {
            get
            {
                lock (SyncLock)
                    return windowHeight;
            }
            set
            {
                lock (SyncLock)
                {
                    if (windowHeight != value)
                    {
                        windowHeight = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember(IsRequired = false)]
        public bool IsWindowMaximized
        {
            get
            {
                lock (SyncLock)
                    return isWindowMaximized;
            }
            set
            {
                lock (SyncLock)
                {
                    if (isWindowMaximized != value)
                    {
                        isWindowMaximized = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }


        [DataMember(IsRequired = false)]
        public bool ShowLessDeviceTileInfo
        {
            get
            {
                lock (SyncLock)
                    return showLessDeviceTileInfo;
            }
            set
            {
                lock (SyncLock)
                {
                    if (showLessDeviceTileInfo != value)
                    {
                        showLessDeviceTileInfo = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember(IsRequired = false)]
        public bool LastWindowPositionSaved
        {
            get
            {
                lock (SyncLock)
                    return lastWindowPositionSaved;
            }
            set
            {
                lock (SyncLock)
                {
                    if (lastWindowPositionSaved != value)
                    {
                        lastWindowPositionSaved = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember(IsRequired = false)]
        public double DetailsViewHeight
        {
            get
            {
                lock (SyncLock)
                    return detailsViewHeight;
            }
            set
            {
                lock (SyncLock)
                {
                    if (detailsViewHeight != value)
                    {
                        detailsViewHeight = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        [DataMember(IsRequired = false)]
        public bool HideTransmitterPreviews
        {
            get
            {
                lock (SyncLock)
                    return hideTransmitterPreviews;
            }
            set
            {
                lock (SyncLock)
                {
                    if (hideTransmitterPreviews != value)
                    {
                        hideTransmitterPreviews = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }

        /// <summary>
        /// Persisted with the other options; this class only stores the flag and performs no
        /// certificate check itself.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool RefuseSelfSignedCertificates
        {
            get
            {
                lock (SyncLock)
                    return refuseSelfSignedCertificates;
            }
            set
            {
                lock (SyncLock)
                {
                    if (refuseSelfSignedCertificates != value)
                    {
                        refuseSelfSignedCertificates = value;
                        Interlocked.Increment(ref changesCounter);
                    }
                }
            }
        }


        /// <summary>
        /// Marks the settings as changed without touching any value, for edits the setters and
        /// handlers cannot see, such as changes inside collection items or in UIGroupExpandedState.
        /// </summary>
        public void NotifyChange()
        {
            Interlocked.Increment(ref changesCounter);
        }

        /// <summary>
        /// Counts each add, remove, replace, move or reset as one change, however many items it
        /// covers; e.g. Clear on ten items raises a single Reset and counts once.
        /// </summary>
        private void CollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            Interlocked.Increment(ref changesCounter);
        }

        /// <summary>
        /// DataContractSerializer runs neither constructors nor field initializers, so collections
        /// absent from the stream stay null until this callback creates them and subscribes the
        /// handler.
        /// </summary>
        [OnDeserialized]
        void SetValuesOnDeserialized(StreamingContext context)
        {
            InitializeCollections();
        }

        /// <summary>
        /// Creates only the collections that are still null, keeping loaded ones, then subscribes
        /// to the six observable collections. Each path calls it once per instance; a second call
        /// would subscribe again and count every change twice.
        /// </summary>
        private void InitializeCollections()
        {
            if (ExcludedIpAddresses == null)
            {
                ExcludedIpAddresses = new ObservableCollection<string>();
            }
            if (ExcludedIpAddressRanges == null)
            {
                ExcludedIpAddressRanges = new ObservableCollection<string>();
            }
            if (ExcludedUuids == null)
            {
                ExcludedUuids = new ObservableCollection<string>();
            }
            if (KnownUnits == null)
            {
                KnownUnits = new ObservableCollection<KnownUnit>();
            }
            if (UIGroupOrder == null)
            {
                UIGroupOrder = new ObservableCollection<string>();
            }
            if (UIUnitPersistedInfo == null)
            {
                UIUnitPersistedInfo = new ObservableCollection<UnitPersistedInfo>();
            }
            if (UIGroupExpandedState == null)
            {
                UIGroupExpandedState = new Dictionary<object, bool>();
            }
            // Subscription happens after any loaded items were added, so reading a file does not
            // count its collection contents; the scalar setters, however, may already have raised
            // the counter during load.
            ExcludedIpAddresses.CollectionChanged        += CollectionChangedHandler;
            ExcludedIpAddressRanges.CollectionChanged    += CollectionChangedHandler;
            ExcludedUuids.CollectionChanged              += CollectionChangedHandler;
            KnownUnits.CollectionChanged                 += CollectionChangedHandler;
            UIGroupOrder.CollectionChanged               += CollectionChangedHandler;
            UIUnitPersistedInfo.CollectionChanged        += CollectionChangedHandler;
        }
    }
}
