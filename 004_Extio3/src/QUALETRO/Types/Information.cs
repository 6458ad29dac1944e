using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Information about an encoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class Information
    {
    }
}
