using System.Linq;
using KVMClient;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;

namespace AppCommon.ViewModels.Utils
{
    /// <summary>
    /// Questions asked of a decoder's context.
    /// </summary>
    public static class ContextUtils
    {
        /// <summary>
        /// True when the decoder has an output that carries digital video and audio but is not
        /// HDCP capable.
        /// </summary>
        public static bool HasUnsafeMonitor(UnitSnapshot snapshot)
        {
            var ctx = snapshot?.Context as Context;
            return ctx?.Info?.PipelineInformation?.OutputsInformation?.Any(p => p.AVSupport.HasFlag(AVCombination.DigitalVideoAndAudio) && !p.IsHDCPCapable) == true;
        }
    }
}
