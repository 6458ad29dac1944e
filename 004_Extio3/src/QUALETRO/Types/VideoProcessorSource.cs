using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A video source of an audio/video processor: the video capture that feeds it, placed in the processor's picture.
    /// </summary>
    [DataContract, Serializable]
    public class VideoProcessorSource : Module<VideoProcessorSourceSettings>
    {
        /// <summary>
        /// The module that feeds this one, or null.
        /// </summary>
        public IModule In
        {
            get { return InModules.Count > 0 ? InModules[0] : null; }
        }

        internal override bool RequiresInput
        {
            get { return true; }
        }

        internal override bool RequiresOutput
        {
            get { return true; }
        }
    }
}
