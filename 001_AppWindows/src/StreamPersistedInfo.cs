/*
 * Saves and loads the user's list of network receiver stream view models through the
 * PersistedProtectedData base class. Both directions use the same salt and the stream file path
 * from FileLocations.
 */
using System.Collections.Generic;
using AppCommon.ViewModels;

namespace AppWindows
{
    public class StreamPersistedInfo : PersistedProtectedData<List<Sv2DecNetReceiverStreamItemViewModel>>
    {
        /// <summary>
        /// Returns a new array on every access, so changes to one copy never reach the next call.
        /// </summary>
        private byte[] SaltCopy
        {
            get
            {
                return new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            }
        }

        public bool Save(List<Sv2DecNetReceiverStreamItemViewModel> streams)
        {
            return this.Save(streams, this.SaltCopy, FileLocations.Garvevik2UserStreamFilePath);
        }

        public List<Sv2DecNetReceiverStreamItemViewModel> Load()
        {
            return this.LoadFromDisk(this.SaltCopy, FileLocations.Garvevik2UserStreamFilePath);
        }
    }
}
