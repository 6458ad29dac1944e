using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace QUALETRO.Types
{
    /// <summary>
    /// Copies and compares the unit data types through their data contract (the members they
    /// travel with), so that a copy shares nothing with its source and two objects are equal when
    /// every data member is equal, nested objects and collections included.
    /// </summary>
    internal static class DataContractValue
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

            var serializer = new DataContractSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// True when both are null, or both are of the same type with equal data members.
        /// </summary>
        public static bool AreEqual(object first, object second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (first == null || second == null || first.GetType() != second.GetType())
            {
                return false;
            }

            return string.Equals(ToText(first), ToText(second), StringComparison.Ordinal);
        }

        /// <summary>
        /// A hash code that agrees with <see cref="AreEqual"/>.
        /// </summary>
        public static int GetHashCode(object value)
        {
            return value == null ? 0 : StringComparer.Ordinal.GetHashCode(ToText(value));
        }

        /// <summary>
        /// The data contract text of <paramref name="value"/>.
        /// </summary>
        private static string ToText(object value)
        {
            var serializer = new DataContractSerializer(value.GetType());
            var builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                serializer.WriteObject(writer, value);
            }
            return builder.ToString();
        }
    }
}
