using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Extio3.Types;
using Utilities.Internal.Shared;

namespace KVMClient
{
    /// <summary>
    /// Serializable representation of an QUALETRO device that was discovered in past Extio3Client
    /// usage and can be tested again to see if it's still available on the network under the
    /// same machine (MAC address).
    /// </summary>
    [DataContract]
    public class KnownUnit : IEquatable<KnownUnit>
    {
        #region Private Enums

        /// <summary>
        /// Fixes the DataMember order used by serialization. Append new members at the end and
        /// never renumber, or stored data will no longer line up.
        /// </summary>
        private enum Order
        {
            Urn = 0,
            Uuid,
            LastKnownUri,
            PhysicalAddress,
            DeviceType,
            LastKnownFriendlyName,
            DetailedDeviceType,
            ProductName,
            PhysicalAddresses,
            LastKnownUnitUri
        }

        #endregion Private Enums

        #region Public Constructors

        /// <summary>
        /// Default constructor.  Initializes all fields to default values.
        /// </summary>
        public KnownUnit()
        {
            Urn = string.Empty;
            Uuid = string.Empty;
            LastKnownUri = null;
            PhysicalAddress = string.Empty;
            DeviceType = DeviceType.Unknown;
            LastKnownFriendlyName = string.Empty;
            DetailedDeviceType = DetailedDeviceType.Unknown;
            ProductName = string.Empty;
            // Stays null rather than empty; Equals and Match treat null and an empty set as
            // different.
            PhysicalAddresses = null;
        }

        /// <summary>
        /// Normal constructor.  Captures the current information about the specified Unit to maintain a potential offline
        /// cache of this Unit.
        /// </summary>
        /// <param name="urn">Universal identifier of the Unit - the device type</param>
        /// <param name="uuid">Unique identifier of this Unit</param>
        /// <param name="uri">Network URI of this Unit</param>
        /// <param name="physicalAddress">The primary physical address of the Unit</param>
        /// <param name="deviceType">The general type of QUALETRO device</param>
        /// <param name="lastKnownFriendlyName">Last known friendly (human readible) name of the Unit</param>
        public KnownUnit(string urn, string uuid, System.Uri uri, string physicalAddress, DeviceType deviceType, string lastKnownFriendlyName)
        {
            Urn = urn;
            Uuid = uuid;
            LastKnownUri = uri;
            PhysicalAddress = physicalAddress;
            DeviceType = deviceType;
            LastKnownFriendlyName = lastKnownFriendlyName;
            // On a new instance DetailedDeviceType is still 0 here, so this casts deviceType
            // through. That depends on the two enums sharing values.
            DetailedDeviceType = DetailedDeviceType | (DetailedDeviceType)deviceType;
            ProductName = string.Empty;
        }

        /// <summary>
        /// Normal constructor.  Captures the current information about the specified Unit to maintain a potential offline
        /// cache of this Unit.
        /// </summary>
        /// <param name="urn">Universal identifier of the Unit - the device type</param>
        /// <param name="uuid">Unique identifier of this Unit</param>
        /// <param name="uri">Network URI of this Unit</param>
        /// <param name="physicalAddress">The primary physical address of the Unit</param>
        /// <param name="deviceType">The general type of QUALETRO device</param>
        /// <param name="lastKnownFriendlyName">Last known friendly (human readible) name of the Unit</param>
        /// <param name="detailedDeviceType">The detailed type of the device</param>
        /// <param name="productName">The product name of the Unit</param>
        public KnownUnit(string urn, string uuid, System.Uri uri, string physicalAddress, DeviceType deviceType, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName) :
            this(urn, uuid, uri, physicalAddress, deviceType, lastKnownFriendlyName)
        {
            DetailedDeviceType = detailedDeviceType;
            ProductName = productName;
        }

        /// <summary>
        /// Normal constructor.  Captures the current information about the specified Unit to maintain a potential offline
        /// cache of this Unit.
        /// </summary>
        /// <param name="urn">Universal identifier of the Unit - the device type</param>
        /// <param name="uuid">Unique identifier of this Unit</param>
        /// <param name="uri">Network URI of this Unit</param>
        /// <param name="physicalAddress">The primary physical address of the Unit</param>
        /// <param name="deviceType">The general type of QUALETRO device</param>
        /// <param name="lastKnownFriendlyName">Last known friendly (human readible) name of the Unit</param>
        /// <param name="detailedDeviceType">The detailed type of the device</param>
        /// <param name="productName">The product name of the Unit</param>
        /// <param name="physicalAddresses">The MAC addresses the Unit had</param>
        public KnownUnit(string urn, string uuid, System.Uri uri, string physicalAddress, DeviceType deviceType, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName, HashSet<string> physicalAddresses) :
            this(urn, uuid, uri, physicalAddress, deviceType, lastKnownFriendlyName, detailedDeviceType, productName)
        {
            // The set is cloned so later changes to the caller's set don't alter the cached
            // record.
            this.PhysicalAddresses = physicalAddresses != null ? physicalAddresses.DeepClone() : null;
        }

        /// <summary>
        /// Normal constructor.  Captures the current information about the specified Unit to maintain a potential offline
        /// cache of this Unit.
        /// </summary>
        /// <param name="urn">Universal identifier of the Unit - the device type</param>
        /// <param name="uuid">Unique identifier of this Unit</param>
        /// <param name="uri">Network URI of this Unit</param>
        /// <param name="physicalAddress">The primary physical address of the Unit</param>
        /// <param name="deviceType">The general type of QUALETRO device</param>
        /// <param name="lastKnownFriendlyName">Last known friendly (human readible) name of the Unit</param>
        /// <param name="detailedDeviceType">The detailed type of the device</param>
        /// <param name="productName">The product name of the Unit</param>
        /// <param name="physicalAddresses">The MAC addresses the Unit had</param>
        /// <param name="unitUri">The URI collection the Unit was reachable via</param>
        public KnownUnit(string urn, string uuid, Uri uri, string physicalAddress, DeviceType deviceType, string lastKnownFriendlyName, DetailedDeviceType detailedDeviceType, string productName, HashSet<string> physicalAddresses, UnitUri unitUri) :
            this(urn, uuid, uri, physicalAddress, deviceType, lastKnownFriendlyName, detailedDeviceType, productName, physicalAddresses)
        {
            LastKnownUnitUri = unitUri;
        }

        /// <summary>
        /// Constructor derived from the UnitSnapshot class (presumably because it's just been
        /// discovered on the network or is a Unit that's known to be responsive on the network).
        /// </summary>
        /// <param name="snapshot">The snapshot of the Unit to use to construct a KnownUnit instance from.</param>
        public KnownUnit(UnitSnapshot snapshot) :
            this(snapshot.Urn, snapshot.Uuid, snapshot.Uri, snapshot.PhysicalAddress, snapshot.DeviceType, snapshot.LastKnownFriendlyName, snapshot.DetailedDeviceType, snapshot.ProductName, snapshot.PhysicalAddresses, snapshot.UnitUri)
        {
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the universal identifier of the Unit type - normally an IPID
        /// </summary>
        [DataMember(Order = (int)Order.Urn)]
        public string Urn { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the Unit
        /// </summary>
        [DataMember(Order = (int)Order.Uuid)]
        public string Uuid { get; set; }

        /// <summary>
        /// Gets or sets the URI last known to be used to communicate with the Unit
        /// </summary>
        [Obsolete("Use LastKnownUnitUri instead.")]
        [DataMember(Order = (int)Order.LastKnownUri)]
        public Uri LastKnownUri { get; set; }

        /// <summary>
        /// Gets or sets the primary physical address of the Unit, last known to belong to it.
        /// </summary>
        [Obsolete("Use PhysicalAddresses (plural) instead.")]
        [DataMember(Order = (int)Order.PhysicalAddress)]
        public string PhysicalAddress { get; set; }

        /// <summary>
        /// Gets or sets the general device type of the Unit
        /// </summary>
        [DataMember(Order = (int)Order.DeviceType)]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the friendly name the Unit was last known to have.
        /// </summary>
        [DataMember(Order = (int)Order.LastKnownFriendlyName)]
        public string LastKnownFriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the detailed device type the Unit was last known to have, specifying what physical devices are actually connected for this Unit.
        /// </summary>
        [DataMember(Order = (int)Order.DetailedDeviceType)]
        public DetailedDeviceType DetailedDeviceType { get; set; }

        /// <summary>
        /// Gets or sets the product name for the device the Unit was last known to have.
        /// </summary>
        [DataMember(Order = (int)Order.ProductName)]
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the physical (MAC) addresses the Unit was last known to have, one interface per entry.
        /// </summary>
        [DataMember(Order = (int)Order.PhysicalAddresses)]
        public HashSet<string> PhysicalAddresses { get; set; }

        /// <summary>
        /// Gets or sets the last known URIs for the Unit
        /// </summary>
        [DataMember(Order = (int)Order.LastKnownUnitUri)]
        public UnitUri LastKnownUnitUri { get; set; }

        #endregion Public Properties

        #region public Operators

        /// <summary>
        /// The equality comparison operator.
        /// </summary>
        public static bool operator ==(KnownUnit left, KnownUnit right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            // Null and reference checks come first so that Equals is only called on a non-null
            // left operand.
            return left.Equals(right);
        }

        /// <summary>
        /// The inequality comparison operator.
        /// </summary>
        public static bool operator !=(KnownUnit left, KnownUnit right)
        {
            return !(left == right);
        }

        #endregion public Operators


        #region Public Methods

        /// <summary>
        /// The equality method for comparing to an object (defers to type safe equals)
        /// </summary>
        /// <param name="obj">The other object to compare against</param>
        /// <returns>True if the objects are of the same type and have identical settings. Defers to the type safe Equals.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as KnownUnit);
        }

        /// <summary>
        /// An efficient (low cost) type safe equality operator.
        /// </summary>
        /// <param name="other">The other object to compare against</param>
        /// <returns>True if and only if all settings are identical</returns>
        public bool Equals(KnownUnit other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // An exact type check keeps a derived type from being equal to a base instance.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return
                this.Urn == other.Urn &&
                this.Uuid == other.Uuid &&
                this.LastKnownUri == other.LastKnownUri &&
                this.PhysicalAddress == other.PhysicalAddress &&
                this.DeviceType == other.DeviceType &&
                this.LastKnownFriendlyName == other.LastKnownFriendlyName &&
                this.DetailedDeviceType == other.DetailedDeviceType &&
                this.ProductName == other.ProductName &&
                (this.PhysicalAddresses == other.PhysicalAddresses ||
                    (this.PhysicalAddresses != null && other.PhysicalAddresses != null && this.PhysicalAddresses.SequenceEqual(other.PhysicalAddresses))) &&
                this.LastKnownUnitUri == other.LastKnownUnitUri;
        }

        /// <summary>
        /// Provides a hash of all the fields in this record.
        /// </summary>
        /// <returns>Integer hash code value</returns>
        public override int GetHashCode()
        {
            int hash = Urn?.GetHashCode() ?? 0;
            hash = (hash << 2) | (hash >> 30);
            // Parses as (hash + x) ?? 0, so the null-coalescing never replaces hash itself.
            hash = hash + Uuid?.GetHashCode() ?? 0;
            hash = (hash << 2) | (hash >> 30);
            hash = hash + LastKnownUri?.GetHashCode() ?? 0;
            hash = (hash << 2) | (hash >> 30);
            hash = hash + PhysicalAddress?.GetHashCode() ?? 0;
            hash = (hash << 2) | (hash >> 30);
            hash += DeviceType.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash = hash + LastKnownFriendlyName?.GetHashCode() ?? 0;
            hash = (hash << 2) | (hash >> 30);
            hash += DetailedDeviceType.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash = hash + ProductName?.GetHashCode() ?? 0;
            // A null set hashes the same as an empty one, while Equals treats them as different.
            // That is allowed, since equal objects still hash alike.
            foreach (var physicalAddress in this.PhysicalAddresses ?? new HashSet<string>())
            {
                hash = (hash << 2) | (hash >> 30);
                hash = hash + physicalAddress?.GetHashCode() ?? 0;
            }
            hash = (hash << 2) | (hash >> 30);
            hash = hash + LastKnownUnitUri?.GetHashCode() ?? 0;
            return hash;
        }

        /// <summary>
        /// Generates a string representation of this KnownUnit class instance
        /// </summary>
        /// <returns>The contents of this classwith predetermined labels for all items</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Urn = {TextOrNull(Urn)}");
            sb.AppendLine($"Uuid = {TextOrNull(Uuid)}");
            sb.AppendLine($"LastKnownUri = {TextOrNull(LastKnownUri?.ToString())}");
            // The singular address is printed only when there are no plural addresses, so one
            // address field shows in the output.
            if ((PhysicalAddresses?.Count ?? 0) == 0)
            {
                sb.AppendLine($"PhysicalAddress = {TextOrNull(PhysicalAddress)}");
            }
            sb.AppendLine($"{nameof(DeviceType)} = {DeviceType}");
            sb.AppendLine($"LastKnownFriendlyName = {TextOrNull(LastKnownFriendlyName)}");
            sb.AppendLine($"{nameof(DetailedDeviceType)} = {DetailedDeviceType}");
            sb.AppendLine($"ProductName = {TextOrNull(ProductName)}");
            if ((PhysicalAddresses?.Count ?? 0) > 0)
            {
                sb.Append("PhysicalAddresses = [");
                sb.Append(string.Join(", ", PhysicalAddresses.Select(s => TextOrNull(s))));
                sb.AppendLine("]");
            }
            sb.AppendLine($"LastKnownUnitUri = {TextOrNull(LastKnownUnitUri?.ToString())}");
            return sb.ToString();
        }

        /// <summary>
        /// Determines if this KnownUnit instance has the identical contents of a UnitSnapshot instance.
        /// </summary>
        /// <param name="snapshot">A UnitSnapshot derived class of this KnownUnit class.</param>
        /// <returns>True if the contents of the supplied snapshot is identical to that of this KnownUnit class instance. False otherwise.</returns>
        public bool Match(UnitSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return false;
            }

            var ret =
                this.Uuid == snapshot.Uuid &&
                this.Urn == snapshot.Urn &&
                this.LastKnownUri == snapshot.Uri &&
                this.PhysicalAddress == snapshot.PhysicalAddress &&
                this.DeviceType == snapshot.DeviceType &&
                this.LastKnownFriendlyName == snapshot.LastKnownFriendlyName &&
                this.DetailedDeviceType == snapshot.DetailedDeviceType &&
                this.ProductName == snapshot.ProductName &&
                this.LastKnownUnitUri == snapshot.UnitUri;
            if (ret)
            {
                // Exactly one side null means no match. Both null counts as a match.
                if ((this.PhysicalAddresses == null) != (snapshot.PhysicalAddresses == null))
                {
                    ret = false;
                }
                else
                {
                    if (this.PhysicalAddresses != null)
                    {
                        ret = this.PhysicalAddresses.SequenceEqual(snapshot.PhysicalAddresses);
                    }
                }
            }

            return ret;
        }

        #endregion Public Methods

        #region Private Methods

        internal static string TextOrNull(string s)
        {
            return s ?? "(null)";
        }

        #endregion Private Methods
    }
}
