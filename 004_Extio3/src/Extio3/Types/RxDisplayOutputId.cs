namespace Extio3.Types
{
    /// <summary>
    /// An output of a receiver. The video outputs are named by their place in the monitor layout
    /// (<see cref="Top_Left"/> is port index 0, then <see cref="Top_Right"/>, <see cref="Bottom_Left"/>,
    /// <see cref="Bottom_Right"/>); the hot keys name them <see cref="Output0"/> to <see cref="Output3"/>.
    /// Explicit values keep stored or transmitted numbers stable.
    /// </summary>
    public enum RxDisplayOutputId
    {
        /// <summary>
        /// Zero: no output, so a default value means none.
        /// </summary>
        NONE = 0,
        /// <summary>Video output at port index 0.</summary>
        Top_Left = 1,
        /// <summary>Video output at port index 1.</summary>
        Top_Right = 2,
        /// <summary>Video output at port index 2.</summary>
        Bottom_Left = 3,
        /// <summary>Video output at port index 3.</summary>
        Bottom_Right = 4,
        /// <summary>The headphone output.</summary>
        HeadphoneNumber = 5,
        /// <summary>The line-out output.</summary>
        LineoutNumber = 6,
        /// <summary>First video output, as keyed by the USB focus hot keys.</summary>
        Output0 = 7,
        /// <summary>Second video output, as keyed by the USB focus hot keys.</summary>
        Output1 = 8,
        /// <summary>Third video output, as keyed by the USB focus hot keys.</summary>
        Output2 = 9,
        /// <summary>Fourth video output, as keyed by the USB focus hot keys.</summary>
        Output3 = 10,
    }

    /// <summary>
    /// Conversions between <see cref="RxDisplayOutputId"/> and zero-based port indexes.
    /// </summary>
    public static class RxDisplayOutputIdHelper
    {
        /// <summary>
        /// Zero-based port index of the output: 0 to 3 for the video outputs, 4 for the headphone,
        /// 5 for the line out, -1 for <see cref="RxDisplayOutputId.NONE"/>.
        /// </summary>
        public static int ToIndex(this RxDisplayOutputId outputId)
        {
            switch (outputId)
            {
                case RxDisplayOutputId.Top_Left:
                case RxDisplayOutputId.Output0:
                    return 0;
                case RxDisplayOutputId.Top_Right:
                case RxDisplayOutputId.Output1:
                    return 1;
                case RxDisplayOutputId.Bottom_Left:
                case RxDisplayOutputId.Output2:
                    return 2;
                case RxDisplayOutputId.Bottom_Right:
                case RxDisplayOutputId.Output3:
                    return 3;
                case RxDisplayOutputId.HeadphoneNumber:
                    return 4;
                case RxDisplayOutputId.LineoutNumber:
                    return 5;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Output at a zero-based port index, named by its place in the layout (the inverse of
        /// <see cref="ToIndex"/>); <see cref="RxDisplayOutputId.NONE"/> for an unknown index.
        /// </summary>
        public static RxDisplayOutputId FromPortIndex(this int portIndex)
        {
            switch (portIndex)
            {
                case 0: return RxDisplayOutputId.Top_Left;
                case 1: return RxDisplayOutputId.Top_Right;
                case 2: return RxDisplayOutputId.Bottom_Left;
                case 3: return RxDisplayOutputId.Bottom_Right;
                case 4: return RxDisplayOutputId.HeadphoneNumber;
                case 5: return RxDisplayOutputId.LineoutNumber;
                default: return RxDisplayOutputId.NONE;
            }
        }
    }
}
