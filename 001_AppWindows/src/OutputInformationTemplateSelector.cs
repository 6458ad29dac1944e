/*
 * Chooses how an output entry is drawn by checking which signals it supports and which are
 * currently present, then looking up a named template among the container element's resources.
 * Combined audio-video outputs get a monitor, missing-information or no-monitor template, and
 * analog audio outputs get a connected or disconnected one. Every other case, including a
 * container that is not a FrameworkElement, falls back to the base selector.
 */
namespace AppWindows
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using AppCommon.ViewModels.Decoder;
    using QUALETRO.Types;

    public class OutputInformationTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = null;
            var control = container as FrameworkElement;

            if (control != null)
            {
                var output = item as OutputViewModel;
                if (output != null)
                {
                    // HasFlag with the combined value is true only when both Audio and Video bits
                    // are set, so an audio-only or video-only output skips this branch.
                    if (output.AVSupport.HasFlag(AVCombination.Audio | AVCombination.Video))
                    {
                        if (output.AVPresence.HasFlag(AVCombination.Video))
                        {
                            // Monitor details are shown only when both manufacturer and model are
                            // non-empty; either one missing selects the no-information template.
                            if (!String.IsNullOrEmpty(output.Manufacturer) && !String.IsNullOrEmpty(output.Model))
                            {
                                template = control.FindResource("outputWithMonitor") as DataTemplate;
                            }
                            else 
                            {
                                template = control.FindResource("outputWithoutInformation") as DataTemplate;
                            }
                        }
                        else
                        {
                            template = control.FindResource("outputWithoutMonitor") as DataTemplate;
                        }
                    }
                    else if (output.AVSupport.HasFlag(AVCombination.Audio) && output.AudioOutputType == AudioSignalType.Analog)
                    {
                        // For analog audio, presence of the Audio bit decides between the
                        // connected and disconnected templates.
                        if (output.AVPresence.HasFlag(AVCombination.Audio))
                        {
                            template = control.FindResource("outputAnalogAudio") as DataTemplate;
                        }
                        else
                        {
                            template = control.FindResource("outputAnalogAudioDisconnected") as DataTemplate;
                        }
                    }
                }
            }

            // Also reached when no branch matched, for example an audio-only output whose audio
            // type is not analog, or when the resource is not a DataTemplate.
            if (template == null)
            {
                template = base.SelectTemplate(item, container);
            }

            return template;
        }
    }
}
