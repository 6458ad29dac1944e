using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a file reader playing from the unit's local storage; its files have "file"
    /// addresses.
    /// </summary>
    [DataContract, Serializable]
    public class FileSettingsLocalStorage : FileSettingsBase
    {
        internal override string Scheme
        {
            get { return "file"; }
        }
    }
}
