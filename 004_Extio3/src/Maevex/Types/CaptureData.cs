using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// How an encoder captures its HDMI input and its sound.
    /// </summary>
    [DataContract, Serializable]
    public class CaptureData
    {
        [DataMember]
        public AudioInData AudioIn { get; set; }

        [DataMember]
        public CaptureFpsDivider HdmiVideoInFpsDivider { get; set; }

        [DataMember]
        public bool StopCaptureOnInputSignalLoss { get; set; }

        /// <summary>
        /// Seconds without input signal before the capture stops.
        /// </summary>
        [DataMember]
        public int NoSignalDelay { get; set; }
    }
}
