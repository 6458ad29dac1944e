using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A video panel module: shows the decoder that feeds it in a rectangle of the layout it feeds.
    /// </summary>
    [DataContract, Serializable]
    public class VideoPanel : Module<VideoPanelSettings>
    {
        internal override bool RequiresOutput
        {
            get { return true; }
        }
    }
}
