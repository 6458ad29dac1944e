using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Classes of a USB device; flags, a composite device can have several. Explicit values keep
    /// transmitted numbers stable.
    /// </summary>
    [Flags]
    public enum USBDeviceClass
    {
        /// <summary>
        /// No known class.
        /// </summary>
        None = 0,

        /// <summary>
        /// Human interface device (keyboard, mouse, touch screen...).
        /// </summary>
        USB_HID = 0x1,

        /// <summary>
        /// Mass storage device (USB key, disk...).
        /// </summary>
        MassStorage = 0x2,
    }

    /// <summary>
    /// Identity of a USB device as kept in the white list of a receiver. Two instances are equal
    /// when their identifiers and class are the same, whatever their exact type, so a connected
    /// <see cref="USBDeviceInfo"/> is found in a white list of <see cref="USBDeviceInfoBase"/>.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Identity of a USB device as kept in the white list of a receiver.")]
    public class USBDeviceInfoBase : IDeepCloneable, IEquatable<USBDeviceInfoBase>
    {
        /// <summary>
        /// Identifier the receiver gives to the device, built from its descriptors; the same
        /// device gets the same identifier each time it is plugged in.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(GeneratedID), Description = "Identifier the receiver gives to the device, the same each time it is plugged in.", IsRequired = true)]
        public string GeneratedID { get; set; }

        /// <summary>
        /// USB vendor identifier.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(VendorId), Description = "USB vendor identifier.", IsRequired = true)]
        public int VendorId { get; set; }

        /// <summary>
        /// USB product identifier.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ProductId), Description = "USB product identifier.", IsRequired = true)]
        public int ProductId { get; set; }

        /// <summary>
        /// Classes of the device.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Class), Description = "Classes of the device.", IsRequired = true)]
        public USBDeviceClass Class { get; set; }

        /// <summary>
        /// Indicates whether the other instance has the same identifiers and class.
        /// </summary>
        public bool Equals(USBDeviceInfoBase other)
        {
            return !ReferenceEquals(other, null)
                   && string.Equals(GeneratedID, other.GeneratedID, StringComparison.Ordinal)
                   && VendorId == other.VendorId
                   && ProductId == other.ProductId
                   && Class == other.Class;
        }

        /// <summary>
        /// Indicates whether the object is a USB device with the same identifiers and class.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as USBDeviceInfoBase);
        }

        /// <summary>
        /// Hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = GeneratedID == null ? 0 : StringComparer.Ordinal.GetHashCode(GeneratedID);
                hash = (hash * 397) ^ VendorId;
                hash = (hash * 397) ^ ProductId;
                return (hash * 397) ^ (int)Class;
            }
        }

        /// <summary>
        /// Returns "vendor:product" in hexadecimal, e.g. "046D:C52B".
        /// </summary>
        public override string ToString()
        {
            return $"{VendorId:X4}:{ProductId:X4}";
        }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new USBDeviceInfoBase instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new USBDeviceInfoBase());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a USBDeviceInfoBase; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is USBDeviceInfoBase target)
            {
                target.GeneratedID = GeneratedID;
                target.VendorId = VendorId;
                target.ProductId = ProductId;
                target.Class = Class;
            }
            return obj;
        }
    }

    /// <summary>
    /// A USB device connected to a receiver: its identity and the names it reports.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A USB device connected to a receiver.")]
    public class USBDeviceInfo : USBDeviceInfoBase
    {
        /// <summary>
        /// Name of the vendor, as reported by the device.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(VendorName), Description = "Name of the vendor, as reported by the device.", IsRequired = false)]
        public string VendorName { get; set; }

        /// <summary>
        /// Name of the product, as reported by the device.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ProductName), Description = "Name of the product, as reported by the device.", IsRequired = false)]
        public string ProductName { get; set; }

        /// <summary>
        /// Returns the vendor and product names, or the identifiers when the device reports none.
        /// </summary>
        public override string ToString()
        {
            string names = $"{VendorName} {ProductName}".Trim();
            return names.Length > 0 ? names : base.ToString();
        }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new USBDeviceInfo instance</returns>
        public override object DeepClone()
        {
            return DeepClone(new USBDeviceInfo());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a USBDeviceInfoBase or USBDeviceInfo; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected override object DeepClone(object obj)
        {
            base.DeepClone(obj);
            if (obj is USBDeviceInfo target)
            {
                target.VendorName = VendorName;
                target.ProductName = ProductName;
            }
            return obj;
        }
    }
}
