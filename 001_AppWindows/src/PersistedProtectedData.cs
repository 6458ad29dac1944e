using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using AppAndDevice;

namespace AppWindows
{
    /// <summary>
    /// Keeps a value of type <typeparamref name="T"/> in a file of its own, written as JSON
    /// (DataContractJsonSerializer) and encrypted for the current Windows user (DPAPI,
    /// <see cref="DataProtectionScope.CurrentUser"/>) with the salt the derived class gives. The
    /// same salt must be given to read the file back; a file written by another Windows user
    /// cannot be read.
    /// </summary>
    /// <typeparam name="T">The persisted value; it must be serializable by the data contract serializer.</typeparam>
    public abstract class PersistedProtectedData<T>
    {
        static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Serializes, encrypts and writes <paramref name="value"/> to <paramref name="filePath"/>,
        /// replacing the file; the folder is created when missing. The plain data and
        /// <paramref name="salt"/> are cleared from memory afterwards.
        /// </summary>
        /// <returns>True when the file was written; false when serializing, encrypting or writing failed (logged).</returns>
        protected bool Save(T value, byte[] salt, string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("No file path given.", nameof(filePath));
            }

            byte[] data = null;
            try
            {
                using (var stream = new MemoryStream())
                {
                    new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                    data = stream.ToArray();
                }

                var encrypted = ProtectedData.Protect(data, salt, DataProtectionScope.CurrentUser);

                var folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // FileMode.Create truncates an existing file.
                using (var outStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    outStream.Write(encrypted, 0, encrypted.Length);
                }

                return true;
            }
            catch (Exception e) when (e is System.Runtime.Serialization.SerializationException
                                   || e is System.Runtime.Serialization.InvalidDataContractException
                                   || e is CryptographicException
                                   || e is IOException
                                   || e is UnauthorizedAccessException
                                   || e is System.Security.SecurityException
                                   || e is NotSupportedException
                                   || e is ArgumentException)
            {
                Log.Warn(e, $"Saving {typeof(T).Name} to {filePath} failed.");
                return false;
            }
            finally
            {
                if (data != null)
                {
                    Array.Clear(data, 0, data.Length);
                }

                if (salt != null)
                {
                    Array.Clear(salt, 0, salt.Length);
                }
            }
        }

        /// <summary>
        /// Reads, decrypts and deserializes the value kept in <paramref name="filePath"/>.
        /// <paramref name="salt"/> is cleared from memory afterwards.
        /// </summary>
        /// <returns>
        /// The value; the default of <typeparamref name="T"/> (null) when the file is missing or
        /// cannot be read, decrypted (e.g. written by another Windows user or with another salt)
        /// or deserialized.
        /// </returns>
        protected T LoadFromDisk(byte[] salt, string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                {
                    return default(T);
                }

                var encrypted = File.ReadAllBytes(filePath);
                var data = ProtectedData.Unprotect(encrypted, salt, DataProtectionScope.CurrentUser);
                try
                {
                    using (var stream = new MemoryStream(data))
                    {
                        return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
                    }
                }
                finally
                {
                    Array.Clear(data, 0, data.Length);
                }
            }
            catch (Exception e) when (e is System.Runtime.Serialization.SerializationException
                                   || e is CryptographicException
                                   || e is IOException
                                   || e is UnauthorizedAccessException
                                   || e is System.Security.SecurityException
                                   || e is NotSupportedException
                                   || e is ArgumentException
                                   || e is System.Runtime.Serialization.InvalidDataContractException
                                   || e is InvalidCastException)
            {
                Log.Warn(e, $"Loading {typeof(T).Name} from {filePath} failed.");
                return default(T);
            }
            finally
            {
                if (salt != null)
                {
                    Array.Clear(salt, 0, salt.Length);
                }
            }
        }
    }
}
