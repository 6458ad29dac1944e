using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of a unit that apply at once, without restarting its pipeline.
    /// </summary>
    [DataContract, Serializable]
    public class DynamicSettings
    {
    }
}
