using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Hot keys of a receiver, part of <see cref="RxSettings"/>.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Hot keys of a receiver.")]
    public class HotKeysSettings : IDeepCloneable
    {
        /// <summary>
        /// Creates settings with no hot key assigned.
        /// </summary>
        public HotKeysSettings()
        {
            OSDInvoke = KeyCombination.None;
            OSDQuickInvoke = KeyCombination.None;
            TransmitterInvokesByUuid = new Dictionary<string, KeyCombination>();
            UsbFocusHotkeyPerDisplayOutput = new Dictionary<RxDisplayOutputId, KeyCombination>();
        }

        /// <summary>
        /// Hot key that opens the on-screen display.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(OSDInvoke), Description = "Hot key that opens the on-screen display.", IsRequired = true)]
        public KeyCombination OSDInvoke { get; set; }

        /// <summary>
        /// Hot key that opens the quick on-screen display.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(OSDQuickInvoke), Description = "Hot key that opens the quick on-screen display.", IsRequired = true)]
        public KeyCombination OSDQuickInvoke { get; set; }

        /// <summary>
        /// Indicates whether the USB focus hot keys are active.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(UseHotkeysToSwitchUsbFocus), Description = "Indicates whether the USB focus hot keys are active.", IsRequired = true)]
        public bool UseHotkeysToSwitchUsbFocus { get; set; }

        /// <summary>
        /// Hot key that connects the receiver to a source, by uuid of the transmitter or preset.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TransmitterInvokesByUuid), Description = "Hot key that connects to a source, by uuid of the source.", IsRequired = true)]
        public Dictionary<string, KeyCombination> TransmitterInvokesByUuid { get; set; }

        /// <summary>
        /// Hot key that moves the USB focus to a display output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(UsbFocusHotkeyPerDisplayOutput), Description = "Hot key that moves the USB focus to a display output.", IsRequired = true)]
        public Dictionary<RxDisplayOutputId, KeyCombination> UsbFocusHotkeyPerDisplayOutput { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new HotKeysSettings instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new HotKeysSettings());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a HotKeysSettings; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is HotKeysSettings target)
            {
                target.OSDInvoke = Copy(OSDInvoke);
                target.OSDQuickInvoke = Copy(OSDQuickInvoke);
                target.UseHotkeysToSwitchUsbFocus = UseHotkeysToSwitchUsbFocus;
                target.TransmitterInvokesByUuid = TransmitterInvokesByUuid?.ToDictionary(p => p.Key, p => Copy(p.Value));
                target.UsbFocusHotkeyPerDisplayOutput = UsbFocusHotkeyPerDisplayOutput?.ToDictionary(p => p.Key, p => Copy(p.Value));
            }
            return obj;
        }

        private static KeyCombination Copy(KeyCombination keyCombination)
        {
            return keyCombination == null ? null : new KeyCombination(keyCombination.ActiveKey, keyCombination.DeadKeys);
        }
    }
}
