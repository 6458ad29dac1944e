/*
 * Stores per-user application data in files encrypted with DPAPI for the current Windows user. The
 * main UserPersistedInfo object is read through Retrieve. Retrieve keeps it in MemoryCache.Default
 * under a monitor on its file and falls back to a new empty object when nothing can be read. It
 * hands out the cached instance itself, which the parameterless Save writes back. The Maevex2
 * settings go through a nested PersistedProtectedData subclass to their own file, using this
 * class's salt.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using AppAndDevice;
using AppCommon;

namespace AppWindows
{
    /// <summary>
    /// Read/writes user persisted information settings on the computer.
    /// </summary>
    internal class UserPersistedInfoController : IUserPersistedInfoController
    {
        /// <summary>
        /// Key under which Retrieve reads and stores the cached object in MemoryCache.Default.
        /// </summary>
        private const string CacheEntry = "UserPersistedInfo";

        /// <summary>
        /// Gets persisted user information.
        /// </summary>
        /// <returns></returns>
        public AppCommon.UserPersistedInfo PersistedInfo =>
            Retrieve();

        /// <summary>
        /// A new array is built on every get, so LoadFromDisk and the private Save can clear their
        /// copy without affecting later calls. Both must pass the same bytes as DPAPI entropy, and
        /// the nested file class uses the same salt.
        /// </summary>
        private static byte[] SaltCopy
        {
            get => new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        }

        private static readonly LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Serializes and saves the persisted information.
        /// </summary>
        /// <returns></returns>
        public bool Save() => Save(Retrieve());

        /// <summary>
        /// Reads the streaming-service settings from their own encrypted file.
        /// </summary>
        /// <returns>The saved settings, or null when none are saved or the file cannot be read.</returns>
        public Maevex2UserPersistedInfo Load() =>
            new Maevex2PersistedInfoFile().Load();

        /// <summary>
        /// Encrypts and saves the streaming-service settings to their own file.
        /// </summary>
        public bool Save(Maevex2UserPersistedInfo info) =>
            new Maevex2PersistedInfoFile().Save(info);

        /// <summary>
        /// The encrypted file of the streaming-service settings, with this controller's salt.
        /// </summary>
        private sealed class Maevex2PersistedInfoFile : PersistedProtectedData<Maevex2UserPersistedInfo>
        {
            /// <summary>
            /// This subclass supplies only the salt and the path; reading and decryption come from
            /// the PersistedProtectedData base.
            /// </summary>
            public Maevex2UserPersistedInfo Load() =>
                LoadFromDisk(SaltCopy, FileLocations.Maevex2UserPersistedInfoFilePath);

            public bool Save(Maevex2UserPersistedInfo info) =>
                Save(info, SaltCopy, FileLocations.Maevex2UserPersistedInfoFilePath);
        }

        /// <summary>
        /// Reports false only when decryption throws CryptographicException, for example for a file
        /// protected under another Windows user. A missing file or a logged read error still gives
        /// true.
        /// </summary>
        public bool CanLoadPersistedData()
        {
            var result = true;
            try
            {
                LoadFromDisk();
            }
            catch (CryptographicException)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Serializes and saves the persisted information.
        /// </summary>
        /// <param name="persistedInfo"></param>
        /// <returns></returns>
        private bool Save(AppCommon.UserPersistedInfo persistedInfo)
        {
            byte[] data = null;
            // Serialize the config with JSON using a MemoryStream
            using (var stream = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(typeof(AppCommon.UserPersistedInfo));
                ser.WriteObject(stream, persistedInfo);
                data = stream.ToArray();
            }

            // Encrypt the data       
            var salt = SaltCopy;
            // This call is outside the try, so a CryptographicException from Protect reaches the
            // caller instead of producing false.
            var encrypted = ProtectedData.Protect(data, salt, DataProtectionScope.CurrentUser);
            System.Array.Clear(data, 0, data.Length);   // Clear out in-memory original unencrypted data
            System.Array.Clear(salt, 0, salt.Length);   // Clear out unencrypted Salt copy in memory

            // Write the encrypted data to a file
            FileStream outStream = null;
            try
            {
                FileLocations.EnsureDataFilePathsExist();
                // FileMode.Create truncates any existing file. This is the path that Retrieve's
                // change monitor watches, so a successful write evicts the cached object.
                outStream = new FileStream(FileLocations.AppCredentialsFilePath, FileMode.Create, FileAccess.Write);
                outStream.Write(encrypted, 0, encrypted.Length);
                return true;
            }
            catch (Exception e) when (e is ArgumentException
                                   || e is NotSupportedException
                                   || e is FileNotFoundException
                                   || e is IOException
                                   || e is System.Security.SecurityException
                                   || e is UnauthorizedAccessException
                                   || e is ObjectDisposedException)
            {
                Log.Warn(e, "PersistInfo failed.");
            }
            finally
            {
                outStream?.Dispose();
            }

            return false;
        }

        private AppCommon.UserPersistedInfo Retrieve()
        {
            ObjectCache cache = MemoryCache.Default;
            // The cached object is returned directly, not through DeepClone, so edits made through
            // PersistedInfo are what the parameterless Save writes.
            var result = cache[CacheEntry] as AppCommon.UserPersistedInfo;
            if (result == null)   // If the cacheEntry was not in the cache
            {
                CacheItemPolicy policy = new CacheItemPolicy();
                var changePaths = new System.Collections.Generic.List<string> { FileLocations.AppCredentialsFilePath };
                // The monitor removes the entry when the file changes, so after a Save or an
                // outside edit the next access rereads the disk.
                policy.ChangeMonitors.Add(new HostFileChangeMonitor(changePaths));
                try
                {
                    result = this.LoadFromDisk();
                }
                catch (CryptographicException)
                {
                    // A file that cannot be decrypted is treated like a missing one instead of
                    // failing the caller.
                    result = null;
                }

                if (result != null)
                {
                    Log.Debug("UserPersistedInfo was loaded from file");
                }
                else
                {
                    // Unlike in SecuredSettingsController, the empty default is cached too, so
                    // later reads keep returning this same instance until the file changes.
                    result = new AppCommon.UserPersistedInfo();
                }

                cache.Set(CacheEntry, result, policy);
            }
            else
            {
                Log.Debug("UserPersistedInfo was loaded from cache");
            }

            return result;
        }

        private AppCommon.UserPersistedInfo LoadFromDisk()
        {
            var dataFile = new FileInfo(FileLocations.AppCredentialsFilePath);
            if (dataFile.Exists)
            {
                FileStream inStream = null;
                byte[] salt = null;
                try
                {

                    inStream = new System.IO.FileStream(FileLocations.AppCredentialsFilePath, FileMode.Open, FileAccess.Read);
                    // One Read must fill a buffer sized to the file length; a short read skips
                    // decryption and returns null.
                    var encrypted = new byte[dataFile.Length];
                    if (inStream.Read(encrypted, 0, encrypted.Length) == encrypted.Length)
                    {
                        salt = SaltCopy;
                        // Needs the same salt and CurrentUser scope as Save.
                        // CryptographicException is outside the filter below and propagates to
                        // Retrieve or CanLoadPersistedData, which both catch it.
                        var data = ProtectedData.Unprotect(encrypted, salt, DataProtectionScope.CurrentUser);

                        AppCommon.UserPersistedInfo info = null;
                        using (var stream = new MemoryStream(data))
                        {
                            var ser = new DataContractJsonSerializer(typeof(AppCommon.UserPersistedInfo));
                            info = (AppCommon.UserPersistedInfo)ser.ReadObject(stream);
                        }

                        System.Array.Clear(data, 0, data.Length);
                        // info can itself be null when the file holds a JSON null; Retrieve then
                        // falls back to a new default object.
                        return info;
                    }
                    else
                    {
                        // Failed to read encrypted data
                    }
                }
                catch (Exception e) when (e is ArgumentException
                                    || e is NotSupportedException
                                    || e is FileNotFoundException
                                    || e is IOException
                                    || e is System.Security.SecurityException
                                    || e is UnauthorizedAccessException
                                    || e is ObjectDisposedException)
                {
                    // The listed I/O and access errors are logged and end in null.
                    Log.Warn(e, "RetrieveInfo failed.");
                }
                finally
                {
                    if (salt != null)
                    {
                        System.Array.Clear(salt, 0, salt.Length);
                    }

                    inStream?.Dispose();
                }
            }

            // Null covers a missing file, a short read and any logged error.
            return null;
        }
    }
}
