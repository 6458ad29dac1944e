using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a file reader playing from the unit's local storage.
    /// </summary>
    [DataContract, Serializable]
    public class FileSettingsLocalStorage
    {
    }
}
