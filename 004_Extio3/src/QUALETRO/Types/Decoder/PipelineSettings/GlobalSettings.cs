using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.PipelineSettings
{
    /// <summary>
    /// Settings of a whole decoder pipeline.
    /// </summary>
    [DataContract, Serializable]
    [KnownType(typeof(FileReader<FileSettingsLocalStorage>)), KnownType(typeof(FileReader<FileSettingsUSB>))]
    public class GlobalSettings : ModuleSettings
    {
        /// <summary>
        /// True to show the name of the media over each panel.
        /// </summary>
        [DataMember]
        public bool DisplayMediaNamesOnScreen { get; set; }

        /// <summary>
        /// True to show an icon over the panel whose audio is played.
        /// </summary>
        [DataMember]
        public bool DisplayAudioIconOnScreen { get; set; }

        /// <summary>
        /// Colour of the parts of the layouts that no panel covers.
        /// </summary>
        [DataMember]
        public Extio3.Types.ArgbPixel BackgroundColor { get; set; }

        /// <summary>
        /// The file shown instead of a stream that is lost, or null for none.
        /// </summary>
        [DataMember]
        public IStreamContent Failsafe { get; set; }

        /// <summary>
        /// The message shown over every layout, or null when the unit has none.
        /// </summary>
        [DataMember]
        public EmergencyNotificationSettings EmergencyNotification { get; set; }
    }
}
