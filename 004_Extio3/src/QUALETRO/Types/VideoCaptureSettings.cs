using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of a video capture module.
    /// </summary>
    [DataContract, Serializable]
    public class VideoCaptureSettings : ModuleSettings
    {
        /// <summary>
        /// Whether the capture runs.
        /// </summary>
        [DataMember]
        public UserAction UserAction { get; set; }

        /// <summary>
        /// The action button that starts and stops the capture.
        /// </summary>
        [DataMember]
        public ActionButtonID ActionButtonID { get; set; }

        /// <summary>
        /// Pixel format the input is captured in.
        /// </summary>
        [DataMember]
        public PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// True to give the source the unit's own EDID instead of the display's.
        /// </summary>
        [DataMember]
        public bool DisableEDIDPassThrough { get; set; }
    }
}
