/*
 * Saves and loads Credentials through the PersistedProtectedData base class, using a fixed salt
 * and the credentials file path from FileLocations.
 */
using System.Security.Cryptography;
using KVMClient;

namespace AppWindows
{
    internal class UserPersistedInfo : PersistedProtectedData<Credentials>
    {
        /// <summary>
        /// Returns a new array on every access, so Save and Load each get their own copy.
        /// </summary>
        private byte[] SaltCopy
        {
            get
            {
                return new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            }
        }

        public bool Save(Credentials credentials)
        {
            return this.Save(credentials, this.SaltCopy, FileLocations.Garvevik1CredentialsFilePath);
        }

        public Credentials Load(string credentialsFilePath)
        {
            return this.LoadFromDisk(this.SaltCopy, FileLocations.Garvevik1CredentialsFilePath);
        }
    }
}
