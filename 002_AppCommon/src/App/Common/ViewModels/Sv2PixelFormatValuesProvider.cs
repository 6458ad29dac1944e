/*
 * Supplies the pixel formats offered for decoder output. Each call builds a fresh list of four
 * formats and filters out Unknown, so callers get a new lazy sequence every time.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Common.ViewModels
{
    public class Sv2PixelFormatValuesProvider
    {
        public IEnumerable<QUALETRO.Types.Decoder.PixelFormat> GetDecoderOutputValues()
        {
            // Unknown is not in the base list, so the filter passes all four entries as written.
            // It still keeps Unknown out of the result whatever the base list holds.
            return GetBaseValues().Where(p => p != QUALETRO.Types.Decoder.PixelFormat.Unknown);
        }

        private IEnumerable<QUALETRO.Types.Decoder.PixelFormat> GetBaseValues()
        {
            return new List<QUALETRO.Types.Decoder.PixelFormat>
            {
                QUALETRO.Types.Decoder.PixelFormat.HKEncodeAvFastRgb32,
                QUALETRO.Types.Decoder.PixelFormat.HKEncodeAvFastYuv420PFull,
                QUALETRO.Types.Decoder.PixelFormat.HKEncodeAvFastYuv420PFull16,
                QUALETRO.Types.Decoder.PixelFormat.HKEncodeAvFastYuv420PLimited16
            };
        }
    }
}
