using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings common to every network receiver.
    /// </summary>
    [DataContract, Serializable]
    public class NetReceiverSettingsBase
    {
    }
}
