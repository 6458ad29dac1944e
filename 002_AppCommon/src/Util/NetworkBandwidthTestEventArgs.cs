/*
 * Names the receiver and the transmitter of a network bandwidth test by identifier and display
 * name, each stored exactly as passed and read-only afterwards.
 */
using System;

namespace AppCommon.Util
{
    public class NetworkBandwidthTestEventArgs : EventArgs
    {
        public NetworkBandwidthTestEventArgs(string receiverUuid, string receiverName, string transmitterUuid, string transmitterName)
        {
            ReceiverUuid = receiverUuid;
            ReceiverName = receiverName;
            TransmitterUuid = transmitterUuid;
            TransmitterName = transmitterName;
        }

        public string ReceiverUuid { get; }

        public string ReceiverName { get; }

        public string TransmitterUuid { get; }

        public string TransmitterName { get; }
    }
}
