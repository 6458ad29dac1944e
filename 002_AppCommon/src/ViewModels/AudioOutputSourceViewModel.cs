/*
 * Holds one audio output choice along with its standard and aggregated connection descriptions,
 * for display. When a screen index above zero is given, that index is substituted into both
 * description strings as format argument {0}. For example, "Screen {0}" with index 2 becomes
 * "Screen 2". With index zero or below, the strings are kept as passed, and nothing changes after
 * construction.
 */
using Extio3.Types;

namespace AppCommon.ViewModels
{
    public class AudioOutputSourceViewModel : ObservableObject
    {
        public AudioOutputSourceViewModel(AudioOutputSource audioOutputSource, string standardDescription,
            string aggregateDescription, int visibleScreenIndex = 0)
        {
            AudioOutputSourceEnum = audioOutputSource;
            // Only a positive index is formatted in, so templates for sources without a screen are
            // never passed through string.Format.
            if (visibleScreenIndex > 0)
            {
                StandardConnectionDescription = string.Format(standardDescription, visibleScreenIndex);
                AggregatedConnectionDescription = string.Format(aggregateDescription, visibleScreenIndex);
            }
            else
            {
                StandardConnectionDescription = standardDescription;
                AggregatedConnectionDescription = aggregateDescription;
            }
        }

        public AudioOutputSource AudioOutputSourceEnum { get; }
        
        public string StandardConnectionDescription { get; }
        
        public string AggregatedConnectionDescription { get; }
    }
}
