using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A recorder module.
    /// </summary>
    [DataContract, Serializable]
    public class Recorder
    {
    }
}
