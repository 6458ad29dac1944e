using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Exposes the picture adjustments (brightness, contrast, hue, saturation) of a video source.
    /// Edits are written straight into the wrapped settings; the owner validates them against the
    /// Min/Max bounds given here.
    /// </summary>
    public class ProcAmpsViewModel : ObservableObject
    {
        private readonly ProcAmps procAmps;

        public ProcAmpsViewModel(ProcAmps procAmps)
        {
            this.procAmps = procAmps;
        }

        public int MinBrightness => -100;

        public int MaxBrightness => 100;

        public int MinContrast => -100;

        public int MaxContrast => 100;

        /// <summary>
        /// Hue is an angle, so its range is one turn around the neutral value.
        /// </summary>
        public int MinHue => -180;

        public int MaxHue => 180;

        public int MinSaturation => -100;

        public int MaxSaturation => 100;

        public int Brightness
        {
            get { return procAmps.Brightness; }
            set
            {
                if (procAmps.Brightness != value)
                {
                    procAmps.Brightness = value;
                    SignalPropertyChanged(nameof(Brightness));
                }
            }
        }

        public int Contrast
        {
            get { return procAmps.Contrast; }
            set
            {
                if (procAmps.Contrast != value)
                {
                    procAmps.Contrast = value;
                    SignalPropertyChanged(nameof(Contrast));
                }
            }
        }

        public int Hue
        {
            get { return procAmps.Hue; }
            set
            {
                if (procAmps.Hue != value)
                {
                    procAmps.Hue = value;
                    SignalPropertyChanged(nameof(Hue));
                }
            }
        }

        public int Saturation
        {
            get { return procAmps.Saturation; }
            set
            {
                if (procAmps.Saturation != value)
                {
                    procAmps.Saturation = value;
                    SignalPropertyChanged(nameof(Saturation));
                }
            }
        }
    }
}
