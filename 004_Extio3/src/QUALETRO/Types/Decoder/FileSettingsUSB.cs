using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a file reader playing from a USB storage; its files have "usb" addresses.
    /// </summary>
    [DataContract, Serializable]
    public class FileSettingsUSB : FileSettingsBase
    {
        internal override string Scheme
        {
            get { return "usb"; }
        }
    }
}
