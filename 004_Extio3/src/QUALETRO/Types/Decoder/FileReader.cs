using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A module that plays files from a storage.
    /// </summary>
    [DataContract, Serializable]
    public class FileReader<T>
    {
    }
}
