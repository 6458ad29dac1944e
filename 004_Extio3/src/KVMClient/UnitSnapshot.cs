using System;
using System.Collections.Generic;
using Extio3.Types;
using Utilities.Internal.Shared;

namespace KVMClient
{
    /// <summary>
    /// The static representation of a Unit record as well as the Unit's
    /// current presence on the user's side of the multicast network discovery
    /// and responsive, if present.
    /// </summary>
    public class UnitSnapshot
    {
        #region Internal Constructors

        /// <summary>
        /// Base constructor. DetailedDeviceType, ProductName, PhysicalAddresses and UnitUri keep
        /// their defaults unless a longer overload sets them.
        /// </summary>
        internal UnitSnapshot(
            string urn,
            string uuid,
            bool isPresent,
            Uri uri,
            UnitResponsiveness responsiveness,
            UserPrivileges privileges,
            DeviceType deviceType,
            Context context,
            object defaultSettings,
            string physicalAddress,
            string lastKnownFriendlyName)
        {
            Urn = urn;
            Uuid = uuid;
            IsPresent = isPresent;
            Uri = uri;
            Responsiveness = responsiveness;
            UserPrivileges = privileges;
            DeviceType = deviceType;
            Context = context;
            DefaultSettings = defaultSettings;
            PhysicalAddress = physicalAddress;
            LastKnownFriendlyName = lastKnownFriendlyName;
        }

        internal UnitSnapshot(
            string urn,
            string uuid,
            bool isPresent,
            Uri uri,
            UnitResponsiveness responsiveness,
            UserPrivileges privileges,
            DeviceType deviceType,
            Context context,
            object defaultSettings,
            string physicalAddress,
            string lastKnownFriendlyName,
            DetailedDeviceType detailedDeviceType,
            string productName) :
            this(
                urn,
                uuid,
                isPresent,
                uri,
                responsiveness,
                privileges,
                deviceType,
                context,
                defaultSettings,
                physicalAddress,
                lastKnownFriendlyName)
        {
            DetailedDeviceType = detailedDeviceType;
            ProductName = productName;
        }

        internal UnitSnapshot(
            string urn,
            string uuid,
            bool isPresent,
            Uri uri,
            UnitResponsiveness responsiveness,
            UserPrivileges privileges,
            DeviceType deviceType,
            Context context,
            object defaultSettings,
            string physicalAddress,
            string lastKnownFriendlyName,
            DetailedDeviceType detailedDeviceType,
            string productName,
            HashSet<string> physicalAddresses) :
            this(
                urn,
                uuid,
                isPresent,
                uri,
                responsiveness,
                privileges,
                deviceType,
                context,
                defaultSettings,
                physicalAddress,
                lastKnownFriendlyName,
                detailedDeviceType,
                productName)
        {
            // The set is deep-cloned so later changes to the caller's set don't alter this
            // snapshot.
            this.PhysicalAddresses = physicalAddresses != null ? physicalAddresses.DeepClone() : null;
        }

        /// <summary>
        /// UnitUri overload. Uri is derived from uri.Primary instead of being passed in, so the
        /// chained call receives a null Uri.
        /// </summary>
        internal UnitSnapshot(
            string urn,
            string uuid,
            bool isPresent,
            UnitUri uri,
            UnitResponsiveness responsiveness,
            UserPrivileges privileges,
            DeviceType deviceType,
            Context context,
            object defaultSettings,
            string physicalAddress,
            string lastKnownFriendlyName,
            DetailedDeviceType detailedDeviceType,
            string productName,
            HashSet<string> physicalAddresses) :
            this(
                urn,
                uuid,
                isPresent,
                null as Uri,
                responsiveness,
                privileges,
                deviceType,
                context,
                defaultSettings,
                physicalAddress,
                lastKnownFriendlyName,
                detailedDeviceType,
                productName,
                physicalAddresses)
        {
            this.UnitUri = uri;
            // Keeps the obsolete Uri property populated for callers that still read it.
            Uri = this.UnitUri?.Primary;

            // A null UnitUri counts as not reached via IPv6, matching the ?. used on the
            // line above.
            IsReachedViaIPv6 = uri?.TryResolveIPv6() != null;

            // Repeats the clone done by the chained constructor, so the property ends up holding a
            // second, separate copy.
            this.PhysicalAddresses = physicalAddresses != null ? physicalAddresses.DeepClone() : null;
        }

        #endregion Internal Constructors

        #region Public Properties

        /// <summary>
        /// Gets the Unit URN (IPID universal identifier which specifies the type of Unit)
        /// </summary>
        public string Urn { get; }

        /// <summary>
        /// Gets the serial number of the Unit
        /// </summary>
        public string Uuid { get; }

        /// <summary>
        /// Gets a value indicating whether the Unit is known to be present.
        /// </summary>
        public bool IsPresent { get; }

        /// <summary>
        /// Gets the most recently known primary URI of the Unit – it may be
        /// offline and may have changed due to it's location changing on the network
        /// since last seen.
        /// </summary>
        [Obsolete("Use the UnitUri field instead")]
        public Uri Uri { get; }

        /// <summary>
        /// Gets a value indicating how responsive the Unit is or is not.
        /// </summary>
        public UnitResponsiveness Responsiveness { get; }

        /// <summary>
        /// Gets what type of access and control the user has with the Unit
        /// </summary>
        public UserPrivileges UserPrivileges { get; }

        /// <summary>
        /// Gets the class of Unit.
        /// </summary>
        public DeviceType DeviceType { get; }

        /// <summary>
        /// Gets the system context of the Unit - containing system information
        /// about what calls are currently being handled by the Unit.
        /// </summary>
        public Context Context { get; }

        /// <summary>
        /// Gets the collection of default settings that can be applied to this Unit.
        /// </summary>
        public object DefaultSettings { get; }

        /// <summary>
        /// Gets the physical address (MAC) of the device
        /// </summary>
        [Obsolete("Use PhysicalAddresses (plural) instead.")]
        public string PhysicalAddress { get; }

        /// <summary>
        /// Gets the last known friendly name of the Unit.
        /// </summary>
        public string LastKnownFriendlyName { get; }

        /// <summary>
        /// Gets the more specific type of this Unit
        /// </summary>
        public DetailedDeviceType DetailedDeviceType { get; }

        /// <summary>
        /// Gets the product name of this Unit, useful for differentiating TX models.
        /// </summary>
        public string ProductName { get; }

        /// <summary>
        /// Gets the physical address (MAC) set of the device.  One per Ethernet interface on the device.
        /// </summary>
        public HashSet<string> PhysicalAddresses { get; set; }

        /// <summary>
        /// Gets the set of URIs the Unit is reachable using
        /// </summary>
        public UnitUri UnitUri { get; }

        /// <summary>
        /// Gets a value indicating whether the preferred URI the Unit is reachable via is IPv6
        /// </summary>
        public bool IsReachedViaIPv6 { get; }

        #endregion Public Properties
    }
}
