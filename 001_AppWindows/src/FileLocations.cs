using AppCommon;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace AppWindows
{
    /// <summary>
    /// Provides constant file locations used in the application.
    /// </summary>
    internal static class FileLocations
    {
        /// <summary>
        /// Application-specific and computer-specific data files,
        /// such as settings files.
        /// </summary>
        public static readonly string LocalDataFilesFolder;

        /// <summary>
        /// Application-specific data files shared by all users of the computer.
        /// </summary>
        public static readonly string AppDataFilesFolder;

        /// <summary>
        /// Fully qualified file path for the application credentials file.
        /// </summary>
        public static readonly string AppCredentialsFilePath;

        /// <summary>
        /// Fully qualified file path for application-specific,
        /// computer-specific, encrypted user settings.
        /// </summary>
        public static readonly string SecuredSettingsFilePath;

        /// <summary>
        /// Fully qualified file path for application-specific,
        /// computer-specific, user settings.
        /// </summary>
        public static readonly string AppSettingsFilePath;

        /// <summary>
        /// Fully qualified file path for the encrypted password of the older encoders and
        /// decoders.
        /// </summary>
        public static readonly string Garvevik1CredentialsFilePath;

        /// <summary>
        /// Fully qualified file path for the encrypted list of the user's decoder streams.
        /// </summary>
        public static readonly string Garvevik2UserStreamFilePath;

        /// <summary>
        /// Fully qualified file path for the encrypted streaming-service settings (keys, server
        /// addresses, proxy) of the encoders.
        /// </summary>
        public static readonly string Maevex2UserPersistedInfoFilePath;

        /// <summary>
        /// Initializes the <see cref="FileLocations"/> class.
        /// </summary>
        static FileLocations()
        {
            // Analyse the executing assembly path
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // For an installed build this is the product folder itself, for example "ProductName"
            // when running from "...\Vendor\ProductName".
            string deploymentFolderName = Path.GetFileName(path);
            string parentFolderName = Path.GetFileName(Path.GetDirectoryName(path));

            // Becomes the first folder level under the special folders; only development layouts
            // replace it with the manufacturer/division name.
            string parentFolderOrDeploymentFolderName;

            // If the parent path is "bin" or "x86", we're in a development subfolder and use the manufacturer/division name;
            // Otherwise, the parent folder name is used as it is
            if (parentFolderName.ToLowerInvariant() == "bin" || parentFolderName.ToLowerInvariant() == "x86")
            {
                // A build output such as "...\bin\Debug" or "...\bin\x86\Release" has no
                // meaningful parent name, so a fixed name keeps data in the same place as an
                // installed build.
                parentFolderOrDeploymentFolderName = StringProvider.ManufacturerDivisionName;
            }
            else
            {
                parentFolderOrDeploymentFolderName = parentFolderName;
            }

            // Build configuration folders are replaced by the software name so Debug and Release
            // builds share one data folder; any other folder name is kept as it is.
            switch (deploymentFolderName.ToLowerInvariant())
            {
                case "debug":
                case "release":
                    deploymentFolderName = StringProvider.SoftwareName;
                    break;
            }

            // Per-user, per-computer data; the credentials and both settings files live here.
            LocalDataFilesFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    parentFolderOrDeploymentFolderName,
                    deploymentFolderName);

            // Shared by all users of the computer; the path is only computed here and nothing else
            // in this class is placed under it.
            AppDataFilesFolder =  Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    parentFolderOrDeploymentFolderName,
                    deploymentFolderName);

            // The file names all start with the deployment folder name, so a renamed deployment
            // folder looks for new files and ignores the old ones.
            AppCredentialsFilePath = Path.Combine(
                LocalDataFilesFolder,
                    deploymentFolderName + "." + StringProvider.Extio3 + ".dat");

            // Differs from the credentials file only by the ".settings" part before ".dat"; keep
            // the two names distinct.
            SecuredSettingsFilePath = Path.Combine(
               LocalDataFilesFolder,
                   deploymentFolderName + "." + StringProvider.Extio3 + ".settings.dat");

            AppSettingsFilePath = Path.Combine(
               LocalDataFilesFolder,
                   deploymentFolderName + ".settings");

            Garvevik1CredentialsFilePath = Path.Combine(
               LocalDataFilesFolder,
                   deploymentFolderName + ".Maevex1.dat");

            Garvevik2UserStreamFilePath = Path.Combine(
               LocalDataFilesFolder,
                   deploymentFolderName + ".Maevex2.streams.dat");

            Maevex2UserPersistedInfoFilePath = Path.Combine(
               LocalDataFilesFolder,
                   deploymentFolderName + ".Maevex2.dat");
        }

        /// <summary>
        /// Ensures the data folders exist.
        /// </summary>
        public static void EnsureDataFilePathsExist()
        {
            // These are specified as SpecialFolder.* so we don't have to think about writing permission later.
            // Without calling Directory.CreateDirectory(), we aren't certain IO opens the path with right permissions
            if (!Directory.Exists(LocalDataFilesFolder))
            {
                // CreateDirectory also creates any missing parent folders, so the manufacturer
                // level needs no separate step.
                Directory.CreateDirectory(LocalDataFilesFolder);
            }

            if (!Directory.Exists(AppDataFilesFolder))
            {
                Directory.CreateDirectory(AppDataFilesFolder);
            }
        }
    }
}
