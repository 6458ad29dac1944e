using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A decoder module: decodes the stream that feeds it for the panels or audio outputs it feeds.
    /// </summary>
    [DataContract, Serializable]
    public class Decoder : Module<DecoderSettings>
    {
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
