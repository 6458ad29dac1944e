/*
 * Code-behind for the video mode control, which only loads its markup.
 */
using System.Windows.Controls;

namespace AppWindows.SV2Decoder
{
    public partial class VideoModeView : UserControl
    {
        public VideoModeView()
        {
            InitializeComponent();
        }
    }
}
