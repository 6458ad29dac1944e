using System;
using System.Linq;
using QUALETRO.Types.Decoder.PipelineSettings;

namespace QUALETRO.Types.Decoder.Extensions
{
    /// <summary>
    /// Helpers on a decoder pipeline.
    /// </summary>
    public static class PipelineExtensions
    {
        /// <summary>
        /// The module that holds the settings of the whole pipeline (on-screen options, background
        /// colour, failsafe, emergency notification), or null when the pipeline has none.
        /// </summary>
        public static GlobalSettingsModule Settings(this Pipeline pipeline)
        {
            return pipeline?.Modules.OfType<GlobalSettingsModule>().FirstOrDefault();
        }
    }
}
