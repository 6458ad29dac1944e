using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Settings of a unit that are not part of its encoder or decoder settings.
    /// </summary>
    [DataContract, Serializable]
    public class DeviceSettingsExtraData
    {
    }
}
