using System;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;

namespace AppCommon.ViewModels.Decoder
{
    /// <summary>
    /// Class describing settings to use when rendering stream video
    /// </summary>
    public class StreamVideoSettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Rendering settings for one panel. Every setter goes through SetField.
        /// </summary>
        private ScalingType scalingType;
        private Int32 brightness;
        private Int32 contrast;
        private Int32 saturation;
        private Int32 hue;

        /// <summary>
        /// Scaling to use when rendering
        /// </summary>
        [ObservableProperty]
        public ScalingType ScalingType
        {
            get { return scalingType; }
            set { SetField(ref scalingType, value); }
        }

        /// <summary>
        /// Brightness post-process amp adjustment
        /// </summary>
        [ObservableProperty]
        public Int32 Brightness
        {
            get { return brightness; }
            set { SetField(ref brightness, value); }
        }

        /// <summary>
        /// Contrast post-process amp adjustment
        /// </summary>
        [ObservableProperty]
        public Int32 Contrast
        {
            get { return contrast; }
            set { SetField(ref contrast, value); }
        }

        /// <summary>
        /// Saturation post-process amp adjustment
        /// </summary>
        [ObservableProperty]
        public Int32 Saturation
        {
            get { return saturation; }
            set { SetField(ref saturation, value); }
        }

        /// <summary>
        /// Hue post-process amp adjustment
        /// </summary>
        [ObservableProperty]
        public Int32 Hue
        {
            get { return hue; }
            set { SetField(ref hue, value); }
        }

        /// <summary>
        /// Loads settings from the supplied panel configuration
        /// </summary>
        /// <param name="panelViewModel"></param>
        public void LoadFrom(PanelViewModel panelViewModel)
        {
            ScalingType = panelViewModel.ScalingType;

            // The settings are copied out field by field, so later edits here do not touch the
            // panel's ProcAmps object.
            var newProcAmps = panelViewModel.ProcAmps;

            Brightness = newProcAmps.Brightness;
            Contrast = newProcAmps.Contrast;
            Saturation = newProcAmps.Saturation;
            Hue = newProcAmps.Hue;
        }

        /// <summary>
        /// Saves settings to the supplied panel configuration
        /// </summary>
        /// <param name="panelViewModel"></param>
        public void SaveTo(PanelViewModel panelViewModel)
        {
            panelViewModel.ScalingType = ScalingType;
            // The panel always gets a new ProcAmps instance, never a shared or modified one.
            panelViewModel.ProcAmps = new ProcAmps
            {
                Brightness = Brightness,
                Contrast = Contrast,
                Saturation = Saturation,
                Hue = Hue
            };
        }

        /// <summary>
        /// Resets settings to default/factory values
        /// </summary>
        public void Reset()
        {
            // The factory amp values come from a default-constructed ProcAmps, so they always
            // follow that type's defaults.
            var defaultProcAmps = new ProcAmps();

            Brightness = defaultProcAmps.Brightness;
            Contrast = defaultProcAmps.Contrast;
            Saturation = defaultProcAmps.Saturation;
            Hue = defaultProcAmps.Hue;
            // Scaling is reset separately because its default, ScaleToFit, is fixed here and not
            // in ProcAmps.
            ScalingType = ScalingType.ScaleToFit;
        }
    }
}
