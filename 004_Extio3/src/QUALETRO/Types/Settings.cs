using System;
using System.IO;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// The settings of a unit, as read from it and applied to it.
    /// </summary>
    [DataContract, Serializable]
    public class Settings
    {
        /// <summary>
        /// Returns a copy of these settings that shares nothing with them.
        /// </summary>
        /// <returns>A new Settings instance with the same values.</returns>
        public virtual object DeepClone()
        {
            var serializer = new DataContractSerializer(GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                return serializer.ReadObject(stream);
            }
        }
    }
}
