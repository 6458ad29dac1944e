using System;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// EDID setting of one display port of a transmitter: dynamic (the EDID of the monitor of the
    /// receiver is passed on) or fixed to the given EDID.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "EDID setting of a display port of the transmitter.")]
    public class EdidSettings : IDeepCloneable
    {
        /// <summary>
        /// Indicates whether the port presents the fixed EDID of <see cref="Information"/>.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsFixed), Description = "Indicates whether the port presents a fixed EDID.", IsRequired = true)]
        public bool IsFixed { get; set; }

        /// <summary>
        /// The EDID and what it describes.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Information), Description = "The EDID and what it describes.", IsRequired = true)]
        public EdidInformation Information { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new EdidSettings instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new EdidSettings());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, an EdidSettings; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is EdidSettings target)
            {
                target.IsFixed = IsFixed;
                target.Information = Information?.DeepClone() as EdidInformation;
            }
            return obj;
        }
    }

    /// <summary>
    /// An EDID (the description a monitor gives of itself) and the fields read from it.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "An EDID and the fields read from it.")]
    public class EdidInformation : IDeepCloneable
    {
        /// <summary>
        /// Length of a base EDID block, in bytes.
        /// </summary>
        public const int EdidBlockLength = 128;

        /// <summary>
        /// The EDID presented when no monitor is attached: 128 zero bytes. A new array is returned
        /// each time, so callers cannot alter it.
        /// </summary>
        public static byte[] EmptyEDID
        {
            get { return new byte[EdidBlockLength]; }
        }

        /// <summary>
        /// The EDID bytes. Null when the port is in dynamic mode; <see cref="EmptyEDID"/> when no
        /// monitor is attached.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Edid), Description = "The EDID bytes.", IsRequired = true)]
        public byte[] Edid { get; set; }

        /// <summary>
        /// Manufacturer of the monitor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Manufacturer), Description = "Manufacturer of the monitor.", IsRequired = false)]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Model of the monitor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Model), Description = "Model of the monitor.", IsRequired = false)]
        public string Model { get; set; }

        /// <summary>
        /// Indicates whether the EDID announces audio support.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsAudioPresent), Description = "Indicates whether the EDID announces audio support.", IsRequired = true)]
        public bool IsAudioPresent { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new EdidInformation instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new EdidInformation());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, an EdidInformation; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is EdidInformation target)
            {
                target.Edid = Edid?.ToArray();
                target.Manufacturer = Manufacturer;
                target.Model = Model;
                target.IsAudioPresent = IsAudioPresent;
            }
            return obj;
        }
    }
}
