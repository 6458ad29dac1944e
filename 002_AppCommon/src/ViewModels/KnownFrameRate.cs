/*
 * Pairs a frame rate with its value as a rounded decimal number.
 */
using Extio3.Types;
using System;

namespace AppCommon.ViewModels
{
    public class KnownFrameRate
    {
        private FrameRate frameRate;

        public KnownFrameRate(FrameRate frameRate)
        {
            this.frameRate = frameRate;
        }

        public FrameRate FrameRate => frameRate;
        /// <summary>
        /// For example, 30000/1001 gives 29.97.
        /// </summary>
        public double FrameRateNumber => Math.Round((double)frameRate.Numerator / frameRate.Denominator, 2);
    }
}
