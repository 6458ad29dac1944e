/*
 * Event data carrying two independent flags for a recording-settings error: whether external
 * storage was removed from the master and whether the recording destination lacks credentials.
 * Both are fixed at construction.
 */
using System;

namespace App.Common.Util
{
    public class MultiUnitMasterRecordingSettingsErrorEventArgs : EventArgs
    {
        public MultiUnitMasterRecordingSettingsErrorEventArgs(bool externalStorageRemoved, bool recordingDestinationMissingCredentials)
        {
            ExternalStorageRemovedFromMaster = externalStorageRemoved;
            RecordingDestinationMissingCredentials = recordingDestinationMissingCredentials;
        }

        public bool ExternalStorageRemovedFromMaster { get; private set; }

        public bool RecordingDestinationMissingCredentials { get; private set; }
    }
}
