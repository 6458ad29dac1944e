using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a file reader playing from a USB storage.
    /// </summary>
    [DataContract, Serializable]
    public class FileSettingsUSB
    {
    }
}
