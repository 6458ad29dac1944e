/*
 * Keeps the user-management settings in a per-user encrypted file and serves them through an
 * in-memory cache. Save clones the settings, serializes them to JSON with
 * DataContractJsonSerializer, encrypts the bytes with DPAPI for the current Windows user and
 * overwrites the file. Load first checks MemoryCache.Default. On a miss it decrypts and
 * deserializes the file through LoadFromDisk, caches the result with a watch on the file so that a
 * change to the file drops the entry, and hands back the result of DeepClone.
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
    /// Read/writes users and their settings on the computer.
    /// </summary>
    internal class SecuredSettingsController : ISecuredSettingsController
    {
        /// <summary>
        /// Key of the settings object in MemoryCache.Default; it must differ from the keys that
        /// other controllers use in the same default cache.
        /// </summary>
        private const string CacheEntry = "SecuredSettings";

        /// <summary>
        /// A new array is built on every get, so clearing the returned array after use never
        /// changes what the next Save or LoadFromDisk receives. Both must pass the same bytes as
        /// DPAPI entropy, or decryption fails.
        /// </summary>
        private static byte[] SaltCopy
        {
            get => new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        }

        private static readonly LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Serializes and saves the settings to disk.
        /// </summary>
        /// <returns></returns>
        public bool Save(SecuredSettings settings)
        {
            // Ensure settings were specified
            if (settings?.UserManagementUsers == null)
            {
                // Settings without a user list are never written; the caller gets false and the
                // file is left untouched.
                return false;
            }
            
            // Clone the object before serializing it.
            var clonedSettings = settings.DeepClone();

            byte[] data = null;
            // Serialize the config with JSON using a MemoryStream
            using (var stream = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(typeof(SecuredSettings));
                ser.WriteObject(stream, clonedSettings);
                data = stream.ToArray();
            }

            // Encrypt the data       
            var salt = SaltCopy;
            // Encryption is bound to the current Windows user and to the salt, so only that user,
            // passing the same salt, can Unprotect the file in LoadFromDisk. A
            // CryptographicException here is outside the try and reaches the caller.
            var encrypted = ProtectedData.Protect(data, salt, DataProtectionScope.CurrentUser);

            Array.Clear(data, 0, data.Length);   // Clear out in-memory original unencrypted data
            Array.Clear(salt, 0, salt.Length);   // Clear out unencrypted Salt copy in memory

            // Write the encrypted data to a file
            FileStream outStream = null;
            try
            {
                FileLocations.EnsureDataFilePathsExist();
                // FileMode.Create truncates an existing file, so the previous settings are
                // replaced as a whole.
                outStream = new FileStream(FileLocations.SecuredSettingsFilePath, FileMode.Create, FileAccess.Write);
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
                // Only the I/O and access errors listed in the filter are logged and turned into
                // false; other exceptions propagate.
                Log.Warn(e, "PersistInfo failed.");
            }
            finally
            {
                outStream?.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Loads the settings from disk.
        /// </summary>
        /// <returns></returns>
        public SecuredSettings Load()
        {
            SecuredSettings settings = null;

            ObjectCache cache = MemoryCache.Default;

            // See if the settings are cached in memory
            settings = cache[CacheEntry] as SecuredSettings;

            // If the value was not in memory, load it.
            if (settings == null)
            {
                CacheItemPolicy policy = new CacheItemPolicy();

                var changePaths = new System.Collections.Generic.List<string> { FileLocations.SecuredSettingsFilePath };
                // The change monitor evicts the cache entry when the file on disk changes, so the
                // next Load reads the new contents.
                policy.ChangeMonitors.Add(new HostFileChangeMonitor(changePaths));

                settings = LoadFromDisk();
                if (settings != null)
                {
                    cache.Set(CacheEntry, settings, policy);                // Cache it in memory for fast future retrieval
                    Log.Debug("SecuredSettings were loaded from file");
                }
            }
            else
            {
                Log.Debug("SecuredSettings were loaded from cache");
            }

            // Callers get the result of DeepClone, not the cached object itself. Changes take
            // effect through Save, whose file write triggers the change monitor and evicts the
            // cache entry.
            return ((settings != null ? settings.DeepClone() : null) as SecuredSettings);
        }

        private SecuredSettings LoadFromDisk()
        {
            SecuredSettings settings = null;
            var dataFile = new FileInfo(FileLocations.SecuredSettingsFilePath);
            if (dataFile.Exists)
            {
                FileStream inStream = null;
                byte[] salt = null;
                try
                {

                    inStream = new System.IO.FileStream(FileLocations.SecuredSettingsFilePath, FileMode.Open, FileAccess.Read);
                    // The buffer is sized to the file length captured by FileInfo, and a single
                    // Read call must fill it.
                    var encrypted = new byte[dataFile.Length];
                    // A short read skips decryption and ends in an empty SecuredSettings at the
                    // bottom of the method.
                    if (inStream.Read(encrypted, 0, encrypted.Length) == encrypted.Length)
                    {
                        salt = SaltCopy;
                        // Unprotect must use the same salt and scope as Save. A
                        // CryptographicException here, or a SerializationException from ReadObject
                        // below, is outside the catch filter and propagates out of Load.
                        var data = ProtectedData.Unprotect(encrypted, salt, DataProtectionScope.CurrentUser);

                        using (var stream = new MemoryStream(data))
                        {
                            var ser = new DataContractJsonSerializer(typeof(SecuredSettings));
                            settings = (SecuredSettings)ser.ReadObject(stream);
                        }

                        System.Array.Clear(data, 0, data.Length);
                        // A file that deserializes to null, or to settings without a user list, is
                        // treated like no file: an empty SecuredSettings is returned.
                        if (settings?.UserManagementUsers == null)
                        {
                            return new SecuredSettings();
                        }

                        return settings;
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
                    Log.Warn(e, "RetrieveInfo failed.");
                }
                finally
                {
                    // salt stays null unless the read succeeded, so it is cleared only when a copy
                    // was actually taken.
                    if (salt != null)
                    {
                        Array.Clear(salt, 0, salt.Length);
                    }

                    inStream?.Dispose();
                }
            }

            // A missing file, a short read and a logged I/O error all end here, so this method
            // never returns null.
            return new SecuredSettings();
        }
    }
}
