using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Exposes the wrapped frame size as bindable Width and Height. Edits are written straight into
    /// the size, so the module that owns it sees them at once.
    /// </summary>
    public class SizeViewModel : ObservableObject
    {
        private readonly Size size;

        public SizeViewModel(Size size)
        {
            this.size = size;
        }

        public int Width
        {
            get { return size.Width; }
            set
            {
                if (size.Width != value)
                {
                    size.Width = value;
                    SignalPropertyChanged(nameof(Width));
                }
            }
        }

        public int Height
        {
            get { return size.Height; }
            set
            {
                if (size.Height != value)
                {
                    size.Height = value;
                    SignalPropertyChanged(nameof(Height));
                }
            }
        }
    }
}
