/*
 * Exposes a wrapped rectangle's position and size as bindable integer properties for a view. Each
 * setter writes through to the held rectangle and raises a change notification only when the value
 * actually differs, while width and height are read back from the rectangle's computed size.
 */
using AppAndDevice;

namespace AppCommon.ViewModels
{
    public class RectangleViewModel : ObservableObject
    {

        QUALETRO.Types.Rectangle rectangle;

        public RectangleViewModel(QUALETRO.Types.Rectangle rectangle)
        {
            this.rectangle = rectangle;
        }

        public int Left
        {
            get
            {
                return rectangle.Left;
            }

            set
            {
                if (rectangle.Left != value)
                {
                    rectangle.Left = value;
                    SignalPropertyChanged(nameof(Left));
                }
            }

        }

        public int Top
        {
            get
            {
                return rectangle.Top;
            }

            set
            {
                if (rectangle.Top != value)
                {
                    rectangle.Top = value;
                    SignalPropertyChanged(nameof(Top));
                }
            }

        }

        public int Width
        {

            get
            {
                return rectangle.GetSize().Width;
            }

            set
            {
                if (rectangle.GetSize().Width != value)
                {
                    // Width is stored by moving the right edge relative to the current Left, so
                    // Left should be set first when both change; for example Left 10 and Width 50
                    // give Right 60.
                    rectangle.Right = rectangle.Left + value;
                    SignalPropertyChanged(nameof(Width));
                }
            }

        }

        public int Height
        {

            get
            {
                return rectangle.GetSize().Height;
            }

            set
            {
                if (rectangle.GetSize().Height != value)
                {
                    // Same as Width: Top 5 with Height 20 puts Bottom at 25.
                    rectangle.Bottom = rectangle.Top + value;
                    SignalPropertyChanged(nameof(Height));
                }
            }

        }

    }
}
