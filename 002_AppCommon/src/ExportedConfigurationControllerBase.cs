using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AppAndDevice;
using AppCommon.Util;

namespace AppCommon
{
    /// <summary>
    /// Saves and loads exported configurations. The derived controller does the reading and
    /// writing of one file; this base keeps the user-defined configurations, the ones saved in
    /// <see cref="UserDefinedConfigurationPath"/>.
    /// </summary>
    public abstract class ExportedConfigurationControllerBase
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// NTP server written into exported default configurations.
        /// </summary>
        public const string DefaultNTPServer = "pool.ntp.org";

        /// <summary>
        /// Extension of the files of user-defined configurations that carry none of their own.
        /// </summary>
        public const string UserDefinedConfigurationExtension = ".fav";

        private static Type[] configurationTypes;

        private List<ExportedConfiguration> userDefined;

        /// <summary>
        /// Gets the folder where user-defined configurations are kept.
        /// </summary>
        public virtual string UserDefinedConfigurationPath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            StringProvider.ManufacturerDivisionName,
            StringProvider.SoftwareName,
            "Configurations");

        /// <summary>
        /// Gets the user-defined configurations, read from <see cref="UserDefinedConfigurationPath"/>
        /// the first time and again on <see cref="RefreshUserDefined"/>.
        /// </summary>
        public List<ExportedConfiguration> UserDefined
        {
            get
            {
                if (userDefined == null)
                {
                    RefreshUserDefined();
                }

                return userDefined;
            }
        }

        /// <summary>
        /// Gets the types a serializer of <see cref="ExportedConfiguration"/> must know besides the
        /// declared ones: every concrete data contract class of the library that holds the
        /// settings types, so that settings stored through a base type (such as pipeline modules)
        /// can be written and read back.
        /// </summary>
        protected static IEnumerable<Type> ConfigurationTypes
        {
            get
            {
                if (configurationTypes == null)
                {
                    configurationTypes = typeof(Extio3.Types.CommonSettings).Assembly.GetTypes()
                        .Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && !t.IsGenericTypeDefinition &&
                                    t.IsDefined(typeof(DataContractAttribute), false))
                        .ToArray();
                }

                return configurationTypes;
            }
        }

        /// <summary>
        /// Writes <paramref name="configuration"/> to <paramref name="exportedFilePath"/>, or, when
        /// the configuration has no <see cref="ExportedConfiguration.FileName"/>, to a free name
        /// next to it.
        /// </summary>
        /// <returns>The path written, or an empty string when nothing was written.</returns>
        public abstract string Save(ExportedConfiguration configuration, string exportedFilePath);

        /// <summary>
        /// Reads the configuration in <paramref name="filePath"/>.
        /// </summary>
        /// <returns>The configuration read; an empty configuration when the file cannot be read.</returns>
        public abstract ExportedConfiguration Load(string filePath);

        /// <summary>
        /// Saves <paramref name="configuration"/> as a user-defined configuration: in
        /// <see cref="UserDefinedConfigurationPath"/>, in a file named after the configuration
        /// (or in its own <see cref="ExportedConfiguration.FileName"/> when it has one). The list
        /// of user-defined configurations is read again afterwards.
        /// </summary>
        /// <returns>The path written, or an empty string when nothing was written.</returns>
        public string Save(ExportedConfiguration configuration)
        {
            if (configuration == null)
            {
                return string.Empty;
            }

            try
            {
                Directory.CreateDirectory(UserDefinedConfigurationPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException)
            {
                Log.Error(ex, $"Unable to create the configurations folder '{UserDefinedConfigurationPath}'.");
                return string.Empty;
            }

            var path = Path.Combine(UserDefinedConfigurationPath, GetFileName(configuration));
            var written = Save(configuration, path);
            RefreshUserDefined();
            return written;
        }

        /// <summary>
        /// Reads the configurations in <paramref name="filesPath"/>; files that do not hold a
        /// configuration are left out.
        /// </summary>
        public List<ExportedConfiguration> LoadFromSelectedFiles(IEnumerable<string> filesPath)
        {
            var configurations = new List<ExportedConfiguration>();
            if (filesPath == null)
            {
                return configurations;
            }

            foreach (var filePath in filesPath)
            {
                var configuration = Load(filePath);
                if (IsLoaded(configuration))
                {
                    configurations.Add(configuration);
                }
            }

            return configurations;
        }

        /// <summary>
        /// Reads the user-defined configurations again from <see cref="UserDefinedConfigurationPath"/>.
        /// </summary>
        public void RefreshUserDefined()
        {
            var configurations = new List<ExportedConfiguration>();
            if (Directory.Exists(UserDefinedConfigurationPath))
            {
                try
                {
                    configurations = LoadFromSelectedFiles(Directory.EnumerateFiles(UserDefinedConfigurationPath).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList());
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    Log.Error(ex, $"Unable to read the configurations folder '{UserDefinedConfigurationPath}'.");
                }
            }

            userDefined = configurations;
        }

        /// <summary>
        /// A loaded configuration holds settings; an empty one (as <see cref="Load"/> returns for an
        /// unreadable file) does not.
        /// </summary>
        private static bool IsLoaded(ExportedConfiguration configuration)
        {
            return configuration != null &&
                   (configuration.SavedCommonSettings != null || configuration.SavedSettings != null || configuration.DecoderSavedSettings != null);
        }

        /// <summary>
        /// The file name of a user-defined configuration: its own file name when it has one, else
        /// its name with the characters a file name cannot hold replaced.
        /// </summary>
        private static string GetFileName(ExportedConfiguration configuration)
        {
            if (!string.IsNullOrWhiteSpace(configuration.FileName))
            {
                return Path.GetFileName(configuration.FileName);
            }

            var name = string.IsNullOrWhiteSpace(configuration.Name) ? "Configuration" : configuration.Name.Trim();
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '_');
            }

            return name + (configuration.ConfigurationExtension ?? UserDefinedConfigurationExtension);
        }
    }
}
