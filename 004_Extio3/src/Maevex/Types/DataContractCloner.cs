using System.IO;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Deep copies of the unit data types, made by a data contract round trip (the same contract
    /// the data travel with), so that nested objects and collections are copied too and shared
    /// references (e.g. connected pipeline modules) stay shared in the copy.
    /// </summary>
    internal static class DataContractCloner
    {
        /// <summary>
        /// Returns a deep copy of <paramref name="source"/>, or null for null.
        /// </summary>
        /// <param name="source">The object to copy.</param>
        public static T Clone<T>(T source) where T : class
        {
            if (source == null)
            {
                return null;
            }
            var serializer = new DataContractSerializer(source.GetType(), new DataContractSerializerSettings { PreserveObjectReferences = true });
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
