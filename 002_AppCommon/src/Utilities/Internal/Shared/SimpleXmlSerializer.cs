using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// this static class provides methods for saving / loading object data to / from XML format
    /// </summary>
    internal static class SimpleXmlSerializer
    {
        /// <summary>
        /// One lock is shared by every load and save, so only one XML read or write runs at a time,
        /// even across different files.
        /// </summary>
        static object syncLock = new object();

         /// <summary>
         /// Loads a file as an instance of expectedType. Returns null when the file does not exist,
         /// or when the XML is malformed or does not fit the type.
         /// </summary>
         public static object Load(
      string file,
      Type expectedType)
        {
            // validate method arguments
            if (expectedType == null)
            {
                throw new ArgumentNullException("expectedType");
            }

            //we will return an instance of the object (dynamically cast)
            var obj = default(object);

            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException(@"string is null or empty",
                                            "file");
            }

            var f = new FileInfo(file);

            // A missing file is not an error here. The caller gets null and must fall back to its
            // own defaults.
            if (false == f.Exists)
            {
                return (null);
            }


            //we want all threads to race for accessing the synchronised load.. so only one object gets instantiated per file being loaded.
            lock (syncLock)
            {
                // XmlSerializer reports content that does not match the type as
                // InvalidOperationException. Both caught kinds leave obj null.
                try
                {
                    using (var reader = new XmlTextReader(file))
                    {
                        // With no resolver, the reader does not fetch external DTDs or entities
                        // that the document names.
                        reader.XmlResolver = null;
                        var serializer = new XmlSerializer(expectedType);
                        obj = serializer.Deserialize(reader);
                    }
                }
                catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
                {
                    
                }
            }

            return obj;
        }

         /// <summary>
         /// Same as the file overload, but reads from a stream the caller supplies. The same
         /// null-on-bad-XML rule applies.
         /// </summary>
         public static object Load(
        Stream stream,
        Type expectedType)
        {
            // validate method arguments
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (expectedType == null)
            {
                throw new ArgumentNullException("expectedType");
            }

            //we will return an instance of the object (dynamically cast)
            var obj = default(object);

            //we want all threads to race for accessing the synchronised load.. so only one object gets instantiated per file being loaded.
            lock (syncLock)
            {
                try
                {
                    using (var reader = new XmlTextReader(stream))
                    {
                        reader.XmlResolver = null;
                        var serializer = new XmlSerializer(expectedType);
                        obj = serializer.Deserialize(reader);
                    }
                }
                catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
                {

                }
            }

            return obj;
        }

        /// <summary>
        /// Save a strongly typed object to an XML-based file on disk
        /// </summary>
        /// <param name="valueToSave">SMust be non null valid object</param>
        /// <param name="file">A valid file path to serialize to</param>
        /// <exception cref="ArgumentException">Occurs if the following parameters are null or empty string</exception>
        public static void Save(
      object valueToSave,
      string file)
        {
            if (valueToSave == null)
            {
                throw new ArgumentNullException("valueToSave");
            }

            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException(@"string is null or empty",
                                            "file");
            }

            // Save takes the same lock as Load, so a load never runs while this method is writing.
            lock (SimpleXmlSerializer.syncLock)
            {
                var fileInfo = new FileInfo(file);

                var settings = new XmlWriterSettings();

                //set encoding for xml file
                settings.Encoding = Encoding.UTF8;

                settings.Indent = true;
                // Each attribute goes on its own line, and newlines inside values are rewritten to
                // the platform newline.
                settings.NewLineOnAttributes = true;
                settings.NewLineHandling = NewLineHandling.Replace;
                settings.NewLineChars = Environment.NewLine;

                XmlWriter writer = default(XmlWriter);
                var buffer = new MemoryStream();

                try
                {
                    //save the file -- overwrite if exists
                    writer = XmlWriter.Create(buffer,
                                              settings);

                    // The serializer is built from the runtime type. Load must be given that same
                    // type to read the file back.
                    var serializer = new XmlSerializer(valueToSave.GetType());
                    serializer.Serialize(writer,
                                         valueToSave);
                }
                catch (InvalidOperationException)
                {
                    throw;
                }
                finally
                {
                    // writer stays null if Create threw, so only a writer that was created gets
                    // closed. Closing flushes any buffered output.
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }

                if (fileInfo.Exists) fileInfo.Delete();
                File.WriteAllBytes(file, buffer.ToArray());
            }
        }
    }
}
