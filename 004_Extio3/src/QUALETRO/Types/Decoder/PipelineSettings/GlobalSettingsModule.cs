using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.PipelineSettings
{
    /// <summary>
    /// The module of a decoder pipeline that holds the settings of the whole pipeline. It is
    /// connected to nothing.
    /// </summary>
    [DataContract, Serializable]
    public class GlobalSettingsModule : Module<GlobalSettings>
    {
        internal override int MaxInputs
        {
            get { return 0; }
        }
    }
}
