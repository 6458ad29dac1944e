using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a video panel module.
    /// </summary>
    [DataContract, Serializable]
    public class VideoPanelSettings : ModuleSettings
    {

        /// <summary>
        /// Where the panel is placed in its layout.
        /// </summary>
        [DataMember]
        public RectangleDouble LayoutRect { get; set; }

        /// <summary>
        /// Order of the panel among the panels of its layout; higher is in front.
        /// </summary>
        [DataMember]
        public int ZOrder { get; set; }

        /// <summary>
        /// How the decoded picture is scaled to the panel.
        /// </summary>
        [DataMember]
        public ScalingType ScalingType { get; set; }

        /// <summary>
        /// Brightness, contrast, hue and saturation of the panel.
        /// </summary>
        [DataMember]
        public ProcAmps ProcAmps { get; set; } = new ProcAmps();
    }
}
