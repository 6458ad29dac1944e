using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of an SRT network receiver.
    /// </summary>
    [DataContract, Serializable]
    public class NetReceiverSettingsSRT : NetReceiverSettingsBase
    {
    }
}
