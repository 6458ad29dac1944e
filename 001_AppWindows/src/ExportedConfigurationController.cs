/*
 * Writes exported configurations as indented XML with DataContractSerializer and reads them back,
 * using the known types from ConfigurationTypes. Save returns the path it wrote, or an empty
 * string, and logs file and permission errors instead of throwing. Load never returns null: any
 * failure, or a file that lacks all three expected settings groups, yields a fresh empty
 * configuration.
 */
using AppAndDevice;
using AppCommon;
using AppCommon.Util;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Xml;

namespace AppWindows
{
    /// <summary>
    /// Controller for saving and loading exported configuration files
    /// </summary>
    public class ExportedConfigurationController : ExportedConfigurationControllerBase
    {
        static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        public override string Save(ExportedConfiguration configuration, string exportedFilePath)
        {
            string fileName = string.Empty;
            if (configuration != null)
            {
                var persistedFileNameParameter = configuration.FileName;

                // A configuration without a file name goes to exportedFilePath, or to the first
                // free numbered variant of it. One that already has a name is written there, and
                // exportedFilePath is ignored.
                if (string.IsNullOrWhiteSpace(persistedFileNameParameter))
                {
                    int countNumber = 1;
                    string altFilePath = exportedFilePath;

                    var ext = Path.GetExtension(altFilePath);
                    var dirname = Path.GetDirectoryName(altFilePath);
                    var filename = Path.GetFileNameWithoutExtension(altFilePath);
                    // Numbering starts at 2: with 'cfg.xml' and 'cfg (2).xml' both present, the
                    // file becomes 'cfg (3).xml'.
                    while (File.Exists(altFilePath))
                    {
                        altFilePath = Path.Combine(dirname, filename + string.Format(" ({0})", ++countNumber)) + ext;
                    }

                    persistedFileNameParameter = altFilePath;
                }

                var serializer = new DataContractSerializer(typeof(ExportedConfiguration), ConfigurationTypes);

                // true will ensure this is a pretty-print function.  This should only affect the
                // on-disk file, so that it is readable.
                var settings = new XmlWriterSettings
                {
                    Indent = true,
                };

                try
                {
                    using (var writer = XmlWriter.Create(persistedFileNameParameter, settings))
                    {
                        serializer.WriteObject(writer, configuration);
                        fileName = persistedFileNameParameter;
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is SecurityException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
                {
                    // Other exception types propagate to the caller.
                    Log.Error(ex, $"Failed to save '{persistedFileNameParameter}' settings file");
                }
            }
            return fileName;
        }

        /// <summary>
        /// Any exception, including a missing file, is logged and yields the empty default.
        /// </summary>
        public override ExportedConfiguration Load(string filePath)
        {
            var config = new ExportedConfiguration();

            var serializer = new DataContractSerializer(typeof(ExportedConfiguration), ConfigurationTypes);

            try
            {
                using (var reader = new StreamReader(filePath))
                {
                    var fi = new FileInfo(filePath);
                    var ec = serializer.ReadObject(reader.BaseStream) as ExportedConfiguration;
                    // FileName and TimeStamp come from the path and the file's last write time,
                    // not from the XML.
                    if (ec != null)
                    {
                        ec.FileName = filePath;
                        ec.TimeStamp = fi.LastWriteTime;
                    }

                    // validate
                    if (ec?.SavedCommonSettings?.EthernetInterface != null || ec?.SavedSettings != null || ec?.DecoderSavedSettings != null)
                    {
                        config = ec;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to de-serialize imported settings file '{filePath}'.");
            }
            return config;
        }
    }
}
