using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of an MPEG-2 TS network receiver.
    /// </summary>
    [DataContract, Serializable]
    public class NetReceiverSettingsMP2TS : NetReceiverSettingsBase
    {
    }
}
