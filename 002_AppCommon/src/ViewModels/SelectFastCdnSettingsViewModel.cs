/*
 * View model for a list of available fast encoding presets and the one selected from it. It raises
 * change notification only when the selection actually changes.
 */
using System.Collections.Generic;
using System.Linq;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    public class SelectFastCdnSettingsViewModel : ObservableObject
    {
        private List<AVFastEncodingPresets> availableFastEncodingPresets = new List<AVFastEncodingPresets>();

        private AVFastEncodingPresets fastEncodingPreset;

        public SelectFastCdnSettingsViewModel(List<AVFastEncodingPresets> availableFastEncodingPresets)
        {
            this.availableFastEncodingPresets = availableFastEncodingPresets;
            // Preselects the first preset, or the type's default value when the list is empty. A
            // null list makes FirstOrDefault throw.
            FastEncodingPreset = availableFastEncodingPresets.FirstOrDefault();
        }

        public AVFastEncodingPresets FastEncodingPreset
        {
            get
            {
                return fastEncodingPreset;
            }
            set
            {
                // Uses the type's != operator, so assigning an equal value raises no notification.
                if (fastEncodingPreset != value)
                {
                    fastEncodingPreset = value;
                    SignalPropertyChanged(nameof(FastEncodingPreset));
                }
            }
        }

        public List<AVFastEncodingPresets> AvailableFastEncodingPresets
        {
            get
            {
                return availableFastEncodingPresets;
            }
        }
    }
}
