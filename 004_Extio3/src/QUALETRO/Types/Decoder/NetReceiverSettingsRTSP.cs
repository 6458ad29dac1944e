using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of an RTSP network receiver.
    /// </summary>
    [DataContract, Serializable]
    public class NetReceiverSettingsRTSP : NetReceiverSettingsBase
    {
    }
}
