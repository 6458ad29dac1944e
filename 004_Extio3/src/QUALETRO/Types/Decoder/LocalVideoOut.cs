using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A local video output module: shows the layout that feeds it on one video output of the unit.
    /// </summary>
    [DataContract, Serializable]
    public class LocalVideoOut : Module<LocalVideoOutSettings>
    {
        internal override bool RequiresInput
        {
            get { return true; }
        }
    }
}
