/*
 * Loads and saves objects as XML with XmlSerializer. Every call holds one static lock, so no two
 * calls of this class run at once. Loads return null for a missing file or for content that is not
 * valid XML for the expected type, and they throw only on bad arguments. Save writes indented
 * UTF-8 XML with each attribute on its own line.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Utilities.Internal.Shared
{
    internal static class SimpleXmlSerializer
    {
        static readonly object syncLock = new object();

        public static object Load(string file, Type expectedType)
        {
            if (expectedType == null)
            {
                throw new ArgumentNullException(nameof(expectedType));
            }
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException("string is null or empty", nameof(file));
            }
            // A missing file is not an error: it yields null, the same as an unreadable one.
            if (!new FileInfo(file).Exists)
            {
                return null;
            }

            object result = null;
            lock (syncLock)
            {
                try
                {
                    // DTD processing is prohibited, so a document with a DOCTYPE fails with
                    // XmlException and yields null.
                    using (var reader = new XmlTextReader(file) { DtdProcessing = DtdProcessing.Prohibit })
                    {
                        var serializer = new XmlSerializer(expectedType);
                        result = serializer.Deserialize(reader);
                    }
                }
                catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
                {
                    // an unreadable file yields null
                }
            }
            return result;
        }

        public static object Load(Stream stream, Type expectedType)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            if (expectedType == null)
            {
                throw new ArgumentNullException(nameof(expectedType));
            }

            object result = null;
            lock (syncLock)
            {
                try
                {
                    // Reads from the stream's current position; the reader is disposed around the
                    // read.
                    using (var reader = new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Prohibit })
                    {
                        var serializer = new XmlSerializer(expectedType);
                        result = serializer.Deserialize(reader);
                    }
                }
                catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
                {
                    // an unreadable stream yields null
                }
            }
            return result;
        }

        public static void Save(object valueToSave, string file)
        {
            if (valueToSave == null)
            {
                throw new ArgumentNullException(nameof(valueToSave));
            }
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException("string is null or empty", nameof(file));
            }

            lock (syncLock)
            {
                // The value is serialized into memory before the old file is replaced, so a
                // serialization failure leaves the old file untouched.
                var fileInfo = new FileInfo(file);
                var buffer = new MemoryStream();

                var settings = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                    NewLineOnAttributes = true,
                    NewLineHandling = NewLineHandling.Replace,
                    NewLineChars = Environment.NewLine
                };

                XmlWriter writer = null;
                try
                {
                    writer = XmlWriter.Create(buffer, settings);
                    // XmlSerializer uses the runtime type, so a derived object is saved with its
                    // own root element. Loading it back needs that same type passed as
                    // expectedType.
                    var serializer = new XmlSerializer(valueToSave.GetType());
                    serializer.Serialize(writer, valueToSave);
                }
                catch (InvalidOperationException)
                {
                    // a value that cannot be serialized is not saved
                    throw;
                }
                finally
                {
                    // Closing the writer flushes its remaining output into buffer; ToArray below
                    // depends on that flush having happened.
                    writer?.Close();
                }

                // The lock is still held here, so no Load in this class can see the file between
                // the delete and the write.
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
                File.WriteAllBytes(file, buffer.ToArray());
            }
        }
    }
}
