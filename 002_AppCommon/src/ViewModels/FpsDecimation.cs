/*
 * Pairs a frame-rate divider with a localized label, and both are marked for data-contract
 * serialization. The parameterless constructor gives divider 1. The int constructor picks a
 * dedicated resource string for 1, 2, 4 or 8.
 */
using System.Runtime.Serialization;
using System;

namespace AppCommon.ViewModels
{
    [DataContract]
    public class FpsDecimation
    {
        public FpsDecimation()
        {
            FrameRateDivider = 1;
            Description = StringProvider.LoadString("FrameDecimationMatchSource");
        }

        public FpsDecimation(int divider)
        {
            FrameRateDivider = divider;

            switch (divider)
            {
                case 1:
                    Description = StringProvider.LoadString("FrameDecimationMatchSource");
                    break;

                case 2:
                    Description = StringProvider.LoadString("FrameDecimationHalfOfSource");
                    break;

                case 4:
                    Description = StringProvider.LoadString("FrameDecimationQuarterOfSource");
                    break;

                case 8:
                    Description = StringProvider.LoadString("FrameDecimationEighthOfSource");
                    break;

                // Any other divider, including 0 or negative values, is passed as the only
                // argument to the FrameDecimationFormat resource string.
                default:
                    Description = String.Format(StringProvider.LoadString("FrameDecimationFormat"), divider);
                    break;
            }
        }

        [DataMember]
        public string Description { get; set; } = String.Empty;

        [DataMember]
        public int FrameRateDivider { get; set; }
    }
}
