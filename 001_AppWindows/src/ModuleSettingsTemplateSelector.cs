/*
 * Chooses which settings DataTemplate to show for the selected module by checking the item's
 * runtime view-model type. The templates are plain properties supplied by whoever declares the
 * selector, and any property left unset makes the selector return null for that type. The checks
 * run in a fixed order and the first match wins, so an item that passes two checks gets the
 * earlier template. Anything unmatched, including a null item, gets
 * NoModuleSelectedSettingsTemplate.
 */
using System.Windows;
using System.Windows.Controls;

using AppCommon.ViewModels;

namespace AppWindows
{
    public class ModuleSettingsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NoModuleSelectedSettingsTemplate { get; set; }
        public DataTemplate CaptureSettingsTemplate { get; set; }
        public DataTemplate AnalogAudioCaptureSettingsTemplate { get; set; }
        public DataTemplate MicrophoneCaptureSettingsTemplate { get; set; }
        public DataTemplate HeadphoneOutputSettingsTemplate { get; set; }
        public DataTemplate ProcessorSettingsTemplate { get; set; }
        public DataTemplate ProcessorSourceSettingsTemplate { get; set; }
        public DataTemplate EncoderSettingsTemplate { get; set; }
        public DataTemplate StreamerMPEG2TSSettingsTemplate { get; set; }
        public DataTemplate StreamerSRTSettingsTemplate { get; set; }
        public DataTemplate StreamerRTMPSettingsTemplate { get; set; }
        public DataTemplate StreamerRTPSettingsTemplate { get; set; }
        public DataTemplate StreamerRTSPSettingsTemplate { get; set; }
        public DataTemplate StreamerHLSSettingsTemplate { get; set; }
        public DataTemplate RecorderSettingsTemplate { get; set; }
        public DataTemplate StreamerRTMPWowzaSettingsTemplate { get; set; }
        public DataTemplate StreamerRTMPCdnGenericSettingsTemplate { get; set; }

        /// <summary>
        /// Each is-test returns as soon as it matches. When a new view-model type derives from one
        /// already listed, its check must come before the broader one, or the broader template
        /// wins.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Sv2CaptureViewModel)
            {
                return CaptureSettingsTemplate;
            }

            if (item is Sv2AnalogAudioCaptureViewModel)
            {
                return AnalogAudioCaptureSettingsTemplate;
            }

            if (item is Sv2MicrophoneCaptureViewModel)
            {
                return MicrophoneCaptureSettingsTemplate;
            }

            if (item is Sv2HeadphoneViewModel)
            {
                return HeadphoneOutputSettingsTemplate;
            }

            if (item is Sv2ProcessorViewModel)
            {
                return ProcessorSettingsTemplate;
            }

            if (item is Sv2ProcessorSourceViewModel)
            {
                return ProcessorSourceSettingsTemplate;
            }

            if (item is Sv2EncoderViewModel)
            {
                return EncoderSettingsTemplate;
            }

            if (item is Sv2StreamerMPEG2ViewModel)
            {
                return StreamerMPEG2TSSettingsTemplate;
            }

            if (item is Sv2StreamerSRTViewModel)
            {
                return StreamerSRTSettingsTemplate;
            }

            // Wowza and CdnGeneric items get their own templates only when they also pass the RTMP
            // test; any other RTMP item falls back to the plain RTMP template.
            if (item is Sv2StreamerRTMPViewModel)
            {
                if (item is Sv2StreamerWowzaViewModel)
                {
                    return StreamerRTMPWowzaSettingsTemplate;
                }
                else if (item is Sv2StreamerCdnGenericViewModel)
                {
                    return StreamerRTMPCdnGenericSettingsTemplate;
                }
                else
                {
                    return StreamerRTMPSettingsTemplate;
                }
            }

            if (item is Sv2StreamerRTPViewModel)
            {
                return StreamerRTPSettingsTemplate;
            }

            if (item is Sv2StreamerRTSPViewModel)
            {
                return StreamerRTSPSettingsTemplate;
            }

            if (item is Sv2RecorderViewModel)
            {
                return RecorderSettingsTemplate;
            }

            if (item is Sv2StreamerHLSViewModel)
            {
                return StreamerHLSSettingsTemplate;
            }

            // Also reached when item is null, since an is-test on null is always false.
            return NoModuleSelectedSettingsTemplate;
        }
    }
}
