using System;
using System.Collections.Generic;

namespace QUALETRO.Types
{
    /// <summary>
    /// Builds the levels of an automatic HLS ladder from the size and bitrate of the source.
    /// </summary>
    public static class HLSLadderLevelsHelper
    {
        /// <summary>
        /// Height of each level as a fraction of the source's: 1080 lines give 1080, 720, 540,
        /// 360, 270 and 180.
        /// </summary>
        private static readonly double[] LevelScales = { 1.0, 2.0 / 3.0, 1.0 / 2.0, 1.0 / 3.0, 1.0 / 4.0, 1.0 / 6.0 };

        /// <summary>
        /// The first <paramref name="levelCount"/> levels (at least one, at most six): the first
        /// at the source's size and <paramref name="targetBitrate"/>, each next one smaller, with
        /// the bitrate scaled by its share of the source's pixels. Sizes are rounded down to even
        /// numbers. Every level keeps the full frame rate.
        /// </summary>
        public static List<HLSLadderLevelSettings> GetLadderLevels(int levelCount, Size sourceSize, int targetBitrate)
        {
            int count = Math.Max(1, Math.Min(levelCount, LevelScales.Length));
            var levels = new List<HLSLadderLevelSettings>(count);
            for (int i = 0; i < count; i++)
            {
                double scale = LevelScales[i];
                levels.Add(new HLSLadderLevelSettings
                {
                    LadderIndex = i,
                    LadderCount = count,
                    LadderVideoSize = new Size { Width = Even(sourceSize.Width * scale), Height = Even(sourceSize.Height * scale) },
                    VideoBitRate = (int)(targetBitrate * scale * scale),
                    FrameRateDivider = 1,
                });
            }

            return levels;
        }

        private static int Even(double value)
        {
            return ((int)value) & ~1;
        }
    }
}
