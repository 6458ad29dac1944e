using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of an RTP network receiver.
    /// </summary>
    [DataContract, Serializable]
    public class NetReceiverSettingsRTP : NetReceiverSettingsBase
    {
    }
}
